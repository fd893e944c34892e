using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ES
{
	public interface ITableSet
	{
		int Version { get; set; }
		void Commit();
	}

	/// <summary>Collects ids to delete from one table and removes them at Commit.</summary>
	public class DeferredDeleter
	{
		readonly Action<ulong> delete;
		readonly List<ulong> pending = new List<ulong>();

		internal DeferredDeleter(Action<ulong> delete)
		{
			this.delete = delete;
		}

		public void Delete(ulong id)
		{
			pending.Add(id);
		}

		public void Commit()
		{
			for (int i = 0; i < pending.Count; i++)
				delete(pending[i]);
			pending.Clear();
		}
	}

	/// <summary>
	/// A set of tables and entity id counters, declared as public fields of T. Copy, Merge, Clear
	/// and Reset use ILGenerated's Do…TableSet for T when it has one, and reflection otherwise.
	/// </summary>
	public abstract class TableSet<T> : ITableSet where T : TableSet<T>, new()
	{
		static readonly FieldInfo[] tableFields;
		static readonly FieldInfo[] rangeFields;
		static readonly Action<T, T> fastCopy, fastMerge;
		static readonly Action<T> fastClear, fastReset;

		static TableSet()
		{
			var fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.Name, StringComparer.Ordinal).ToArray();
			tableFields = fields.Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Table<>)).ToArray();
			rangeFields = fields.Where(f => f.FieldType == typeof(EIDRange)).ToArray();
			fastCopy = Generated.Find<Action<T, T>>("DoCopyTableSet", typeof(T), typeof(T));
			fastMerge = Generated.Find<Action<T, T>>("DoMergeTableSet", typeof(T), typeof(T));
			fastClear = Generated.Find<Action<T>>("DoClearTableSet", typeof(T));
			fastReset = Generated.Find<Action<T>>("DoResetTableSet", typeof(T));
		}

		/// <summary>The table fields of T, ordered by name.</summary>
		public static FieldInfo[] TableFields { get { return tableFields; } }

		readonly Dictionary<object, DeferredDeleter> deleters = new Dictionary<object, DeferredDeleter>();

		public int Version { get; set; }

		protected TableSet()
		{
			ReflectReset();
		}

		void ReflectReset()
		{
			foreach (var f in tableFields)
				f.SetValue(this, Activator.CreateInstance(f.FieldType));
			foreach (var f in rangeFields)
			{
				var range = (RangeAttribute)Attribute.GetCustomAttribute(f, typeof(RangeAttribute));
				f.SetValue(this, new EIDRange(range != null ? range.from : 1));
			}
		}

		/// <summary>Overwrites every table and counter with src's.</summary>
		public void Copy(T src)
		{
			if (fastCopy != null) { fastCopy((T)this, src); return; }
			foreach (var f in tableFields)
				((IAnyTable)f.GetValue(this)).CopyFrom(f.GetValue(src));
			foreach (var f in rangeFields)
				f.SetValue(this, f.GetValue(src));
		}

		/// <summary>Upserts src's rows into every table; each counter keeps the lower nextID.</summary>
		public void Merge(T src)
		{
			if (fastMerge != null) { fastMerge((T)this, src); return; }
			foreach (var f in tableFields)
				((IAnyTable)f.GetValue(this)).MergeFrom(f.GetValue(src));
			foreach (var f in rangeFields)
				if (((EIDRange)f.GetValue(this)).nextID > ((EIDRange)f.GetValue(src)).nextID)
					f.SetValue(this, f.GetValue(src));
		}

		/// <summary>Empties every table; the counters keep counting.</summary>
		public void Clear()
		{
			if (fastClear != null) { fastClear((T)this); return; }
			foreach (var f in tableFields)
				((IAnyTable)f.GetValue(this)).Clear();
		}

		/// <summary>New empty tables, counters back to the start of their Range.</summary>
		public void Reset()
		{
			deleters.Clear();
			if (fastReset != null) fastReset((T)this);
			else ReflectReset();
		}

		public DeferredDeleter GetDeferredDeleter<C>(Table<C> table) where C : IComponent, new()
		{
			DeferredDeleter d;
			if (!deleters.TryGetValue(table, out d))
				deleters.Add(table, d = new DeferredDeleter(table.Delete));
			return d;
		}

		/// <summary>Applies the pending deletes of every deferred deleter of this set.</summary>
		public void Commit()
		{
			foreach (var d in deleters.Values)
				d.Commit();
		}
	}

	/// <summary>A scratch set of ids, used as an id filter in queries.</summary>
	public class IdTables : TableSet<IdTables>
	{
		public Table<EmptyIdComponent> ids;
	}

	/// <summary>Result of TableComparer.Compare.</summary>
	public class CompareTables : TableSet<CompareTables>
	{
		public Table<CompareComponent> added;
		public Table<CompareComponent> deleted;
	}

	/// <summary>Compares the ids of two tables, e.g. a view's table against the game state's.</summary>
	public class TableComparer
	{
		public CompareTables tables = new CompareTables();

		public void Compare<A, B>(Table<A> a, Table<B> b) where A : IComponent, new() where B : IComponent, new()
		{
			Compare(a, b, true);
		}

		/// <summary>added = ids in b and not in a; deleted = ids in a and not in b. Every caller reads both, so the flag
		/// changes neither.</summary>
		public void Compare<A, B>(Table<A> a, Table<B> b, bool findAdded) where A : IComponent, new() where B : IComponent, new()
		{
			tables.added.Clear();
			tables.deleted.Clear();
			int i = 0, j = 0;
			while (i < a.count || j < b.count)
			{
				if (j >= b.count || (i < a.count && a.ids[i] < b.ids[j]))
					tables.deleted.Add(a.ids[i++]);
				else if (i >= a.count || b.ids[j] < a.ids[i])
				{
					tables.added.Add(b.ids[j]);
					j++;
				}
				else { i++; j++; }
			}
		}
	}
}
