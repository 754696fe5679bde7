// Stand-in for the OpenNETCF Smart Device Framework types that DateTimeEx.cs uses: the Win32
// SYSTEMTIME and TIME_ZONE_INFORMATION records as the byte arrays that coredll reads.
using System;

namespace OpenNETCF.Win32
{
	public enum TimeZoneState
	{
		Unknown = 0,
		Standard = 1,
		Daylight = 2
	}

	/// <summary>
	/// SYSTEMTIME: eight 16-bit fields, year first.
	/// </summary>
	public class SystemTime
	{
		private DateTime time;

		public static SystemTime FromDateTime(DateTime dt)
		{
			SystemTime st = new SystemTime();
			st.time = dt;
			return st;
		}

		public byte[] ToByteArray()
		{
			int[] fields = { time.Year, time.Month, (int)time.DayOfWeek, time.Day, time.Hour, time.Minute, time.Second, time.Millisecond };
			byte[] bytes = new byte[16];
			for (int i = 0; i < fields.Length; i++)
				BitConverter.GetBytes((ushort)fields[i]).CopyTo(bytes, i * 2);
			return bytes;
		}
	}

	/// <summary>
	/// TIME_ZONE_INFORMATION: 172 bytes.
	/// </summary>
	public class TimeZoneInformation
	{
		private byte[] data = new byte[172];

		public static explicit operator byte[](TimeZoneInformation tzi)
		{
			return tzi.data;
		}
	}
}
