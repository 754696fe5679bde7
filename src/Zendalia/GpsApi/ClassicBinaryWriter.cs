/*
 * Writes the log bytes straight to a new file, replacing any file already at the path; other
 * processes may read it while it is open, and Close must be called to release it.
 */
using System;
using System.IO;

namespace Zendalia.GpsApi
{
	/// <summary>
	/// A plain log file.
	/// </summary>
	public class ClassicBinaryWriter : MyBinaryWriter
	{
		private FileStream stream;

		public ClassicBinaryWriter(String path)
		{
			stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
		}

		public override void Write(byte value)
		{
			stream.WriteByte(value);
		}

		public override void Write(byte[] buffer, int index, int count)
		{
			stream.Write(buffer, index, count);
		}

		public override void Close()
		{
			stream.Close();
		}
	}
}
