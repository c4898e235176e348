/*
 * Wraps one caller-supplied stream in a BinaryWriter and a BinaryReader that share one text
 * encoding, giving typed reads and writes, seeking and length. It can also pack whole files into
 * the stream and unpack them again. EmbedFile writes an Int64 byte count followed by the raw file
 * bytes. RetrieveFile and RetrieveImage read that count and then copy exactly that many bytes out,
 * so embedded files must be read back in the order they were written. The writer exists only if
 * the stream can write, and the reader only if it can read.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;

namespace BinaryFile {
	/// <summary>
	/// Dispose closes the reader, the writer and the stream passed in, so once constructed this
	/// object owns that stream.
	/// </summary>
	public class BinaryFile : IDisposable {
		private BinaryWriter bw;
		private BinaryReader br;
		/// <summary>
		/// The same encoding is used by the writer and reader for strings and by StringToBytes and
		/// BytesToString.
		/// </summary>
		private Encoding enc;
		private Stream fs = null;

		/// <summary>
		/// ASCII true picks ASCII, otherwise UTF-8. The write methods need a writable stream and
		/// the read methods a readable one, since bw and br are only created when the stream allows
		/// it.
		/// </summary>
		public BinaryFile(Stream ConnectionName, bool ASCII) {
			fs = ConnectionName;
			if (ASCII) enc = Encoding.ASCII;
			else enc = Encoding.UTF8;

			if (ConnectionName.CanWrite)
				bw = new BinaryWriter(fs, enc);
			if (ConnectionName.CanRead)
				br = new BinaryReader(fs, enc);
		}
		/// <summary>
		/// Encoding.GetEncoding throws for a code page it does not know, so no object is built
		/// then.
		/// </summary>
		public BinaryFile(Stream ConnectionName, int CodePage) {
			enc = Encoding.GetEncoding(CodePage);

			fs = ConnectionName;
			if (ConnectionName.CanWrite)
				bw = new BinaryWriter(fs, enc);
			if (ConnectionName.CanRead)
				br = new BinaryReader(fs, enc);
		}
		public double DLLVersion {
			get { return 1.2; }
		}

		/// <summary>
		/// Opens an existing file read-only and writes its Length as an 8-byte little-endian prefix
		/// through bw, then its bytes through fs in 4096-byte chunks. For example, a 10,000-byte
		/// file becomes 8 prefix bytes followed by chunks of 4096, 4096 and 1808.
		/// </summary>
		public void EmbedFile(string FileName) {
			using (FileStream targetStream = new FileStream(FileName, FileMode.Open, FileAccess.Read)) {
				const int buffersize = 4096;
				byte[] buffer = new byte[buffersize];

				//Attach the file length as a 64-bit integer to the 
				//beginning of the output stream.
				bw.Write(targetStream.Length);

				//Scan through the target stream and write to output.
				int count = targetStream.Read(buffer, 0, buffersize);
				while (count > 0) {
					fs.Write(buffer, 0, count);
					count = targetStream.Read(buffer, 0, buffersize);
				}
			}
		}

		/// <summary>
		/// FileMode.Create overwrites any existing file. Each read asks for at most the bytes still
		/// owed, so nothing after the embedded file is consumed. For example, a size of 5000 reads
		/// 4096 and then Math.Min(4096, 904) = 904. If the stream ends early, EndOfStreamException
		/// is thrown and the partly written target file stays on disk.
		/// </summary>
		public void RetrieveFile(string TargetFile) {
			using (FileStream targetStream = new FileStream(TargetFile, FileMode.Create, FileAccess.Write)) {
				const int buffersize = 4096;
				byte[] buffer = new byte[buffersize];

				// Get the size of the embedded file
				long containerFileSize = br.ReadInt64();

				//Now loop through container and write to output
				int count = fs.Read(buffer, 0, Math.Min(buffersize, (int)containerFileSize));
				long sumReadBytes = 0;
				while (sumReadBytes < containerFileSize) {
					if (count == 0) throw new EndOfStreamException();
					sumReadBytes += count;
					targetStream.Write(buffer, 0, count);
					count = fs.Read(buffer, 0, Math.Min(buffersize, (int)(containerFileSize - sumReadBytes)));
				}
			}
		}
		/// <summary>
		/// Uses the same length-prefixed loop as RetrieveFile but collects the bytes in memory,
		/// with the MemoryStream capacity preset to the embedded size.
		/// </summary>
		public Bitmap RetrieveImage() {
			// Get the size of the embedded file
			long containerFileSize = br.ReadInt64();
			Bitmap b = null;
			using (MemoryStream targetStream = new MemoryStream((int)containerFileSize)) {

				const int buffersize = 4096;
				byte[] buffer = new byte[buffersize];


				//Now loop through container and write to output
				int count = fs.Read(buffer, 0, Math.Min(buffersize, (int)containerFileSize));
				long sumReadBytes = 0;
				while (sumReadBytes < containerFileSize) {
					if (count == 0) throw new EndOfStreamException();
					sumReadBytes += count;
					targetStream.Write(buffer, 0, count);
					count = fs.Read(buffer, 0, Math.Min(buffersize, (int)(containerFileSize - sumReadBytes)));
				}
				// The bitmap reads from its own stream, which must stay open while the bitmap lives.
				b = new Bitmap(new MemoryStream(targetStream.ToArray()));
			}
			return b;
		}
		/// <summary>
		/// Moves relative to the current position, and a negative value moves back.
		/// </summary>
		public void Offset(long i) {
			fs.Seek(i, SeekOrigin.Current);
		}
		public void WriteInt16(Int16 i) { bw.Write(i); }
		public void WriteInt32(Int32 i) { bw.Write(i); }
		public void WriteInt64(Int64 i) { bw.Write(i); }
		public void WriteSingle(Single i) { bw.Write(i); }
		/// <summary>
		/// BinaryWriter.Write(string) puts a 7-bit encoded length before the encoded bytes, and
		/// ReadString expects exactly that layout.
		/// </summary>
		public void WriteString(string s) { bw.Write(s); }
		/// <summary>
		/// Raw bytes carry no length prefix, so the reader must already know how many to read.
		/// </summary>
		public void WriteBytes(byte[] buffer) { fs.Write(buffer, 0, buffer.GetLength(0)); }
		public void WriteBytes(byte[] buffer, int index, int count) { fs.Write(buffer, index, count); }
		public void WriteDouble(double d) { bw.Write(d); }
		public void WriteBool(bool b) { bw.Write(b); }
		public void WriteByte(byte b) { bw.Write(b); }
		public byte ReadByte() { return br.ReadByte(); }
		public double ReadDouble() { return br.ReadDouble(); }
		public Single ReadSingle() { return br.ReadSingle(); }
		public bool ReadBool() { return br.ReadBoolean(); }
		/// <summary>
		/// Reads two bytes and widens the Int16 to int.
		/// </summary>
		public int ReadInt16() { return br.ReadInt16(); }
		public int ReadInt32() { return br.ReadInt32(); }
		public Int64 ReadInt64() { return br.ReadInt64(); }
		public string ReadString() { return br.ReadString(); }
		/// <summary>
		/// Returns the count Stream.Read actually delivered, which can be less than count.
		/// </summary>
		public int ReadBytes(byte[] buffer, int count) { return fs.Read(buffer, 0, count); }
		public long Position {
			get { return fs.Position; }
			set { fs.Position = value; }
		}
		public long Length {
			get { return fs.Length; }
		}

		/// <summary>
		/// Uses the same encoding as WriteString but adds no length prefix.
		/// </summary>
		public byte[] StringToBytes(string String) {
			return enc.GetBytes(String);
		}
		public string BytesToString(byte[] Buffer, int Index, int Count) {
			return enc.GetString(Buffer, Index, Count);
		}

		/// <summary>
		/// Closes the reader, then the writer, then the stream, skipping any that were never
		/// created.
		/// </summary>
		public void Dispose() {
			if (br != null) br.Close();
			if (bw != null) bw.Close();
			if (fs != null) fs.Close();
		}
	}
}
