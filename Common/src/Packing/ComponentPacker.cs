using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BEPUutilities;
using ES.Constraints;

namespace Common
{
	internal enum ColumnKind { Unsupported, Bool, SInt32, UInt32, SInt64, UInt64, ID, Single, SingleBits, SingleFull, Vector3, Vector3Full, Vector2Full, QuaternionFull, String }

	/// <summary>
	/// A packed field of a component or message and its default width: [Size] when given, else the
	/// type's (bool 1, 32-bit numbers 32, 64-bit 64, enums the bits of their largest value, strings
	/// 512, unsized floats a lossless small float). A float whose [Size] has no small-float exponent
	/// (1 to 8) is sized like an integer column, by bits alone: its top size.bits IEEE bits. Columns
	/// are the public fields without [DontPack], ordered by name.
	/// </summary>
	internal class FieldColumn
	{
		public FieldInfo field;
		public ColumnKind kind;
		public int bits, sign, exponent;
		public ReferAttribute refer;

		static readonly Dictionary<Type, FieldColumn[]> cache = new Dictionary<Type, FieldColumn[]>();

		public static FieldColumn[] Of(Type type)
		{
			lock (cache)
			{
				FieldColumn[] cols;
				if (!cache.TryGetValue(type, out cols))
				{
					cols = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
						.Where(f => !f.IsDefined(typeof(DontPackAttribute), true))
						.OrderBy(f => f.Name, StringComparer.Ordinal)
						.Select(f => new FieldColumn(f)).ToArray();
					cache.Add(type, cols);
				}
				return cols;
			}
		}

		FieldColumn(FieldInfo f)
		{
			field = f;
			Type t = f.FieldType;
			var size = (SizeAttribute)Attribute.GetCustomAttribute(f, typeof(SizeAttribute));
			refer = (ReferAttribute)Attribute.GetCustomAttribute(f, typeof(ReferAttribute));
			bits = 32;
			if (t == typeof(bool)) { kind = ColumnKind.Bool; bits = 1; }
			else if (t.IsEnum)
			{
				kind = ColumnKind.UInt32;
				long max = 0;
				foreach (var v in Enum.GetValues(t)) max = Math.Max(max, ToInt64(v));
				bits = Utility.CalcUsedBits((int)Math.Min(max, int.MaxValue));
			}
			else if (t == typeof(int) || t == typeof(short) || t == typeof(sbyte)) { kind = ColumnKind.SInt32; bits = t == typeof(int) ? 32 : t == typeof(short) ? 16 : 8; }
			else if (t == typeof(uint) || t == typeof(ushort) || t == typeof(byte) || t == typeof(char)) { kind = ColumnKind.UInt32; bits = t == typeof(uint) ? 32 : t == typeof(byte) ? 8 : 16; }
			else if (t == typeof(ulong)) { kind = refer != null ? ColumnKind.ID : ColumnKind.UInt64; bits = 64; }
			else if (t == typeof(long) || t == typeof(double) || t == typeof(DateTime)) { kind = ColumnKind.SInt64; bits = 64; }
			else if (t == typeof(float))
			{
				kind = size == null ? ColumnKind.SingleFull : size.exponent >= 1 && size.exponent <= 8 ? ColumnKind.Single : ColumnKind.SingleBits;
				sign = 1; exponent = 8; bits = 23;
			}
			else if (t == typeof(Vector3)) { kind = size != null ? ColumnKind.Vector3 : ColumnKind.Vector3Full; sign = 1; exponent = 8; bits = 23; }
			else if (t == typeof(Vector2)) kind = ColumnKind.Vector2Full;
			else if (t == typeof(Quaternion)) kind = ColumnKind.QuaternionFull;
			else if (t == typeof(string)) { kind = ColumnKind.String; bits = 512; }
			if (size != null) { bits = size.bits; sign = size.sign; exponent = size.exponent; }
		}

		/// <summary>Sets the patcher's size to this column's default width.</summary>
		public void SetSize(ColumnPatcher p)
		{
			p.size.bits = bits;
			p.size.sign = sign;
			p.size.exponent = exponent;
		}

		public static uint ToUInt32(object v) { return unchecked((uint)ToInt64(v)); }
		public static ulong ToUInt64(object v) { return v is ulong ? (ulong)v : unchecked((ulong)ToInt64(v)); }

		public static long ToInt64(object v)
		{
			if (v is DateTime) return ((DateTime)v).ToBinary();
			if (v is double) return BitConverter.DoubleToInt64Bits((double)v);
			if (v is ulong) return unchecked((long)(ulong)v);
			return Convert.ToInt64(v);
		}

		public static object FromInt64(Type t, long v)
		{
			if (t == typeof(DateTime)) return DateTime.FromBinary(v);
			if (t == typeof(double)) return BitConverter.Int64BitsToDouble(v);
			return FromUInt64(t, unchecked((ulong)v));
		}

		public static object FromUInt64(Type t, ulong v)
		{
			if (t.IsEnum) return Enum.ToObject(t, unchecked((long)v));
			if (t == typeof(ulong)) return v;
			if (t == typeof(long)) return unchecked((long)v);
			return Convert.ChangeType(v, t);
		}
	}

	/// <summary>Packs the public non-[DontPack] fields of a message or component, in field-name order.</summary>
	public static class ComponentPacker<T>
	{
		public static Action<T, BitPacker> packAction;
		public static Action<T, BitPacker> unpackAction;

		/// <summary>Binds the reflection packers.</summary>
		public static void Init()
		{
			packAction = (obj, packer) => FieldPacker.Pack(obj, packer);
			unpackAction = (obj, packer) => FieldPacker.Unpack(obj, packer);
		}

		public static void PackComponentData(T obj, BitPacker packer)
		{
			if (packAction == null) Init();
			packAction(obj, packer);
		}

		public static void PackComponentData(ref T obj, BitPacker packer)
		{
			PackComponentData(obj, packer);
		}

		public static void UnpackComponentData(T obj, BitPacker packer)
		{
			if (unpackAction == null) Init();
			unpackAction(obj, packer);
		}
	}

	internal static class FieldPacker
	{
		public static void Pack(object obj, BitPacker packer)
		{
			var p = new ColumnPatcher { packer = packer };
			foreach (var c in FieldColumn.Of(obj.GetType()))
			{
				c.SetSize(p);
				p.Write(c, false, null, c.field.GetValue(obj));
			}
		}

		/// <summary>Fills the fields of obj (a class instance) from the stream.</summary>
		public static void Unpack(object obj, BitPacker packer)
		{
			var p = new ColumnPatcher { packer = packer };
			foreach (var c in FieldColumn.Of(obj.GetType()))
			{
				c.SetSize(p);
				c.field.SetValue(obj, p.Read(c, false, null));
			}
		}
	}
}

namespace ILGenerated
{
	/// <summary>The message packers Init(false) binds: one pair for every message type, built by reflection.</summary>
	public static partial class ILGenerated
	{
		public static void DoCPack(object message, Common.BitPacker packer) { Common.FieldPacker.Pack(message, packer); }
		public static void DoCUnpack(object message, Common.BitPacker packer) { Common.FieldPacker.Unpack(message, packer); }
	}
}
