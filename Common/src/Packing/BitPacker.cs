using System;
using System.Text;

namespace Common
{
	/// <summary>
	/// Fixed-width bit stream over a window of a byte array, least significant bit first. Reading
	/// or writing past the window throws.
	/// </summary>
	public class BitPacker
	{
		byte[] buffer;
		int start;
		int limitBits;
		int pos;
		bool writing;

		public BitPacker(byte[] buffer) : this(buffer, 0, buffer.Length) { }

		public BitPacker(byte[] buffer, int byteOffset, int byteLength)
		{
			Reset(buffer, byteOffset, byteLength);
		}

		/// <summary>A new packer on every access: callers keep one per thread and Reset it.</summary>
		public static BitPacker EmptyPacker { get { return new BitPacker(new byte[0]); } }

		public void Reset(byte[] buffer) { Reset(buffer, 0, buffer.Length); }

		public void Reset(byte[] buffer, int byteOffset, int byteLength)
		{
			this.buffer = buffer;
			start = byteOffset;
			limitBits = byteLength * 8;
			pos = 0;
			writing = false;
		}

		/// <summary>Bytes used so far, counted from the window start.</summary>
		public int Length { get { return (pos + 7) >> 3; } }

		public int BitLength { get { return pos; } }

		void Check(int bits)
		{
			if (bits < 0 || pos + bits > limitBits)
				throw new IndexOutOfRangeException("BitPacker: " + bits + " bits at " + pos + " overrun the " + limitBits + "-bit window");
		}

		void Write(ulong v, int bits)
		{
			Check(bits);
			writing = true;
			while (bits > 0)
			{
				int i = start + (pos >> 3), off = pos & 7, n = Math.Min(8 - off, bits);
				int mask = ((1 << n) - 1) << off;
				buffer[i] = (byte)((buffer[i] & ~mask) | (((int)v << off) & mask));
				v >>= n;
				pos += n;
				bits -= n;
			}
		}

		ulong Read(int bits)
		{
			Check(bits);
			ulong v = 0;
			for (int done = 0; done < bits;)
			{
				int i = start + (pos >> 3), off = pos & 7, n = Math.Min(8 - off, bits - done);
				v |= (ulong)((buffer[i] >> off) & ((1 << n) - 1)) << done;
				pos += n;
				done += n;
			}
			return v;
		}

		/// <summary>Moves on; a packer that is writing fills the skipped bits with zeros.</summary>
		public void Skip(int bits)
		{
			if (writing) Write(0, bits);
			else { Check(bits); pos += bits; }
		}

		static long Extend(ulong v, int bits)
		{
			return bits <= 0 || bits >= 64 ? (long)v : ((long)v << (64 - bits)) >> (64 - bits);
		}

		public void PackByte(byte v, int bits) { Write(v, bits); }
		public byte UnpackByte(int bits) { return (byte)Read(bits); }
		public void PackUInt32(uint v, int bits) { Write(v, bits); }
		public uint UnpackUInt32(int bits) { return (uint)Read(bits); }
		public void PackSInt32(int v, int bits) { Write((ulong)(long)v, bits); }
		public int UnpackSInt32(int bits) { return (int)Extend(Read(bits), bits); }
		public void PackUInt64(ulong v, int bits) { Write(v, bits); }
		public ulong UnpackUInt64(int bits) { return Read(bits); }
		public void PackSInt64(long v, int bits) { Write((ulong)v, bits); }
		public long UnpackSInt64(int bits) { return Extend(Read(bits), bits); }
		public void PackSingle(float v) { Write((uint)BitConverter.SingleToInt32Bits(v), 32); }
		public float UnpackSingle() { return BitConverter.Int32BitsToSingle((int)Read(32)); }

		/// <summary>
		/// UTF-8 bytes behind a length field wide enough for maxLength + 1: 0 is null, n + 1 is n
		/// bytes. More than maxLength bytes throws.
		/// </summary>
		public void PackString(string s, int maxLength)
		{
			int lengthBits = Utility.CalcUsedBits(maxLength + 1);
			if (s == null) { Write(0, lengthBits); return; }
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			if (bytes.Length > maxLength)
				throw new ArgumentException("BitPacker: string of " + bytes.Length + " bytes is longer than " + maxLength);
			Write((ulong)bytes.Length + 1, lengthBits);
			for (int i = 0; i < bytes.Length; i++)
				Write(bytes[i], 8);
		}

		public string UnpackString(int maxLength)
		{
			int n = (int)Read(Utility.CalcUsedBits(maxLength + 1));
			if (n == 0) return null;
			if (n - 1 > maxLength)
				throw new FormatException("BitPacker: string length " + (n - 1) + " is over " + maxLength);
			var bytes = new byte[n - 1];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = (byte)Read(8);
			return Encoding.UTF8.GetString(bytes);
		}

		public void UnpackBlock(byte[] dst, int dstOffset, int byteCount)
		{
			if ((pos & 7) == 0)
			{
				Check(byteCount * 8);
				Array.Copy(buffer, start + (pos >> 3), dst, dstOffset, byteCount);
				pos += byteCount * 8;
				return;
			}
			for (int i = 0; i < byteCount; i++)
				dst[dstOffset + i] = (byte)Read(8);
		}
	}
}
