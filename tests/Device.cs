using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Lays out each test's own input in the folders that the programs name, and reaches their
/// private handlers and fields as a click or the designer would.
/// </summary>
static class Device
{
	public const string Uploader = "/Hard Disk/Bradezo int/DATA/uploader/";

	/// <summary>Empties the uploader folder, then writes the products that answer and the .fui files (path, text pairs).</summary>
	public static void Lay(string products, params string[] fuis)
	{
		if (Directory.Exists(Uploader))
			Directory.Delete(Uploader, true);
		Directory.CreateDirectory(Uploader);
		File.WriteAllText(Uploader + "products.txt", products);
		Environment.SetEnvironmentVariable("NN3_PRODUCTS", Uploader + "products.txt");
		for (int i = 0; i < fuis.Length; i += 2)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Uploader + fuis[i]));
			File.WriteAllText(Uploader + fuis[i], fuis[i + 1]);
		}
	}

	public static string Lines(params object[] lines) => string.Join("\n", lines) + "\n";

	/// <summary>Writes an executable shell script, such as an updater or a stand-in program.</summary>
	public static void Script(string path, string body)
	{
		File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
		Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
	}

	public static object Call(object target, string method, params object[] args) =>
		target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

	public static T Get<T>(object target, string field) =>
		(T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

	public static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

	/// <summary>Runs this thread's messages until done holds or the seconds pass; also eats the quit that Application.Exit posts.</summary>
	public static bool PumpUntil(Func<bool> done, int seconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		do
		{
			Application.DoEvents();
			Thread.Sleep(20);
		} while (!done() && watch.Elapsed.TotalSeconds < seconds);
		return done();
	}

	public static T Open<T>() where T : Form => Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible);

	[DllImport("libc")] static extern int dup(int fd);
	[DllImport("libc")] static extern int dup2(int fd, int fd2);

	/// <summary>What the NN3 library and the programs that the action starts write on stderr.</summary>
	public static string Stderr(Action action)
	{
		string path = Path.GetTempFileName();
		using (FileStream file = new FileStream(path, FileMode.Create))
		{
			int saved = dup(2);
			dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
			try { action(); }
			finally { dup2(saved, 2); }
		}
		return File.ReadAllText(path);
	}
}
