/*
 * Mirrors the GPS Intermediate Driver's position record so that GPSSerialPort can pass it by
 * reference for gpsapi's GPSGetPosition to fill. Callers set dwVersion and dwSize before the call.
 * Only the fields read here have offsets, while the fixed size of 344 bytes keeps room for the
 * whole native record.
 */
using System;
using System.Runtime.InteropServices;

namespace Zendalia.GpsApi
{
	/// <summary>
	/// The GPS Intermediate Driver's position record, in the layout of gpsapi.h.
	/// </summary>
	public class Gps
	{
		public const int GPS_VERSION_1 = 1;
		/// <summary>
		/// Bits of dwValidFields: a field counts only when its bit is set, so 0x00000006 means
		/// latitude and longitude are both valid.
		/// </summary>
		public const int GPS_VALID_LATITUDE = 0x00000002;
		public const int GPS_VALID_LONGITUDE = 0x00000004;
		public const int GPS_VALID_SATELLITE_COUNT = 0x00000800;
		public const int GPS_VALID_SATELLITES_IN_VIEW = 0x00002000;

		public enum GPS_FIX_TYPE
		{
			GPS_FIX_UNKNOWN = 0,
			GPS_FIX_2D,
			GPS_FIX_3D
		}

		public enum GPS_FIX_QUALITY
		{
			GPS_FIX_QUALITY_UNKNOWN = 0,
			GPS_FIX_QUALITY_GPS,
			GPS_FIX_QUALITY_DGPS
		}

		/// <summary>
		/// 344 bytes; the fields between these are not read.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 344)]
		public struct GPS_POSITION
		{
			[FieldOffset(0)] public int dwVersion;
			[FieldOffset(4)] public int dwSize;
			[FieldOffset(8)] public int dwValidFields;
			[FieldOffset(32)] public double dblLatitude;
			[FieldOffset(40)] public double dblLongitude;
			[FieldOffset(72)] public GPS_FIX_QUALITY FixQuality;
			[FieldOffset(76)] public GPS_FIX_TYPE FixType;
			[FieldOffset(96)] public int dwSatelliteCount;
			[FieldOffset(148)] public int dwSatellitesInView;
		}
	}
}
