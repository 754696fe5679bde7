using System;
using System.Runtime.InteropServices;

namespace Zendalia.GpsApi
{
	/// <summary>
	/// The zlib calls that the compressed log needs.
	/// </summary>
	public class ZLibCE
	{
		[DllImport("zlibce")]
		private static extern IntPtr zlibVersion();

		[DllImport("zlibce")]
		internal static extern IntPtr gzopen(String path, String mode);

		[DllImport("zlibce")]
		internal static extern int gzwrite(IntPtr file, byte[] buffer, uint len);

		[DllImport("zlibce")]
		internal static extern int gzclose(IntPtr file);

		/// <summary>
		/// True when the zlib library loads and answers its version.
		/// </summary>
		public static bool IsZLibGood()
		{
			try
			{
				return zlibVersion() != IntPtr.Zero;
			}
			catch
			{
				return false;
			}
		}
	}
}
