/*
 * Reads and writes bytes either in an in-memory array or through a stream. When Data is non-null,
 * reads, writes and seeks work on Data, with Position and Length kept here and the array grown by
 * half as writes pass its end. When Data is null, the calls go to BaseStream. Multi-byte values
 * are little-endian. Strings are one byte per char and end with a 0 byte.
 */
using System;
using System.IO;

namespace App.Core
{
	public class SeekableBuffer : IDisposable
	{
		public Stream BaseStream;
		public byte[] Data;
		public object Tag;
		bool disposed;

		public string Name { get; set; }
		public long Position { get; set; }
		public long Length { get; set; }

		public SeekableBuffer()
		{
			Name = string.Empty;
			Position = 0L;
			Length = 0L;
		}

		/// <summary>
		/// Adds half the current length, rounded down: a 10-byte array becomes 15 and a 2-byte
		/// array becomes 3. The old bytes are copied to the front.
		/// </summary>
		public void GrowBuffer()
		{
			byte[] grown = new byte[Data.Length + Data.Length / 2];
			Array.Copy(Data, grown, Data.Length);
			Data = grown;
		}

		/// <summary>
		/// In memory mode, cuts Data to exactly Length bytes, dropping the spare room GrowBuffer
		/// added. In stream mode it flushes and closes BaseStream instead.
		/// </summary>
		public void TrimBuffer()
		{
			if (Data == null)
			{
				BaseStream.Flush();
				BaseStream.Close();
				return;
			}
			byte[] trimmed = new byte[Length];
			Array.Copy(Data, trimmed, Length);
			Data = trimmed;
		}

		/// <summary>
		/// In memory mode, copies one byte at a time from Position until Length is reached, count
		/// is used up or buffer is full, and returns how many were copied (0 at the end). In stream
		/// mode the read is passed to BaseStream and Position is not changed.
		/// </summary>
		public int ReadBytes(byte[] buffer, int offset, int count)
		{
			if (Data != null)
			{
				int read = 0;
				while (Position < Length && count > 0)
				{
					if (offset >= buffer.Length)
					{
						return read;
					}
					long pos = Position;
					Position = pos + 1;
					buffer[offset++] = Data[pos];
					count--;
					read++;
				}
				return read;
			}
			return BaseStream.Read(buffer, offset, count);
		}

		public int ReadInt32()
		{
			byte[] bytes = new byte[4];
			ReadBytes(bytes, 0, 4);
			// Little-endian: bytes 78 56 34 12 give 0x12345678. If fewer than four bytes remain,
			// the missing high bytes stay 0.
			return bytes[0] + (bytes[1] << 8) + (bytes[2] << 16) + (bytes[3] << 24);
		}

		public uint ReadUInt32()
		{
			byte[] bytes = new byte[4];
			ReadBytes(bytes, 0, 4);
			// Casting each byte to uint before shifting keeps results above 0x7FFFFFFF positive,
			// for example FF FF FF FF gives 4294967295.
			return bytes[0] + ((uint)bytes[1] << 8) + ((uint)bytes[2] << 16) + ((uint)bytes[3] << 24);
		}

		public byte ReadByte()
		{
			byte[] bytes = new byte[1];
			ReadBytes(bytes, 0, 1);
			return bytes[0];
		}

		/// <summary>
		/// Reads up to a 0 byte, Length or the end of the stream, mapping each byte to the char of
		/// the same value. The 0 is consumed, not returned.
		/// </summary>
		public string ReadString()
		{
			byte[] bytes = new byte[1];
			string text = string.Empty;
			while (Position < Length)
			{
				if (ReadBytes(bytes, 0, 1) == 0)
				{
					break;
				}
				byte c = bytes[0];
				if (c == 0)
				{
					break;
				}
				text += ((char)c).ToString();
			}
			return text;
		}

		/// <summary>
		/// In memory mode, grows Data when Position reaches its end. Length goes up only for bytes
		/// written past it, so overwriting earlier bytes leaves Length unchanged. In stream mode it
		/// returns count as given.
		/// </summary>
		public int WriteBytes(byte[] buffer, int offset, int count)
		{
			if (Data != null)
			{
				int written = 0;
				while (count > 0)
				{
					if (Position >= Data.Length)
					{
						GrowBuffer();
					}
					if (offset >= buffer.Length)
					{
						break;
					}
					long pos = Position;
					Position = pos + 1;
					Data[pos] = buffer[offset++];
					if (Position > Length)
					{
						Length = Length + 1;
					}
					count--;
					written++;
				}
				return written;
			}
			BaseStream.Write(buffer, offset, count);
			return count;
		}

		public void WriteInt32(int value)
		{
			byte[] bytes = new byte[4];
			bytes[0] = (byte)(value & 0xFF);
			bytes[1] = (byte)((value >> 8) & 0xFF);
			bytes[2] = (byte)((value >> 16) & 0xFF);
			bytes[3] = (byte)((value >> 24) & 0xFF);
			WriteBytes(bytes, 0, 4);
		}

		public void WriteUInt32(uint value)
		{
			byte[] bytes = new byte[4];
			bytes[0] = (byte)(value & 0xFFu);
			bytes[1] = (byte)((value >> 8) & 0xFFu);
			bytes[2] = (byte)((value >> 16) & 0xFFu);
			bytes[3] = (byte)((value >> 24) & 0xFFu);
			WriteBytes(bytes, 0, 4);
		}

		public void WriteInt16(short value)
		{
			byte[] bytes = new byte[2];
			bytes[0] = (byte)(value & 0xFF);
			bytes[1] = (byte)((value >> 8) & 0xFF);
			WriteBytes(bytes, 0, 2);
		}

		public void WriteUInt16(ushort value)
		{
			byte[] bytes = new byte[2];
			bytes[0] = (byte)(value & 0xFF);
			bytes[1] = (byte)((value >> 8) & 0xFF);
			WriteBytes(bytes, 0, 2);
		}

		public void WriteByte(byte value)
		{
			byte[] bytes = new byte[1];
			bytes[0] = (byte)(value & 0xFF);
			WriteBytes(bytes, 0, 1);
		}

		public void WriteString(string value)
		{
			// Each char keeps only its low 8 bits, so U+0141 is stored as 0x41. A trailing 0 is
			// added, which ReadString treats as the end.
			byte[] bytes = new byte[value.Length + 1];
			for (int i = 0; i < value.Length; i++)
			{
				bytes[i] = (byte)(value[i] & 0xFF);
			}
			bytes[value.Length] = 0;
			WriteBytes(bytes, 0, value.Length + 1);
		}

		/// <summary>
		/// End counts offset back from Length: with Length 100 and offset 10, Position becomes 90.
		/// Begin and Current clamp Position to at most Length - 1. Stream mode clamps in the same
		/// way and then moves BaseStream to Position from its start.
		/// </summary>
		public long Seek(long offset, SeekOrigin origin)
		{
			if (Data != null)
			{
				switch (origin)
				{
					case SeekOrigin.End:
						Position = Length - offset;
						if (Position < 0L)
						{
							Position = 0L;
						}
						return Position;
					case SeekOrigin.Current:
						Position = Position + offset;
						if (Position < 0L)
						{
							Position = 0L;
						}
						if (Position >= Length)
						{
							Position = Length - 1L;
						}
						return Position;
					case SeekOrigin.Begin:
					default:
						Position = offset;
						if (Position >= Length)
						{
							Position = Length - 1L;
						}
						return Position;
				}
			}
			switch (origin)
			{
				case SeekOrigin.End:
					Position = Length - offset;
					if (Position < 0L)
					{
						Position = 0L;
					}
					BaseStream.Seek(Position, SeekOrigin.Begin);
					break;
				case SeekOrigin.Current:
					Position = Position + offset;
					if (Position < 0L)
					{
						Position = 0L;
					}
					if (Position >= Length)
					{
						Position = Length - 1L;
					}
					BaseStream.Seek(Position, SeekOrigin.Begin);
					break;
				case SeekOrigin.Begin:
				default:
					Position = offset;
					if (Position < 0L)
					{
						Position = 0L;
					}
					if (Position >= Length)
					{
						Position = Length - 1L;
					}
					BaseStream.Seek(Position, SeekOrigin.Begin);
					break;
			}
			return Position;
		}

		/// <summary>
		/// The disposed flag makes later calls do nothing. Only a call with disposing true releases
		/// BaseStream and drops Data.
		/// </summary>
		protected virtual void ReleaseResources(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (BaseStream != null)
					{
						BaseStream.Dispose();
						BaseStream = null;
					}
					Data = null;
				}
				disposed = true;
			}
		}

		public void Dispose()
		{
			ReleaseResources(true);
			GC.SuppressFinalize(this);
		}
	}
}
