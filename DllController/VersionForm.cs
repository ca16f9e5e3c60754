/*
 * Shows a small topmost dialog with the running assembly's name and version, centred on the
 * primary screen; its OK button closes it. The constructor must build the designer controls first,
 * because InitializeGUI then writes into the labels that InitializeComponent creates.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DllController
{
	/// <summary>
	/// Modal dialog that shows the program's name and the version its build sets; OK closes it.
	/// </summary>
	public class VersionForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;

		#region 初期化
		public VersionForm()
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
			// Both texts come from the executing assembly's metadata, so they follow the build
			// rather than anything set here.
			AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
			this.label1.Text = assembly.Name;
			this.label2.Text = "Version " + assembly.Version.ToString();

			//----Set screen center
			this.StartPosition = FormStartPosition.Manual;
			int mdx, mdy;
			// Halving the spare width and height centres the window; a 1024-pixel screen and a
			// 224-pixel window give x = 400.
			mdx = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width  - this.Size.Width;
			mdy = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - this.Size.Height;
			this.Location = new Point(mdx / 2, mdy / 2);
		}
		#endregion

		#region 実装
		private void button1_Click(object sender, System.EventArgs e)
		{
			this.Close();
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
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(198, 13);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(12, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(198, 13);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(73, 57);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 21);
			this.button1.TabIndex = 0;
			this.button1.Text = "OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// VersionForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(222, 90);
			this.ControlBox = false;
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VersionForm";
			this.Text = "Version";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
