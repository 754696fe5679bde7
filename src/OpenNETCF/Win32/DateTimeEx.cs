/*
 * Wraps the Windows CE coredll time-zone and clock functions. The public methods turn managed
 * values into byte buffers and pass those buffers to the native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace OpenNETCF.Win32
{
	public class DateTimeEx
	{
		#region P/Invoke

		[DllImport("coredll", EntryPoint="GetTimeZoneInformation", SetLastError=true)]
        internal static extern TimeZoneState GetTimeZoneInformationCE (byte[] tzice);

        [DllImport("coredll", EntryPoint="SetTimeZoneInformation", SetLastError=true)]
        internal static extern bool SetTimeZoneInformationCE (byte[] tzice);

		[DllImport("coredll", EntryPoint="SetLocalTime", SetLastError=true)]
		internal static extern bool SetLocalTime (byte[] st);

		[DllImport("coredll", EntryPoint="SetSystemTime", SetLastError=true)]
		internal static extern bool SetSystemTime (byte[] st);

		#endregion
		/// <summary>
		/// Private, so the class is used only through its static members.
		/// </summary>
		private DateTimeEx()
		{}
        public static void SetTimeZoneInformation (TimeZoneInformation tzi) 
		{
			SetTimeZoneInformationCE((byte[])tzi);
		}

		public static TimeZoneState GetTimeZoneInformation (ref TimeZoneInformation tzi)
		{
			return GetTimeZoneInformationCE((byte[])tzi);
		}

		public static void SetLocalTime (DateTime dt) 
		{
			// The DateTime becomes a SystemTime structure serialized to bytes, which goes to the
			// native byte[] overload above.
			SystemTime st = SystemTime.FromDateTime(dt);
			SetLocalTime(st.ToByteArray());
		}

		public static void SetSystemTime (DateTime dt) 
		{
			SystemTime st = SystemTime.FromDateTime(dt);
			// Takes the same path as SetLocalTime, but the native SetSystemTime reads the fields
			// as UTC.
			SetSystemTime(st.ToByteArray());
		}
	}
}
