/*
 * Writes the log through zlib's gz calls into a gzip file opened for writing; the constructor
 * throws when the file cannot be opened, and Close finishes the file.
 */
using System;
using System.IO;

namespace Zendalia.GpsApi
{
	/// <summary>
	/// A gzip log file, written through zlib.
	/// </summary>
	public class ZLibBinaryWriter : MyBinaryWriter
	{
		private IntPtr file;

		public ZLibBinaryWriter(String path)
		{
			file = ZLibCE.gzopen(path, "wb");
			if (file == IntPtr.Zero) throw new IOException("Can't create " + path);
		}

		public override void Write(byte value)
		{
			ZLibCE.gzwrite(file, new byte[] { value }, 1);
		}

		public override void Write(byte[] buffer, int index, int count)
		{
			// Copies the slice into a new array because gzwrite takes its bytes from the start of
			// the buffer.
			byte[] part = new byte[count];
			Array.Copy(buffer, index, part, 0, count);
			ZLibCE.gzwrite(file, part, (uint)count);
		}

		public override void Close()
		{
			ZLibCE.gzclose(file);
		}
	}
}
