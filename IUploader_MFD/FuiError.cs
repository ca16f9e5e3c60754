using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;


namespace IUploader_MFD
{
	/// <summary>
	/// Modal notice shown when starting an updater throws; it closes itself by its own countdown.
	/// </summary>
	public class FuiError : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private short end = 5;		// Displayed time of error

		private System.Windows.Forms.Timer timer1;
		#region 初期化
		public FuiError() 
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			InitializeGUI();
		}
		#endregion
		#region GUI Set
		// Initialize GUI
		private void InitializeGUI()
		{
			//Closing control for timer
			this.timer1.Enabled = true;

			//----Set screen center
			this.StartPosition = FormStartPosition.Manual;
			int mdx, mdy;
			mdx = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width  - this.Size.Width;
			mdy = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - this.Size.Height;
			// Half the spare width and height centres the form, e.g. a screen 640 wide and a form
			// 230 wide give x = 205.
			this.Location = new Point(mdx / 2, mdy / 2);
		}
		#endregion

		#region 実装
		//Timer process
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			this.label2.Text = "Next, it goes... Please wait " + end.ToString() + "sec.";
			// The text is set before this check and end drops after it, so starting at 5 the label
			// counts 5 to 1 and the form closes on the fifth tick, about 5 s after opening.
			if(end <= 1) 
			{
				this.timer1.Enabled = false;
				this.Close();
			}
			end --;
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(12, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 13);
			this.label1.Text = "Update file is not found.";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(12, 53);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(207, 13);
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// FuiError
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(222, 90);
			this.ControlBox = false;
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FuiError";
			this.Text = "FUI File Error";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
