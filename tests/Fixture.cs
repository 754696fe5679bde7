using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GPS2BlueA201;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A MainForm as Program.Main starts it, in the run folder, which holds socat ptys for the
/// GPS receiver (COM2:, far end Gps), the Bluetooth port (COM7:, far end Bt) and the GID (GPD0:,
/// far end Gid).
/// </summary>
public class Fixture : IDisposable
{
	public static readonly string Bin = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
	public static readonly byte[] Sample = File.ReadAllBytes(Path.Combine(Bin, "sample.nmea"));
	/// <summary>The run folder; kept for the whole run, as Mono's file dialogs go back to the last one.</summary>
	public static readonly string Dir = Path.Combine(Path.GetTempPath(), "gps-run-" + Guid.NewGuid().ToString("N"));
	public MainForm Form;
	public SerialPort Gps, Bt, Gid;
	private readonly List<Process> socats = new List<Process>();

	public Fixture()
	{
		Directory.CreateDirectory(Dir);
		Directory.SetCurrentDirectory(Dir);
		File.Delete(Path.Combine(Bin, "GPS2BlueA201.xml"));
		Registry.LocalMachine.CreateSubKey("System\\CurrentControlSet\\GPS Intermediate Driver\\Multiplexer").SetValue("DriverInterface", "GPD0:");
		Gps = Pty("COM2:", "gps");
		Bt = Pty("COM7:", "bt");
		Gid = Pty("GPD0:", "gid");
	}

	private SerialPort Pty(string link, string peer)
	{
		socats.Add(Process.Start(new ProcessStartInfo("socat", "pty,link=" + link + ",raw,echo=0 pty,link=" + peer + ",raw,echo=0") { UseShellExecute = false, WorkingDirectory = Dir }));
		Until(() => File.Exists(Path.Combine(Dir, link)) && File.Exists(Path.Combine(Dir, peer)), 5000);
		SerialPort port = new SerialPort(Path.Combine(Dir, peer), 4800);
		port.Open();
		return port;
	}

	public MainForm Start()
	{
		Form = new MainForm();
		Form.Show();
		Pump(100);
		return Form;
	}

	/// <summary>A field of the form (control or menu item), by its name.</summary>
	public T F<T>(string name)
	{
		return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
	}

	/// <summary>Clicks a menu item, button or check box of the form, by its name.</summary>
	public void Click(string name)
	{
		Press(F<object>(name));
	}

	/// <summary>Clicks the item, or raises another event of a control (there being no window manager).</summary>
	public static void Press(object item, string raise = "OnClick")
	{
		if (item is MenuItem) ((MenuItem)item).PerformClick();
		else item.GetType().GetMethod(raise, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, new object[] { EventArgs.Empty });
	}

	public string Lines
	{
		get { return string.Join("\n", F<ListBox>("lstResults").Items.Cast<object>()); }
	}

	/// <summary>Runs the UI, timers included, for ms milliseconds.</summary>
	public static void Pump(int ms)
	{
		Until(() => false, ms, false);
	}

	/// <summary>Runs the UI until the condition holds; fails after ms milliseconds.</summary>
	public static void Until(Func<bool> done, int ms = 10000, bool fail = true)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			if (watch.ElapsedMilliseconds > ms)
			{
				Assert.False(fail, "timed out");
				return;
			}
			Application.DoEvents();
			Thread.Sleep(20);
		}
	}

	/// <summary>Acts on the next dialog that opens over the forms already open.</summary>
	public static void OnDialog<T>(Action<T> act) where T : Form
	{
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += delegate
		{
			T dialog = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && f.Modal);
			if (dialog == null) return;
			timer.Stop();
			act(dialog);
		};
		timer.Start();
	}

	/// <summary>Answers the next Save As dialog with the path.</summary>
	public static void SaveAs(string path)
	{
		OnDialog<Form>(dialog =>
		{
			dialog.Controls.OfType<ComboBox>().First(box => box.Text.StartsWith("GPS_")).Text = path;
			Press(dialog.Controls.OfType<Button>().First(button => button.Text == "Save"));
		});
	}

	/// <summary>A control of a dialog, by its field name.</summary>
	public static T Field<T>(Form form, string name)
	{
		return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
	}

	/// <summary>Turns forwarding on and runs until the GPS port is open.</summary>
	public void On()
	{
		Click("btnStart");
		Until(() => Lines.Contains("GPS Port opened"));
	}

	/// <summary>Reads what arrives at a far end until it holds text.</summary>
	public static string Receive(SerialPort port, string text)
	{
		string got = "";
		Until(() => (got += port.BytesToRead > 0 ? port.ReadExisting() : "").Contains(text));
		return got;
	}

	[DllImport("libc")] private static extern int dup(int fd);
	[DllImport("libc")] private static extern int dup2(int fd, int fd2);
	[DllImport("libc")] private static extern int close(int fd);

	/// <summary>What the native stand-ins write to standard error while act runs.</summary>
	public string Stderr(Action act)
	{
		string path = Path.Combine(Dir, "stderr.txt");
		int saved = dup(2);
		using (FileStream file = new FileStream(path, FileMode.Create))
		{
			dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
			try { act(); }
			finally { dup2(saved, 2); close(saved); }
		}
		return File.ReadAllText(path);
	}

	public void Dispose()
	{
		if (Form != null && !Form.IsDisposed)
		{
			Click("btnStop");
			Form.Close();
			Form.Dispose();
		}
		foreach (SerialPort port in new[] { Gps, Bt, Gid }) port.Close();
		foreach (Process socat in socats) { socat.Kill(); socat.WaitForExit(); }
		Directory.SetCurrentDirectory(Bin);
		foreach (string file in Directory.GetFiles(Dir)) File.Delete(file);
	}
}
