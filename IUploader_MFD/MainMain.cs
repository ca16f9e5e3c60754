using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace IUploader_MFD
{
	/// <summary>
	/// Summary description for MainMain.
	/// </summary>
	public class MainMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
	
		public MainMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// Runs on its own thread, started once the form loads inside the message loop, so that
			// the loop runs while the helper runs and an early Exit still ends it.
			Thread	thread = new Thread( new ThreadStart(_ExeDllController) );
			this.Load += delegate { thread.Start(); };
		}

		private void _ExeDllController()
		{
			string	fileName = "\\Hard Disk\\Bradezo int\\DATA\\uploader\\DllController_MFD.exe";
			Process proc = new Process();
			proc.StartInfo.FileName = fileName;
			proc.StartInfo.Arguments = "";
			proc.Start();
			// Wait so the helper has written the flag before it is read.
			proc.WaitForExit();
			proc.Close();

			int		ret;
			try
			{
				string filePath = @"\Hard Disk\Bradezo int\DATA\uploader\IsLaunch.bin";
				using (FileStream fs = new FileStream( filePath, System.IO.FileMode.Open ))
				{
					BinaryReader br = new BinaryReader(fs);
					// Only a first byte of zero allows launch; any other value refuses it.
					ret = br.ReadByte() == 0 ? 0 : -1;
				}
				// Deleted after closing, so each flag answers only one start.
				File.Delete(filePath);
			}
			catch
			{
				// A missing, empty or unreadable flag file also refuses launch.
				ret = -1;
			}

			if ( ret == 0 )
			{
				_ExeLauncher();
			}
			Application.Exit();
		}

		private void _ExeLauncher()
		{
			Main main = new Main();
			main.ShowDialog();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			// 
			// MainMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(0, 0);
			this.ControlBox = false;
			this.Enabled = false;
			this.Menu = this.mainMenu1;
			this.Name = "MainMain";
			this.Text = "LORSATRO uploader";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
