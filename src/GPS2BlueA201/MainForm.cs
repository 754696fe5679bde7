/*
 * Relays raw GPS bytes from one serial port to a second serial port (while its DSR line is held),
 * to a TCP server, or to both, and can log them to a file and pass commands back to the GPS. A
 * timer drives the relay: each tick opens ports as needed, reads one chunk, fans it out, and moves
 * between fast, slow and back-off intervals. PreviousDSR and the three *Opened flags carry the
 * connection state from one tick to the next. Settings are read from an XML file beside the
 * executable in the constructor and written back when the form closes. Most menu actions refuse to
 * run while a port is open. The clock adjustment runs a background thread that parses RMC or ZDA
 * sentences while a modal dialog waits.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO.Ports;
using Zendalia.GpsApi;
using System.Reflection;

namespace GPS2BlueA201
{
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Appended to the window title and to the first list line in MainForm_Load.
		/// </summary>
		const String VERSION = "1.6";
		/// <summary>
		/// Prefix for the running byte count shown in labBytesSent.
		/// </summary>
		const String NBBYTES = "Bytes: ";
		/// <summary>
		/// Size of buffer1; reads ask for at most BUFLENGTH - 1 = 4095 bytes.
		/// </summary>
		const int BUFLENGTH = 4096;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ListBox lstResults;
        private System.Windows.Forms.ComboBox cmbGPS;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbBT;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbSpeed;
		/// <summary>
		/// Static, like sendFailed and SendCallback, so it can track only one asynchronous TCP send
		/// at a time; timer1_Tick resets it before each BeginSend and waits on it after the serial
		/// write.
		/// </summary>
		private static ManualResetEvent sendDone = new ManualResetEvent(false);
		private static Boolean sendFailed;
		private System.Windows.Forms.MenuItem menuLogging;
		private System.Windows.Forms.CheckBox chkRedirect;
		private System.Windows.Forms.MenuItem chkStopIn;
		private System.Windows.Forms.Label labBytesSent;
		private SerialPort bluetoothPort;
		private System.Windows.Forms.MenuItem menuLogKeep;
		private System.Windows.Forms.MenuItem menuTomtomPOI;
		private System.Windows.Forms.MenuItem menuLogCompress;
		private System.Windows.Forms.MenuItem menuClockZDA;
		private System.Windows.Forms.MenuItem menuClockRMC;
		private System.Windows.Forms.MenuItem menuDisableTurnOff;
		private System.Windows.Forms.MenuItem menuExit;
		/// <summary>
		/// Shared by timer1_Tick and BackgroundProcess. AdjustClock runs only when all ports are
		/// closed, so the two normally do not use it at the same time.
		/// </summary>
		private byte[] buffer1 = new byte[BUFLENGTH];
		private System.Windows.Forms.ImageList imageListLED;
		private System.Windows.Forms.PictureBox pictureBoxLED;
		private System.Windows.Forms.Label labelSV;
		private System.Windows.Forms.Label labelSF;
		private System.Windows.Forms.Label labelLat;
		private System.Windows.Forms.Label labelLong;
		private System.Windows.Forms.MenuItem menuStatus;
		private System.Windows.Forms.MenuItem menuGetMyIP;
		private System.Windows.Forms.CheckBox checkBoxTCP;
		private Boolean TCPPortOpened = false;
		private Zendalia.GpsApi.GPSSerialPort GPSport;
		private Boolean BluePortOpened = false;
		private Socket TCPPort;
        private System.Windows.Forms.MenuItem menuTCPIPSettings;
        private MenuItem menuResetSiRF;
        private MenuItem menuColdStart;
        private MenuItem menuWarmStart;
        private MenuItem menuHotStart;
        private MenuItem menuFactoryReset;
        private MenuItem menuGIDBug;
        private MenuItem menuDecrypt;
        /// <summary>
        /// Connection state between ticks: 0 after start or StopAll, 1 while waiting for the
        /// Bluetooth DSR line, 2 while the GPS is open and data flows, 3 after a non-TCP exception.
        /// Each change of state logs one message, so repeated ticks in the same state stay quiet.
        /// </summary>
        private int PreviousDSR;
        private Boolean GPSPortOpened = false;
        /// <summary>
        /// Stays false until MainForm_Load has filled the combo boxes, so the SelectedIndexChanged
        /// events raised while loading do not reconfigure the ports.
        /// </summary>
        private Boolean forminit = false;
        /// <summary>
        /// These three flags mean "disabled" when true: stopIn blocks incoming commands, stopBT
        /// turns off the serial output, stopTCP turns off the TCP output.
        /// </summary>
        private Boolean stopIn;
 		private Boolean stopBT;
		private Boolean stopTCP;
		private Boolean lograw = false;
		private Boolean filterNMEA;
		private Boolean compressNMEA;
		private Boolean showStatus;
		private Zendalia.GpsApi.MyBinaryWriter LogStream;
		private int NbSentBytes;
		/// <summary>
		/// Parser state shared by the log filter and BackgroundProcess: 0 looks for '$', 1 to 5
		/// match the next prefix characters, 6 copies the sentence body. It is a field, so a
		/// sentence split across two reads is still matched.
		/// </summary>
		private int goodnextlog;
		private String POIpath;
		/// <summary>
		/// Indexes 0 to 3 are the only prefixes the log filter keeps; BackgroundProcess uses index
		/// 2 (RMC) or 4 (ZDA).
		/// </summary>
		private String[] messages=new String[5];
		/// <summary>
		/// One flag per prefix in messages[0..3]; a flag is cleared when that prefix stops
		/// matching.
		/// </summary>
		private Boolean[] goodmess=new Boolean[4];
		private Boolean activated;
		private Boolean bWorkaroundGIDBug;
        Boolean RemoteIPAutodetection;
        String ManualRemoteIP;
        int RemotePortNumber;

 		/// <summary>
 		/// Sets defaults, overrides them from the XML file, then builds both ports. The ports are
 		/// only opened later, by timer1_Tick or AdjustClock.
 		/// </summary>
 		public MainForm()
		{
			// Settings live next to the executable: the directory of the first module's full path,
			// plus a backslash.
			string dllpath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
			dllpath = System.IO.Path.GetDirectoryName(dllpath)+"\\";

			CXmlSettings xmlSettings = new CXmlSettings();
			String GPSportName = "COM2:";
			String BTportName = "COM7:";
			int speed = 4800;

			stopIn=true;
			stopBT=true;
			stopTCP=true;
			lograw=false;
			// Chained assignment: both filterNMEA and the static DeviceSleep.disableTurnOff start
			// false.
			filterNMEA=Zendalia.GpsApi.DeviceSleep.disableTurnOff=false;
			compressNMEA=false;
			showStatus=false;
			POIpath="";
			activated=false;
            RemoteIPAutodetection = true;
            ManualRemoteIP = "192.168.0.1";
            RemotePortNumber = 31873;
			bWorkaroundGIDBug = false;

			messages[0]="$GPGGA";
			messages[1]="$GPGLL";
			messages[2]="$GPRMC";
			messages[3]="$GPVTG";
			messages[4]="$GPZDA";

			// Indexes match the reset menu handlers: 0 cold start, 1 warm start, 2 hot start, 3
			// factory reset.
			resetSiRFsent[0]="$PSRF101,0,0,0,000,0,0,12,6*12\r\n";
			resetSiRFsent[1]="$PSRF101,0,0,0,000,0,0,12,2*16\r\n";
			resetSiRFsent[2]="$PSRF101,0,0,0,000,0,0,12,1*15\r\n";
			resetSiRFsent[3]="$PSRF101,0,0,0,000,0,0,12,8*1C\r\n";


			// A key that reads back as "?" is treated as missing and keeps its default. The
			// "bFilter" key holds stopIn, and MainForm_Closing writes it back under the same name.
			if(xmlSettings.LoadFromFile( dllpath + "GPS2BlueA201.xml"))
			{
				String s;

				if((s=xmlSettings.Get("sGPSPort"))!="?") GPSportName=s;
				if((s=xmlSettings.Get("sBluetoothPort"))!="?") BTportName=s;
				// The baud rate must fit in 0 to 65535; a larger stored value makes
				// Convert.ToUInt16 throw out of the constructor. The five rates offered, up to
				// 57600, all fit.
				if((s=xmlSettings.Get("iBaudRate"))!="?") speed=System.Convert.ToUInt16(s);
				if((s=xmlSettings.Get("bFilter"))!="?") stopIn=System.Convert.ToBoolean(s);
				if((s=xmlSettings.Get("bBT"))!="?") stopBT=System.Convert.ToBoolean(s);
				if((s=xmlSettings.Get("bTCP"))!="?") stopTCP=System.Convert.ToBoolean(s);
				if((s=xmlSettings.Get("bFilterNMEA"))!="?") filterNMEA=System.Convert.ToBoolean(s);
				if((s=xmlSettings.Get("bDisableTurnOff"))!="?") Zendalia.GpsApi.DeviceSleep.disableTurnOff=System.Convert.ToBoolean(s);
				if((s=xmlSettings.Get("bCompressNMEA"))!="?") compressNMEA=System.Convert.ToBoolean(s);
				if((s=xmlSettings.Get("bShowStatus"))!="?") showStatus=System.Convert.ToBoolean(s);
				if((s=xmlSettings.Get("sPOIpath"))!="?") POIpath=s;
                if ((s = xmlSettings.Get("bIPAutodetect")) != "?") RemoteIPAutodetection = Convert.ToBoolean(s);
                if ((s = xmlSettings.Get("sIPManual")) != "?") ManualRemoteIP = s;
                // The same 0 to 65535 range applies to the TCP port number.
                if ((s = xmlSettings.Get("iIPPort")) != "?") RemotePortNumber = Convert.ToUInt16(s);
				if((s=xmlSettings.Get("bWorkaroundGIDBug"))!="?") bWorkaroundGIDBug=System.Convert.ToBoolean(s);
			}


			// Contact GPS wherever GPS software listens (GID or not)
			GPSport=new Zendalia.GpsApi.GPSSerialPort(GPSportName,speed);

			// Port that sends data to PDA interface
			bluetoothPort=new SerialPort(BTportName, speed, Parity.None, 8, StopBits.One);

			
			// Every link starts closed and PreviousDSR starts at 0, so the first tick after On
			// opens everything and logs each step.
			PreviousDSR=0;
			BluePortOpened=false;
			TCPPortOpened=false;
			GPSPortOpened=false;

			forminit=false;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
 		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Saves the current settings under the same keys the constructor reads. The baud rate is
		/// taken from bluetoothPort; cmbSpeed_SelectedIndexChanged keeps it equal to the GPS rate.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string dllpath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
			dllpath = System.IO.Path.GetDirectoryName(dllpath)+"\\";

			CXmlSettings xmlSettings = new CXmlSettings();

			// A log still open is closed, so its buffered data (and a gzip file's end) is written.
			if(lograw) { lograw=false; LogStream.Close(); }

			xmlSettings.Set("sGPSPort",GPSport.PortName);
			xmlSettings.Set("sBluetoothPort",bluetoothPort.PortName);
			xmlSettings.Set("iBaudRate",bluetoothPort.BaudRate.ToString());
			xmlSettings.Set("bFilter",stopIn.ToString());
			xmlSettings.Set("bBT",stopBT.ToString());
			xmlSettings.Set("bTCP",stopTCP.ToString());
			xmlSettings.Set("bFilterNMEA",filterNMEA.ToString());
			xmlSettings.Set("bDisableTurnOff",Zendalia.GpsApi.DeviceSleep.disableTurnOff.ToString());
			xmlSettings.Set("bCompressNMEA",compressNMEA.ToString());
			xmlSettings.Set("bShowStatus",showStatus.ToString());
			xmlSettings.Set("sPOIpath",POIpath);
            xmlSettings.Set("bIPAutodetect", RemoteIPAutodetection.ToString());
            xmlSettings.Set("sIPManual", ManualRemoteIP);
            xmlSettings.Set("iIPPort", RemotePortNumber.ToString());
			xmlSettings.Set("bWorkaroundGIDBug",bWorkaroundGIDBug.ToString());
			
			xmlSettings.SaveToFile( dllpath + "GPS2BlueA201.xml","GPS2BT");
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.MenuItem menuLogSettings;
            System.Windows.Forms.MenuItem menuFile;
            System.Windows.Forms.MenuItem menuAdjustClock;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuLogKeep = new System.Windows.Forms.MenuItem();
            this.menuLogCompress = new System.Windows.Forms.MenuItem();
            this.menuLogging = new System.Windows.Forms.MenuItem();
            this.chkStopIn = new System.Windows.Forms.MenuItem();
            this.menuDisableTurnOff = new System.Windows.Forms.MenuItem();
            this.menuTomtomPOI = new System.Windows.Forms.MenuItem();
            this.menuClockRMC = new System.Windows.Forms.MenuItem();
            this.menuClockZDA = new System.Windows.Forms.MenuItem();
            this.menuStatus = new System.Windows.Forms.MenuItem();
            this.menuGetMyIP = new System.Windows.Forms.MenuItem();
            this.menuTCPIPSettings = new System.Windows.Forms.MenuItem();
            this.menuResetSiRF = new System.Windows.Forms.MenuItem();
            this.menuColdStart = new System.Windows.Forms.MenuItem();
            this.menuWarmStart = new System.Windows.Forms.MenuItem();
            this.menuHotStart = new System.Windows.Forms.MenuItem();
            this.menuFactoryReset = new System.Windows.Forms.MenuItem();
            this.menuGIDBug = new System.Windows.Forms.MenuItem();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer();
            this.lstResults = new System.Windows.Forms.ListBox();
            this.cmbGPS = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbBT = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbSpeed = new System.Windows.Forms.ComboBox();
            this.chkRedirect = new System.Windows.Forms.CheckBox();
            this.labBytesSent = new System.Windows.Forms.Label();
            this.imageListLED = new System.Windows.Forms.ImageList();
            this.pictureBoxLED = new System.Windows.Forms.PictureBox();
            this.labelSV = new System.Windows.Forms.Label();
            this.labelSF = new System.Windows.Forms.Label();
            this.labelLat = new System.Windows.Forms.Label();
            this.labelLong = new System.Windows.Forms.Label();
            this.checkBoxTCP = new System.Windows.Forms.CheckBox();
            this.menuDecrypt = new System.Windows.Forms.MenuItem();
            menuLogSettings = new System.Windows.Forms.MenuItem();
            menuFile = new System.Windows.Forms.MenuItem();
            menuAdjustClock = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // menuLogSettings
            // 
            menuLogSettings.MenuItems.Add(this.menuLogKeep);
            menuLogSettings.MenuItems.Add(this.menuLogCompress);
            menuLogSettings.Text = "L&og settings";
            // 
            // menuLogKeep
            // 
            this.menuLogKeep.Text = "&Keep only GGA, GLL, RMC and VTG";
            this.menuLogKeep.Click += new System.EventHandler(this.menuLogKeep_Click);
            // 
            // menuLogCompress
            // 
            this.menuLogCompress.Enabled = false;
            this.menuLogCompress.Text = "&Compress log files";
            this.menuLogCompress.Click += new System.EventHandler(this.menuLogCompress_Click);
            // 
            // menuFile
            // 
            menuFile.MenuItems.Add(this.menuLogging);
            menuFile.MenuItems.Add(menuLogSettings);
            menuFile.MenuItems.Add(this.chkStopIn);
            menuFile.MenuItems.Add(this.menuDisableTurnOff);
            menuFile.MenuItems.Add(this.menuTomtomPOI);
            menuFile.MenuItems.Add(menuAdjustClock);
            menuFile.MenuItems.Add(this.menuStatus);
            menuFile.MenuItems.Add(this.menuGetMyIP);
            menuFile.MenuItems.Add(this.menuTCPIPSettings);
            menuFile.MenuItems.Add(this.menuResetSiRF);
            menuFile.MenuItems.Add(this.menuGIDBug);
            menuFile.MenuItems.Add(this.menuDecrypt);
            menuFile.Text = "&File";
            // 
            // menuLogging
            // 
            this.menuLogging.Text = "&Log processed raw data...";
            this.menuLogging.Click += new System.EventHandler(this.menuLogging_Click);
            // 
            // chkStopIn
            // 
            this.chkStopIn.Checked = true;
            this.chkStopIn.Text = "&Filter incoming command";
            this.chkStopIn.Click += new System.EventHandler(this.chkStopIn_Click);
            // 
            // menuDisableTurnOff
            // 
            this.menuDisableTurnOff.Text = "&Disable powersaving";
            this.menuDisableTurnOff.Click += new System.EventHandler(this.menuDisableTurnOff_Click);
            // 
            // menuTomtomPOI
            // 
            this.menuTomtomPOI.Text = "&Tomtom POI from coordinates...";
            this.menuTomtomPOI.Click += new System.EventHandler(this.menuTomtomPOI_Click);
            // 
            // menuAdjustClock
            // 
            menuAdjustClock.MenuItems.Add(this.menuClockRMC);
            menuAdjustClock.MenuItems.Add(this.menuClockZDA);
            menuAdjustClock.Text = "&Adjust PDA clock to GPS time";
            // 
            // menuClockRMC
            // 
            this.menuClockRMC.Text = "From &RMC";
            this.menuClockRMC.Click += new System.EventHandler(this.menuClockRMC_Click);
            // 
            // menuClockZDA
            // 
            this.menuClockZDA.Text = "From &ZDA";
            this.menuClockZDA.Click += new System.EventHandler(this.menuClockZDA_Click);
            // 
            // menuStatus
            // 
            this.menuStatus.Text = "&Show status if GID used";
            this.menuStatus.Click += new System.EventHandler(this.menuStatus_Click);
            // 
            // menuGetMyIP
            // 
            this.menuGetMyIP.Text = "&What\'s my IP";
            this.menuGetMyIP.Click += new System.EventHandler(this.menuGetMyIP_Click);
            // 
            // menuTCPIPSettings
            // 
            this.menuTCPIPSettings.Text = "&Remote TCP/IP settings...";
            this.menuTCPIPSettings.Click += new System.EventHandler(this.menuTCPIPSettings_Click);
            // 
            // menuResetSiRF
            // 
            this.menuResetSiRF.MenuItems.Add(this.menuColdStart);
            this.menuResetSiRF.MenuItems.Add(this.menuWarmStart);
            this.menuResetSiRF.MenuItems.Add(this.menuHotStart);
            this.menuResetSiRF.MenuItems.Add(this.menuFactoryReset);
            this.menuResetSiRF.Text = "Reset S&iRF chipset";
            // 
            // menuColdStart
            // 
            this.menuColdStart.Text = "&Cold Start";
            this.menuColdStart.Click += new System.EventHandler(this.menuColdStart_Click);
            // 
            // menuWarmStart
            // 
            this.menuWarmStart.Text = "&Warm Start";
            this.menuWarmStart.Click += new System.EventHandler(this.menuWarmStart_Click);
            // 
            // menuHotStart
            // 
            this.menuHotStart.Text = "&Hot Start";
            this.menuHotStart.Click += new System.EventHandler(this.menuHotStart_Click);
            // 
            // menuFactoryReset
            // 
            this.menuFactoryReset.Text = "&Factory Reset";
            this.menuFactoryReset.Click += new System.EventHandler(this.menuFactoryReset_Click);
            // 
            // menuGIDBug
            // 
            this.menuGIDBug.Text = "&Workaround GID long/lat bug";
            this.menuGIDBug.Click += new System.EventHandler(this.menuGIDBug_Click);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(menuFile);
            this.mainMenu1.MenuItems.Add(this.menuExit);
            // 
            // menuExit
            // 
            this.menuExit.Text = "Exit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // btnClear
            // 
            this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClear.Location = new System.Drawing.Point(13, 240);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(40, 20);
            this.btnClear.TabIndex = 8;
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(13, 60);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(40, 20);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "On";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(59, 60);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(40, 20);
            this.btnStop.TabIndex = 1;
            this.btnStop.Text = "Off";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lstResults
            // 
            this.lstResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstResults.Location = new System.Drawing.Point(13, 90);
            this.lstResults.Name = "lstResults";
            this.lstResults.Size = new System.Drawing.Size(211, 142);
            this.lstResults.TabIndex = 7;
            // 
            // cmbGPS
            // 
            this.cmbGPS.Items.Add("COM0:");
            this.cmbGPS.Items.Add("COM1:");
            this.cmbGPS.Items.Add("COM2:");
            this.cmbGPS.Items.Add("COM3:");
            this.cmbGPS.Items.Add("COM4:");
            this.cmbGPS.Items.Add("COM5:");
            this.cmbGPS.Items.Add("COM6:");
            this.cmbGPS.Items.Add("COM7:");
            this.cmbGPS.Items.Add("COM8:");
            this.cmbGPS.Items.Add("COM9:");
            this.cmbGPS.Location = new System.Drawing.Point(52, 8);
            this.cmbGPS.Name = "cmbGPS";
            this.cmbGPS.Size = new System.Drawing.Size(56, 22);
            this.cmbGPS.TabIndex = 2;
            this.cmbGPS.SelectedIndexChanged += new System.EventHandler(this.cmbGPS_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(13, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 20);
            this.label1.Text = "GPS";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cmbBT
            // 
            this.cmbBT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbBT.Items.Add("COM0:");
            this.cmbBT.Items.Add("COM1:");
            this.cmbBT.Items.Add("COM2:");
            this.cmbBT.Items.Add("COM3:");
            this.cmbBT.Items.Add("COM4:");
            this.cmbBT.Items.Add("COM5:");
            this.cmbBT.Items.Add("COM6:");
            this.cmbBT.Items.Add("COM7:");
            this.cmbBT.Items.Add("COM8:");
            this.cmbBT.Items.Add("COM9:");
            this.cmbBT.Location = new System.Drawing.Point(168, 33);
            this.cmbBT.Name = "cmbBT";
            this.cmbBT.Size = new System.Drawing.Size(56, 22);
            this.cmbBT.TabIndex = 6;
            this.cmbBT.SelectedIndexChanged += new System.EventHandler(this.cmbBT_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.Location = new System.Drawing.Point(114, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 20);
            this.label3.Text = "Speed";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cmbSpeed
            // 
            this.cmbSpeed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbSpeed.Items.Add("4800");
            this.cmbSpeed.Items.Add("9600");
            this.cmbSpeed.Items.Add("19200");
            this.cmbSpeed.Items.Add("38400");
            this.cmbSpeed.Items.Add("57600");
            this.cmbSpeed.Location = new System.Drawing.Point(168, 8);
            this.cmbSpeed.Name = "cmbSpeed";
            this.cmbSpeed.Size = new System.Drawing.Size(56, 22);
            this.cmbSpeed.TabIndex = 3;
            this.cmbSpeed.SelectedIndexChanged += new System.EventHandler(this.cmbSpeed_SelectedIndexChanged);
            // 
            // chkRedirect
            // 
            this.chkRedirect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkRedirect.AutoCheck = false;
            this.chkRedirect.Location = new System.Drawing.Point(120, 35);
            this.chkRedirect.Name = "chkRedirect";
            this.chkRedirect.Size = new System.Drawing.Size(42, 20);
            this.chkRedirect.TabIndex = 5;
            this.chkRedirect.Text = "BT";
            this.chkRedirect.Click += new System.EventHandler(this.chkRedirect_Click);
            // 
            // labBytesSent
            // 
            this.labBytesSent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labBytesSent.Location = new System.Drawing.Point(105, 61);
            this.labBytesSent.Name = "labBytesSent";
            this.labBytesSent.Size = new System.Drawing.Size(119, 20);
            this.labBytesSent.Text = "?";
            // 
            // imageListLED
            // 
            this.imageListLED.Images.Clear();
            this.imageListLED.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageListLED.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imageListLED.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.imageListLED.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
            this.imageListLED.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
            // 
            // pictureBoxLED
            // 
            this.pictureBoxLED.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxLED.Location = new System.Drawing.Point(208, 241);
            this.pictureBoxLED.Name = "pictureBoxLED";
            this.pictureBoxLED.Size = new System.Drawing.Size(16, 16);
            // 
            // labelSV
            // 
            this.labelSV.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSV.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelSV.Location = new System.Drawing.Point(164, 235);
            this.labelSV.Name = "labelSV";
            this.labelSV.Size = new System.Drawing.Size(40, 14);
            this.labelSV.Text = "SV: 0";
            // 
            // labelSF
            // 
            this.labelSF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSF.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelSF.Location = new System.Drawing.Point(164, 249);
            this.labelSF.Name = "labelSF";
            this.labelSF.Size = new System.Drawing.Size(40, 14);
            this.labelSF.Text = "SF: 0";
            // 
            // labelLat
            // 
            this.labelLat.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLat.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelLat.Location = new System.Drawing.Point(63, 249);
            this.labelLat.Name = "labelLat";
            this.labelLat.Size = new System.Drawing.Size(95, 14);
            this.labelLat.Text = "Lat: ";
            // 
            // labelLong
            // 
            this.labelLong.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLong.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelLong.Location = new System.Drawing.Point(63, 235);
            this.labelLong.Name = "labelLong";
            this.labelLong.Size = new System.Drawing.Size(95, 14);
            this.labelLong.Text = "Long: ";
            // 
            // checkBoxTCP
            // 
            this.checkBoxTCP.AutoCheck = false;
            this.checkBoxTCP.Location = new System.Drawing.Point(13, 35);
            this.checkBoxTCP.Name = "checkBoxTCP";
            this.checkBoxTCP.Size = new System.Drawing.Size(66, 20);
            this.checkBoxTCP.TabIndex = 4;
            this.checkBoxTCP.Text = "TCP/IP";
            this.checkBoxTCP.Click += new System.EventHandler(this.checkBoxTCP_Click);
            // 
            // menuDecrypt
            // 
            this.menuDecrypt.Text = "Decipher &geocaching hint...";
            this.menuDecrypt.Click += new System.EventHandler(this.menuDecrypt_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.LightBlue;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.checkBoxTCP);
            this.Controls.Add(this.labelLat);
            this.Controls.Add(this.labelLong);
            this.Controls.Add(this.labelSF);
            this.Controls.Add(this.labelSV);
            this.Controls.Add(this.pictureBoxLED);
            this.Controls.Add(this.labBytesSent);
            this.Controls.Add(this.chkRedirect);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbSpeed);
            this.Controls.Add(this.cmbBT);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbGPS);
            this.Controls.Add(this.lstResults);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnClear);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Menu = this.mainMenu1;
            this.Name = "MainForm";
            this.Text = "GPS2Blue";
            this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);

		}
		#endregion

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			lstResults.Items.Clear();
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		
		/// <summary>
		/// Only arms the timer: the first tick fires after 3000 ms, and all port opening happens in
		/// timer1_Tick. The byte counter restarts at 0 for each session.
		/// </summary>
		private void btnStart_Click(object sender, System.EventArgs e)
		{
            try
            {
                NbSentBytes = 0;
                timer1.Interval = 3000;
                timer1.Enabled = true;
            }
            catch
            {
                StopAll();
            }
		}

		private void btnStop_Click(object sender, System.EventArgs e)
		{
            StopAll();
		}
		
		/// <summary>
		/// Stops the timer first so no tick runs against half-closed ports. It then closes the GPS
		/// and serial ports, and the TCP socket if one is open. PreviousDSR goes back to 0 so the
		/// next On logs from the start again.
		/// </summary>
		private void StopAll()
		{
			timer1.Enabled = false;

            CloseGPS();

			lstResults.Items.Add("GPS port closed");
			bluetoothPort.Close();
			PreviousDSR=0;
			BluePortOpened = false;
			lstResults.Items.Add("Bluetooth port closed");
			if(TCPPortOpened) CloseTCP();

			lstResults.TopIndex=lstResults.Items.Add("Tap 'On' to enable GPS");
		}


        /// <summary>
        /// Runs one pass of the relay. If TCP is wanted but not connected, it tries to connect; a
        /// failure is logged and retried on the next tick. It opens the serial port once (or only
        /// marks it open when serial output is off). When the link is usable it opens the GPS,
        /// reads a chunk, updates the status display, sends to TCP, logs, writes to serial, and
        /// relays incoming commands. Otherwise it closes the GPS and waits at 3000 ms. Exceptions
        /// select the back-off path in the catch blocks.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The non-short-circuit & gives the same result as && here; the connect is tried
                // on every tick until it succeeds.
                if (!TCPPortOpened & !stopTCP)
                {
                    try
                    {
                        IPAddress RemoteIP;
                        if (RemoteIPAutodetection) RemoteIP = TCPSettings.DetectServerIP();
                        else RemoteIP = IPAddress.Parse(ManualRemoteIP);
                        IPEndPoint RemoteHost = new IPEndPoint(RemoteIP, RemotePortNumber);
                        TCPPort = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        lstResults.TopIndex = lstResults.Items.Add("Connecting to " + RemoteIP.ToString());
                        TCPPort.Connect(RemoteHost);
                        TCPPortOpened = true;
                    }
                    catch
                    {
                        // The socket of the failed attempt is closed; the next tick makes a new one.
                        if (TCPPort != null) TCPPort.Close();
                        lstResults.TopIndex = lstResults.Items.Add("Problem connecting to TCP/IP");
                    }
                }
                if (!BluePortOpened)
                {
                    if (!stopBT)
                    {
                        bluetoothPort.Open();
                        lstResults.TopIndex=lstResults.Items.Add("Bluetooth is ON, port opened");
                    }
                    // Set even when serial output is off, so the condition below lets data flow to
                    // TCP alone without any DSR line.
                    BluePortOpened = true;
                }
                // With serial output on, data flows only while the remote side holds DSR. With it
                // off, the first clause is always true once the flag above is set.
                if ((stopBT&&BluePortOpened) || bluetoothPort.DsrHolding)
                {
                    // Runs only on the change into state 2: the GPS is opened, the log parser is
                    // reset, and polling speeds up to 500 ms.
                    if (PreviousDSR != 2)
                    {
                        if(!stopBT) lstResults.Items.Add("Bluetooth port connected!");
                        goodnextlog = 0;
                        GPSport.Open();
                        GPSPortOpened = true;
                        lstResults.TopIndex = lstResults.Items.Add("GPS Port opened. Processing data...");
                        PreviousDSR = 2;
                        timer1.Interval = 500;
                    }
                    int nb = GPSport.Read(buffer1, BUFLENGTH - 1);
                    if (nb > 0)
                    {
                        NbSentBytes += nb;
                        labBytesSent.Text = NBBYTES + NbSentBytes.ToString();
                        // The status display is refreshed only when it is enabled, the form is in
                        // the foreground, and the GPS port reports IsGID.
                        if (showStatus && activated && GPSport.IsGID())
                        {
                            // Compute LED
                            Zendalia.GpsApi.Gps.GPS_POSITION gpos=new Zendalia.GpsApi.Gps.GPS_POSITION();
                            // LED image index: 1 means no usable position, 2 means at least one
                            // satellite used, 3 a 3D fix, 4 a DGPS fix. DGPS is checked last, so
                            // it wins over 3D. Index 0 is the idle image set by CloseGPS.
                            int imgnb=1;
                            
                            if(GPSport.GPSGetPosition(ref gpos))
                            {
                                if ((gpos.dwValidFields & Zendalia.GpsApi.Gps.GPS_VALID_SATELLITES_IN_VIEW) != 0)
                                    labelSV.Text="SV: "+gpos.dwSatellitesInView.ToString();
                                else
                                    labelSV.Text="SV: 0";
								if ((gpos.dwValidFields & Zendalia.GpsApi.Gps.GPS_VALID_SATELLITE_COUNT) != 0)
                                {
                                    labelSF.Text="SF: "+gpos.dwSatelliteCount.ToString();
                                    if(gpos.dwSatelliteCount>0)
                                    {
										// The correction is applied before the valid-field checks,
										// and only when the satellite count is above 0.
										if(bWorkaroundGIDBug)
										{
											gpos.dblLatitude=WorkaroundGIDBug(gpos.dblLatitude);
											gpos.dblLongitude=WorkaroundGIDBug(gpos.dblLongitude);
										}
                                        if ((gpos.dwValidFields & Zendalia.GpsApi.Gps.GPS_VALID_LONGITUDE) != 0)
                                            labelLong.Text = "Long: " + Math.Round(gpos.dblLongitude, 6).ToString();

                                        if ((gpos.dwValidFields & Zendalia.GpsApi.Gps.GPS_VALID_LATITUDE) != 0)
                                            labelLat.Text = "Lat: " + Math.Round(gpos.dblLatitude, 6).ToString();

                                        imgnb=2;
                                        if((gpos.FixType==Zendalia.GpsApi.Gps.GPS_FIX_TYPE.GPS_FIX_3D))
                                            imgnb=3;
                                        if((gpos.FixQuality==Zendalia.GpsApi.Gps.GPS_FIX_QUALITY.GPS_FIX_QUALITY_DGPS))
                                            imgnb=4;
                                    }
                                }
								else
									labelSF.Text="SF: 0";
                            }
							pictureBoxLED.Image=imageListLED.Images[imgnb];
                        }
                        if(TCPPortOpened)
                        {
                            // Reset before BeginSend so that the WaitOne below waits for this
                            // send, not an earlier one.
                            sendDone.Reset();
                            sendFailed = false;
                            TCPPort.BeginSend(buffer1,0,nb,SocketFlags.None, new AsyncCallback(SendCallback), TCPPort);
                        }
                        if (lograw)
                        {
                            // Filtering applies only below 20000 baud, the range this code treats
                            // as NMEA. Otherwise every byte is logged.
                            if (GPSport.BaudRate < 20000 & filterNMEA)
                            {
                                for (int n = 0; n < nb; n++)
                                {
                                    if (goodnextlog == 0)
                                    {
                                        // 36 is '$'. It arms all four prefixes, but the '$' itself
                                        // is not written yet.
                                        if (buffer1[n] == 36) {goodnextlog=1; goodmess[0]=goodmess[1]=goodmess[2]=goodmess[3]=true;}
                                    }
                                    else if(goodnextlog!=6)
                                    {
                                       for(int l=0;l<4;l++)
                                       {
                                           // Compares byte goodnextlog of each prefix, 1 to 5,
                                           // which covers the five letters after '$'.
                                           if(buffer1[n]!=(messages[l])[goodnextlog]) goodmess[l]=false;
                                       }
                                       if (!goodmess[0]&!goodmess[1]&!goodmess[2]&!goodmess[3])
                                           goodnextlog = 0;
                                       else
                                       {
                                           goodnextlog++;
                                           // After '$' and five matching letters, the prefix
                                           // matched is written in full to stand in for the
                                           // consumed bytes. At most one flag can still be set,
                                           // because the four prefixes differ. Example: "$GPRMC"
                                           // matches only messages[2].
                                           if (goodnextlog == 6)
                                           {
                                               for (int ll = 0; ll < 4; ll++)
                                               {
                                                   if (goodmess[ll]) 
                                                       LogStream.Write(System.Text.Encoding.ASCII.GetBytes(messages[ll]), 0, System.Text.Encoding.ASCII.GetByteCount(messages[ll]));
                                               }
                                           }
                                       }
                                    }
                                    else{
                                        // Copies the body byte by byte until 10 (line feed), which
                                        // ends the sentence and restarts the search. Unwanted
                                        // sentences such as $GPGSV drop out at their fifth
                                        // character and are never written.
                                        LogStream.Write(buffer1[n]);
                                        if (buffer1[n] == 10) goodnextlog = 0;
                                    }
                                }
                            }
                            else
                                LogStream.Write(buffer1, 0, nb);
                        }
                        // Serial output is written only while DSR is still held; this is checked
                        // again after the read.
                        if (!stopBT&&bluetoothPort.DsrHolding) bluetoothPort.Write(buffer1, 0, nb);
                        // Blocks until SendCallback signals, so the buffer is not overwritten by
                        // the next read while BeginSend may still be using it. A failed send is
                        // raised here, which closes the TCP/IP port.
                        if(TCPPortOpened)
                        {
                            sendDone.WaitOne();
                            if (sendFailed) throw new SocketException();
                        }
                    }
                    byte[] bBuf1;
                    if (!stopBT)
                    {
                        // Send incoming commands
                        if (bluetoothPort.BytesToRead > 0)
                        {
                            // The buffer has 513 bytes but the read asks for at most 512. Commands
                            // are always read so they do not pile up; stopIn decides whether they
                            // reach the GPS.
                            bBuf1 = new Byte[513];
                            lstResults.Items.Add("Incoming commands...");
                            int nb1 = 512;
                            nb1 = bluetoothPort.Read(bBuf1, 0, nb1);
                            if (stopIn) lstResults.TopIndex = lstResults.Items.Add("...blocked.");
                            else
                            {
                                GPSport.Write(bBuf1, nb1);
                                lstResults.TopIndex = lstResults.Items.Add("...transfered.");
                            }
                        }
                    }

                    if (TCPPortOpened)
                    {
                        // Send incoming commands
                        if (TCPPort.Available>0)
                        {
                            bBuf1 = new Byte[513];
                            lstResults.Items.Add("Incoming commands...");
                            int nb1 = 512;
                            // Receive returns at most 512 bytes, and the count it returns is what
                            // gets forwarded.
                            nb1=TCPPort.Receive(bBuf1,nb1,SocketFlags.None);
                            if (stopIn) lstResults.TopIndex = lstResults.Items.Add("...blocked.");
                            else
                            {
                                GPSport.Write(bBuf1, nb1);
                                lstResults.TopIndex = lstResults.Items.Add("...transfered.");
                            }
                        }
                    }

                }
                else
                {
                    if (PreviousDSR != 1)
                    {
                        PreviousDSR = 1;
                        lstResults.TopIndex=lstResults.Items.Add("Bluetooth Port not connected, waiting...");
                        if (GPSPortOpened)
                        {
                            CloseGPS();
                            lstResults.TopIndex=lstResults.Items.Add("GPS Port closed, waiting...");
                        }
                        timer1.Interval = 3000;
                    }
                }
            }
            catch (SocketException)
            {
                // TCP errors, including a failed send rethrown above, close only the socket.
                // Serial and GPS keep running, and the next tick reconnects if TCP is still
                // enabled.
                lstResults.TopIndex = lstResults.Items.Add("Problem in TCP/IP.");
                this.CloseTCP();
            }
            catch
            {
                // Logs and cleans up only on the first error after a start (0) or while running
                // (2). States 1 and 3 fail quietly, so a Bluetooth link that stays off does not
                // flood the list.
                if (PreviousDSR == 0 | PreviousDSR == 2)
                {
                    if(!stopBT) lstResults.TopIndex=lstResults.Items.Add("IO exception. Bluetooth off?");
                    lstResults.TopIndex=lstResults.Items.Add("Waiting for bluetooth to be enabled...");

                    if (PreviousDSR == 2)
                    {
                        CloseGPS();
						bluetoothPort.Close();
						BluePortOpened = false;
						if(TCPPortOpened) this.CloseTCP();
                    }
					PreviousDSR=3;
                }
                // Backs off to 5000 ms. A later successful tick reopens the ports, because
                // BluePortOpened was cleared and PreviousDSR is no longer 2.
                timer1.Interval = 5000;
            }
        }
		
		/// <summary>
		/// Errors from Shutdown or Close are swallowed. The finally block still clears
		/// TCPPortOpened, so the next tick can make a new socket.
		/// </summary>
		private void CloseTCP()
		{
			try
			{
			    TCPPort.Shutdown(SocketShutdown.Both);
			    TCPPort.Close();
			}
			catch
			{}
			finally
			{
				TCPPortOpened=false;
				lstResults.TopIndex=lstResults.Items.Add("TCP/IP port closed.");
			}
		}
		
		private double WorkaroundGIDBug(double dbl)
		{
			// Treats the value as ddmm.mmmm and converts it to decimal degrees. Example: 4530.0
			// becomes 45.30, so 45 degrees plus 0.30 * 100/60 = 0.5, giving 45.5. The sign is
			// put back after the conversion, so south and west stay negative.
			int sign=(dbl<0?-1:1);
			// Example for a negative value: -7330.0 becomes -73.30, then 73.30; the whole part is
			// 73 and 0.30 * 100/60 = 0.5, so the result is -73.5.
			dbl/=100;
			dbl=Math.Abs(dbl);
			int intpart=(int)dbl;
			double decpart=((dbl-intpart)*(100.0/60));
			return sign*((intpart+decpart));
		}
		
		/// <summary>
		/// Adds the GID port to the GPS list if it is not already there. Log compression is enabled
		/// only when the zlib check passes; otherwise compressNMEA is forced off. The controls are
		/// then synced with the loaded settings, and forminit is set last so the SelectedIndex
		/// assignments here do not trigger reconfiguration. Startup starts automatically when
		/// Program.bAutoRun is set.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			pictureBoxLED.Image=imageListLED.Images[0];

			if(GPSport.GIDportname!="")
			{
				if(MainForm.FindString(cmbGPS,GPSport.GIDportname)==-1)
					cmbGPS.Items.Add(GPSport.GIDportname);
			}

            if (Zendalia.GpsApi.ZLibCE.IsZLibGood())
            {
                menuLogCompress.Enabled = true;
            }
            else
            {
                compressNMEA = false;
            }
			// FindString returns -1 for an unknown name, which leaves the combo box with no
			// selection.
			cmbBT.SelectedIndex=MainForm.FindString(cmbBT,bluetoothPort.PortName);
			cmbGPS.SelectedIndex=MainForm.FindString(cmbGPS,GPSport.PortName);
			cmbSpeed.SelectedIndex=MainForm.FindString(cmbSpeed,bluetoothPort.BaudRate.ToString());
			chkStopIn.Checked=stopIn;
			chkRedirect.Checked=!stopBT;
			checkBoxTCP.Checked=!stopTCP;
			menuLogKeep.Checked=filterNMEA;
			menuDisableTurnOff.Checked=Zendalia.GpsApi.DeviceSleep.disableTurnOff;
            menuLogCompress.Checked = compressNMEA;
			menuStatus.Checked=showStatus;
			menuGIDBug.Checked=bWorkaroundGIDBug;

			this.Text+=" "+VERSION;
			labBytesSent.Text=NBBYTES;
			lstResults.Items.Add("GPS2Blue V. "+VERSION+" by Zendalia");
			lstResults.Items.Add("Web: gps2blue-home.example");
			lstResults.Items.Add("Forum: www.gpspassion.com");
			lstResults.Items.Add("If you use me, a donation is welcome");
			if(GPSport.GIDportname!="")
				lstResults.Items.Add("GID port: "+GPSport.GIDportname);
			else
				lstResults.Items.Add("GID not available.");
			forminit=true;

            if (Program.bAutoRun) btnStart_Click(this, null);
		}

		/// <summary>
		/// Runs on a thread-pool thread. It records failure in the static flag before the finally
		/// block signals, so the waiting tick sees the result only after it is complete.
		/// </summary>
		private static void SendCallback(IAsyncResult ar) {
			// Retrieve the socket from the state object.
			try
			{
				Socket handler = (Socket)ar.AsyncState;
				handler.EndSend(ar);
			}
			catch{ sendFailed = true; }
			finally
			{
				// Signal that the send is over, done or failed.
				sendDone.Set();
			}
		}
		
		/// <summary>
		/// Ignored during form setup. The port name cannot change while the GPS port is open; the
		/// combo box keeps the new selection even when the change is refused.
		/// </summary>
		private void cmbGPS_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(forminit)
			{
				if(GPSPortOpened)
				{
					lstResults.TopIndex = lstResults.Items.Add("GPS port must be closed.");
					return;
				}
                GPSport.PortName = cmbGPS.SelectedItem.ToString();
                lstResults.TopIndex=lstResults.Items.Add("GPS port set to " + cmbGPS.SelectedItem.ToString()+".");
			}
		}

		private void cmbBT_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(forminit)
			{
				if(BluePortOpened)
				{
					lstResults.TopIndex = lstResults.Items.Add("Bluetooth port must be closed.");
					return;
				}
                bluetoothPort.PortName = cmbBT.SelectedItem.ToString();
                lstResults.TopIndex=lstResults.Items.Add("Bluetooth port set to " + cmbBT.SelectedItem.ToString()+".");
			}
		}

		/// <summary>
		/// One rate is applied to both serial ports, so the GPS and Bluetooth sides always run at
		/// the same speed. This is refused while any link is open.
		/// </summary>
		private void cmbSpeed_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(forminit)
			{
				if(GPSPortOpened | BluePortOpened | TCPPortOpened)
				{
					lstResults.TopIndex = lstResults.Items.Add("Ports must be closed.");
					return;
				}
				GPSport.BaudRate = System.Convert.ToInt32(cmbSpeed.SelectedItem.ToString());
				bluetoothPort.BaudRate = System.Convert.ToInt32(cmbSpeed.SelectedItem.ToString());

				lstResults.TopIndex = lstResults.Items.Add("BaudRates set to " + cmbSpeed.SelectedItem.ToString() + ".");
			}
		}

		/// <summary>
		/// Case-insensitive prefix search: the first s.Length characters of each item are compared
		/// with s. Example: "com1" matches "COM1:" at index 1. A null or empty s, or no match,
		/// returns -1.
		/// </summary>
		public static int FindString(ComboBox ctrl,String s) 
		{
			if (s != null && s != String.Empty) 
			{
				int count=ctrl.Items.Count;
				for(int i=0;i<count;i++)
				{
					String item=ctrl.GetItemText(ctrl.Items[i]);
					if(String.Compare(s,0,item,0,s.Length,true)==0)
						return i;
				}
				return -1;
			}

			return -1;
		}

		/// <summary>
		/// Toggles logging. When starting, it suggests a name of the form GPS_yyyy-MM-dd_HHmmss
		/// (sortable date format, colons removed, 'T' replaced by '_'). The writer type depends on
		/// compressNMEA at that moment; that is why the filter and compression options are locked
		/// while logging is on.
		/// </summary>
		private void menuLogging_Click(object sender, System.EventArgs e)
		{
			if(!lograw)
			{
				SaveFileDialog saveFileDialog1=new SaveFileDialog();
				saveFileDialog1.FileName="GPS_"+DateTime.Now.ToString("s");
				saveFileDialog1.FileName=saveFileDialog1.FileName.Replace(":",null);
				saveFileDialog1.FileName=saveFileDialog1.FileName.Replace("T","_");
				saveFileDialog1.Filter="Log files (*.log)|*.log|All files (*.*)|*.*";
				saveFileDialog1.FilterIndex=1;
				
				if(saveFileDialog1.ShowDialog()==DialogResult.OK)
				{
                    if (compressNMEA)
                        LogStream = new ZLibBinaryWriter(saveFileDialog1.FileName);
                    else
                        LogStream = new ClassicBinaryWriter(saveFileDialog1.FileName);
					if(LogStream!=null)
					{
						lstResults.TopIndex=lstResults.Items.Add("Logging enabled to");
						lstResults.TopIndex=lstResults.Items.Add(" "+saveFileDialog1.FileName);
						lograw=true;
					}
				}
			}
			else
			{
				lograw=false;
				LogStream.Close();
				lstResults.TopIndex=lstResults.Items.Add("Logging disabled.");
			}
			menuLogging.Checked=lograw;
		}

		private void chkStopIn_Click(object sender, System.EventArgs e)
		{
			// Menu items do not toggle on their own, so the check mark is flipped here and then
			// copied to stopIn.
			chkStopIn.Checked=!chkStopIn.Checked;
			stopIn=chkStopIn.Checked;
		}

		/// <summary>
		/// The checkbox has AutoCheck off, so its mark changes only when the toggle is accepted. It
		/// is refused while any link is open, because timer1_Tick reads stopBT to decide which
		/// ports to open.
		/// </summary>
		private void chkRedirect_Click(object sender, System.EventArgs e)
		{
			if(GPSPortOpened | BluePortOpened | TCPPortOpened)
			{
				lstResults.TopIndex = lstResults.Items.Add("Ports must be closed.");
				return;
			}
			stopBT=!stopBT;
			chkRedirect.Checked=!stopBT;
			if(stopBT&stopTCP)
				lstResults.TopIndex=lstResults.Items.Add("No redirection.");
			if(!stopBT)
				lstResults.TopIndex=lstResults.Items.Add("Redirect to bluetooth.");
			if(!stopTCP)
				lstResults.TopIndex=lstResults.Items.Add("Redirect to TCP/IP.");
		}

		/// <summary>
		/// Works the same as chkRedirect_Click but for stopTCP; both report the resulting
		/// combination of outputs.
		/// </summary>
		private void checkBoxTCP_Click(object sender, System.EventArgs e)
		{
			if(GPSPortOpened | BluePortOpened | TCPPortOpened)
			{
				lstResults.TopIndex = lstResults.Items.Add("Ports must be closed.");
				return;
			}
			stopTCP=!stopTCP;
			checkBoxTCP.Checked=!stopTCP;
			if(stopBT&stopTCP)
				lstResults.TopIndex=lstResults.Items.Add("No redirection.");
			if(!stopBT)
				lstResults.TopIndex=lstResults.Items.Add("Redirect to bluetooth.");
			if(!stopTCP)
				lstResults.TopIndex=lstResults.Items.Add("Redirect to TCP/IP.");
		}

		private void menuLogKeep_Click(object sender, System.EventArgs e)
		{
			if(lograw)
			{
				lstResults.TopIndex = lstResults.Items.Add("Logging must be off.");
				return;
			}
			filterNMEA=!filterNMEA;
			menuLogKeep.Checked=filterNMEA;
			lstResults.TopIndex = lstResults.Items.Add(filterNMEA?"NMEA log filtered.":"Log all NMEA data.");
		}

		/// <summary>
		/// The path goes through the dialog's text box, so any edit made there is kept and saved on
		/// closing.
		/// </summary>
		private void menuTomtomPOI_Click(object sender, System.EventArgs e)
		{
			TomtomPOI pForm = new TomtomPOI();
			pForm.textPOIpathname.Text=POIpath;
			pForm.ShowDialog();
			POIpath=pForm.textPOIpathname.Text;
		}

		private void menuLogCompress_Click(object sender, System.EventArgs e)
		{
			if(lograw)
			{
				lstResults.TopIndex = lstResults.Items.Add("Logging must be off.");
				return;
			}
			compressNMEA=!compressNMEA;
			menuLogCompress.Checked=compressNMEA;
			lstResults.TopIndex = lstResults.Items.Add(compressNMEA?"Log compressed.":"Log uncompressed.");
		}

		/// <summary>
		/// Turning the option on blocks device sleep right away only if the GPS is open. In every
		/// other case, including turning it off, sleep is allowed again.
		/// </summary>
		private void menuDisableTurnOff_Click(object sender, System.EventArgs e)
		{
			Zendalia.GpsApi.DeviceSleep.disableTurnOff=!Zendalia.GpsApi.DeviceSleep.disableTurnOff;
			if(Zendalia.GpsApi.DeviceSleep.disableTurnOff && GPSPortOpened) 
                Zendalia.GpsApi.DeviceSleep.DisableDeviceSleep();
			else
                Zendalia.GpsApi.DeviceSleep.EnableDeviceSleep();

			menuDisableTurnOff.Checked=Zendalia.GpsApi.DeviceSleep.disableTurnOff;
			lstResults.TopIndex = lstResults.Items.Add(Zendalia.GpsApi.DeviceSleep.disableTurnOff?"Powersaving disabled.":"Powersaving enabled.");
		}

		private void menuClockRMC_Click(object sender, System.EventArgs e)
		{
			isZDA=false;
			AdjustClock();
		}

		private void menuClockZDA_Click(object sender, System.EventArgs e)
		{
			isZDA=true;
			AdjustClock();
		}
		
		// Adjust clock, in background
		private delegate void CloseWaitDlg();
		private AbortThreadForm dlgthread;
		private Boolean processingDone=false;
		private Boolean isZDA=false;
		private long correctionms=0;
		/// <summary>
		/// Needs every link closed and an NMEA-range baud rate (below 20000). It opens the GPS and
		/// starts BackgroundProcess, then blocks in the modal dialog. Once the dialog is closed, by
		/// the parser or by the user, it sets processingDone, joins the thread and closes the GPS
		/// in the finally block. An open failure only logs "Can't open port."
		/// </summary>
		public void AdjustClock()
		{
			if(GPSPortOpened | BluePortOpened | TCPPortOpened)
			{
				lstResults.TopIndex = lstResults.Items.Add("Ports must be closed.");
				return;
			}
			
			if(GPSport.BaudRate >= 20000)
			{
				lstResults.TopIndex = lstResults.Items.Add("GPS must be in NMEA mode.");
				return;
			}

			try
			{
                GPSport.Open();
                if (GPSport.IsGID())
                {
					lstResults.TopIndex = lstResults.Items.Add("It's best not to use GID.");
                }

				Cursor.Current=Cursors.WaitCursor;
				dlgthread=new AbortThreadForm();
				processingDone=false;
				correctionms=0;
				Thread th=new Thread(new ThreadStart(this.BackgroundProcess));
				th.IsBackground=true;
				th.Start();
				// ShowDialog keeps the UI message loop running, which lets the worker's Invoke of
				// CloseWaitDlgMethod be handled while this method waits.
				dlgthread.ShowDialog();

				processingDone=true;
				th.Join();
				dlgthread.Dispose();
				Cursor.Current=Cursors.Default;
			}
			catch
			{
				lstResults.TopIndex = lstResults.Items.Add("Can't open port.");
			}
			finally
			{
				GPSport.Close();
			}
		}
		
		/// <summary>
		/// Scans GPS bytes for the chosen sentence using the same goodnextlog states as the log
		/// filter, rebuilding the text in curmess from the prefix up to the carriage return. The
		/// first valid sentence that parses sets the system clock, records how far it moved, and
		/// asks the UI thread to close the dialog.
		/// </summary>
		public void BackgroundProcess()
		{
            CloseWaitDlg MyDelegate = new CloseWaitDlg(CloseWaitDlgMethod);
			goodnextlog = 0;
			String curmess="";

			int id=(isZDA?4:2);	// $GPZDA or $GPRMC

			while(!processingDone)
			{
                int nb = GPSport.Read(buffer1, BUFLENGTH - 1);
                for (int n = 0; n < nb; n++)
                {
                    if (goodnextlog == 0)
                    {
                        // 36 is '$'.
                        if (buffer1[n] == 36) {goodnextlog=1;}
                    }
                    else if(goodnextlog==6)
                    {
						// 13 (carriage return) ends the sentence. Invalid or unparsed sentences
						// just restart the search for '$'.
						if (buffer1[n] == 13)
						{
							if(NmeaInterpreter.IsValid(curmess))
							{
								DateTime dt=DateTime.UtcNow;
								if(isZDA?NmeaInterpreter.ParseGPZDA(curmess,ref dt):NmeaInterpreter.ParseGPRMC(curmess,ref dt))
								{
									// The offset is taken before the clock is set, so it measures
									// how far the clock moves. A positive value means the device
									// was behind GPS time.
									TimeSpan ts=(dt-DateTime.UtcNow);
									OpenNETCF.Win32.DateTimeEx.SetSystemTime(dt);
									correctionms=(long)ts.TotalMilliseconds;
									processingDone=true;
                                    this.Invoke(MyDelegate);
                                    // Leaves the byte loop; the while loop then stops because
                                    // processingDone is true.
                                    break;
								}
							}
							goodnextlog=0;
						}
						else curmess+=Convert.ToChar(buffer1[n]);
                    }
                    else{
                        if (buffer1[n] != messages[id][goodnextlog])
                            goodnextlog = 0;
                        else
                        {
                            goodnextlog++;
                            if (goodnextlog == 6)
                                curmess=messages[id];
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Runs on the UI thread through Invoke. Offsets of 1000 ms or less either way are shown as
		/// "&lt; 1 s.". Example: -350 gives "Correction: &lt; 1 s.", while 2500 gives "Correction:
		/// 2500 ms.".
		/// </summary>
		private void CloseWaitDlgMethod()
		{
			dlgthread.Close();

			if(Math.Abs(correctionms)<=1000)
				lstResults.TopIndex = lstResults.Items.Add("Correction: < 1 s.");
			else
				lstResults.TopIndex = lstResults.Items.Add("Correction: "+correctionms+" ms.");
		}

		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			// This flag, together with Deactivate, limits the status polling in timer1_Tick to
			// when the form is in the foreground.
			activated=true;
		}

		private void MainForm_Deactivate(object sender, System.EventArgs e)
		{
			activated=false;
		}

		/// <summary>
		/// Turning status off resets the LED and satellite labels; the latitude and longitude
		/// labels keep their last values.
		/// </summary>
		private void menuStatus_Click(object sender, System.EventArgs e)
		{
			showStatus=!showStatus;
			menuStatus.Checked=showStatus;

			if(!showStatus)
			{
				pictureBoxLED.Image=imageListLED.Images[0];
				labelSV.Text="SV: 0";
				labelSF.Text="SF: 0";
			}
		}

        /// <summary>
        /// Besides closing the port, it resets the LED to the idle image 0 and zeroes the satellite
        /// labels.
        /// </summary>
        private void CloseGPS()
        {
            GPSport.Close();
            GPSPortOpened = false;
            pictureBoxLED.Image = imageListLED.Images[0];
            labelSV.Text = "SV: 0";
            labelSF.Text = "SF: 0";
        }

		private void menuGetMyIP_Click(object sender, System.EventArgs e)
		{
			IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());

			lstResults.Items.Add("My IP:");	
			foreach (IPAddress address in hostEntry.AddressList) 
			{
				String sAddress=address.ToString();
				if(sAddress.IndexOf('%')==-1)
				{
					if(sAddress.LastIndexOf(':')!=-1 && sAddress.Length > sAddress.LastIndexOf(':')+4)
						sAddress=sAddress.Remove(0,sAddress.LastIndexOf(':')+1);
					lstResults.TopIndex = lstResults.Items.Add("* "+sAddress);
				}
			} 

		}

		/// <summary>
		/// Refused while a link is open. The port number must parse into 0 to 65535; other text
		/// makes ToUInt16 throw out of this handler after OK.
		/// </summary>
		private void menuTCPIPSettings_Click(object sender, System.EventArgs e)
		{
			if(GPSPortOpened | BluePortOpened | TCPPortOpened)
			{
				lstResults.TopIndex = lstResults.Items.Add("Ports must be closed.");
				return;
			}

			TCPSettings wIP = new TCPSettings();
			wIP.textBoxPort.Text=((ushort)(RemotePortNumber)).ToString();
			wIP.radioAutomatic.Checked=RemoteIPAutodetection;
			wIP.radioManual.Checked=!RemoteIPAutodetection;
			wIP.SetIp(ManualRemoteIP);
			if(wIP.ShowDialog()==DialogResult.OK)
			{
                RemotePortNumber = Convert.ToUInt16(wIP.textBoxPort.Text);
                RemoteIPAutodetection = wIP.radioAutomatic.Checked;
				ManualRemoteIP=wIP.GetIp();
			}
		}
		
		String[] resetSiRFsent=new string[4];
		private void menuColdStart_Click(object sender, System.EventArgs e)
		{
			SendResetSiRF(0);
		}

		private void menuWarmStart_Click(object sender, System.EventArgs e)
		{
			SendResetSiRF(1);
		}

		private void menuHotStart_Click(object sender, System.EventArgs e)
		{
			SendResetSiRF(2);
		}

		private void menuFactoryReset_Click(object sender, System.EventArgs e)
		{
			SendResetSiRF(3);
		}

		/// <summary>
		/// Sends the selected reset sentence as ASCII bytes. This is allowed only while the relay
		/// has the GPS open below 20000 baud.
		/// </summary>
		private void SendResetSiRF(int type)
		{
			if(GPSPortOpened && GPSport.BaudRate < 20000)
			{
				GPSport.Write(System.Text.Encoding.ASCII.GetBytes(resetSiRFsent[type]), System.Text.Encoding.ASCII.GetByteCount(resetSiRFsent[type]));
				lstResults.TopIndex = lstResults.Items.Add("Reset sent.");	
			}
			else
				lstResults.TopIndex = lstResults.Items.Add("GPS must be opened in NMEA.");	
		}

		private void menuGIDBug_Click(object sender, System.EventArgs e)
		{
			// The flag takes effect on the next status update in timer1_Tick.
			bWorkaroundGIDBug=!bWorkaroundGIDBug;
			menuGIDBug.Checked=bWorkaroundGIDBug;
			lstResults.TopIndex = lstResults.Items.Add(bWorkaroundGIDBug?"Make lat/long correction.":"Leave lat/long.");
		}

        private void menuDecrypt_Click(object sender, System.EventArgs e)
        {
            DecryptForm wDec=new DecryptForm();
            wDec.ShowDialog();
        }
	}
}
