using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Zendalia.GpsApi
{
	/// <summary>
	/// The GPS receiver's serial port, or the multiplexed port of the GPS Intermediate Driver (GID).
	/// </summary>
	public class GPSSerialPort
	{
		private SerialPort port;
		private String gidPortName = "";

		[DllImport("gpsapi")]
		private static extern IntPtr GPSOpenDevice(IntPtr hNewLocationData, IntPtr hDeviceStateChange, String szDeviceName, int dwFlags);

		[DllImport("gpsapi")]
		private static extern int GPSGetPosition(IntPtr hGPSDevice, ref Gps.GPS_POSITION pGPSPosition, int dwMaximumAge, int dwFlags);

		[DllImport("gpsapi")]
		private static extern int GPSCloseDevice(IntPtr hGPSDevice);

		public GPSSerialPort(String portName, int baudRate)
		{
			port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
			RegistryKey key = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\GPS Intermediate Driver\\Multiplexer");
			if (key != null)
			{
				gidPortName = key.GetValue("DriverInterface", "") as String ?? "";
				key.Close();
			}
		}

		public String PortName
		{
			get { return port.PortName; }
			set { port.PortName = value; }
		}

		public int BaudRate
		{
			get { return port.BaudRate; }
			set { port.BaudRate = value; }
		}

		/// <summary>
		/// The GID's multiplexed port, "" when the GID is not installed; read once, as IsGID runs on
		/// every read of the status.
		/// </summary>
		public String GIDportname
		{
			get { return gidPortName; }
		}

		public bool IsGID()
		{
			return gidPortName != "" && String.Compare(port.PortName, gidPortName, true) == 0;
		}

		/// <summary>
		/// Opens the port; while it is open, the device does not suspend if so chosen.
		/// </summary>
		public void Open()
		{
			port.Open();
			if (DeviceSleep.disableTurnOff) DeviceSleep.DisableDeviceSleep();
		}

		public void Close()
		{
			if (port.IsOpen) port.Close();
			DeviceSleep.EnableDeviceSleep();
		}

		/// <summary>
		/// Returns at once with what is waiting, at most max bytes; 0 when nothing is.
		/// </summary>
		public int Read(byte[] buffer, int max)
		{
			int waiting = port.BytesToRead;
			if (waiting <= 0) return 0;
			return port.Read(buffer, 0, Math.Min(waiting, max));
		}

		public void Write(byte[] buffer, int count)
		{
			port.Write(buffer, 0, count);
		}

		/// <summary>
		/// The GID's current position; true on success.
		/// </summary>
		public bool GPSGetPosition(ref Gps.GPS_POSITION position)
		{
			IntPtr device = GPSOpenDevice(IntPtr.Zero, IntPtr.Zero, null, 0);
			if (device == IntPtr.Zero) return false;
			position.dwVersion = Gps.GPS_VERSION_1;
			position.dwSize = Marshal.SizeOf(typeof(Gps.GPS_POSITION));
			int result = GPSGetPosition(device, ref position, 10000, 0);
			GPSCloseDevice(device);
			return result == 0;
		}
	}
}
