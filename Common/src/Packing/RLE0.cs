using System;
using Common;

namespace Compressor
{
	/// <summary>
	/// Zero-run coding for packed diffs, which are mostly zero bytes: a 1 bit then the byte for a
	/// non-zero byte; a 0 bit then the run length (k one bits, a 0 bit, then k low bits of the length)
	/// for a run of zero bytes.
	/// </summary>
	public class RLE0
	{
		public void Compress(byte[] src, int srcLength, BitPacker dst)
		{
			for (int i = 0; i < srcLength;)
			{
				if (src[i] != 0)
				{
					dst.PackByte(1, 1);
					dst.PackByte(src[i++], 8);
					continue;
				}
				int run = 1;
				while (i + run < srcLength && src[i + run] == 0)
					run++;
				i += run;
				int k = Utility.CalcUsedBits(run) - 1;
				dst.PackByte(0, 1);
				for (int b = 0; b < k; b++)
					dst.PackByte(1, 1);
				dst.PackByte(0, 1);
				dst.PackUInt32((uint)(run - (1 << k)), k);
			}
		}

		public void Decompress(byte[] dst, int dstLength, BitPacker src)
		{
			for (int i = 0; i < dstLength;)
			{
				if (src.UnpackByte(1) != 0)
				{
					dst[i++] = src.UnpackByte(8);
					continue;
				}
				int k = 0;
				while (src.UnpackByte(1) != 0)
					k++;
				int run = (1 << k) + (int)src.UnpackUInt32(k);
				if (i + run > dstLength)
					throw new FormatException("RLE0: zero run past the end of the output");
				Array.Clear(dst, i, run);
				i += run;
			}
		}
	}
}
