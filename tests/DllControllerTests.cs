/*
 * Drives MainForm through its start-up scan and its private handlers. Each test first lays out
 * products and .fui files, then reads back the grid, the time label and the files the handlers
 * write. Start creates the form as Program does and waits for the search notice to close, so every
 * test begins from a finished scan. Handlers are called by reflection, as a click would call them,
 * and the expected rows depend on the default products and .fui files laid out here.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DllController;
using Xunit;

/// <summary>DllController_MFD's jobs: the start-up scan, the Update toggle, Scan, Start, Exit and Version.</summary>
public class DllControllerTests
{
	/// <summary>
	/// Each line holds the unique ID, name, nickname, present version, the IsMyProduct value and
	/// the address; the MFD is 2, own, and the sonar is 0, direct.
	/// </summary>
	const string Products = "0A00000000000001,MFD-700,Bridge,2:09,2,127.0.0.11\n8100000000000002,SONAR-50,Aft,1.2B,0,127.0.0.12\n";

	/// <summary>Lays out two products and their .fui files, and starts the form as Program does; the notice closes by itself.</summary>
	internal static MainForm Start(string products = Products, params string[] fuis)
	{
		// The lines of a default .fui are name, comment, version, direct time, wait, and then the
		// path with its arguments and the option; the MFD file adds a second block of own time,
		// wait, path and option.
		if (fuis.Length == 0)
			fuis = new[] {
				"MFD/mfdce.fui", Device.Lines("MFD-700", "OS/Application", "2,10", 120, 2, "./upd.exe", "-N", 300, 3, "./upd.exe -own", "-N"),
				"SONAR/sonarce.fui", Device.Lines("SONAR-50", "OS/Application", "1.3*", 40, 0, "../upd.exe ./s.bin", "-I") };
		Device.Lay(products, fuis);
		MainForm form = new MainForm();
		Assert.True(Device.PumpUntil(() => Device.Open<InitializeForm>() == null, 5), "the notice stays open");
		return form;
	}

	/// <summary>
	/// Replacing '/' with '\' lets the expected rows use a single separator style.
	/// </summary>
	internal static string[] Rows(MainForm form) =>
		Device.Get<DataTable>(form, "dataTable1").Rows.Cast<DataRow>()
			.Select(row => string.Join("|", row.ItemArray).Replace('/', '\\')).ToArray();

	static string TimeLeft(MainForm form) => Device.Get<Label>(form, "TimeLeft").Text;

	[Fact]
	public void StartUpListsTheProductsThatNeedAnUpdate()
	{
		using (MainForm form = Start())
		{
			// The MFD's own block gives 300 s, wait 3 and -own followed by -N and its unique ID.
			// The direct sonar gets 40 s and -I with its address, and its s.bin argument is
			// resolved against the SONAR folder and quoted. The .fui's 2,10 is shown as 2:10.
			Assert.Equal(new[] {
				@"MFD-700|Bridge|2:09|0A00000000000001|OS\Application|2:10|300|3|\Hard Disk\Bradezo int\DATA\uploader\MFD\upd.exe|-own -N0A00000000000001 |1|YES|",
				@"SONAR-50|Aft|1.2B|8100000000000002|OS\Application|1.3*|40|0|\Hard Disk\Bradezo int\DATA\uploader\SONAR\..\upd.exe|""\Hard Disk\Bradezo int\DATA\uploader\SONAR\s.bin"" -I127.0.0.12 |0|YES|" },
				Rows(form));
			// 340 = 300 for the MFD plus 40 for the sonar; both are YES because 2:09 differs from
			// 2:10 and 1.2B differs from 1.3*.
			Assert.Equal("340", TimeLeft(form));
			Assert.False(File.Exists(Device.Uploader + "plist.bin"));
		}
	}

	[Fact]
	public void UpdateCellClickTogglesAndRecomputesTheTime()
	{
		using (MainForm form = Start())
		{
			DataGrid grid = Device.Get<DataGrid>(form, "dataGrid1");
			int update = Device.Get<int>(form, "UpdateColumn");
			// The click acts on the current cell, so that cell must be set to row 0's Update
			// column before each call.
			grid.CurrentCell = new DataGridCell(0, update);
			Device.Call(form, "dataGrid1_Click", grid, EventArgs.Empty);
			Assert.Equal("NO", grid[0, update]);
			// Turning the MFD off leaves only the sonar's 40 s; turning it back on restores 340.
			Assert.Equal("40", TimeLeft(form));
			grid.CurrentCell = new DataGridCell(0, update);
			Device.Call(form, "dataGrid1_Click", grid, EventArgs.Empty);
			Assert.Equal("YES", grid[0, update]);
			Assert.Equal("340", TimeLeft(form));
		}
	}

	[Fact]
	public void ScanListsTheProductsAgainWithoutDoubling()
	{
		using (MainForm form = Start())
		{
			// A third product is appended to products.txt; Scan must replace the rows rather than
			// add to them, which gives 3 rows and not 5.
			File.AppendAllText(Device.Uploader + "products.txt", "8100000000000003,SONAR-50,Fore,1.1,0,127.0.0.13\n");
			Device.Call(form, "Scan_Click", form, EventArgs.Empty);
			Assert.Equal(3, Rows(form).Length);
			Assert.StartsWith("SONAR-50|Fore|1.1|", Rows(form)[2]);
			// 380 = 340 + 40 for the new direct sonar, which is marked for update because 1.1
			// differs from 1.3*.
			Assert.Equal("380", TimeLeft(form));
		}
	}

	/// <summary>The launch flag as the program leaves it, once the quit of its Application.Exit is eaten.</summary>
	static byte[] LaunchFlag()
	{
		// Pumping for a second lets the quit posted by Application.Exit be handled here before the
		// flag is read.
		Device.PumpUntil(() => false, 1);
		return File.ReadAllBytes(Device.Uploader + "IsLaunch.bin");
	}

	[Fact]
	public void StartWritesTheListAndTheLaunchFlagAndEndsTheLibrary()
	{
		using (MainForm form = Start())
		{
			Assert.Equal(2, DllAccess.GetNumOfProduct());
			Device.Call(form, "Start_Click", form, EventArgs.Empty);
			string[] list = File.ReadAllLines(Device.Uploader + "applist.txt");
			// One count line plus 13 lines for each of the two products gives 27. The first record
			// starts with 1, YES, name, nickname, comment, both versions, an empty line, the time
			// and the wait.
			Assert.Equal(27, list.Length);
			Assert.Equal(new[] { "2", "1", "YES", "MFD-700", "Bridge", "OS/Application", "2:09", "2:10", "", "300", "3" }, list.Take(11));
			// list[13] closes the first record with its unique ID, and list[16] is the name in the
			// second record.
			Assert.Equal("0A00000000000001", list[13]);
			Assert.Equal("SONAR-50", list[16]);
			// Start leaves four zero bytes as the launch flag and ends the library, after which
			// the library reports no products.
			Assert.Equal(new byte[] { 0, 0, 0, 0 }, LaunchFlag());
			Assert.Equal(0, DllAccess.GetNumOfProduct());
		}
	}

	[Fact]
	public void ExitWritesTheRefusingLaunchFlag()
	{
		using (MainForm form = Start())
		{
			Device.Call(form, "Exit_Click", form, EventArgs.Empty);
			// Exit writes 0xFF as the flag's first byte and writes no list.
			Assert.Equal(new byte[] { 0xFF, 0, 0, 0 }, LaunchFlag());
			Assert.False(File.Exists(Device.Uploader + "applist.txt"));
		}
	}

	[Fact]
	public void VersionShowsTheAssemblysVersionUntilOk()
	{
		using (MainForm form = Start())
		{
			string shown = null;
			// ShowDialog blocks the click handler, so this timer ticks inside the dialog's loop,
			// reads the labels once the dialog is visible, and presses OK.
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += (sender, e) =>
			{
				VersionForm version = Device.Open<VersionForm>();
				if (version == null)
					return;
				timer.Stop();
				shown = Device.Get<Label>(version, "label1").Text + " " + Device.Get<Label>(version, "label2").Text;
				Device.Get<Button>(version, "button1").PerformClick();
			};
			timer.Start();
			Device.Call(form, "button1_Click", form, EventArgs.Empty);
			// The dialog must show the assembly's name and version, and it must be closed by the
			// time the handler returns.
			Assert.Equal("DllController_MFD Version " + typeof(MainForm).Assembly.GetName().Version, shown);
			Assert.Null(Device.Open<VersionForm>());
		}
	}
}
