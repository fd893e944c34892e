using System;

namespace ES
{
	/// <summary>Marks a struct that can be a row of a Table.</summary>
	public interface IComponent
	{
	}

	/// <summary>A row that carries nothing but its id (IdTables).</summary>
	public struct EmptyIdComponent : IComponent
	{
	}

	/// <summary>A row of a TableComparer result (CompareTables).</summary>
	public struct CompareComponent : IComponent
	{
	}

	/// <summary>Entity id counter of a table set: Next hands out nextID and moves on.</summary>
	public struct EIDRange
	{
		public ulong nextID;

		public EIDRange(ulong start)
		{
			nextID = start;
		}

		public ulong Next()
		{
			return nextID++;
		}
	}

	/// <summary>Id range of an EIDRange field; Reset starts the counter at from.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public ulong from;
		public ulong to;

		public RangeAttribute(ulong from, ulong to)
		{
			this.from = from;
			this.to = to;
		}
	}
}

namespace ES.Active { internal static class Placeholder { } }
namespace ES.System { internal static class Placeholder { } }
namespace ES.Events { internal static class Placeholder { } }
namespace ES.Table { internal static class Placeholder { } }
