using System;
using System.Globalization;

namespace GPS2BlueA201
{
	/// <summary>
	/// Checks NMEA sentences and reads the UTC date and time out of $GPRMC and $GPZDA.
	/// </summary>
	public class NmeaInterpreter
	{
		/// <summary>
		/// True when the XOR of the characters between '$' and '*' equals the two hex digits
		/// after '*'.
		/// </summary>
		public static bool IsValid(String sentence)
		{
			int start = sentence.IndexOf('$');
			int star = sentence.IndexOf('*');
			if (start == -1 || star < start || sentence.Length < star + 3) return false;
			int sum = 0;
			for (int i = start + 1; i < star; i++)
				sum ^= sentence[i];
			int given;
			if (!Int32.TryParse(sentence.Substring(star + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out given))
				return false;
			return sum == given;
		}

		/// <summary>
		/// UTC time from field 1 (hhmmss[.sss]) and date from field 9 (ddmmyy).
		/// </summary>
		public static bool ParseGPRMC(String sentence, ref DateTime dt)
		{
			String[] fields = Fields(sentence);
			if (fields.Length < 10 || fields[9].Length != 6) return false;
			return ToDateTime(fields[1], fields[9].Substring(0, 2), fields[9].Substring(2, 2), "20" + fields[9].Substring(4, 2), ref dt);
		}

		/// <summary>
		/// UTC time from field 1 (hhmmss[.sss]), day, month and year from fields 2, 3 and 4.
		/// </summary>
		public static bool ParseGPZDA(String sentence, ref DateTime dt)
		{
			String[] fields = Fields(sentence);
			if (fields.Length < 5) return false;
			return ToDateTime(fields[1], fields[2], fields[3], fields[4], ref dt);
		}

		private static String[] Fields(String sentence)
		{
			int star = sentence.IndexOf('*');
			return (star == -1 ? sentence : sentence.Substring(0, star)).Split(',');
		}

		private static bool ToDateTime(String time, String day, String month, String year, ref DateTime dt)
		{
			DateTime date;
			double seconds;
			if (time.Length < 6
				|| !DateTime.TryParseExact(year + month + day + time.Substring(0, 4), "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
				|| !Double.TryParse(time.Substring(4), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out seconds)
				|| seconds >= 60)
				return false;
			dt = DateTime.SpecifyKind(date.AddMilliseconds(Math.Round(seconds * 1000)), DateTimeKind.Utc);
			return true;
		}
	}
}
