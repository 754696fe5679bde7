/*
 * Drives a live MainForm through the Fixture. Each test starts the form, clicks its controls by
 * field name and feeds NMEA text into the far end of the GPS pty. It then checks what reaches the
 * Bluetooth end, a TCP listener, a log file, the form's labels and result list, or the native
 * calls written to standard error. xUnit makes a new instance for every test, so each one gets
 * fresh ptys and a fresh form, and both are disposed afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GPS2BlueA201;
using Xunit;

/// <summary>The jobs that run on the device's ports, here on socat ptys and the native stand-ins.</summary>
public class DeviceTests : IDisposable
{
	private readonly Fixture rig = new Fixture();
	/// <summary>
	/// Decodes as ASCII, one byte per character, so string lengths equal the byte counts the form
	/// shows.
	/// </summary>
	private static readonly string Sample = Encoding.ASCII.GetString(Fixture.Sample);

	public void Dispose()
	{
		rig.Dispose();
	}

	private void Feed(string text)
	{
		rig.Gps.Write(text);
	}

	[Fact]
	public void BluetoothForwardsTheGpsStreamCountsItAndKeepsThePortsWhileOpen()
	{
		rig.Start();
		rig.Click("chkRedirect");
		rig.On();
		Feed(Sample);
		// Receive stops once $GPZDA is seen, and by then the whole sample must have arrived
		// unchanged.
		Assert.Equal(Sample, Fixture.Receive(rig.Bt, "$GPZDA"));
		// The label counts the bytes forwarded, so it must reach the sample's length.
		Fixture.Until(() => rig.F<Label>("labBytesSent").Text == "Bytes: " + Sample.Length);
		// Changing the GPS port while it is open must be refused with a message in the list.
		rig.F<ComboBox>("cmbGPS").SelectedIndex = 0;
		Assert.Contains("GPS port must be closed.", rig.Lines);
	}

	[Fact]
	public void TcpIpWithAManualAddressSendsTheStreamToTheServer()
	{
		// Port 0 lets the system pick a free port; the tiny receive buffer makes a backlog build
		// quickly at the sender.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Server.ReceiveBufferSize = 1;
		server.Start();
		rig.Start();
		// Registered before the click because the dialog is modal and blocks Click until it
		// closes; the timer fills in the fields and presses OK.
		Fixture.OnDialog<TCPSettings>(dialog =>
		{
			dialog.radioManual.Checked = true;
			dialog.SetIp("127.0.0.1");
			dialog.textBoxPort.Text = ((IPEndPoint)server.LocalEndpoint).Port.ToString();
			Fixture.Press(Fixture.Field<Button>(dialog, "buttonOK"));
		});
		rig.Click("menuTCPIPSettings");
		rig.Click("checkBoxTCP");
		rig.On();
		// Pending turns true once the form's connection is waiting to be accepted.
		Fixture.Until(server.Pending);
		using (TcpClient client = server.AcceptTcpClient())
		{
			Feed(Sample);
			byte[] buffer = new byte[4096];
			string got = "";
			// Reads only when bytes are waiting, so the loop never blocks the UI pump.
			Fixture.Until(() => (got += client.Available > 0 ? Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length)) : "").Contains("$GPZDA"));
			Assert.Equal(Sample, got);
			// More than the sockets hold, read late: each read must be sent before the next reuses the buffer.
			rig.F<Socket>("TCPPort").SendBufferSize = 1;
			StringBuilder stream = new StringBuilder();
			// A thousand numbered sentences, so any loss, repeat or reordering shows in the
			// comparison.
			for (int i = 0; i < 1000; i++) stream.Append("$GPTXT,01,01,01," + i + "*00\r\n");
			MemoryStream late = new MemoryStream();
			Thread reader = new Thread(() =>
			{
				Thread.Sleep(3000);
				while (late.Length < stream.Length) late.Write(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
			}) { IsBackground = true };
			reader.Start();
			Feed(stream.ToString());
			// Gives the reader up to 30 seconds to collect every byte.
			Fixture.Until(() => !reader.IsAlive, 30000);
			Assert.Equal(stream.ToString(), Encoding.ASCII.GetString(late.ToArray()));
		}
		// The list must log the manual address that was used.
		Assert.Contains("Connecting to 127.0.0.1", rig.Lines);
		server.Stop();
	}

	[Fact]
	public void CommandFromThePeerIsBlockedByTheFilterAndReachesTheGpsWithout()
	{
		rig.Start();
		rig.Click("chkRedirect");
		rig.On();
		// The inbound filter is on at start, so this command from the peer is logged as blocked.
		rig.Bt.Write("$PSRF100,1,9600,8,1,0*0C\r\n");
		Fixture.Until(() => rig.Lines.EndsWith("...blocked."));
		rig.Click("chkStopIn");
		rig.Bt.Write("$PSRF100,1,4800,8,1,0*0E\r\n");
		Fixture.Until(() => rig.Lines.EndsWith("...transfered."));
		// Once chkStopIn turns the filter off, the second command must reach the GPS end byte for
		// byte.
		Assert.Equal("$PSRF100,1,4800,8,1,0*0E\r\n", Fixture.Receive(rig.Gps, "\n"));
	}

	[Fact]
	public void FilteredLogKeepsGgaGllRmcVtgEvenASentenceSplitAcrossReads()
	{
		string log = Path.Combine(Fixture.Dir, "filtered.log");
		rig.Start();
		rig.Click("menuLogKeep");
		Fixture.SaveAs(log);
		rig.Click("menuLogging");
		rig.On();
		// Cuts 20 characters into the $GPRMC sentence, so the form must join two reads before it
		// filters.
		int split = Sample.IndexOf("$GPRMC") + 20;
		Feed(Sample.Substring(0, split));
		// Waiting for the first part to be counted keeps the two writes as separate reads.
		Fixture.Until(() => rig.F<Label>("labBytesSent").Text == "Bytes: " + split);
		Feed(Sample.Substring(split));
		Fixture.Until(() => rig.F<Label>("labBytesSent").Text == "Bytes: " + Sample.Length);
		rig.Click("menuLogging");
		string[] lines = Sample.Split('\n');
		Assert.Equal(lines[0] + "\n" + lines[1] + "\n" + lines[3] + "\n" + lines[4] + "\n", File.ReadAllText(log));
	}

	[Fact]
	public void CompressedLogGunzipsToWhatWasReadWhenTheProgramExitsWhileLogging()
	{
		string log = Path.Combine(Fixture.Dir, "raw.log");
		rig.Start();
		rig.Click("menuLogCompress");
		Fixture.SaveAs(log);
		rig.Click("menuLogging");
		rig.On();
		Feed(Sample);
		Fixture.Until(() => rig.F<Label>("labBytesSent").Text == "Bytes: " + Sample.Length);
		// Stops forwarding but leaves logging on, so exiting must itself close the gzip file for
		// it to decompress in full.
		rig.Click("btnStop");
		rig.Click("menuExit");
		using (StreamReader reader = new StreamReader(new GZipStream(File.OpenRead(log), CompressionMode.Decompress)))
			Assert.Equal(Sample, reader.ReadToEnd());
	}

	[Fact]
	public void PowerSavingOffWhileThePortIsOpenResetsTheIdleTimer()
	{
		rig.Start();
		rig.On();
		// The menu is clicked while the port is open; the idle timer's first tick is due at once,
		// so 300 ms is enough to see the reset call.
		string calls = rig.Stderr(() =>
		{
			rig.Click("menuDisableTurnOff");
			Fixture.Pump(300);
		});
		Assert.Contains("SystemIdleTimerReset", calls);
		Assert.Contains("Powersaving disabled.", rig.Lines);
	}

	/// <summary>
	/// The expected times differ by one second, one from the sample's $GPRMC and one from its
	/// $GPZDA.
	/// </summary>
	[Theory]
	[InlineData("menuClockRMC", "SetSystemTime 2026-05-14 12:35:19.000 UTC")]
	[InlineData("menuClockZDA", "SetSystemTime 2026-05-14 12:35:20.000 UTC")]
	public void ClockIsSetToTheGpsTime(string menu, string call)
	{
		rig.Start();
		// The sample is fed only once the wait dialog is up, so the clock search is already
		// reading the port.
		Fixture.OnDialog<AbortThreadForm>(dialog => Feed(Sample));
		Assert.Contains(call, rig.Stderr(() => rig.Click(menu)));
		Assert.Contains("Correction: ", rig.Lines);
	}

	[Fact]
	public void ClosingTheWaitDialogAbortsSettingTheClock()
	{
		rig.Start();
		// Closing the dialog at once must leave the clock untouched and log no correction.
		Fixture.OnDialog<AbortThreadForm>(dialog => dialog.Close());
		Assert.DoesNotContain("SetSystemTime", rig.Stderr(() => rig.Click("menuClockRMC")));
		Assert.DoesNotContain("Correction", rig.Lines);
	}

	[Fact]
	public void GidStatusShowsTheDriversPositionAndTheWorkaroundTurnsDdmmIntoDegrees()
	{
		// Sets the values the GID position call returns, which the status labels must then show.
		Environment.SetEnvironmentVariable("GPSAPI_POSITION", "4807.038,1131.0,9,8");
		rig.Start();
		rig.F<ComboBox>("cmbGPS").SelectedItem = "GPD0:";
		rig.Click("menuStatus");
		// With no window manager, nothing raises Activated, so the test calls OnActivated itself.
		Fixture.Press(rig.Form, "OnActivated");
		rig.On();
		rig.Gid.Write(Sample);
		Fixture.Until(() => rig.F<Label>("labelLat").Text == "Lat: 4807.038");
		Assert.Equal("Long: 1131", rig.F<Label>("labelLong").Text);
		Assert.Equal("SV: 9", rig.F<Label>("labelSV").Text);
		Assert.Equal("SF: 8", rig.F<Label>("labelSF").Text);
		// With menuGIDBug on, ddmm.mmm becomes degrees: 48 + 7.038/60 = 48.1173 and 11 + 31/60 =
		// 11.516667.
		rig.Click("menuGIDBug");
		rig.Gid.Write(Sample);
		Fixture.Until(() => rig.F<Label>("labelLat").Text == "Lat: 48.1173");
		Assert.Equal("Long: 11.516667", rig.F<Label>("labelLong").Text);
	}

	[Fact]
	public void SirfResetsAreSentToTheGpsOnlyWhileItsPortIsOpen()
	{
		rig.Start();
		rig.Click("menuColdStart");
		// Before the GPS port is open, the reset is refused with a message.
		Assert.Contains("GPS must be opened in NMEA.", rig.Lines);
		rig.On();
		string[] menus = { "menuColdStart", "menuWarmStart", "menuHotStart", "menuFactoryReset" };
		string[] codes = { "6*12", "2*16", "1*15", "8*1C" };
		for (int i = 0; i < menus.Length; i++)
		{
			rig.Click(menus[i]);
			// Each reset is one $PSRF101 sentence that differs only in its last field and
			// checksum.
			Assert.Equal("$PSRF101,0,0,0,000,0,0,12," + codes[i] + "\r\n", Fixture.Receive(rig.Gps, "\n"));
		}
	}

	[Fact]
	public void AutorunStartsForwardingByItself()
	{
		// bAutoRun is static, so finally clears it to keep later tests from starting to forward by
		// themselves.
		Program.bAutoRun = true;
		try
		{
			rig.Start();
			Fixture.Until(() => rig.Lines.Contains("GPS Port opened"));
		}
		finally
		{
			Program.bAutoRun = false;
		}
	}

	[Fact]
	public void WhatsMyIpListsTheAddresses()
	{
		rig.Start();
		rig.Click("menuGetMyIP");
		// The pattern accepts both IPv4 and IPv6 addresses.
		Assert.Matches("My IP:\n\\* [0-9a-f.:]+", rig.Lines);
	}
}
