/*
 * Encodes and decodes the difference between two versions of a component table as bits. A row pass
 * walks the sorted ids of the base table and the new table and records, for each table index,
 * which base row every new row came from. A column pass then gives each row and its base row index
 * to per-field patch functions, which TableColumnsPatcher<T> takes from ILGenerated.ILGenerated
 * when it has them and builds by reflection otherwise. For a table index, Diff on the writer or
 * Apply on the reader must run before ProcessPatch, because ProcessPatch reads the map they leave.
 * PackFull and UnpackFull handle a whole table without a base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common;

namespace ES
{
	/// <summary>Writes or reads one column of row index of table, against row baseIndex of baseTable (-1: a new row, full value).</summary>
	public delegate void ColumnPatch<T>(ColumnPatcher p, Table<T> baseTable, int baseIndex, Table<T> table, int index) where T : IComponent, new();

	/// <summary>
	/// Table diffs, in two passes: Diff/Apply of every table's rows (one bit per base row, 1 when it
	/// is gone, then the ids of the new rows), then ProcessPatch of every column. Tables keep their
	/// ids ascending, so both ends rebuild the same row order.
	/// </summary>
	public class TablePacker
	{
		/// <summary>
		/// TableSetPacker points this patcher's packer at the stream before each diff or apply, and
		/// every row and column bit goes through it.
		/// </summary>
		public ColumnPatcher columnPatcher = new ColumnPatcher();
		/// <summary>
		/// One row map for each table index, kept between calls. An entry is a base row index, or
		/// -1 for a new row.
		/// </summary>
		int[][] baseIndexes = new int[0][];
		readonly List<ulong> added = new List<ulong>();
		bool[] kept = new bool[0];

		/// <summary>
		/// The array grows only when it is too small and never holds fewer than 16 entries. Old
		/// entries past rows are not cleared, so only the first rows entries are valid.
		/// </summary>
		int[] BaseIndexes(int tableIndex, int rows)
		{
			if (tableIndex >= baseIndexes.Length)
				Array.Resize(ref baseIndexes, tableIndex + 1);
			if (baseIndexes[tableIndex] == null || baseIndexes[tableIndex].Length < rows)
				baseIndexes[tableIndex] = new int[Math.Max(rows, 16)];
			return baseIndexes[tableIndex];
		}

		/// <summary>
		/// Both id arrays must be ascending. For example, base [2,5,7] and new [2,6,7] give the
		/// bits 0,1,0 (kept, gone, kept) and the map [0,-1,2], then a flag bit of 1, a count of 1
		/// and the id 6.
		/// </summary>
		public void Diff<T>(int tableIndex, Table<T> baseTable, Table<T> table) where T : IComponent, new()
		{
			BitPacker p = columnPatcher.packer;
			int[] map = BaseIndexes(tableIndex, table.count);
			int i = 0, j = 0, newRows = 0;
			while (i < baseTable.count || j < table.count)
			{
				if (j >= table.count || (i < baseTable.count && baseTable.ids[i] < table.ids[j]))
				{
					p.PackByte(1, 1);
					i++;
				}
				else if (i >= baseTable.count || table.ids[j] < baseTable.ids[i])
				{
					map[j++] = -1;
					newRows++;
				}
				else
				{
					p.PackByte(0, 1);
					map[j++] = i++;
				}
			}
			// A single flag bit means a table whose rows were only kept or removed adds no count
			// field.
			p.PackByte(newRows > 0 ? (byte)1 : (byte)0, 1);
			if (newRows == 0) return;
			// The new ids go out in table order, so they are ascending, which the merge in Apply
			// depends on.
			p.PackUInt32((uint)newRows, 32);
			for (j = 0; j < table.count; j++)
				if (map[j] == -1) p.PackUInt64(table.ids[j], 64);
		}

		/// <summary>
		/// Reads the same bits in the same order that Diff wrote: one kept bit per base row, then
		/// the flag, count and ids. It merges the kept base rows and the added ids into ascending
		/// order and builds a row map that matches the writer's.
		/// </summary>
		public void Apply<T>(int tableIndex, Table<T> baseTable, Table<T> table) where T : IComponent, new()
		{
			BitPacker p = columnPatcher.packer;
			int baseCount = baseTable.count, keptCount = 0;
			if (kept.Length < baseCount) kept = new bool[baseCount];
			for (int k = 0; k < baseCount; k++)
				if (kept[k] = p.UnpackByte(1) == 0) keptCount++;
			added.Clear();
			if (p.UnpackByte(1) != 0)
				for (uint k = p.UnpackUInt32(32); k > 0; k--)
					added.Add(p.UnpackUInt64(64));
			int n = keptCount + added.Count;
			// New rows get default data here, and the column pass fills them in later.
			var ids = new ulong[Math.Max(n, Table<T>.MinCapacity)];
			var data = new T[ids.Length];
			int[] map = BaseIndexes(tableIndex, n);
			for (int i = 0, a = 0, r = 0; r < n; r++)
			{
				while (i < baseCount && !kept[i]) i++;
				if (a < added.Count && (i >= baseCount || added[a] < baseTable.ids[i]))
				{
					ids[r] = added[a++];
					map[r] = -1;
				}
				else
				{
					ids[r] = baseTable.ids[i];
					data[r] = baseTable.data[i];
					map[r] = i++;
				}
			}
			// The table gets new arrays, so baseTable's arrays are left as they were.
			table.ids = ids;
			table.data = data;
			table.count = n;
		}

		public void ProcessPatch<T>(int tableIndex, Table<T> baseTable, Table<T> table, ColumnPatch<T> column) where T : IComponent, new()
		{
			// This does not grow baseIndexes, so Diff or Apply must have run for this tableIndex
			// first.
			int[] map = baseIndexes[tableIndex];
			for (int i = 0; i < table.count; i++)
				column(columnPatcher, baseTable, map[i], table, i);
		}

		/// <summary>The whole table without a base: row count, ids, then each column, at its field's default width.</summary>
		public static void PackFull<T>(Table<T> table, BitPacker packer) where T : IComponent, new()
		{
			var cp = new ColumnPatcher { packer = packer };
			packer.PackUInt32((uint)table.count, 32);
			for (int i = 0; i < table.count; i++)
				packer.PackUInt64(table.ids[i], 64);
			var columns = TableColumnsPatcher<T>.columns;
			for (int c = 0; c < columns.Length; c++)
			{
				columns[c].SetSize(cp);
				for (int i = 0; i < table.count; i++)
					TableColumnsPatcher<T>.diff[c](cp, null, -1, table, i);
			}
		}

		/// <summary>
		/// Must read with the same column order and widths that PackFull wrote. The data array
		/// starts with default rows, and each column pass then fills in one field.
		/// </summary>
		public static void UnpackFull<T>(Table<T> table, BitPacker packer) where T : IComponent, new()
		{
			var cp = new ColumnPatcher { packer = packer };
			var ids = new List<ulong>();
			for (uint k = packer.UnpackUInt32(32); k > 0; k--)
				ids.Add(packer.UnpackUInt64(64));
			table.ids = new ulong[Math.Max(ids.Count, Table<T>.MinCapacity)];
			ids.CopyTo(table.ids);
			table.data = new T[table.ids.Length];
			table.count = ids.Count;
			var columns = TableColumnsPatcher<T>.columns;
			for (int c = 0; c < columns.Length; c++)
			{
				columns[c].SetSize(cp);
				for (int i = 0; i < table.count; i++)
					TableColumnsPatcher<T>.apply[c](cp, null, -1, table, i);
			}
		}
	}

	/// <summary>
	/// The column patchers of T, one per packed field in field-name order: ILGenerated's
	/// DoCDiff/DoCApply{T}{field} where it has them, else built by reflection.
	/// </summary>
	public static class TableColumnsPatcher<T> where T : IComponent, new()
	{
		/// <summary>
		/// Indexed in the same order as columns, and apply uses the same indexes.
		/// </summary>
		public static ColumnPatch<T>[] diff;
		public static ColumnPatch<T>[] apply;
		internal static readonly FieldColumn[] columns;

		/// <summary>
		/// Runs once for each T. A generated method is used only when both its name and its exact
		/// parameter types match args.
		/// </summary>
		static TableColumnsPatcher()
		{
			columns = FieldColumn.Of(typeof(T));
			diff = new ColumnPatch<T>[columns.Length];
			apply = new ColumnPatch<T>[columns.Length];
			var args = new[] { typeof(ColumnPatcher), typeof(Table<T>), typeof(int), typeof(Table<T>), typeof(int) };
			for (int c = 0; c < columns.Length; c++)
			{
				var reflected = new ReflectedColumn(columns[c]);
				diff[c] = Generated.Find<ColumnPatch<T>>("DoCDiff" + typeof(T).Name + columns[c].field.Name, args) ?? reflected.Diff;
				apply[c] = Generated.Find<ColumnPatch<T>>("DoCApply" + typeof(T).Name + columns[c].field.Name, args) ?? reflected.Apply;
			}
		}

		sealed class ReflectedColumn
		{
			readonly FieldColumn c;

			public ReflectedColumn(FieldColumn c) { this.c = c; }

			public void Diff(ColumnPatcher p, Table<T> baseTable, int baseIndex, Table<T> table, int index)
			{
				p.Write(c, baseIndex >= 0, baseIndex >= 0 ? c.field.GetValue(baseTable.data[baseIndex]) : null, c.field.GetValue(table.data[index]));
			}

			public void Apply(ColumnPatcher p, Table<T> baseTable, int baseIndex, Table<T> table, int index)
			{
				// The row is boxed so that FieldInfo.SetValue changes the box, and the box is then
				// written back. Setting the field on an unboxed struct copy would have no effect.
				object row = table.data[index];
				c.field.SetValue(row, p.Read(c, baseIndex >= 0, baseIndex >= 0 ? c.field.GetValue(baseTable.data[baseIndex]) : null));
				table.data[index] = (T)row;
			}
		}
	}

	/// <summary>The pregenerated functions of ILGenerated.ILGenerated, found by name and exact parameter types.</summary>
	internal static class Generated
	{
		/// <summary>
		/// When the assembly does not contain this type, methods is empty and every Find returns
		/// null.
		/// </summary>
		static readonly Type type = typeof(Generated).Assembly.GetType("ILGenerated.ILGenerated");
		static readonly MethodInfo[] methods = type == null ? new MethodInfo[0] : type.GetMethods(BindingFlags.Public | BindingFlags.Static);

		public static D Find<D>(string name, params Type[] args) where D : class
		{
			var m = methods.FirstOrDefault(x => x.Name == name && x.GetParameters().Select(p => p.ParameterType).SequenceEqual(args));
			return m == null ? null : (D)(object)Delegate.CreateDelegate(typeof(D), m);
		}
	}
}
