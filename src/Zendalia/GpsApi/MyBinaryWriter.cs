using System;

namespace Zendalia.GpsApi
{
	/// <summary>
	/// A log file that takes raw bytes.
	/// </summary>
	public abstract class MyBinaryWriter
	{
		public abstract void Write(byte value);
		public abstract void Write(byte[] buffer, int index, int count);
		public abstract void Close();
	}
}
