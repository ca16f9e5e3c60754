/*
 * Runs a list of update programs one after another and shows their progress in a grid. The
 * constructor reads a fixed parameter file into a DataTable, keeping only records marked YES,
 * deletes that file, and sums the rows' estimated seconds into the time-left label and progress
 * bar. A worker thread then starts each row's program, waits for it to exit, and posts the row
 * index and pass flag through shared fields guarded by the UpdateFixed handshake. A UI timer
 * writes OK or NG into the grid and moves the counters on. Once the worker sets _AllTestFixed, the
 * timer shows a panel whose button starts the shutdown program.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Data;

using System.IO;


namespace IUploader_MFD
{
    /// <summary>
    /// Table cells are read by the worker and written by the timer, both through dataGrid1's
    /// indexer while holding the lock on dataTable1.
    /// </summary>
    public class Main : System.Windows.Forms.Form
    {
        #region 定数
        // Update judgment or result constant
        private const string UPDATE_YES = "YES";
        private const string UPDATE_NO = "NO";
        /// <summary>
        /// The timer writes OK or NG into the Result column for each finished row; OK also labels
        /// the shutdown button.
        /// </summary>
        private const string RESULT_OK = "OK";
        private const string RESULT_NG = "NG";
        /// <summary>
        /// Used as every grid column's NullText, so DBNull cells show as blank.
        /// </summary>
        private const string RESULT_NULL = "";

        // String constants to be used for Table's Column name
        private const string str_ProductName = "Product name";
        /// <summary>
        /// Each name serves as both a DataTable column name and the matching grid header text.
        /// </summary>
        private const string str_NickName = "Nickname";
        private const string str_CurrentProgNo = "Current prog#";
        private const string str_UniqueID = "Unique ID";
        private const string str_ItemToBeUpdated = "Update item";
        private const string str_ProgNoInSD = "Prog# in SD";
        /// <summary>
        /// [sec] holds an item's estimated seconds, summed into the time-left total; Wait holds
        /// extra seconds the worker pauses after the item unless it is the last row.
        /// </summary>
        private const string str_Sec = "[sec]";
        private const string str_Path = "Path";
        private const string str_Argument = "Argument";
        private const string str_Update = "Update";
        private const string str_Result = "Result";
        private const string str_Wait = "Wait";

        //External Process name
        protected const string fec_process_nn3shell = "NN3Shell.exe";
        #endregion

        #region Class variable declaration
        /// <summary>
        /// Runs _ExecuteExtProcess; it is a foreground thread, so the process stays alive until the
        /// list is done.
        /// </summary>
        private System.Threading.Thread launcherThread;

        /// <summary>
        /// Set by the worker after the last program and the closing library call; the timer polls
        /// it to show the shutdown panel.
        /// </summary>
        private bool _AllTestFixed;

        //External Process execution management
        private bool _testFixed;

        // Table Update management
        private int UpdateRowIndex;     // Updated row
        /// <summary>
        /// True when the program's exit code was 0.
        /// </summary>
        private bool UpdateResult;      // Test result
        /// <summary>
        /// Handshake flag: the worker sets it after storing UpdateRowIndex and UpdateResult, the
        /// timer clears it after showing them, and the worker spins until it is clear before
        /// starting the next program.
        /// </summary>
        private volatile bool UpdateFixed;       // Update Fixed

        //External Process invoke
        private System.Diagnostics.Process extProcess;

        /// <summary>
        /// Set by the worker from the Path and Argument cells right before each run and read by
        /// ProcessWorker.
        /// </summary>
        private string _program;                //External program(with path)
        private string _argument;               //External program arguments
        /// <summary>
        /// Reset to -1 before each run and overwritten only when the program exits, so a failed
        /// start counts as NG.
        /// </summary>
        private int _exitcode;                  //Exit code
        #endregion

        #region Windows フォーム デザイナ管理のフィールド
        /// <summary>
        /// Created in InitializeTable; dataTable1 also serves as the lock object that pairs worker
        /// reads with timer writes.
        /// </summary>
        private System.Data.DataSet dataSet1;
        private System.Data.DataTable dataTable1;

        // Column number of Table Data
        private int NameColumn;
        /// <summary>
        /// These hold positions in the grid's column-style order set by InitializeTable, which
        /// differs from the DataTable column order; for example UpdateColumn is 0 and ResultColumn
        /// is 6.
        /// </summary>
        private int NickNameColumn;
        private int ItemColumn;
        private int TimeColumn;
        private int PathColumn;
        private int ArgColumn;
        private int UpdateColumn;
        private int ResultColumn;
        private int UniqueIDColumn;
        private int WaitColumn;

        // Counter for the blinking message
        private int BlinkCounter;

        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the remaining seconds as text; the timer parses it back each time a row finishes.
        /// </summary>
        private System.Windows.Forms.Label TimeLeft;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;
		/// <summary>
		/// Bound to dataTable1; zero-width columns stay readable through its indexer.
		/// </summary>
		private System.Windows.Forms.DataGrid dataGrid1;
		/// <summary>
		/// Polls the worker's flags on the UI thread; its Interval is not set in
		/// InitializeComponent, so it keeps the Timer default.
		/// </summary>
		private System.Windows.Forms.Timer watchTest;
        private System.Windows.Forms.Label EndMessage;
        /// <summary>
        /// Hidden until all programs have run; it holds the shutdown button.
        /// </summary>
        private System.Windows.Forms.Panel pnlReboot;
        private System.Windows.Forms.Button btnReboot;
        private System.Windows.Forms.Label rebootMes;
        #endregion
        #region 初期化
		/// <summary>
		/// The order matters: the table and its column indices must exist before rows load, rows
		/// must load before the worker reads them, and the timer starts last.
		/// </summary>
		public Main()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			InitializeGUI();
			_EntryProductToList();	//Entry Table about products
			_StartLauncher();		//Launcher Start
			watchTest.Enabled = true;	//Start watching test
		}
        #endregion
        #region Initialize Screen
        /// <summary>
        /// Builds the table before anything reads column indices; the shutdown panel stays hidden
        /// until the timer shows it.
        /// </summary>
        private void InitializeGUI()
        {
            InitializeTable();
            this.pnlReboot.Visible = false;
        }
        #endregion
        #region Processing under Main thread
        #region Table Data Entry to DataGrid
        /// <summary>
        /// Loads the parameter file into dataTable1, deletes the file, then computes the time-left
        /// total.
        /// </summary>
        private void _EntryProductToList()
        {
			string filepath = "\\Hard Disk\\Bradezo int\\DATA\\uploader\\applist.txt";		//Parameter file for test
			
			int count;

            // If the file is absent, File.OpenRead throws and the exception leaves the
            // constructor.
            using (StreamReader file = new StreamReader(File.OpenRead(filepath)))
            {
                // Only EndOfStreamException is caught here; a non-numeric count or first record
                // line throws FormatException out of the method.
                try
                {
                    // Get the number of items to be affected
                    count = int.Parse(file.ReadLine() ?? throw new EndOfStreamException());

                    // Each record is 13 lines in this fixed order. The first is parsed as a short
                    // and discarded, but it must still be a number. A list that ends before its
                    // count or inside a record keeps only the whole records before that.
                    for (int index = 0; index < count; index++)
                    {
                        short dummy = short.Parse(file.ReadLine() ?? throw new EndOfStreamException());
                        string update = file.ReadLine();
                        string pName = file.ReadLine();
                        string nickName = file.ReadLine();
                        string item = file.ReadLine();
                        string currentProgNo = file.ReadLine();
                        string progNoInSD = file.ReadLine();
                        string result = file.ReadLine();
                        string time = file.ReadLine();
                        string wait = file.ReadLine();
                        string path = file.ReadLine();
                        string argument = file.ReadLine();
                        // Checking only this last line is enough, since once the stream ends every
                        // further ReadLine returns null.
                        string uniqueID = file.ReadLine() ?? throw new EndOfStreamException();

                        // The comparison is case-sensitive; any value other than YES drops the
                        // record, so every stored row is marked YES.
                        if (update.Equals(UPDATE_YES))
                        {
                            // The array follows the DataTable's column creation order, not the
                            // grid's display order, so time lands in [sec] and the file's result
                            // value pre-fills Result.
                            dataTable1.Rows.Add(new object[] { pName, nickName, currentProgNo, uniqueID, item, progNoInSD, time, wait, path, argument, update, result });
                        }
                    }
                }
                catch (EndOfStreamException) { };
            }
            
            if (File.Exists(filepath)) 
            {
                // Deleting the list means the next start finds no file unless a new one is
                // written.
                File.Delete(filepath);            //Erase the parameter file for test

            }
            // Runs after loading so the totals cover every stored row.
            _CheckTimeLeft();
        }
        #endregion
        #region Launcher Initialization
        private void _StartLauncher()
        {
            // Blocks the constructor for one second before the worker starts.
            System.Threading.Thread.Sleep(1000);	// Wait 1 second
            // Cleared before the thread starts so the timer never sees a leftover true.
            _AllTestFixed = false;					// The end of all tests is UnConfirmed.
            launcherThread = new System.Threading.Thread(new ThreadStart(_ExecuteExtProcess)); //Thread generation
            launcherThread.Start();								// Start thread
        }
        #endregion
        #region Launcher extProcess invoke
        /// <summary>
        /// Runs on the worker thread, processing rows in table order one program at a time.
        /// </summary>
        private void _ExecuteExtProcess()
        {
            //Invoke execution file in the order from the table of updated items
            for (int i = 0; i < dataTable1.Rows.Count; i++)
            {
                // Every stored row is YES, so this check passes for all rows.
                if (_Cell(i, UpdateColumn).Equals(UPDATE_YES))
                {
                    // Wait until the previous result has been shown
                    while (UpdateFixed) { };

                    // _program and _argument are fields because ProcessWorker reads them rather
                    // than taking parameters.
                    _program = _Cell(i, PathColumn);		//External program name
                    _argument = _Cell(i, ArgColumn);		//External program arguments

                    // StartExtProcess runs the program synchronously on this thread and sets
                    // _testFixed in a finally block, so the wait loop below ends as soon as the
                    // call returns.
                    StartExtProcess();									//External execution
                    
                    // Wait until target process termination
                    while (!_testFixed) { Thread.Sleep(100); };			// Wait for completion in the shortest interval of 100msec.

                    // The updated information
                    this.UpdateRowIndex = i;							// Updated item
                    // Exit code 0 gives OK; any other code, including the -1 left by a failed
                    // start, gives NG.
                    this.UpdateResult = _exitcode == 0;	// Result of the update
                    // Set last so the timer never sees the flag before the row index and result
                    // are stored.
                    this.UpdateFixed = true;							// Setting that is completed to update once

                    // The extra confirmation time
                    if (i < dataTable1.Rows.Count - 1)
                    {
                        // The pause is skipped after the last table row; for other rows it is one
                        // second plus the row's Wait value.
                        System.Threading.Thread.Sleep(1000);					// Processing wait for a moment
                        int extratime;
                        try
                        {
                            // For example, Wait "5" gives 5000 ms; an empty or non-numeric value
                            // throws and falls to 0.
                            extratime = int.Parse(_Cell(i, WaitColumn)) * 1000;
                        }
                        catch
                        {
                            extratime = 0;
                        }

                        if (extratime != 0)
                        {
                            System.Threading.Thread.Sleep(extratime);
                        }
                    }
                }
            }

            // Before end of processing, termination preparing (unload NN3 library)
            try
            {
                System.Threading.Thread.Sleep(1000);					// Processing wait for a moment
                // Any exception from this call is ignored so _AllTestFixed is still set.
                DllController.DllAccess.InitializeNN3Dll();
            }
            catch { };

            // The timer reads this on its next tick and switches to the shutdown panel.
            _AllTestFixed = true;									// Setting that appears in all tests is complete
        }

        //------------------------
        private void StartExtProcess()
        {
            // Cleared before each run; ProcessWorker sets it back in its finally block.
            _testFixed = false;
            _exitcode = -1;	//Specify the exit code to not be set as default state
            ProcessWorker();
        }

        /// <summary>
        /// Reads a cell for the worker, under the lock that the timer holds while it writes a result.
        /// </summary>
        private string _Cell(int row, int column)
        {
            // The column index is a column-style position, so the indexer reads through the table
            // style's display order.
            lock (dataTable1) return dataGrid1[row, column].ToString();
        }

        /// <summary>
        /// Blocks the calling worker thread until the program exits; any failure to start or wait
        /// lands in the catch.
        /// </summary>
        private void ProcessWorker()
        {
            try
            {
                extProcess = new System.Diagnostics.Process();
                extProcess.StartInfo.FileName = _program;
                extProcess.StartInfo.Arguments = _argument;
                extProcess.Start();
                extProcess.WaitForExit();
                // ExitCode is read before Close, which releases the process information it comes
                // from.
                _exitcode = extProcess.ExitCode;
                extProcess.Close();
                extProcess.Dispose();
            }
            catch
            {
                // The error form is shown modally from the worker thread and closes itself after
                // its countdown, after which the worker continues with _exitcode still -1.
                FuiError frm = new FuiError();
                frm.ShowDialog();
            }
            finally
            {
                // Set whether the run succeeded or failed, which ends the worker's wait loop.
                _testFixed = true;
            }
        }
        #endregion
        #region Data Table Initialize
        /// <summary>
        /// Must run before rows are added and before any column index is used; the column creation
        /// order below fixes the array order used in _EntryProductToList.
        /// </summary>
        private void InitializeTable()
        {
            this.dataSet1 = new System.Data.DataSet();

            // Make a Table
            dataTable1 = this.dataSet1.Tables.Add("Product List");

            // Create column
            DataColumn pNameCol = dataTable1.Columns.Add(str_ProductName);
            DataColumn nickCol = dataTable1.Columns.Add(str_NickName);
            DataColumn currentProgNoCol = dataTable1.Columns.Add(str_CurrentProgNo);
            DataColumn uniqueIDCol = dataTable1.Columns.Add(str_UniqueID);
            DataColumn itemCol = dataTable1.Columns.Add(str_ItemToBeUpdated);
            DataColumn progNoInSDCol = dataTable1.Columns.Add(str_ProgNoInSD);
            DataColumn timeSecCol = this.dataTable1.Columns.Add(str_Sec);
            DataColumn waitCol = this.dataTable1.Columns.Add(str_Wait);
            DataColumn pathCol = dataTable1.Columns.Add(str_Path);
            DataColumn argCol = dataTable1.Columns.Add(str_Argument);
            DataColumn updateCol = dataTable1.Columns.Add(str_Update);
	        DataColumn resultCol = dataTable1.Columns.Add(str_Result);

            // Create the TableStyle Pattern to be applied to the table defined from now on
            DataGridTableStyle dataGridTableStyle = new DataGridTableStyle();
            // The style applies to the table whose name matches this MappingName.
            dataGridTableStyle.MappingName = dataTable1.TableName;
            dataGridTableStyle.RowHeadersVisible = false;
            dataGrid1.AlternatingBackColor = Color.Black;

            //Highlight color of the selected cell in the table
            dataGrid1.SelectionBackColor = Color.Black;
            dataGrid1.SelectionForeColor = Color.White;

            this.dataGrid1.TableStyles.Add(dataGridTableStyle);

            //TableStyle and table, and column generation
            DataGridTextBoxColumnEx pNameGridCol = new DataGridTextBoxColumnEx();
            DataGridTextBoxColumnEx nickGridCol = new DataGridTextBoxColumnEx();
            DataGridTextBoxColumnEx currentProgNoGridCol = new DataGridTextBoxColumnEx();
            DataGridTextBoxColumnEx uniqueIDGridCol = new DataGridTextBoxColumnEx();
            DataGridTextBoxColumnEx itemGridCol = new DataGridTextBoxColumnEx();
            DataGridTextBoxColumnEx progNoInSDGridCol = new DataGridTextBoxColumnEx();
            DataGridTextBoxColumnEx timeSecGridCol = new DataGridTextBoxColumnEx();
            DataGridTextBoxColumnEx waitGridCol = new DataGridTextBoxColumnEx();
            DataGridTextBoxColumnEx pathGridCol = new DataGridTextBoxColumnEx();
            DataGridTextBoxColumnEx argGridCol = new DataGridTextBoxColumnEx();
            // Update and Result use the image column type, whose Paint only calls the base
            // drawing.
            DataGridImageTextBoxColumn updateGridCol = new DataGridImageTextBoxColumn();
            DataGridImageTextBoxColumn resultGridCol = new DataGridImageTextBoxColumn();
            
            // DataSetName specified to DataGridTableStyle
            pNameGridCol.MappingName = pNameCol.ColumnName;
            nickGridCol.MappingName = nickCol.ColumnName;
            currentProgNoGridCol.MappingName = currentProgNoCol.ColumnName;
            uniqueIDGridCol.MappingName = uniqueIDCol.ColumnName;
            itemGridCol.MappingName = itemCol.ColumnName;
            progNoInSDGridCol.MappingName = progNoInSDCol.ColumnName;
            timeSecGridCol.MappingName = timeSecCol.ColumnName;
            waitGridCol.MappingName = waitCol.ColumnName;
            pathGridCol.MappingName = pathCol.ColumnName;
            argGridCol.MappingName = argCol.ColumnName;
            updateGridCol.MappingName = updateCol.ColumnName;
			resultGridCol.MappingName = resultCol.ColumnName;

            //Display header text of each DataGrids
            pNameGridCol.HeaderText = pNameCol.ColumnName;
            nickGridCol.HeaderText = nickCol.ColumnName;
            currentProgNoGridCol.HeaderText = currentProgNoCol.ColumnName;
            uniqueIDGridCol.HeaderText = uniqueIDCol.ColumnName;
            itemGridCol.HeaderText = itemCol.ColumnName;
            progNoInSDGridCol.HeaderText = progNoInSDCol.ColumnName;
            timeSecGridCol.HeaderText = timeSecCol.ColumnName;
            waitGridCol.HeaderText = waitCol.ColumnName;
            pathGridCol.HeaderText = pathCol.ColumnName;
            argGridCol.HeaderText = argCol.ColumnName;
            updateGridCol.HeaderText = updateCol.ColumnName;
			resultGridCol.HeaderText = resultCol.ColumnName;

            //The width of each DataGrids
            int zeroLength = 0;
            // A width of zero hides Nickname, Unique ID, [sec], Wait, Path and Argument on screen,
            // while the worker and timer still read them by index.
            pNameGridCol.Width = 110;
            nickGridCol.Width = zeroLength;
            currentProgNoGridCol.Width = 160;
            uniqueIDGridCol.Width = zeroLength;
            itemGridCol.Width = 110;
            progNoInSDGridCol.Width = 160;
            timeSecGridCol.Width = zeroLength;
            waitGridCol.Width = zeroLength; 
            pathGridCol.Width = zeroLength;
            argGridCol.Width = zeroLength;
            updateGridCol.Width = 45;
            resultGridCol.Width = 41;

            // The character string when Null is displayed using the DataGrid.
            pNameGridCol.NullText = RESULT_NULL;
            nickGridCol.NullText = RESULT_NULL;
            currentProgNoGridCol.NullText = RESULT_NULL;
            uniqueIDGridCol.NullText = RESULT_NULL;
            itemGridCol.NullText = RESULT_NULL;
            progNoInSDGridCol.NullText = RESULT_NULL;
            timeSecGridCol.NullText = RESULT_NULL;
            waitGridCol.NullText = RESULT_NULL;
            pathGridCol.NullText = RESULT_NULL;
            argGridCol.NullText = RESULT_NULL;
            updateGridCol.NullText = RESULT_NULL;
			resultGridCol.NullText = RESULT_NULL;

            //Add each DataGrid to the TableStyle
            dataGridTableStyle.GridColumnStyles.Add(updateGridCol);
            dataGridTableStyle.GridColumnStyles.Add(pNameGridCol);
            dataGridTableStyle.GridColumnStyles.Add(nickGridCol);
            dataGridTableStyle.GridColumnStyles.Add(itemGridCol);
            dataGridTableStyle.GridColumnStyles.Add(currentProgNoGridCol);
            dataGridTableStyle.GridColumnStyles.Add(progNoInSDGridCol);
            dataGridTableStyle.GridColumnStyles.Add(resultGridCol);
            dataGridTableStyle.GridColumnStyles.Add(timeSecGridCol);
            dataGridTableStyle.GridColumnStyles.Add(waitGridCol);
            dataGridTableStyle.GridColumnStyles.Add(pathGridCol);
            dataGridTableStyle.GridColumnStyles.Add(argGridCol);
            dataGridTableStyle.GridColumnStyles.Add(uniqueIDGridCol);

            // Binding to the named table lets the style mapped to that name take effect.
            dataGrid1.DataSource = this.dataSet1.Tables[dataTable1.TableName];

            // IndexOf returns each style's position in the list above, the numbers every cell
            // access uses.
            NameColumn = dataGridTableStyle.GridColumnStyles.IndexOf(pNameGridCol);
            NickNameColumn = dataGridTableStyle.GridColumnStyles.IndexOf(nickGridCol);
            ItemColumn = dataGridTableStyle.GridColumnStyles.IndexOf(itemGridCol);
            // TimeColumn is the [sec] column.
            TimeColumn = dataGridTableStyle.GridColumnStyles.IndexOf(timeSecGridCol);
            PathColumn = dataGridTableStyle.GridColumnStyles.IndexOf(pathGridCol);
            ArgColumn = dataGridTableStyle.GridColumnStyles.IndexOf(argGridCol);
            UpdateColumn = dataGridTableStyle.GridColumnStyles.IndexOf(updateGridCol);
            ResultColumn = dataGridTableStyle.GridColumnStyles.IndexOf(resultGridCol);
            UniqueIDColumn = dataGridTableStyle.GridColumnStyles.IndexOf(uniqueIDGridCol);
            WaitColumn = dataGridTableStyle.GridColumnStyles.IndexOf(waitGridCol);
        }
        #endregion
        #region Calculating the time required for update
        /// <summary>
        /// Sums the [sec] values of YES rows into the time-left label and sets the progress bar's
        /// range to that sum.
        /// </summary>
        private void _CheckTimeLeft()
        {
            int totaltimeleft = 0;
            // The count comes from the grid's binding manager, that is, the rows of the bound
            // table.
            for (int index = 0; index < dataGrid1.BindingContext[dataGrid1.DataSource].Count; index++)
            {
                //Only rows checked for update
                if (dataGrid1[index, UpdateColumn].ToString() == UPDATE_YES)
                {
                    string time = dataGrid1[index, TimeColumn].ToString();		// Determine estimated time
                    // Check the format, if it is not numeric, it will be set to "0".
                    try
                    {
                        Convert.ToInt32(time);		// Only numbers pass Convert.ToInt32
                    }
                    catch 
                    {
                        // A non-numeric time counts as zero, so it adds nothing here and is also
                        // skipped when the timer subtracts it.
                        time = "0";
                    }
                    // For example, times 30, abc and 45 give 75.
                    totaltimeleft += int.Parse(time); //Add
                }

                //Time allowance of the display in the GUI.
                TimeLeft.Text = totaltimeleft.ToString();

                //The progress bar to be displayed in the GUI.
                progressBar1.Maximum = totaltimeleft;
                // The label and bar are set inside the loop, so with no rows they keep their
                // designer values, such as TimeLeft "0".
                progressBar1.Value = 0;
            }
        }
        #endregion

        #region Timer tick
        /// <summary>
        /// Runs on the UI thread: blinks the status message, applies at most one finished row per
        /// tick, and switches to the shutdown panel once the worker is done.
        /// </summary>
        private void watchTest_Tick(object sender, System.EventArgs e)
        {
            // Message switching process
            if (++BlinkCounter > (500 / watchTest.Interval))
            {
                // The limit is 500 / Interval; with a 100 ms interval that is 5, so the message
                // flips every sixth tick, about 0.6 s.
                EndMessage.Visible = !EndMessage.Visible;
                BlinkCounter = 0;
            }

            // Table is updated if there is updated
            if (UpdateFixed)
            {
                // The worker keeps UpdateRowIndex and UpdateResult unchanged until this block
                // clears UpdateFixed, so the pair read here belongs to one finished row.
                EndMessage.Text = "Now preparing....................................";

                // Update table values
                lock (dataTable1) dataGrid1[UpdateRowIndex, ResultColumn] = UpdateResult ? RESULT_OK : RESULT_NG;
                // Invalidate repaints the grid so the new OK or NG shows.
                dataGrid1.Invalidate();

                int leftTime;
                int updateTime;

                try
                {
                    // Estimated time remaining after being the update to calculate the number of further subtract the confirmed time
                    Convert.ToInt32(TimeLeft.Text);
                    // With TimeLeft 75 and the row's [sec] 30, the label becomes 45 and the bar
                    // moves 30 of its 75; a non-numeric value on either side skips both changes.
                    leftTime = int.Parse(TimeLeft.Text);
                    Convert.ToInt32(dataGrid1[UpdateRowIndex, TimeColumn].ToString());
                    updateTime = int.Parse(dataGrid1[UpdateRowIndex, TimeColumn].ToString());
                    leftTime -= updateTime;

                    // Progress since the updated check the confirmed time further
                    progressBar1.Value += updateTime;

                    // Residual time display
                    TimeLeft.Text = leftTime.ToString();
                }
                catch { };// If numbers are not specified, ignore

                // Clear the flag for the next update
                UpdateFixed = false;
            }
            else
            {
                // Shown while no finished result is waiting.
                EndMessage.Text = "Now updating....................................";
            }

            // Check whether all updates are finished
            if (_AllTestFixed)
            {
                // In the same tick a pending result is handled first, then the progress widgets
                // give way to the shutdown panel.
                TimeLeft.Visible = false;
                progressBar1.Visible = false;
                label1.Visible = false;
                label2.Visible = false;
                EndMessage.Visible = false;
                pnlReboot.Visible = true;

                //Watching end
                watchTest.Enabled = false;
            }
        }
        #endregion
        /// <summary>
        /// Does nothing until the timer has been disabled, which happens only when all programs
        /// have run.
        /// </summary>
        private void btnReboot_Click(object sender, System.EventArgs e)
        {
            if (!watchTest.Enabled)
            {
                this.rebootMes.Text = "Now shutting down....................................";
                DllController.DllAccess.SleepSystem();
                Thread.Sleep(100);
                System.Diagnostics.Process rebootProcess = new System.Diagnostics.Process();
                rebootProcess.StartInfo.FileName = "\\Windows\\Shutdown_MFD.exe";
                rebootProcess.StartInfo.Arguments = "";
                rebootProcess.Start();
                // Waits for the shutdown program on the UI thread, so the form does not respond
                // until it exits.
                rebootProcess.WaitForExit();
            }
        }
        
        #endregion

        #region Windows フォーム デザイナで生成されたコード 
        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// Disposes designer components only on an explicit dispose, not from the finalizer.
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
            this.TimeLeft = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.watchTest = new System.Windows.Forms.Timer();
            this.EndMessage = new System.Windows.Forms.Label();
            this.pnlReboot = new System.Windows.Forms.Panel();
            this.btnReboot = new System.Windows.Forms.Button();
            this.rebootMes = new System.Windows.Forms.Label();
            this.pnlReboot.SuspendLayout();
            this.SuspendLayout();
            // 
            // TimeLeft
            // 
            this.TimeLeft.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.TimeLeft.ForeColor = System.Drawing.Color.White;
            this.TimeLeft.Location = new System.Drawing.Point(555, 408);
            this.TimeLeft.Name = "TimeLeft";
            this.TimeLeft.Size = new System.Drawing.Size(40, 20);
            this.TimeLeft.Text = "0";
            this.TimeLeft.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(597, 408);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 20);
            this.label2.Text = "[min]";
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(476, 408);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 20);
            this.label1.Text = "Time left :";
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.progressBar1.Location = new System.Drawing.Point(3, 431);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(634, 20);
            // 
            // dataGrid1
            // 
            this.dataGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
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
            this.dataGrid1.TabIndex = 16;
            this.dataGrid1.TabStop = false;
            // 
            // watchTest
            // 
            this.watchTest.Tick += new System.EventHandler(this.watchTest_Tick);
            // 
            // EndMessage
            // 
            this.EndMessage.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.EndMessage.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular);
            this.EndMessage.ForeColor = System.Drawing.Color.Orange;
            this.EndMessage.Location = new System.Drawing.Point(132, 454);
            this.EndMessage.Name = "EndMessage";
            this.EndMessage.Size = new System.Drawing.Size(394, 20);
            // 
            // pnlReboot
            // 
            this.pnlReboot.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.pnlReboot.BackColor = Color.Gold;
            this.pnlReboot.Controls.Add(this.btnReboot);
            this.pnlReboot.Controls.Add(this.rebootMes);
            this.pnlReboot.Location = new System.Drawing.Point(2, 402);
            this.pnlReboot.Name = "pnlReboot";
            this.pnlReboot.Size = new System.Drawing.Size(636, 75);
            // 
            // btnReboot
            // 
            this.btnReboot.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnReboot.BackColor = Color.DimGray;
            this.btnReboot.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular);
            this.btnReboot.ForeColor = System.Drawing.Color.White;
            this.btnReboot.Location = new System.Drawing.Point(261, 38);
            this.btnReboot.Name = "btnReboot";
            this.btnReboot.Size = new System.Drawing.Size(110, 33);
            this.btnReboot.TabIndex = 1;
            this.btnReboot.Text = RESULT_OK;
            this.btnReboot.Click += new System.EventHandler(this.btnReboot_Click);
            // 
            // rebootMes
            // 
            this.rebootMes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.rebootMes.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular);
            this.rebootMes.Location = new System.Drawing.Point(3, 6);
            this.rebootMes.Name = "rebootMes";
            this.rebootMes.Size = new System.Drawing.Size(630, 20);
            this.rebootMes.Text = "Ready to shut down to complete update.";
            this.rebootMes.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = Color.Black;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.ControlBox = false;
            this.Controls.Add(this.pnlReboot);
            this.Controls.Add(this.EndMessage);
            this.Controls.Add(this.dataGrid1);
            this.Controls.Add(this.TimeLeft);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Main";
            this.Text = "Launcher";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.pnlReboot.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		//Additional grid renderer
		public class DataGridImageTextBoxColumn : DataGridTextBoxColumn 
		{
			/// <summary>
			/// Only forwards to the base Paint, so these columns draw like plain text columns.
			/// </summary>
			protected override void Paint(Graphics g, 
				Rectangle bounds, CurrencyManager source, 
				int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
			{
				base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight); // Call the original method
			}
		}

		//Additional grid
		public class DataGridTextBoxColumnEx : DataGridTextBoxColumn 
		{

		}
    }
}
