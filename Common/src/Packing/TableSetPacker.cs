/*
 * Extends table packing to whole table sets. TableSetPacker's entry points attach the given
 * BitPacker to the shared column patcher and call functions that TableSetPackerFunctions<T> builds
 * once for each table-set type. In a diff or apply, the row pass runs for every table before any
 * column pass, so every row map exists and every referred table has its final row count when an ID
 * column takes its width from it. DataPacker runs those static constructors for the table-set and
 * component types in its assembly, so the lookups happen when Init is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Common;

namespace ES
{
	public static class TableSetPacker
	{
		public static void PackFull<T>(T tableSet, BitPacker packer) where T : TableSet<T>, new()
		{
			TableSetPackerFunctions<T>.packFull(tableSet, packer);
		}

		public static void UnpackFull<T>(T tableSet, BitPacker packer) where T : TableSet<T>, new()
		{
			TableSetPackerFunctions<T>.unpackFull(tableSet, packer);
		}

		/// <summary>Writes what turns from into to.</summary>
		public static void Diff<T>(TablePacker tablePacker, T from, T to, BitPacker packer) where T : TableSet<T>, new()
		{
			// This has to be set before the call, because both the generated and the reflected
			// functions read columnPatcher.packer.
			tablePacker.columnPatcher.packer = packer;
			TableSetPackerFunctions<T>.diff(tablePacker, 0, from, to);
		}

		/// <summary>Reads a diff written against from and makes into the state it describes.</summary>
		public static void Apply<T>(TablePacker tablePacker, T from, T into, BitPacker packer) where T : TableSet<T>, new()
		{
			tablePacker.columnPatcher.packer = packer;
			TableSetPackerFunctions<T>.apply(tablePacker, 0, from, into);
		}
	}

	/// <summary>
	/// Set-level packers of T: ILGenerated's DoDiff/DoApply/DoPackFull/DoUnpackFull for T where it
	/// has them, else the same steps built by reflection over the tables not marked [DontPack], in
	/// field-name order, each column at its field's default width.
	/// </summary>
	public static class TableSetPackerFunctions<T> where T : TableSet<T>, new()
	{
		static readonly FieldInfo[] tables;
		static readonly TableOps[] ops;
		public static readonly Action<TablePacker, int, TableSet<T>, TableSet<T>> diff, apply;
		public static readonly Action<TableSet<T>, BitPacker> packFull, unpackFull;

		static TableSetPackerFunctions()
		{
			// IsDefined also matches subclasses of the attribute, so fields marked with
			// Packets.DontPackAttribute are left out too. A table's position in this array is its
			// tableIndex.
			tables = TableSet<T>.TableFields.Where(f => !f.IsDefined(typeof(DontPackAttribute), true)).ToArray();
			// Builds one TableOps<C> per table, with C taken from the field's generic Table<C>
			// argument.
			ops = tables.Select(f => (TableOps)Activator.CreateInstance(typeof(TableOps<>).MakeGenericType(typeof(T), f.FieldType.GetGenericArguments()[0]), f)).ToArray();
			// The int argument is ignored by the reflected fallback, which numbers the tables from
			// 0 itself.
			diff = Patch("DoDiff") ?? ((tp, i, a, b) => Patch(tp, a, b, false));
			apply = Patch("DoApply") ?? ((tp, i, a, b) => Patch(tp, a, b, true));
			packFull = Generated.Find<Action<TableSet<T>, BitPacker>>("DoPackFull", typeof(TableSet<T>), typeof(BitPacker))
				?? ((ts, p) => { foreach (var op in ops) op.PackFull(ts, p); });
			unpackFull = Generated.Find<Action<TableSet<T>, BitPacker>>("DoUnpackFull", typeof(TableSet<T>), typeof(BitPacker))
				?? ((ts, p) => { foreach (var op in ops) op.UnpackFull(ts, p); });
		}

		/// <summary>The generated function, declared with TableSet&lt;T&gt; or with T parameters.</summary>
		static Action<TablePacker, int, TableSet<T>, TableSet<T>> Patch(string name)
		{
			var f = Generated.Find<Action<TablePacker, int, TableSet<T>, TableSet<T>>>(name, typeof(TablePacker), typeof(int), typeof(TableSet<T>), typeof(TableSet<T>));
			var g = f == null ? Generated.Find<Action<TablePacker, int, T, T>>(name, typeof(TablePacker), typeof(int), typeof(T), typeof(T)) : null;
			// A function declared with T parameters is wrapped with casts, so both signatures fit
			// one delegate type.
			return g == null ? f : (tp, i, a, b) => g(tp, i, (T)a, (T)b);
		}

		/// <summary>
		/// Every row pass finishes before any column pass starts, so ID columns see final table
		/// sizes and every index in baseIndexes has been filled.
		/// </summary>
		static void Patch(TablePacker tp, TableSet<T> from, TableSet<T> to, bool isApply)
		{
			for (int i = 0; i < ops.Length; i++)
				ops[i].Rows(tp, i, from, to, isApply);
			for (int i = 0; i < ops.Length; i++)
				ops[i].Columns(tp, i, from, to, isApply);
		}

		/// <summary>The packed table fields, in table-index order.</summary>
		public static IEnumerable<FieldInfo> GetTableFields()
		{
			return tables;
		}

		abstract class TableOps
		{
			public abstract void Rows(TablePacker tp, int index, TableSet<T> from, TableSet<T> to, bool isApply);
			public abstract void Columns(TablePacker tp, int index, TableSet<T> from, TableSet<T> to, bool isApply);
			public abstract void PackFull(TableSet<T> ts, BitPacker p);
			public abstract void UnpackFull(TableSet<T> ts, BitPacker p);
		}

		sealed class TableOps<C> : TableOps where C : IComponent, new()
		{
			readonly FieldInfo field;

			public TableOps(FieldInfo field) { this.field = field; }

			Table<C> Of(TableSet<T> ts) { return (Table<C>)field.GetValue(ts); }

			public override void Rows(TablePacker tp, int index, TableSet<T> from, TableSet<T> to, bool isApply)
			{
				if (isApply) tp.Apply(index, Of(from), Of(to));
				else tp.Diff(index, Of(from), Of(to));
			}

			public override void Columns(TablePacker tp, int index, TableSet<T> from, TableSet<T> to, bool isApply)
			{
				var columns = TableColumnsPatcher<C>.columns;
				var patches = isApply ? TableColumnsPatcher<C>.apply : TableColumnsPatcher<C>.diff;
				var cp = tp.columnPatcher;
				Table<C> a = Of(from), b = Of(to);
				for (int c = 0; c < columns.Length; c++)
				{
					columns[c].SetSize(cp);
					// Refer runs after SetSize, so for ID columns its width replaces the default
					// one.
					if (columns[c].kind == ColumnKind.ID) Refer(cp, columns[c].refer, to);
					tp.ProcessPatch(index, a, b, patches[c]);
				}
			}

			/// <summary>Points the patcher at the referred table's ids: in the target set, or in the patcher's users/items/cards set it names.</summary>
			static void Refer(ColumnPatcher cp, Constraints.ReferAttribute refer, TableSet<T> to)
			{
				FieldInfo named = refer.tableSet == null ? null : typeof(ColumnPatcher).GetField(refer.tableSet);
				object set = refer.tableSet == null ? to : named != null ? named.GetValue(cp) : null;
				FieldInfo f = set == null ? null : set.GetType().GetField(refer.table);
				object table = f == null ? null : f.GetValue(set);
				cp.referredIDs = table == null ? null : (ulong[])table.GetType().GetField("ids").GetValue(table);
				cp.referredIDCount = table == null ? 0 : ((ITable)table).Count;
				cp.size.bits = table == null ? 64 : Utility.CalcUsedBits(cp.referredIDCount);
			}

			public override void PackFull(TableSet<T> ts, BitPacker p) { TablePacker.PackFull(Of(ts), p); }
			public override void UnpackFull(TableSet<T> ts, BitPacker p) { TablePacker.UnpackFull(Of(ts), p); }
		}
	}
}

namespace Common
{
	public class DataPacker
	{
		/// <summary>
		/// With generateIL false, only the set-level packers are built here, and component column
		/// patchers are built the first time each is used.
		/// </summary>
		public static void Init(bool generateIL = true)
		{
			InitPackers(generateIL);
			if (generateIL)
				InitComponentPackersAndComparers();
		}

		/// <summary>Builds the set-level packers of every table set, from ILGenerated where it has them; the rest by reflection either way.</summary>
		public static void InitPackers(bool generateIL)
		{
			// Only concrete, closed types whose direct base class is TableSet<> are included.
			foreach (var t in typeof(DataPacker).Assembly.GetTypes())
				if (!t.IsAbstract && !t.ContainsGenericParameters && t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(ES.TableSet<>))
					RuntimeHelpers.RunClassConstructor(typeof(ES.TableSetPackerFunctions<>).MakeGenericType(t).TypeHandle);
		}

		/// <summary>Builds the column packers of every component.</summary>
		public static void InitComponentPackersAndComparers()
		{
			// Only value types that implement IComponent are included.
			foreach (var t in typeof(DataPacker).Assembly.GetTypes())
				if (t.IsValueType && !t.ContainsGenericParameters && typeof(ES.IComponent).IsAssignableFrom(t))
					RuntimeHelpers.RunClassConstructor(typeof(ES.TableColumnsPatcher<>).MakeGenericType(t).TypeHandle);
		}

		/// <summary>s as a quoted, escaped JSON string.</summary>
		public static string PrepareString(string s)
		{
			// Escaped by System.Text.Json's default encoder; a null string gives the bare text
			// null.
			return System.Text.Json.JsonSerializer.Serialize(s);
		}
	}
}
