/*
 * Turns one typed column value at a time into bits on a BitPacker and back. FieldPacker drives it:
 * it makes one patcher per object and calls FieldColumn.SetSize before each field, so size holds
 * that column's width. It then passes the field to Write or Read, which choose the method for the
 * column's kind. Writer and reader must use the same size, referredIDs and base values for every
 * column, in the same order, because nothing in the stream marks where a value starts or how wide
 * it is.
 */
using System;
using BEPUutilities;

namespace Common
{
	/// <summary>
	/// Writes and reads one column value at a time on the bound BitPacker. The width comes from
	/// size as last set: integers use size.bits only; sized floats are small floats of size.sign
	/// sign bits, size.exponent exponent bits and size.bits mantissa bits; the Full forms are raw
	/// 32-bit floats. A form with a base value writes one 0 bit when the value is unchanged, else
	/// a 1 bit and the full value. An ID is written as its position + 1 in referredIDs (0 for an
	/// id not there), or as a raw 64-bit id when referredIDs is null.
	/// </summary>
	public class ColumnPatcher
	{
		/// <summary>
		/// SetSize overwrites bits, sign and exponent before each column, so this starting value
		/// matters only to callers that never set it.
		/// </summary>
		public SizeAttribute size = new SizeAttribute(32);
		/// <summary>
		/// BinarySearch requires the first referredIDCount entries to be sorted ascending, and the
		/// reader needs the same array to map positions back to ids.
		/// </summary>
		public ulong[] referredIDs;
		public int referredIDCount;
		public UserTables users;
		public ItemTables items;
		public CardTables cards;
		/// <summary>
		/// FieldPacker sets this before any call; every Pack and Unpack method goes through it.
		/// </summary>
		internal BitPacker packer;

		/// <summary>
		/// Clamps the width to 0..max: size.bits 40 on a 32-bit column gives 32, and a negative
		/// value gives 0 bits, which writes nothing and reads back 0.
		/// </summary>
		int Bits(int max) { return size.bits < 0 ? 0 : size.bits > max ? max : size.bits; }
		/// <summary>
		/// Writes the one-bit flag and returns the condition, so a caller writes the value only
		/// when it changed; ReadChanged reads the same bit back.
		/// </summary>
		bool Changed(bool changed) { packer.PackByte(changed ? (byte)1 : (byte)0, 1); return changed; }
		bool ReadChanged() { return packer.UnpackByte(1) != 0; }
		/// <summary>
		/// Compares bit patterns, so 0 and -0 count as different and a NaN equals a NaN with the
		/// same bits.
		/// </summary>
		static bool Same(float a, float b) { return BitConverter.SingleToInt32Bits(a) == BitConverter.SingleToInt32Bits(b); }

		public void PackBool(bool v) { packer.PackByte(v ? (byte)1 : (byte)0, 1); }
		public bool UnpackBool() { return packer.UnpackByte(1) != 0; }

		/// <summary>
		/// Here size.bits is the maximum UTF-8 byte length, not a bit count.
		/// </summary>
		public void PackString(string v) { packer.PackString(v, size.bits); }
		public string UnpackString() { return packer.UnpackString(size.bits); }

		/// <summary>
		/// The value has to fit the signed width: with size.bits 8, writing 200 stores 0xC8, and
		/// reading sign-extends that to -56.
		/// </summary>
		public void PackSInt32(int v) { packer.PackSInt32(v, Bits(32)); }
		public void PackSInt32(int b, int v) { if (Changed(b != v)) PackSInt32(v); }
		public int UnpackSInt32() { return packer.UnpackSInt32(Bits(32)); }
		public int UnpackSInt32(int b) { return ReadChanged() ? UnpackSInt32() : b; }

		public void PackUInt32(uint v) { packer.PackUInt32(v, Bits(32)); }
		public void PackUInt32(uint b, uint v) { if (Changed(b != v)) PackUInt32(v); }
		public uint UnpackUInt32() { return packer.UnpackUInt32(Bits(32)); }
		public uint UnpackUInt32(uint b) { return ReadChanged() ? UnpackUInt32() : b; }

		public void PackUInt64(ulong v) { packer.PackUInt64(v, Bits(64)); }
		public void PackUInt64(ulong b, ulong v) { if (Changed(b != v)) PackUInt64(v); }
		public ulong UnpackUInt64() { return packer.UnpackUInt64(Bits(64)); }
		public ulong UnpackUInt64(ulong b) { return ReadChanged() ? UnpackUInt64() : b; }

		/// <summary>
		/// With no referredIDs, the full 64-bit id is written and size is ignored.
		/// </summary>
		public void PackID(ulong id)
		{
			if (referredIDs == null) { packer.PackUInt64(id, 64); return; }
			// Example: with referredIDs {10, 20, 30}, id 20 is found at 1 and written as 2, and
			// reading 2 returns referredIDs[1], which is 20; an id that is absent reads back as 0.
			int i = Array.BinarySearch(referredIDs, 0, referredIDCount, id);
			packer.PackUInt32(i >= 0 ? (uint)i + 1 : 0, Bits(32));
		}

		public void PackID(ulong b, ulong id) { if (Changed(b != id)) PackID(id); }

		public ulong UnpackID()
		{
			if (referredIDs == null) return packer.UnpackUInt64(64);
			uint i = packer.UnpackUInt32(Bits(32));
			// Position 0 is the zero id, so valid positions run from 0 to referredIDCount
			// inclusive.
			if (i > referredIDCount)
				throw new FormatException("ColumnPatcher: id position " + i + " past " + referredIDCount + " referred rows");
			return i == 0 ? 0 : referredIDs[i - 1];
		}

		public ulong UnpackID(ulong b) { return ReadChanged() ? UnpackID() : b; }

		public void PackSingleFull(float v) { packer.PackSingle(v); }
		/// <summary>
		/// Uses Same rather than ==, so a change between 0 and -0 is written.
		/// </summary>
		public void PackSingleFull(float b, float v) { if (Changed(!Same(b, v))) packer.PackSingle(v); }
		public float UnpackSingleFull() { return packer.UnpackSingle(); }
		public float UnpackSingleFull(float b) { return ReadChanged() ? packer.UnpackSingle() : b; }

		/// <summary>
		/// The code width is Sign + Exp + Mant: sign 0, exponent 5, bits 10 gives a 15-bit code.
		/// </summary>
		int Sign { get { return size.sign != 0 ? 1 : 0; } }
		int Exp { get { return size.exponent < 1 ? 1 : size.exponent > 8 ? 8 : size.exponent; } }
		int Mant { get { return size.bits < 0 ? 0 : size.bits > 23 ? 23 : size.bits; } }

		/// <summary>The small-float code of v: negative values of an unsigned column become 0, tiny ones 0, huge ones the largest code.</summary>
		uint Quantize(float v)
		{
			int S = Sign, E = Exp, M = Mant;
			uint raw = (uint)BitConverter.SingleToInt32Bits(v), s = raw >> 31;
			// With an 8-bit exponent, emax is 254, which keeps the all-ones exponent, and with it
			// infinity or NaN, out of the codes; smaller exponents use their top code as a normal
			// value.
			int e = (int)((raw >> 23) & 0xFF), bias = (1 << (E - 1)) - 1, emax = E == 8 ? 254 : (1 << E) - 1;
			if (float.IsNaN(v) || (S == 0 && s != 0)) return 0;
			int et = e - 127 + bias;
			uint m = 0;
			// Zeros, denormals and values below the smallest normal exponent all become code 0,
			// because Dequantize reads exponent code 0 as zero.
			if (e == 0 || et <= 0) et = 0;
			else
			{
				// Rounds the mantissa by adding half of the lowest kept bit before shifting.
				// Example: 1.5 with E 5, M 10 gives m 512 and et 15, code 15872, which Dequantize
				// turns back into 1.5 exactly.
				m = M >= 23 ? raw & 0x7FFFFF : ((raw & 0x7FFFFF) + (1u << (22 - M))) >> (23 - M);
				// Rounding can carry past M bits: with M 2, an all-ones mantissa rounds to 4, so
				// it becomes 0 with the next exponent, as 1.99… rounds to 2.0.
				if (m >> M != 0) { m = 0; et++; }
				// Too large values and infinities saturate to the largest code instead of
				// wrapping.
				if (et > emax || e == 255) { et = emax; m = (1u << M) - 1; }
			}
			// The layout from the top bit down is sign, exponent, mantissa.
			return m | (uint)et << M | (S != 0 ? s << (M + E) : 0);
		}

		float Dequantize(uint code)
		{
			int S = Sign, E = Exp, M = Mant;
			uint m = code & ((1u << M) - 1), s = S != 0 ? (code >> (M + E)) & 1 : 0;
			int et = (int)((code >> M) & ((1u << E) - 1));
			// Any code with exponent 0 reads as +0, including one with the sign bit set.
			if (et == 0) return 0f;
			uint raw = s << 31 | (uint)(et - ((1 << (E - 1)) - 1) + 127) << 23 | m << (23 - M);
			return BitConverter.Int32BitsToSingle((int)raw);
		}

		int QBits { get { return Sign + Exp + Mant; } }
		int TopCount { get { return size.bits < 1 ? 1 : size.bits > 32 ? 32 : size.bits; } }
		/// <summary>
		/// Keeps the top TopCount IEEE bits: with TopCount 16, 1.5 (0x3FC00000) packs as 0x3FC0;
		/// lower mantissa bits are cut off, not rounded.
		/// </summary>
		uint TopBits(float v) { return (uint)BitConverter.SingleToInt32Bits(v) >> (32 - TopCount); }

		public void PackSingle(float v) { packer.PackUInt32(Quantize(v), QBits); }
		/// <summary>
		/// Compares quantized codes: when they match, only a 0 bit is written and the reader keeps
		/// its exact base, not the quantized value.
		/// </summary>
		public void PackSingle(float b, float v) { if (Changed(Quantize(b) != Quantize(v))) PackSingle(v); }
		public float UnpackSingle() { return Dequantize(packer.UnpackUInt32(QBits)); }
		public float UnpackSingle(float b) { return ReadChanged() ? UnpackSingle() : b; }

		public void PackVector3(Vector3 v) { PackSingle(v.X); PackSingle(v.Y); PackSingle(v.Z); }
		public void PackVector3(Vector3 b, Vector3 v)
		{
			// One flag covers the whole vector; a change in any component writes all three.
			if (Changed(Quantize(b.X) != Quantize(v.X) || Quantize(b.Y) != Quantize(v.Y) || Quantize(b.Z) != Quantize(v.Z))) PackVector3(v);
		}
		public Vector3 UnpackVector3() { return new Vector3(UnpackSingle(), UnpackSingle(), UnpackSingle()); }
		public Vector3 UnpackVector3(Vector3 b) { return ReadChanged() ? UnpackVector3() : b; }

		public void PackVector3Full(Vector3 v) { packer.PackSingle(v.X); packer.PackSingle(v.Y); packer.PackSingle(v.Z); }
		public void PackVector3Full(Vector3 b, Vector3 v) { if (Changed(!Same(b.X, v.X) || !Same(b.Y, v.Y) || !Same(b.Z, v.Z))) PackVector3Full(v); }
		public Vector3 UnpackVector3Full() { return new Vector3(packer.UnpackSingle(), packer.UnpackSingle(), packer.UnpackSingle()); }
		public Vector3 UnpackVector3Full(Vector3 b) { return ReadChanged() ? UnpackVector3Full() : b; }

		public void PackVector2Full(Vector2 v) { packer.PackSingle(v.X); packer.PackSingle(v.Y); }
		public Vector2 UnpackVector2Full() { return new Vector2(packer.UnpackSingle(), packer.UnpackSingle()); }

		public void PackQuaternionFull(Quaternion q) { packer.PackSingle(q.X); packer.PackSingle(q.Y); packer.PackSingle(q.Z); packer.PackSingle(q.W); }
		public void PackQuaternionFull(Quaternion b, Quaternion q)
		{
			if (Changed(!Same(b.X, q.X) || !Same(b.Y, q.Y) || !Same(b.Z, q.Z) || !Same(b.W, q.W))) PackQuaternionFull(q);
		}
		public Quaternion UnpackQuaternionFull() { return new Quaternion(packer.UnpackSingle(), packer.UnpackSingle(), packer.UnpackSingle(), packer.UnpackSingle()); }
		public Quaternion UnpackQuaternionFull(Quaternion b) { return ReadChanged() ? UnpackQuaternionFull() : b; }

		/// <summary>Writes a field value of the given kind (reflection-built packers); kinds without a base form always write in full.</summary>
		internal void Write(FieldColumn c, bool hasBase, object b, object v)
		{
			switch (c.kind)
			{
				case ColumnKind.Bool: PackBool((bool)v); break;
				case ColumnKind.String: PackString((string)v); break;
				case ColumnKind.Vector2Full: PackVector2Full((Vector2)v); break;
				case ColumnKind.SInt32: if (hasBase) PackSInt32(Convert.ToInt32(b), Convert.ToInt32(v)); else PackSInt32(Convert.ToInt32(v)); break;
				case ColumnKind.UInt32: if (hasBase) PackUInt32(FieldColumn.ToUInt32(b), FieldColumn.ToUInt32(v)); else PackUInt32(FieldColumn.ToUInt32(v)); break;
				case ColumnKind.UInt64: if (hasBase) PackUInt64(FieldColumn.ToUInt64(b), FieldColumn.ToUInt64(v)); else PackUInt64(FieldColumn.ToUInt64(v)); break;
				case ColumnKind.ID: if (hasBase) PackID((ulong)b, (ulong)v); else PackID((ulong)v); break;
				// A DateTime always uses 64 bits, whatever the size, so ToBinary round-trips;
				// longs and doubles use Bits(64).
				case ColumnKind.SInt64: if (!hasBase || Changed(FieldColumn.ToInt64(b) != FieldColumn.ToInt64(v))) packer.PackSInt64(FieldColumn.ToInt64(v), v is DateTime ? 64 : Bits(64)); break;
				case ColumnKind.Single: if (hasBase) PackSingle((float)b, (float)v); else PackSingle((float)v); break;
				// The change test also compares truncated top bits, so a change only in dropped
				// bits is not sent.
				case ColumnKind.SingleBits: if (!hasBase || Changed(TopBits((float)b) != TopBits((float)v))) packer.PackUInt32(TopBits((float)v), TopCount); break;
				case ColumnKind.SingleFull: if (hasBase) PackSingleFull((float)b, (float)v); else PackSingleFull((float)v); break;
				case ColumnKind.Vector3: if (hasBase) PackVector3((Vector3)b, (Vector3)v); else PackVector3((Vector3)v); break;
				case ColumnKind.Vector3Full: if (hasBase) PackVector3Full((Vector3)b, (Vector3)v); else PackVector3Full((Vector3)v); break;
				case ColumnKind.QuaternionFull: if (hasBase) PackQuaternionFull((Quaternion)b, (Quaternion)v); else PackQuaternionFull((Quaternion)v); break;
				default: throw new NotSupportedException("ColumnPatcher: cannot pack " + c.field.DeclaringType.Name + "." + c.field.Name + " of type " + c.field.FieldType.Name);
			}
		}

		/// <summary>
		/// Must mirror Write kind for kind, including the base flag bit, and converts the raw value
		/// back to the field's type t.
		/// </summary>
		internal object Read(FieldColumn c, bool hasBase, object b)
		{
			Type t = c.field.FieldType;
			switch (c.kind)
			{
				case ColumnKind.Bool: return UnpackBool();
				case ColumnKind.String: return UnpackString();
				case ColumnKind.Vector2Full: return UnpackVector2Full();
				case ColumnKind.SInt32: return Convert.ChangeType(hasBase ? UnpackSInt32(Convert.ToInt32(b)) : UnpackSInt32(), t);
				case ColumnKind.UInt32: return FieldColumn.FromUInt64(t, hasBase ? UnpackUInt32(FieldColumn.ToUInt32(b)) : UnpackUInt32());
				case ColumnKind.UInt64: return FieldColumn.FromUInt64(t, hasBase ? UnpackUInt64(FieldColumn.ToUInt64(b)) : UnpackUInt64());
				case ColumnKind.ID: return hasBase ? UnpackID((ulong)b) : UnpackID();
				// Checks the declared field type where Write checks the runtime value; both choose
				// 64 bits for DateTime.
				case ColumnKind.SInt64: return hasBase && !ReadChanged() ? b : FieldColumn.FromInt64(t, packer.UnpackSInt64(t == typeof(DateTime) ? 64 : Bits(64)));
				case ColumnKind.Single: return hasBase ? UnpackSingle((float)b) : UnpackSingle();
				// Shifts the kept bits back to the top; the dropped low bits come back as zero.
				case ColumnKind.SingleBits: return hasBase && !ReadChanged() ? b : BitConverter.Int32BitsToSingle((int)(packer.UnpackUInt32(TopCount) << (32 - TopCount)));
				case ColumnKind.SingleFull: return hasBase ? UnpackSingleFull((float)b) : UnpackSingleFull();
				case ColumnKind.Vector3: return hasBase ? UnpackVector3((Vector3)b) : UnpackVector3();
				case ColumnKind.Vector3Full: return hasBase ? UnpackVector3Full((Vector3)b) : UnpackVector3Full();
				case ColumnKind.QuaternionFull: return hasBase ? UnpackQuaternionFull((Quaternion)b) : UnpackQuaternionFull();
				default: throw new NotSupportedException("ColumnPatcher: cannot unpack " + c.field.DeclaringType.Name + "." + c.field.Name + " of type " + t.Name);
			}
		}
	}
}
