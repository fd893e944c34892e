using System;

namespace Common
{
	/// <summary>
	/// Packed width of a field: bits for numbers, the longest length for strings. The column
	/// patcher keeps one instance and rewrites it before each column, so the fields are mutable.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SizeAttribute : Attribute
	{
		public int bits;
		public int sign;
		public int exponent;

		public SizeAttribute(int bits)
		{
			this.bits = bits;
		}

		public SizeAttribute(int bits, bool sign, int exponent)
		{
			this.bits = bits;
			this.sign = sign ? 1 : 0;
			this.exponent = exponent;
		}
	}

	/// <summary>
	/// Leaves a field, or a whole table of a table set, out of packing.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DontPackAttribute : Attribute
	{
	}
}

namespace Packets
{
	/// <summary>The same mark as Common.DontPackAttribute, under the name the input tables use.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DontPackAttribute : Common.DontPackAttribute
	{
	}
}
