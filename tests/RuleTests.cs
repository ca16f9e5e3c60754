/*
 * Checks MainForm's private rules: version matching with star patterns, .fui reading, option
 * filling, and how the start-up scan turns products and .fui files into rows. The first three
 * checks run on a form whose constructor never ran, which works only because those methods touch
 * no field. The last check builds a real form through DllControllerTests.Start.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using DllController;
using Xunit;

/// <summary>The rules that DllController_MFD's start-up rests on.</summary>
public class RuleTests
{
	/// <summary>A MainForm whose constructor did not run, for the members that use no field.</summary>
	static readonly MainForm Bare = Uninitialized();

	static MainForm Uninitialized()
	{
		// GetUninitializedObject skips the constructor, and SuppressFinalize keeps the collector
		// from finalizing a form that never built its controls.
		MainForm form = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
		GC.SuppressFinalize(form);
		return form;
	}

	/// <summary>
	/// A private nested type is created with its default values, so each FUI_CONTENTS or PRODUCT
	/// starts empty.
	/// </summary>
	static object Nested(string name) => Activator.CreateInstance(typeof(MainForm).GetNestedType(name, BindingFlags.NonPublic));

	static string Fields(object value, params string[] names) =>
		string.Join("|", names.Select(name => value.GetType().GetField(name).GetValue(value)));

	[Fact]
	public void CheckUpdateOrNotMatchesStarPatterns()
	{
		Func<string, string, bool> update = (now, pattern) => (bool)Device.Call(Bare, "_CheckUpdateOrNot", now, pattern);
		// Each pair is the current version and then the .fui's version; true means an update is
		// needed. Stars stand for whatever is at their place, so 1.2A matches 1.2* and 1.2A.7
		// matches 1.2**.7, while 1.2A.8 differs after the stars. Without stars, any difference
		// asks for an update in either direction, and so does a null on either side.
		Assert.False(update("1.2A", "1.2*"));
		Assert.False(update("1.2A.7", "1.2**.7"));
		Assert.True(update("1.2A.8", "1.2*.7"));
		Assert.True(update("1.25", "1.24"));
		Assert.False(update("1.25", "1.25"));
		Assert.True(update("1.25", "1.2"));
		Assert.True(update("1.2", "1.25"));
		Assert.True(update(null, "1.2"));
		Assert.True(update("1.2", null));
	}

	[Fact]
	public void ReadFuiResolvesPathsQuotesArgumentsAndRefusesLongHeadLines()
	{
		string path = Path.GetTempFileName();
		// This .fui has no own block, and its wait is the non-numeric x.
		File.WriteAllText(path, Device.Lines("MFD-700", "OS/Application", "2,10,3", 60, "x", "../upd.exe ./a.bin ../b.bin -r", "-I"));
		object[] args = { path, "D", Nested("FUI_CONTENTS") };
		// Passing the args array lets Invoke copy the by-ref FUI_CONTENTS back into args[2].
		Assert.True((bool)Device.Call(Bare, "ReadFUI", args));
		// Commas in the version become colons, and the relay time is double the direct 60. The x
		// wait reads as 0. The program path is joined to D, the later path arguments are joined
		// and quoted while -r stays bare, and the own fields stay empty.
		Assert.Equal(@"2:10:3|60|120|0|D\..\upd.exe|""D\a.bin"" ""D\..\b.bin"" -r |-I|0||",
			Fields(args[2], "Version", "TimeDirect", "TimeRelay", "WaitOther", "PathOther", "ArgumentOther", "OptionOther", "TimeOwn", "PathOwn", "OptionOwn"));

		for (int i = 0; i < 3; i++)
		{
			string[] head = { "MFD-700", "OS/Application", "2,10" };
			// A 33-character name, comment or version makes ReadFUI refuse the file, and so does a
			// file that stops before the version.
			head[i] = new string('x', 33);
			File.WriteAllText(path, Device.Lines(head));
			Assert.False((bool)Device.Call(Bare, "ReadFUI", path, "D", Nested("FUI_CONTENTS")));
		}
		File.WriteAllText(path, Device.Lines("MFD-700", "OS/Application"));
		Assert.False((bool)Device.Call(Bare, "ReadFUI", path, "D", Nested("FUI_CONTENTS")));
	}

	[Fact]
	public void OptionCheckFillsAddressAndUniqueId()
	{
		object product = Nested("PRODUCT");
		product.GetType().GetField("UniqueID").SetValue(product, new byte[] { 1, 2, 3, 4, 5, 6, 7, 0xAB });
		product.GetType().GetField("IpAddress").SetValue(product, new byte[] { 127, 0, 0, 5 });
		object fui = Nested("FUI_CONTENTS");
		fui.GetType().GetField("OptionOther").SetValue(fui, "-I -D -N");
		object[] args = { "a ", true, product, fui };
		Device.Call(Bare, "OptionCheck", args);
		// -I and -D each get the dotted address, and -N gets the unique ID as 16 uppercase hex
		// digits; each filled option ends with a space.
		Assert.Equal("a -I127.0.0.5 -D127.0.0.5 -N01020304050607AB ", args[0]);

		// No own option: the argument stays as it is.
		args = new object[] { "a ", false, product, fui };
		Device.Call(Bare, "OptionCheck", args);
		Assert.Equal("a ", args[0]);
	}

	[Fact]
	public void EntryProductKeepsTheFirstOwnEntriesAndTakesTheDirectTimeForAZeroFirstByte()
	{
		Func<string, string, int, int, string> fui = (comment, version, direct, own) =>
			Device.Lines("MFD-700", comment, version, direct, 0, "./u.exe", "", own, 0, "./u.exe", "");
		using (MainForm form = DllControllerTests.Start(
			"0A00000000000001,MFD-700,Bridge,2:09,2,127.0.0.11\n00B0000000000002,MFD-700,Aft,2:09,1,127.0.0.12\n91C0000000000003,MFD-700,Fore,2:09,1,127.0.0.13\n",
			"1/ace.fui", fui("OS/Application", "2,10", 100, 300), "2/ace.fui", fui("OS/Application", "2,11", 200, 301),
			"3/ace.fui", fui("FPGA", "3", 60, 90), "4/ace.fui", fui("Boot", "5", 30, 50)))
		{
			// Bridge, the own product, takes the own times and keeps only the first OS/Application
			// entry, 300 and not 301. Aft is a relay whose unique ID starts with a zero byte, so
			// it lists both OS/Application entries with their direct times. Fore is a relay whose
			// every direct time is doubled.
			Assert.Equal(new[] {
				"Bridge OS\\Application 300", "Bridge FPGA 90",
				"Aft OS\\Application 100", "Aft OS\\Application 200", "Aft FPGA 60", "Aft Boot 30",
				"Fore OS\\Application 200", "Fore OS\\Application 400", "Fore FPGA 120", "Fore Boot 60" },
				DllControllerTests.Rows(form).Select(row => string.Join(" ", row.Split('|').Where((field, i) => i == 1 || i == 4 || i == 6))));
		}
	}
}
