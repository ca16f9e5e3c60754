/*
 * Checks the IUploader_MFD launcher against files laid out as DllController_MFD leaves them. The
 * IsLaunch.bin flag decides whether MainMain opens Main, Main loads applist.txt, and Main then
 * runs the listed programs in turn. WriteList writes a count line followed by 13 lines per record.
 * RunToEnd pumps messages until the shutdown panel appears, and that panel is how each test
 * recognises the end of a run.
 */
extern alias launcher;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using launcher::IUploader_MFD;
using Xunit;

/// <summary>IUploader_MFD's jobs: the start, the launcher and the shutdown; and its list loading.</summary>
public class LauncherTests
{
	const string Flag = Device.Uploader + "IsLaunch.bin";
	const string List = Device.Uploader + "applist.txt";
	const string Ok = Device.Uploader + "ok.exe";

	/// <summary>Writes applist.txt as DllController_MFD does; each row gives update, name, [sec], path and argument.</summary>
	static void WriteList(params string[][] rows)
	{
		List<string> lines = new List<string> { rows.Length.ToString() };
		foreach (string[] row in rows)
			lines.AddRange(new[] { "0", row[0], row[1], "Nick", "OS/Application", "1.0", "1.1", "", row[2], "0", row[3], row[4], "0A00000000000001" });
		File.WriteAllLines(List, lines);
	}

	static string[] Column(Main main, string name) =>
		Device.Get<DataTable>(main, "dataTable1").Rows.Cast<DataRow>().Select(row => row[name].ToString()).ToArray();

	static string TimeLeft(Main main) => Device.Get<Label>(main, "TimeLeft").Text;

	/// <summary>Shows the launcher and runs its timer until the shutdown panel shows.</summary>
	static void RunToEnd(Main main, Action eachTurn = null)
	{
		main.Show();
		// Sixty seconds bounds the whole run, including every program it starts.
		Assert.True(Device.PumpUntil(() => { eachTurn?.Invoke(); return Device.Get<Panel>(main, "pnlReboot").Visible; }, 60));
	}

	[Fact]
	public void MainMainOpensTheLauncherOnlyOnAZeroFirstByte()
	{
		// Only a flag whose first byte is zero opens Main. A first byte of 1, or no flag written
		// at all, ends with MainMain disposed. In every case the flag file is gone afterwards.
		foreach (string flag in new[] { @"\000\377", @"\001", null })
		{
			Device.Lay("");
			File.WriteAllText(List, "0\n");
			// MainMain runs the script named DllController_MFD.exe in the uploader folder, and the
			// script writes the flag bytes through printf's octal escapes.
			Device.Script(Device.Uploader + "DllController_MFD.exe", flag == null ? "exit 0" : "printf '" + flag + "' > \"" + Flag + "\"");
			using (MainMain entry = new MainMain())
			{
				entry.Show();
				Assert.True(Device.PumpUntil(() => entry.IsDisposed || Device.Open<Main>() != null, 20));
				Main main = Device.Open<Main>();
				Assert.Equal(flag == @"\000\377", main != null);
				Assert.Equal(main == null, entry.IsDisposed);
				Assert.False(File.Exists(Flag));
				if (main != null)
				{
					// Closing Main must also lead to MainMain being disposed.
					main.Invoke(new MethodInvoker(main.Close));
					Assert.True(Device.PumpUntil(() => Device.Open<Main>() == null && entry.IsDisposed, 10));
				}
			}
		}
	}

	[Fact]
	public void LauncherRunsTheYesRowsInOrderAndShowsEachResult()
	{
		Device.Lay("");
		Device.Script(Ok, "echo \"$@\" >> \"" + Device.Uploader + "ran.txt\"");
		Device.Script(Device.Uploader + "ng.exe", "echo ng >> \"" + Device.Uploader + "ran.txt\"; exit 3");
		// A runs ok.exe with -I1 x, B is NO and is skipped, C runs a script that exits with 3, and
		// D names a program that does not exist.
		WriteList(new[] { "YES", "A", "100", Ok, "-I1 x" }, new[] { "NO", "B", "7", Ok, "skipped" },
			new[] { "YES", "C", "50", Device.Uploader + "ng.exe", "" }, new[] { "YES", "D", "20", Device.Uploader + "none.exe", "" });
		List<string> times = new List<string>();
		bool error = false;
		using (Main main = new Main())
		{
			RunToEnd(main, () =>
			{
				// The time label is recorded each time it changes, and any FuiError shown along
				// the way is noted.
				if (times.LastOrDefault() != TimeLeft(main))
					times.Add(TimeLeft(main));
				error |= Device.Open<FuiError>() != null;
			});
			// Only YES rows are listed; a nonzero exit and a missing program both give NG and show
			// FuiError.
			Assert.Equal(new[] { "OK", "NG", "NG" }, Column(main, "Result"));
			// 170 = 100 + 50 + 20; each finished row takes off its own seconds, leaving 70, then
			// 20, then 0.
			Assert.Equal(new[] { "170", "70", "20", "0" }, times);
			Assert.True(error, "FuiError was not shown");
			// ok.exe received its argument as given, C's script ran, and B never ran.
			Assert.Equal("-I1 x\nng\n", File.ReadAllText(Device.Uploader + "ran.txt"));
		}
	}

	[Fact]
	public void ShutdownSleepsTheDeviceThenRunsTheShutdownProgram()
	{
		Device.Lay("");
		File.WriteAllText(List, "0\n");
		Directory.CreateDirectory("/Windows");
		Device.Script("/Windows/Shutdown_MFD.exe", "echo shutdown ran >&2");
		using (Main main = new Main())
		{
			Action click = () => Device.Call(main, "btnReboot_Click", main, EventArgs.Empty);
			// Before the run ends, the button does nothing. Afterwards it first puts the device to
			// sleep through the library and only then runs /Windows/Shutdown_MFD.exe.
			Assert.Equal("", Device.Stderr(click));
			RunToEnd(main);
			Assert.Equal("NN3: the device is put to sleep\nshutdown ran\n", Device.Stderr(click));
			Assert.StartsWith("Now shutting down", Device.Get<Label>(main, "rebootMes").Text);
		}
	}

	[Fact]
	public void ListLoadingKeepsOnlyYesRowsCountsNonNumericTimesAsZeroAndDeletesTheFile()
	{
		Device.Lay("");
		Device.Script(Ok, "exit 0");
		// Lowercase yes and NO are both dropped, and the non-numeric abc counts as zero, so 120 +
		// 0 + 60 = 180.
		WriteList(new[] { "YES", "A", "120", Ok, "" }, new[] { "yes", "B", "5", Ok, "" }, new[] { "NO", "C", "5", Ok, "" },
			new[] { "YES", "D", "abc", Ok, "" }, new[] { "YES", "E", "60", Ok, "" });
		using (Main main = new Main())
		{
			// Constructing Main loads applist.txt and deletes it.
			Assert.False(File.Exists(List));
			Assert.Equal(new[] { "A", "D", "E" }, Column(main, "Product name"));
			Assert.Equal("180", TimeLeft(main));
			RunToEnd(main);
		}
		// A count above the records that the list holds keeps the records there are.
		WriteList(new[] { "YES", "A", "120", Ok, "" });
		// The count line becomes 2 while only one record follows it.
		File.WriteAllText(List, "2" + File.ReadAllText(List).Substring(1));
		using (Main main = new Main())
		{
			Assert.False(File.Exists(List));
			Assert.Equal(new[] { "A" }, Column(main, "Product name"));
			RunToEnd(main);
		}
	}
}
