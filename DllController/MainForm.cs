/*
 * Builds a full-screen window that pairs each connected product with matching update packages
 * found on disk, lets the user choose which rows to update, and on Start writes those rows to a
 * text file before quitting. At startup and on Scan, _OutputProductInfo asks DllAccess for product
 * data and dumps fixed-size records to a binary file. _EntryProductToList then loads every package
 * descriptor into FuiList and reads the records back. For each record, EntryProduct finds the
 * packages with the same product name, picks the settings, compares versions and adds grid rows.
 * InitializeTable must run first, because it sets the column indexes and the initTable flag that
 * the other steps use.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

namespace DllController
{
	/// <summary>
	/// MainForm の概要の説明です。
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region 非公開メンバ変数

		private const byte SIZEOF_NAME   = 32;
		private const byte SIZEOF_SOFT_VER  = 32;
		private const string str_ProductName = "Product name";
		private const string str_NickName    = "Nickname";
		private const string str_CurrentProgNo = "Current prog#";
		private const string str_UniqueID	   = "Unique ID";
		private const string str_ItemToBeUpdated= "Update item";
		private const string str_ProgNoInSD	 = "Prog# in SD";
		private const string str_Sec			= "[sec]";
		private const string str_Path			= "Path";
		private const string str_Argument		= "Argument";
		private const string str_Update		= "Update";
		private const string str_Result		= "Result";
		private const string str_Wait			= "Wait";
		private const string str_Dummy		= "Dummy";

		private const string UPDATE_YES		= "YES";
		private const string UPDATE_NO		= "NO";
		private const string RESULT_OK		= "OK";
		private const string RESULT_NG		= "NG";
		private const string RESULT_NULL		= "";

		/// <summary>
		/// Temporary product list file: _OutputProductInfo creates it, and _EntryProductToList
		/// reads it and then deletes it.
		/// </summary>
		private string plistpath = "\\Hard Disk\\Bradezo int\\DATA\\uploader\\plist.bin";

		private enum PRODUCT_IS:byte
		{
			PRODUCT_IS_DIRECT 	= 0,
			PRODUCT_IS_RELAY		= 1,
			PRODUCT_IS_OWN		= 2
		}

		/// <summary>
		/// One product record; the MarshalAs sizes match the byte counts read per record in
		/// _EntryProductToList (8, 33, 33, 33, 1 and 4, so 112 bytes in all).
		/// </summary>
		private struct PRODUCT 
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public byte[] UniqueID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = SIZEOF_NAME + 1)]
			public byte[] ProductName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = SIZEOF_NAME + 1)]
			public byte[] Nickname;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = SIZEOF_SOFT_VER + 1)]
			public byte[] PresentVersion;
			/// <summary>
			/// Selects which FUI settings EntryProduct uses: PRODUCT_IS_OWN takes the Own fields,
			/// and any other value takes the Other fields.
			/// </summary>
			public PRODUCT_IS IsMyProduct;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] IpAddress;
		};

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button Start;
		private System.Windows.Forms.Button Exit;
		private System.Windows.Forms.DataGrid dataGrid1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label TimeLeft;
		private System.Windows.Forms.ProgressBar progressBar1;

		private System.Windows.Forms.Button Scan;

		/// <summary>
		/// Background thread that shows InitializeForm; StartInitializeWindow starts it only on its
		/// first call, as tracked by initFormCreate.
		/// </summary>
		private System.Threading.Thread initformThread;
		private InitializeForm form;
		private bool initFormCreate;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label3;
		private System.Data.DataSet dataSet1;
		private System.Data.DataTable dataTable1;
		/// <summary>
		/// Stays false until InitializeTable has built the table; EntryProduct adds no rows while
		/// it is false.
		/// </summary>
		private bool initTable = false;
		/// <summary>
		/// Positions in the grid's column-style order, not the DataTable's column order; the
		/// dataGrid1[row, column] indexer uses these positions.
		/// </summary>
		private int NameColumn, NickNameColumn, ItemColumn, TimeColumn, PathColumn;
		private int ArgColumn, UpdateColumn, ResultColumn, UniqueIDColumn;
		private int WaitColumn, DummyColumn;
		/// <summary>
		/// Holds boxed FUI_CONTENTS values in depth-first directory order as filled by GetFUIs;
		/// Scan_Click clears it before reloading.
		/// </summary>
		ArrayList FuiList = new ArrayList();

		/// <summary>
		/// Parsed contents of one package descriptor file; ReadFUI fills it line by line, and
		/// fields whose lines are missing keep their default of null or 0.
		/// </summary>
		private struct	FUI_CONTENTS
		{
			public string Name;
			public string Comment;
			public string Version;
			public int TimeDirect;
			public int TimeRelay;
			public int TimeOwn;
			public string PathOther;
			public string PathOwn;
			public string ArgumentOther;
			public string ArgumentOwn;
			public string OptionOther;
			public string OptionOwn;
			public int WaitOther;
			public int WaitOwn;
		}

		#endregion

		#region 公開メンバ変数
		#endregion

		#region コンストラクタ

		public MainForm()
		{
			//
			// Windows Form デザイナ サポートに必要です。
			//
			InitializeComponent();
			// The table must exist before _EntryProductToList runs, or EntryProduct would return
			// without adding any rows.
			InitializeGUI();
			this.buttonControl( false );
			this.StartInitializeWindow();
			// The DLL is initialised before _OutputProductInfo queries products through it.
			DllAccess.InitializeNN3Dll();

			// 接続製品を出力する。
			this._OutputProductInfo();

			// リストに書き込む
			this._EntryProductToList();
		
			/// 終了
			this.EndInitializeWindow();
			this.buttonControl(true);
		}

		/// <summary>
		/// On the first call this shows the progress form on its own thread so that ShowDialog does
		/// not block the constructor; on later calls (from Scan) it only hides the main window.
		/// </summary>
		private void StartInitializeWindow()
		{
			if( this.initFormCreate == false )
			{
				this.initFormCreate = true;
				this.initformThread 	= new System.Threading.Thread(new System.Threading.ThreadStart(ShowInitForm));
				initformThread.Start();
			}
			else
			{
				this.Visible = false;
			}
		}

		private void EndInitializeWindow()
		{
			this.Visible = true;
		}

		private void ShowInitForm()
		{
			this.form = new InitializeForm();
			this.form.ShowDialog();
		}

		/// <summary>
		/// Exit stays enabled throughout; only Start and Scan are blocked while a scan runs.
		/// </summary>
		private void buttonControl( bool enable )
		{
			this.Start.Enabled = enable;
			this.Scan.Enabled  = enable;
		}
		

		#endregion

		#region メンバ関数
		/// <summary>
		/// 使用されているすべてのリソースをクリーンアップします。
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


		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer layout code; the Click handlers for Start, Exit, Scan, the Version button and
		/// the grid are attached here.
		/// </summary>
		private void InitializeComponent()
		{
			this.Start = new System.Windows.Forms.Button();
			this.Exit = new System.Windows.Forms.Button();
			this.dataGrid1 = new System.Windows.Forms.DataGrid();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.TimeLeft = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.Scan = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Start
			// 
			this.Start.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.Start.BackColor = System.Drawing.Color.DimGray;
			this.Start.ForeColor = System.Drawing.Color.White;
			this.Start.Location = new System.Drawing.Point(1, 453);
			this.Start.Name = "Start";
			this.Start.Size = new System.Drawing.Size(200, 21);
			this.Start.TabIndex = 0;
			this.Start.Text = "Start";
			this.Start.Click += new System.EventHandler(this.Start_Click);
			// 
			// Exit
			// 
			this.Exit.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.Exit.BackColor = System.Drawing.Color.DimGray;
			this.Exit.ForeColor = System.Drawing.Color.White;
			this.Exit.Location = new System.Drawing.Point(438, 453);
			this.Exit.Name = "Exit";
			this.Exit.Size = new System.Drawing.Size(200, 21);
			this.Exit.TabIndex = 2;
			this.Exit.Text = "Exit";
			this.Exit.Click += new System.EventHandler(this.Exit_Click);
			// 
			// dataGrid1
			// 
			this.dataGrid1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom);
			this.dataGrid1.BackColor = System.Drawing.Color.Black;
			this.dataGrid1.BackgroundColor = System.Drawing.Color.Black;
			this.dataGrid1.Font = new System.Drawing.Font("ＭＳ ゴシック", 8F, System.Drawing.FontStyle.Regular);
			this.dataGrid1.ForeColor = System.Drawing.Color.White;
			this.dataGrid1.GridLineColor = System.Drawing.Color.Black;
			this.dataGrid1.HeaderBackColor = System.Drawing.Color.DimGray;
			this.dataGrid1.HeaderForeColor = System.Drawing.Color.White;
			this.dataGrid1.Location = new System.Drawing.Point(0, 0);
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.RowHeadersVisible = false;
			this.dataGrid1.SelectionForeColor = System.Drawing.Color.Black;
			this.dataGrid1.Size = new System.Drawing.Size(640, 400);
			this.dataGrid1.TabIndex = 3;
			this.dataGrid1.TabStop = false;
			this.dataGrid1.Click += new System.EventHandler(this.dataGrid1_Click);
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(449, 403);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(75, 20);
			this.label1.Text = "Time left :";
			// 
			// label2
			// 
			this.label2.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.label2.ForeColor = System.Drawing.Color.White;
			this.label2.Location = new System.Drawing.Point(596, 403);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 20);
			this.label2.Text = "[min]";
			// 
			// TimeLeft
			// 
			this.TimeLeft.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.TimeLeft.ForeColor = System.Drawing.Color.White;
			this.TimeLeft.Location = new System.Drawing.Point(541, 403);
			this.TimeLeft.Name = "TimeLeft";
			this.TimeLeft.Size = new System.Drawing.Size(40, 20);
			this.TimeLeft.Text = "0";
			this.TimeLeft.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.progressBar1.Location = new System.Drawing.Point(0, 424);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(640, 20);
			// 
			// Scan
			// 
			this.Scan.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.Scan.BackColor = System.Drawing.Color.DimGray;
			this.Scan.ForeColor = System.Drawing.Color.White;
			this.Scan.Location = new System.Drawing.Point(221, 453);
			this.Scan.Name = "Scan";
			this.Scan.Size = new System.Drawing.Size(200, 20);
			this.Scan.TabIndex = 1;
			this.Scan.Text = "Scan";
			this.Scan.Click += new System.EventHandler(this.Scan_Click);
			// 
			// button1
			// 
			this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.button1.BackColor = System.Drawing.Color.DimGray;
			this.button1.ForeColor = System.Drawing.Color.White;
			this.button1.Location = new System.Drawing.Point(3, 402);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 21);
			this.button1.TabIndex = 6;
			this.button1.Text = "Version";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label3
			// 
			this.label3.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.label3.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular);
			this.label3.ForeColor = System.Drawing.SystemColors.Window;
			this.label3.Location = new System.Drawing.Point(130, 403);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(313, 20);
			this.label3.Text = "Please click \"START\" with use of the cursor pad.";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.ControlBox = false;
			this.Controls.Add(this.label3);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.Scan);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.TimeLeft);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.dataGrid1);
			this.Controls.Add(this.Exit);
			this.Controls.Add(this.Start);
			this.ForeColor = System.Drawing.Color.White;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.Text = "Lorsatro Program Uploader";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.ResumeLayout(false);
		}
		#endregion

		#region インデックサ
		#endregion
		#region イベント
		#endregion

		#region プロパティ
		#endregion



		private void InitializeGUI()
		{
			this.InitializeTable();
		}

		/// <summary>
		/// The loop has no exit other than an exception: at the end of the file, ReadBytes returns
		/// short arrays and ReadByte then throws. The catch is therefore where the total time is
		/// computed and the buttons are re-enabled. Any exception thrown inside EntryProduct also
		/// stops reading at that record.
		/// </summary>
		private void _EntryProductToList()
		{
			PRODUCT product;
			
			// Packages must be loaded before the records are read, because EntryProduct matches
			// each product against FuiList.
			this.GetAllFUI();
			using(BinaryReader br = new BinaryReader(System.IO.File.OpenRead(this.plistpath))){
				try {
					product = new PRODUCT();
					while(true){
						product.UniqueID = br.ReadBytes(8);
						product.ProductName = br.ReadBytes(SIZEOF_NAME+1);
						product.Nickname = br.ReadBytes(SIZEOF_NAME+1);
						product.PresentVersion = br.ReadBytes(SIZEOF_SOFT_VER+1);
						product.IsMyProduct = (PRODUCT_IS)br.ReadByte();
						product.IpAddress = br.ReadBytes(4);
						// The same struct instance is reused, but each ReadBytes call assigns a
						// new array, so rows already added keep their own strings.
						this.EntryProduct( ref product);
					}
				}catch{
					this._CheckTimeLeft();
					this.buttonControl(true);
				}
			}
			// Runs only after the using block has closed the reader.
			System.IO.File.Delete(this.plistpath);
		}

		private void GetAllFUI(){
			GetFUIs("\\Hard Disk\\Bradezo int\\DATA\\uploader");
		}

		private void Exit_Click(object sender, System.EventArgs e)
		{
			DllAccess.EndNN3Dlls();
			this._ExitProcess(false);
		}

		/// <summary>
		/// Adds one grid row per package whose Name equals the product name and whose version
		/// differs from the installed one. Rows follow the DataTable column order, so the installed
		/// version goes to "Current prog#" and the package version to "Prog# in SD".
		/// </summary>
		private void EntryProduct( ref PRODUCT product )
		{
			if(this.initTable == false)
				return;

			// Cast(Convert) byte to string type.
			string name = this.GetStringFromByte(product.ProductName);
			string nickname = this.GetStringFromByte(product.Nickname);
			string presentVer = this.GetStringFromByte(product.PresentVersion);
			// Each of the 8 bytes becomes two uppercase hex digits, giving 16 characters; for
			// example, bytes 0x01 and 0xAB start the string as "01AB".
			string uniqueID = product.UniqueID[0].ToString("X2") + product.UniqueID[1].ToString("X2") + 
				product.UniqueID[2].ToString("X2") + product.UniqueID[3].ToString("X2") + 
				product.UniqueID[4].ToString("X2") + product.UniqueID[5].ToString("X2") +
				product.UniqueID[6].ToString("X2") + product.UniqueID[7].ToString("X2");

			bool osfound = false, fpgafound = false;
			FUI_CONTENTS fui = new FUI_CONTENTS();
			int timeLeft, waitTime;
			string path;
			string argument;
			short ownItem;

			// Packages are visited in FuiList order, so for own products the first matching
			// package of each kind wins.
			for(int i = 0; i < FuiList.Count; i++){
				if(GetFui(i, ref product, ref fui)){
					// オク製品に対するFUIだった場合は、オク用設定をデータグリッドテーブルにセットする
					if(product.IsMyProduct == PRODUCT_IS.PRODUCT_IS_OWN){
						timeLeft = fui.TimeOwn;
						waitTime = fui.WaitOwn;
						path = fui.PathOwn;
						argument = fui.ArgumentOwn;
						// OptionCheck appends the product-specific option tokens to the argument
						// chosen here.
						this.OptionCheck(ref argument, false, ref product, ref fui);
						ownItem = 1;
					}else{	// DirectかWiFi-HUB接続製品時。
						// A first Unique ID byte of zero forces the direct time even when the
						// product is marked as relay.
						if(product.UniqueID[0] ==0){
							timeLeft = fui.TimeDirect;
						}else if(product.IsMyProduct == PRODUCT_IS.PRODUCT_IS_RELAY){
							timeLeft = fui.TimeRelay;
						}else{
							timeLeft = fui.TimeDirect;
						}
						waitTime = fui.WaitOther;
						path = fui.PathOther;
						argument = fui.ArgumentOther;
						this.OptionCheck(ref argument, true, ref product, ref fui);
						ownItem = 0;
					}
					// A row is added only when _CheckUpdateOrNot reports a difference, or when
					// either version string is null.
					if(this._CheckUpdateOrNot(this.GetStringFromByte(product.PresentVersion), fui.Version)){
						// Own products get at most one "OS/Application" row and one "FPGA" row,
						// and packages with any other comment are skipped; other products get a
						// row for every matching package.
						if(ownItem == 1){
							if(fui.Comment.CompareTo("OS/Application") == 0){
								if(osfound == false){
									// Values follow the DataTable column order from
									// InitializeTable. ownItem lands in the Dummy column: 1 for
									// own products, 0 otherwise.
									dataTable1.Rows.Add(new object[]{name, nickname, presentVer, uniqueID, fui.Comment, fui.Version,
																		timeLeft, waitTime, path, argument, ownItem, UPDATE_YES, RESULT_NULL});
									osfound = true;
								}
							}else if(fui.Comment.CompareTo("FPGA") == 0){
								if(fpgafound == false){
									dataTable1.Rows.Add(new object[]{name, nickname, presentVer, uniqueID, fui.Comment, fui.Version,
																		timeLeft, waitTime, path, argument, ownItem, UPDATE_YES, RESULT_NULL});
									fpgafound = true;
								}

							}
						}else{
							dataTable1.Rows.Add(new object[]{name, nickname, presentVer, uniqueID, fui.Comment, fui.Version,
																timeLeft, waitTime, path, argument, ownItem, UPDATE_YES, RESULT_NULL});
						}
					}
				}					
			}
		}

		/// <summary>
		/// Decodes the bytes up to the first zero as ASCII; for example, "ABC\0…" gives "ABC". It
		/// returns null when the first byte is zero or when decoding throws, such as for a null
		/// array.
		/// </summary>
		private string GetStringFromByte(byte[] text)
		{
			try{
				int nullIndex = this.GetByteLength(text, text.Length);
				if(nullIndex > 0){
					return System.Text.Encoding.ASCII.GetString(text, 0, nullIndex);
				}
			}catch{
				
			}
			return null;
		}
	
		/// <summary>
		/// Returns the index of the first zero byte, or max when none of the first max bytes is
		/// zero, so a 33-byte name with no terminator is decoded in full.
		/// </summary>
		private int  GetByteLength(byte[] text, int max )
		{
			for( int i = 0; i < max; i++)
			{
				if( text[i] == 0)
				{
					return i;
				}
			}
			return max;
		}

		/// <summary>
		/// Builds a DataTable whose column order fixes the order of values in EntryProduct's
		/// Rows.Add calls. It then maps each column to a grid style; width 0 hides the column but
		/// keeps it in the grid.
		/// </summary>
		private void InitializeTable()
		{
			this.dataSet1 = new DataSet();
			dataTable1 = this.dataSet1.Tables.Add("Product List");
			DataColumn dataColumnName = dataTable1.Columns.Add(str_ProductName);
			DataColumn dataColumnNickname = dataTable1.Columns.Add(str_NickName);
			DataColumn dataColumnCurrentVer = dataTable1.Columns.Add(str_CurrentProgNo);
			DataColumn dataColumnUniqueID = dataTable1.Columns.Add(str_UniqueID);
			DataColumn dataColumnItem = dataTable1.Columns.Add(str_ItemToBeUpdated);
			DataColumn dataColumnProgNoInSD = dataTable1.Columns.Add(str_ProgNoInSD);
			DataColumn dataColumnSec = dataTable1.Columns.Add(str_Sec);
			DataColumn dataColumnWait = dataTable1.Columns.Add(str_Wait);
			DataColumn dataColumnPath = dataTable1.Columns.Add(str_Path);
			DataColumn dataColumnArg = dataTable1.Columns.Add(str_Argument);
			DataColumn dataColumnDummy = dataTable1.Columns.Add(str_Dummy);
			DataColumn dataColumnUpdate = dataTable1.Columns.Add(str_Update);
			DataColumn dataColumnResult = dataTable1.Columns.Add(str_Result);

			DataGridTableStyle dataGridTableStyle = new DataGridTableStyle();
			dataGridTableStyle.MappingName = this.dataTable1.TableName;
			dataGridTableStyle.RowHeadersVisible = false;
			this.dataGrid1.AlternatingBackColor = Color.Black;
			this.dataGrid1.SelectionBackColor = Color.Black;
			this.dataGrid1.SelectionForeColor = Color.White;
			this.dataGrid1.TableStyles.Add(dataGridTableStyle);

			DataGridTextBoxColumnEx dataGridName = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridNickname = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridCurrentVer = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridUniqueID = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridItem = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridProgNoInSD = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridSec = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridWait = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridPath = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridArgument = new DataGridTextBoxColumnEx();
			DataGridTextBoxColumnEx dataGridDummy = new DataGridTextBoxColumnEx();
			DataGridImageTextBoxColumn dataGridUpDate = new DataGridImageTextBoxColumn();
			DataGridImageTextBoxColumn dataGridResult = new DataGridImageTextBoxColumn();

			dataGridName.MappingName = dataColumnName.ColumnName;
			dataGridNickname.MappingName = dataColumnNickname.ColumnName;
			dataGridCurrentVer.MappingName = dataColumnCurrentVer.ColumnName;
			dataGridUniqueID.MappingName = dataColumnUniqueID.ColumnName;
			dataGridItem.MappingName = dataColumnItem.ColumnName;
			dataGridProgNoInSD.MappingName = dataColumnProgNoInSD.ColumnName;
			dataGridSec.MappingName = dataColumnSec.ColumnName;
			dataGridWait.MappingName = dataColumnWait.ColumnName;
			dataGridPath.MappingName = dataColumnPath.ColumnName;
			dataGridArgument.MappingName = dataColumnArg.ColumnName;
			dataGridDummy.MappingName = dataColumnDummy.ColumnName;
			dataGridUpDate.MappingName = dataColumnUpdate.ColumnName;
			dataGridResult.MappingName = dataColumnResult.ColumnName;

			dataGridName.HeaderText = dataColumnName.ColumnName;
			dataGridNickname.HeaderText = dataColumnNickname.ColumnName;
			dataGridCurrentVer.HeaderText = dataColumnCurrentVer.ColumnName;
			dataGridUniqueID.HeaderText = dataColumnUniqueID.ColumnName;
			dataGridItem.HeaderText = dataColumnItem.ColumnName;
			dataGridProgNoInSD.HeaderText = dataColumnProgNoInSD.ColumnName;
			dataGridSec.HeaderText = dataColumnSec.ColumnName;
			dataGridWait.HeaderText = dataColumnWait.ColumnName;
			dataGridPath.HeaderText = dataColumnPath.ColumnName;
			dataGridArgument.HeaderText = dataColumnArg.ColumnName;
			dataGridDummy.HeaderText = dataColumnDummy.ColumnName;
			dataGridUpDate.HeaderText = dataColumnUpdate.ColumnName;
			dataGridResult.HeaderText = dataColumnResult.ColumnName;

			// A width of 0 hides the column while its value stays readable through the grid
			// indexer and is still written by _MakeAppList.
			const int displayOff = 0;

			dataGridName.Width = 110;
			dataGridNickname.Width = displayOff;
			dataGridCurrentVer.Width = 160;
			dataGridUniqueID.Width = displayOff;
			dataGridItem.Width = 110;
			dataGridProgNoInSD.Width = 160;
			dataGridSec.Width = displayOff;
			dataGridWait.Width = displayOff;
			dataGridPath.Width = displayOff;
			dataGridArgument.Width = displayOff;
			dataGridDummy.Width = displayOff;
			dataGridUpDate.Width = 44;
			dataGridResult.Width = 41;

			dataGridName.NullText = RESULT_NULL;
			dataGridNickname.NullText = RESULT_NULL;
			dataGridCurrentVer.NullText = RESULT_NULL;
			dataGridUniqueID.NullText = RESULT_NULL;
			dataGridItem.NullText = RESULT_NULL;
			dataGridProgNoInSD.NullText = RESULT_NULL;
			dataGridSec.NullText = RESULT_NULL;
			dataGridWait.NullText = RESULT_NULL;
			dataGridPath.NullText = RESULT_NULL;
			dataGridArgument.NullText = RESULT_NULL;
			dataGridDummy.NullText  = RESULT_NULL;
			dataGridUpDate.NullText = RESULT_NULL;
			dataGridResult.NullText = RESULT_NULL;

			// This order is the grid's column order: Dummy 0, Update 1, Name 2, Nickname 3, Item
			// 4, current version 5, SD version 6, Result 7, time 8, Wait 9, Path 10, Argument 11,
			// Unique ID 12. _MakeAppList writes cells in this order.
			dataGridTableStyle.GridColumnStyles.Add(dataGridDummy);
			dataGridTableStyle.GridColumnStyles.Add(dataGridUpDate);
			dataGridTableStyle.GridColumnStyles.Add(dataGridName);
			dataGridTableStyle.GridColumnStyles.Add(dataGridNickname);
			dataGridTableStyle.GridColumnStyles.Add(dataGridItem);
			dataGridTableStyle.GridColumnStyles.Add(dataGridCurrentVer);
			dataGridTableStyle.GridColumnStyles.Add(dataGridProgNoInSD);
			dataGridTableStyle.GridColumnStyles.Add(dataGridResult);
			dataGridTableStyle.GridColumnStyles.Add(dataGridSec);
			dataGridTableStyle.GridColumnStyles.Add(dataGridWait);
			dataGridTableStyle.GridColumnStyles.Add(dataGridPath);
			dataGridTableStyle.GridColumnStyles.Add(dataGridArgument);
			dataGridTableStyle.GridColumnStyles.Add(dataGridUniqueID);

			// The index fields are read from the style collection after all styles are added, so
			// they reflect the order above, for example UpdateColumn = 1 and TimeColumn = 8.
			this.dataGrid1.DataSource = this.dataSet1.Tables[this.dataTable1.TableName];
			NameColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridName);
			NickNameColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridNickname);
			ItemColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridItem);
			TimeColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridSec);
			PathColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridPath);
			ArgColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridArgument);
			UpdateColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridUpDate);
			ResultColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridResult);
			UniqueIDColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridUniqueID);
			WaitColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridWait);
			DummyColumn = dataGridTableStyle.GridColumnStyles.IndexOf(dataGridDummy);

			this.initTable = true;
		}

		/// <summary>
		/// Its Paint override only calls the base Paint, so the column draws the same way as a
		/// plain text column.
		/// </summary>
		public class DataGridImageTextBoxColumn : DataGridTextBoxColumn
		{
			protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
			{
				base.Paint (g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
			}
		}

		/// <summary>
		/// Adds no members, so it behaves exactly like DataGridTextBoxColumn.
		/// </summary>
		public class DataGridTextBoxColumnEx : DataGridTextBoxColumn
		{
		}

		/// <summary>
		/// A click on the Update column flips that row between YES and NO and recomputes the total
		/// time. Any exception, such as a click on an empty grid, is ignored.
		/// </summary>
		private void dataGrid1_Click(object sender, System.EventArgs e)
		{
			try{
				DataGridCell selectCell = this.dataGrid1.CurrentCell;
				int col = selectCell.ColumnNumber;
				if(col == this.UpdateColumn){
					int row =  this.dataGrid1.CurrentCell.RowNumber;
					if(this.dataGrid1[row, this.UpdateColumn].ToString() == UPDATE_YES){
						this.dataGrid1[row, this.UpdateColumn] = UPDATE_NO;
					}else{
						this.dataGrid1[row, this.UpdateColumn] = UPDATE_YES;
					}
					this._CheckTimeLeft();
				}
				// Moves the current cell back to the first cell after every click.
				this.dataGrid1.CurrentCell = new DataGridCell(0, 0);
			}catch{
			}
		}

		/// <summary>
		/// The order matters: the application list is written before the DLLs are ended and the
		/// exit status file is written.
		/// </summary>
		private void Start_Click(object sender, System.EventArgs e)
		{
			this.buttonControl(false);
			this._CheckTimeLeft();
			this._MakeAppList();
			DllAccess.EndNN3Dlls();
			this._ExitProcess(true);
		}


		/// <summary>
		/// Adds up the time cells of rows marked YES; cells that are not integers count as 0. The
		/// label and progress bar are set inside the loop, so with no rows they keep their previous
		/// values.
		/// </summary>
		private void _CheckTimeLeft()
		{
			int time = 0;
			
			// Calculate time required for update.
			for(int i = 0; i < this.dataGrid1.BindingContext[this.dataGrid1.DataSource].Count; i++)
			{
				if(this.dataGrid1[i, this.UpdateColumn].ToString() == UPDATE_YES)
				{
					string min = this.dataGrid1[i, this.TimeColumn].ToString();
					try{
						System.Convert.ToInt32(min);
					}catch{
						min = "0";
					}
					time += int.Parse(min);
				}
				this.TimeLeft.Text = time.ToString();
				this.progressBar1.Maximum = time;
				this.progressBar1.Value = 0;
			}
		}

		/// <summary>
		/// Reads a descriptor as up to 11 lines: name, comment, version, direct time, other wait,
		/// other command, other options, own time, own wait, own command and own options. Only the
		/// first three lines are required, each at most 32 characters; otherwise it returns false.
		/// </summary>
		private bool ReadFUI(string filePath, string dir, ref FUI_CONTENTS contents){
			StreamReader sr = new StreamReader(filePath);
			string str;
			if(sr == null){
				return false;
			}

			str = sr.ReadLine();
			if(str == null || str.Length > SIZEOF_NAME){
				sr.Close();
				return false;
			}
			contents.Name = str;
			
			str = sr.ReadLine();
			if(str == null || str.Length > SIZEOF_NAME){
				sr.Close();
				return false;
			}
			contents.Comment = str;

			str = sr.ReadLine();
			if(str != null){
				// Commas in the version become colons before the length check, so the stored
				// version never contains a comma.
				str = str.Replace(",",":");
			}
			if(str == null || str.Length > SIZEOF_SOFT_VER){
				sr.Close();
				return false;
			}
			contents.Version = str;

			str = sr.ReadLine();
			if(str != null){
				try{
					System.Convert.ToInt32(str, 10);
					contents.TimeDirect = int.Parse(str);
					// The relay time is always twice the direct time; a non-numeric line sets both
					// to 0.
					contents.TimeRelay = contents.TimeDirect * 2;
				}catch{
					contents.TimeDirect = 0;
					contents.TimeRelay = 0;
				}
			}

			str = sr.ReadLine();
			if(str != null){
				try{
					System.Convert.ToInt32(str, 10);
					contents.WaitOther = int.Parse(str);				
				}catch{
					contents.WaitOther = 0;
				}
			}

			str = sr.ReadLine();
			if(str != null){
				// Splits the command on spaces: the first token is the program path and the rest
				// are arguments. "./x" becomes dir\x and "../x" becomes dir\..\x, and relative
				// arguments are quoted. Each argument is followed by a space; for example,
				// "./t.exe ./a.bin -v" gives the path dir\t.exe and the arguments "\"dir\a.bin\"
				// -v ".
				string[] strspl = str.Split(' ');
				for(int i = 0; i < strspl.Length; i++){
					if(strspl[i].StartsWith("./") || strspl[i].StartsWith(".\\")){
						if(i == 0){
							contents.PathOther += dir + "\\" + strspl[i].Substring(2);
						}else{
							contents.ArgumentOther += '"' + dir + "\\" + strspl[i].Substring(2) + '"' + " ";
						}
					}else if(strspl[i].StartsWith("../") || strspl[i].StartsWith("..\\")){
						if(i == 0){
							contents.PathOther += dir + @"\..\" + strspl[i].Substring(3);
						}else{
							contents.ArgumentOther += '"' + dir + @"\..\" + strspl[i].Substring(3) + '"' + " ";
						}
					}else{
						if(i == 0){
							contents.PathOther += strspl[i];
						}else{
							contents.ArgumentOther += strspl[i] + " ";
						}
					}
				}
			}

			str = sr.ReadLine();
			if(str != null){
				contents.OptionOther = str;
			}

			str = sr.ReadLine();
			if(str != null){
				try{
					System.Convert.ToInt32(str, 10);
					contents.TimeOwn = int.Parse(str);
				}catch{
					contents.TimeOwn = 0;
				}
			}

			str = sr.ReadLine();
			if(str != null){
				try{
					System.Convert.ToInt32(str, 10);
					contents.WaitOwn = int.Parse(str);				
				}catch{
					contents.WaitOwn = 0;
				}
			}

			// Parses the own command line with the same token rules as the other command line.
			str = sr.ReadLine();
			if(str != null){
				string[] strspl = str.Split(' ');
				for(int i = 0; i < strspl.Length; i++){
					if(strspl[i].StartsWith("./") || strspl[i].StartsWith(".\\")){
						if(i == 0){
							contents.PathOwn += dir + "\\" + strspl[i].Substring(2);
						}else{
							contents.ArgumentOwn += '"' + dir + "\\" + strspl[i].Substring(2) + '"' + " ";
						}
					}else if(strspl[i].StartsWith("../") || strspl[i].StartsWith("..\\")){
						if(i == 0){
							contents.PathOwn += dir + @"\..\" + strspl[i].Substring(3);
						}else{
							contents.ArgumentOwn += '"' + dir + "\\..\\" + strspl[i].Substring(3) + '"' + " ";
						}
					}else{
						if(i == 0){
							contents.PathOwn += strspl[i];
						}else{
							contents.ArgumentOwn += strspl[i] + " ";
						}
					}
				}
			}

			str = sr.ReadLine();
			if(str != null){
				contents.OptionOwn = str;
			}

			sr.Close();
			return true;
		}

		/// <summary>
		/// Appends one token per option word, each followed by a space: "-I" or "-D" joined to the
		/// product IP in dotted decimal, or "-N" joined to the 16-digit hex Unique ID. Any other
		/// word adds only the space. A null option makes ToString throw, and the argument is then
		/// left unchanged.
		/// </summary>
		private void OptionCheck(ref string arg, bool other, ref PRODUCT product, ref FUI_CONTENTS fui){
			string option;
			string ipaddress;
			string[] opt;
			
			try{
				if(other){
					option = fui.OptionOther.ToString();
				}else{
					option = fui.OptionOwn.ToString();
				}				
			}catch{	// no option-
				return;
			}
			ipaddress = product.IpAddress[0].ToString() + "." + product.IpAddress[1].ToString() + "." + 
			product.IpAddress[2].ToString() + "." + product.IpAddress[3].ToString();

			opt = option.Split(' ');
			foreach(string item in opt){
				if(item.Equals("-I")){
					arg += "-I" + ipaddress;
				}else if(item.Equals("-D")){
					arg += "-D" + ipaddress;
				}else if(item.Equals("-N")){
					arg += "-N";
					for(int i = 0; i < 8; i++){
						arg += product.UniqueID[i].ToString("X2");
					}
				}
				arg += " ";			
			}
			return;
		}

		/// <summary>
		/// Always overwrites fui with the entry at index, even when the names differ and it returns
		/// false.
		/// </summary>
		private bool GetFui(int index, ref PRODUCT product, ref FUI_CONTENTS fui){
			fui = (FUI_CONTENTS)FuiList[index];
			if(fui.Name.Equals(this.GetStringFromByte(product.ProductName))){
				return true;
			}
			return false;
		}


		/// <summary>
		/// Collects every "*ce.fui" file in dir, then recurses into the subdirectories in sorted
		/// order. Files in a directory therefore come before those in its subdirectories, and
		/// descriptors that fail ReadFUI are skipped.
		/// </summary>
		private void GetFUIs(string dir){
			string[] files = Directory.GetFiles(dir, "*ce.fui");
			foreach(string filenamefile in files){
				FUI_CONTENTS fc = new FUI_CONTENTS();
				if(this.ReadFUI(filenamefile, dir, ref fc)){
					FuiList.Add(fc);	
				}
			}

			{	/// サブディレクトリ取得
				int i = 0;
				string[] dirs = Directory.GetDirectories(dir);
				foreach(string dirnamefile in dirs){
					i++;
				}
				{	/// ソートしてから探しに行く
					int j;
					string[] sortdirs = new string[i];
					i=0;
					foreach(string dirnamefile in dirs){
						sortdirs[i++] = dirnamefile;
					}
					Array.Sort(sortdirs);
					for(j=0;j<i;j++)
						GetFUIs(sortdirs[j]);
				}
			}
		}

		/// <summary>
		/// Repeats the startup scan on a cleared table and package list; since the progress form
		/// was already created, StartInitializeWindow only hides this window.
		/// </summary>
		private void Scan_Click(object sender, System.EventArgs e)
		{
			this.buttonControl( false );
			this.Visible = false;
			this.dataTable1.Clear();
			this.FuiList.Clear();
			this.StartInitializeWindow();
			this._OutputProductInfo();
			// リストに書き込む
			this._EntryProductToList();
			this.EndInitializeWindow();			
			this.Visible = true;
			this.buttonControl( true );
		}

		/// <summary>
		/// Each record is written as raw arrays with no length prefix, so every array must have
		/// exactly the byte count that _EntryProductToList reads back.
		/// </summary>
		private void _OutputProductInfo(){
			BinaryWriter bw;
			DllAccess.PRODUCT product;
			int i;

			// Product info is requested three times, with a 3-second pause after each request, so
			// a scan waits about 9 seconds before the count is read.
			DllAccess.RequestProductInfo();
			Thread.Sleep(3000);
			DllAccess.RequestProductInfo();
			Thread.Sleep(3000);
			DllAccess.RequestProductInfo();
			Thread.Sleep(3000);

			bw = new BinaryWriter(new FileStream(this.plistpath, FileMode.Create));
			for(i = 0; i < DllAccess.GetNumOfProduct(); i++)
			{
				product = new DllAccess.PRODUCT();
				DllAccess.GetProduct( i, ref product );
				bw.Write(product.UniqueID);
				bw.Write(product.ProductName);
				bw.Write(product.Nickname);
				bw.Write(product.PresentVersion);
				bw.Write((byte)product.IsMyProduct);
				bw.Write(product.IpAddress);
			}
			bw.Close();
		}

		/// <summary>
		/// Returns true when the installed version nowVer does not match the pattern newVer, in
		/// which '*' matches characters up to the character that follows it. For example, "1.*3"
		/// against "1.23": '1' and '.' match, '*' skips to the '3' at index 3, '3' matches, and j
		/// ends at the length 4, so the result is false.
		/// </summary>
		bool _CheckUpdateOrNot(string nowVer, string newVer){
			if(nowVer == null || newVer == null){
				return true;
			}
			bool result = false;
			byte[] nowVerBinary = System.Text.Encoding.ASCII.GetBytes(nowVer);
			byte[] newVerBinary = System.Text.Encoding.ASCII.GetBytes(newVer);
			byte[] newVerBinaryZ = new byte[newVerBinary.Length];
			bool signstart = false;
			int k = 0;
			// Collapses each run of consecutive '*' into one; the unused tail of newVerBinaryZ
			// stays zero, and k2 later stops at that zero.
			for(int i = 0;i < newVer.Length; i++){
				if(!(signstart && newVerBinary[i] == (byte)'*')){	// 始まりかつ、アスタリスクならだめ
					newVerBinaryZ[k++] = newVerBinary[i];
				}
				signstart = newVerBinary[i] == (byte)'*';
			}
			int j = 0;
			byte spchr = 0;
			signstart =false;
			int k2 = 0;
			for(int i=0;i<newVerBinaryZ.Length;i++){
				if(newVerBinaryZ[i]==0)
					break;
				k2++;
			}
			for(int i = 0; i< k2; i++){
				if(newVerBinaryZ[i] == (byte)'*'){
					signstart = true;
					if(i+1 < k2){
						spchr = newVerBinaryZ[i+1];
					}else{
						spchr = 0;
					}
				}
				if(signstart){
					try{
						while(nowVerBinary[++j] != spchr);		// アスタの次の文字が見つかるまでループ
						signstart = false;
					}catch{}
				}else{
					try{
						if(nowVerBinary[j] != newVerBinaryZ[i]){
							result = true;
							break;
						}else{
							j++;
						}
					}catch{
						result = true;
						break;
					}
				}
			}
			// Any characters of nowVer left unmatched also count as a difference.
			if(j != nowVerBinary.Length){
				result = true;
			}
			return result;
	
		}

		/// <summary>
		/// Writes the int 0 for Start or 0xFF for Exit; BinaryWriter.Write(int) stores it as 4
		/// little-endian bytes before the application exits.
		/// </summary>
		private void _ExitProcess(bool exitcode){
			FileStream fs;
			fs = new FileStream(@"\Hard Disk\Bradezo int\DATA\uploader\IsLaunch.bin", FileMode.Create);
			BinaryWriter bw = new BinaryWriter(fs);
			if(exitcode){
				bw.Write(0x00);
			}else{
				bw.Write(0xFF);
			}
			bw.Close();
			Application.Exit();
		}

		/// <summary>
		/// Writes the row count followed by 13 lines per row, one for each grid column in display
		/// order, overwriting any earlier file. Exceptions are swallowed, so a failed write leaves
		/// a partial file or none.
		/// </summary>
		private void _MakeAppList(){
			string path = "\\Hard Disk\\Bradezo int\\DATA\\uploader\\applist.txt";
			// When the file is absent, an empty one is created first.
			if( ! System.IO.File.Exists(path) )
			{
				System.IO.File.Delete(path);
				using( System.IO.FileStream fs = System.IO.File.Create(path) )
				{
					if(fs!=null)
					{
						fs.Close();
					}
				}
			}
			try{
				using( System.IO.StreamWriter sw = new System.IO.StreamWriter(path,false) ){
					int rowCount =  this.dataGrid1.BindingContext[this.dataGrid1.DataSource].Count;
					sw.WriteLine(rowCount.ToString());
					for(int i = 0; i < rowCount; i++){
						for(int j = 0; j < 13; j++){
							sw.WriteLine(this.dataGrid1[i, j].ToString());
						}
					}
				}
			}catch{
			}			
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			VersionForm vf = new VersionForm();
			vf.ShowDialog();
		}
	}
}
