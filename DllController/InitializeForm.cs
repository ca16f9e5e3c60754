using System;
using System.Drawing;
using System.Windows.Forms;

namespace DllController
{
	/// <summary>
	/// Modal notice shown while the connected products are searched; it closes itself by its own
	/// countdown once the search's time has passed.
	/// </summary>
	public class InitializeForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private short end = 10;		// Seconds of the search: three requests 3 s apart, then the .fui files

		private System.Windows.Forms.Timer timer1;
		#region 初期化
		public InitializeForm()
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
			this.Location = new Point(mdx / 2, mdy / 2);
		}
		#endregion

		#region 実装
		//Timer process
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			end --;
			this.label1.Text = "Searching the connected products.\nPlease wait " + end.ToString() + "sec.";
			if(end <= 0) 
			{
				this.timer1.Enabled = false;
				this.Close();
			}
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
			this.timer1 = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(12, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(207, 30);
			this.label1.Text = "Searching the connected products.\nPlease wait 10sec.";
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// InitializeForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(222, 90);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InitializeForm";
			this.Text = "Initialize";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
