using System;

namespace ES.Constraints
{
	/// <summary>This component's entity must also have a row in the named table.</summary>
	[AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
	public class RequireAttribute : Attribute
	{
		public string table;

		public RequireAttribute(string table)
		{
			this.table = table;
		}
	}

	/// <summary>The field holds the id of an entity of the named table (of tableSet, when given).</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ReferAttribute : Attribute
	{
		public string tableSet;
		public string table;

		public ReferAttribute(string table)
		{
			this.table = table;
		}

		public ReferAttribute(string tableSet, string table)
		{
			this.tableSet = tableSet;
			this.table = table;
		}
	}

	/// <summary>On a field: its values are unique. On a struct: the named columns are unique together.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Struct, AllowMultiple = true)]
	public class UniqueAttribute : Attribute
	{
		public string[] columns;

		public UniqueAttribute(params string[] columns)
		{
			this.columns = columns;
		}
	}

	/// <summary>Database check of an integer field against a constant.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class CheckWithInteger : Attribute
	{
		public enum Operator
		{
			Greater,
			GreaterOrEqual,
		}

		public Operator op;
		public int value;

		public CheckWithInteger(Operator op, int value)
		{
			this.op = op;
			this.value = value;
		}
	}

	/// <summary>One broken constraint, with the first and last time it was seen.</summary>
	public struct ViloationRecord : IComponent
	{
		public string constraint;
		public ulong entity;
		public int firstTime;
		public int lastTime;
		public string stacktrace;
		public string table;
		public string tableset;
	}

	public class SchemaRecorder
	{
		public class Tableset : TableSet<Tableset>
		{
			public Table<ViloationRecord> violationRecord;
		}
	}
}

namespace ES.Definitions
{
	/// <summary>Database default of a column: a literal value, or an SQL expression when isLiteral is false.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class DefaultAttribute : Attribute
	{
		public object value;
		public bool isLiteral;

		public DefaultAttribute(object value, bool isLiteral)
		{
			this.value = value;
			this.isLiteral = isLiteral;
		}
	}

	/// <summary>Database type of a column.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class CustomTypeAttribute : Attribute
	{
		public string sqlType;

		public CustomTypeAttribute(string sqlType)
		{
			this.sqlType = sqlType;
		}
	}
}
