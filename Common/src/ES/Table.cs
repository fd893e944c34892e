using System;
using System.Collections.Generic;

namespace ES
{
	public interface ITable
	{
		int Count { get; set; }
	}

	/// <summary>What a table set does with its tables without knowing their row type.</summary>
	internal interface IAnyTable : ITable
	{
		int IndexOf(ulong id);
		ulong IdAt(int row);
		void Clear();
		void CopyFrom(object src);
		void MergeFrom(object src);
	}

	/// <summary>
	/// Rows of one component, kept in ascending id order in the first count places of two parallel
	/// arrays. The arrays start MinCapacity long, double when full and never shrink; places past
	/// count hold default rows, so a reader that indexes one table at another table's row index
	/// reads a default row. The Count setter alone moves count without touching them (so it can
	/// be restored).
	/// </summary>
	public class Table<T> : ITable, IAnyTable where T : IComponent, new()
	{
		public const int MinCapacity = 64;

		public ulong[] ids = new ulong[MinCapacity];
		public T[] data = new T[MinCapacity];
		public int count;

		public int Count { get { return count; } set { count = value; } }

		public delegate void RowAction(ulong id, ref T row);
		public delegate void AssignCallback<A>(ref T row, A arg);
		public delegate void FindAndAssignCallback<A1, A2>(ulong id, ref T row, A1 a1, A2 a2);
		public delegate bool FindFirstAndAssignCallback<A1, A2, A3>(ref T row, A1 a1, A2 a2, A3 a3);
		public delegate R FoldLeftCallback<R, A>(R acc, ref T row, A arg);

		/// <summary>Row index of id, or the bitwise complement of the place it would go.</summary>
		public int IndexOf(ulong id)
		{
			int lo = 0, hi = count - 1;
			while (lo <= hi)
			{
				int mid = (lo + hi) >> 1;
				ulong x = ids[mid];
				if (x == id) return mid;
				if (x < id) lo = mid + 1; else hi = mid - 1;
			}
			return ~lo;
		}

		void Insert(int at, ulong id, ref T value)
		{
			if (count == ids.Length)
			{
				Array.Resize(ref ids, Math.Max(MinCapacity, count * 2));
				Array.Resize(ref data, ids.Length);
			}
			Array.Copy(ids, at, ids, at + 1, count - at);
			Array.Copy(data, at, data, at + 1, count - at);
			ids[at] = id;
			data[at] = value;
			count++;
		}

		void RemoveAt(int at)
		{
			Array.Copy(ids, at + 1, ids, at, count - at - 1);
			Array.Copy(data, at + 1, data, at, count - at - 1);
			count--;
			ids[count] = 0;
			data[count] = default(T);
		}

		public void Add(ulong id) { var v = new T(); Add(id, ref v); }
		public void Add(ulong id, T value) { Add(id, ref value); }
		public void Add(ulong id, ref T value)
		{
			int i = IndexOf(id);
			if (i >= 0)
				throw new ArgumentException("Table<" + typeof(T).Name + ">.Add: id " + id + " already present");
			Insert(~i, id, ref value);
		}

		public void AddReplace(ulong id) { var v = new T(); AddReplace(id, ref v); }
		public void AddReplace(ulong id, T value) { AddReplace(id, ref value); }
		public void AddReplace(ulong id, ref T value)
		{
			int i = IndexOf(id);
			if (i >= 0) data[i] = value;
			else Insert(~i, id, ref value);
		}

		/// <summary>Single-row tables: replaces the one row, or adds it under id 1.</summary>
		public void AddReplace(ref T value)
		{
			if (count > 0) data[0] = value;
			else Add(1, ref value);
		}

		/// <summary>Editor hook: gives the entity a default row.</summary>
		public void ApplyEditorAdd(ulong id) { AddReplace(id); }

		public T GetCopy(ulong id)
		{
			int i = IndexOf(id);
			if (i < 0)
				throw new KeyNotFoundException("Table<" + typeof(T).Name + ">: no row for id " + id);
			return data[i];
		}

		public T GetCopy()
		{
			if (count == 0)
				throw new KeyNotFoundException("Table<" + typeof(T).Name + "> is empty");
			return data[0];
		}

		public T GetCopyOrNew(ulong id)
		{
			int i = IndexOf(id);
			return i >= 0 ? data[i] : new T();
		}

		public bool TryGetCopy(ulong id, out T value)
		{
			int i = IndexOf(id);
			value = i >= 0 ? data[i] : default(T);
			return i >= 0;
		}

		public bool Exists(ulong id) { return IndexOf(id) >= 0; }

		public bool Empty() { return count == 0; }

		public void Delete(ulong id)
		{
			int i = IndexOf(id);
			if (i >= 0) RemoveAt(i);
		}

		public void RemoveAll(Func<T, bool> pred)
		{
			int n = 0;
			for (int i = 0; i < count; i++)
				if (!pred(data[i])) { ids[n] = ids[i]; data[n++] = data[i]; }
			Array.Clear(ids, n, count - n);
			Array.Clear(data, n, count - n);
			count = n;
		}

		public void Clear()
		{
			Array.Clear(ids, 0, count);
			Array.Clear(data, 0, count);
			count = 0;
		}

		/// <summary>Id of the first row (lowest id) that matches, or 0 when none does.</summary>
		public ulong First(Func<T, bool> pred)
		{
			for (int i = 0; i < count; i++)
				if (pred(data[i])) return ids[i];
			return 0;
		}

		public ulong First() { return count > 0 ? ids[0] : 0; }

		public bool Any(Func<T, bool> pred) { return First(pred) != 0; }

		public bool TryCopyFirst(Func<T, bool> pred, out T value)
		{
			for (int i = 0; i < count; i++)
				if (pred(data[i])) { value = data[i]; return true; }
			value = default(T);
			return false;
		}

		public void Copy(Table<T> src)
		{
			if (ids.Length < src.count)
			{
				ids = new ulong[src.ids.Length];
				data = new T[src.ids.Length];
			}
			Array.Copy(src.ids, ids, src.count);
			Array.Copy(src.data, data, src.count);
			if (count > src.count)
			{
				Array.Clear(ids, src.count, count - src.count);
				Array.Clear(data, src.count, count - src.count);
			}
			count = src.count;
		}

		/// <summary>Upserts every row of src; rows only here stay.</summary>
		public void Merge(Table<T> src)
		{
			for (int i = 0; i < src.count; i++)
				AddReplace(src.ids[i], ref src.data[i]);
		}

		ulong IAnyTable.IdAt(int row) { return ids[row]; }
		void IAnyTable.CopyFrom(object src) { Copy((Table<T>)src); }
		void IAnyTable.MergeFrom(object src) { Merge((Table<T>)src); }

		public void EachRow(RowAction f)
		{
			for (int i = 0; i < count; i++)
				f(ids[i], ref data[i]);
		}

		public bool Assign<A>(ulong id, AssignCallback<A> f, A arg)
		{
			int i = IndexOf(id);
			if (i < 0) return false;
			f(ref data[i], arg);
			return true;
		}

		public void FindAndAssign<A1, A2>(FindAndAssignCallback<A1, A2> f, A1 a1, A2 a2)
		{
			for (int i = 0; i < count; i++)
				f(ids[i], ref data[i], a1, a2);
		}

		public bool FindFirstAndAssign<A1, A2, A3>(FindFirstAndAssignCallback<A1, A2, A3> f, A1 a1, A2 a2, A3 a3)
		{
			for (int i = 0; i < count; i++)
				if (f(ref data[i], a1, a2, a3)) return true;
			return false;
		}

		public R FoldLeft<R, A>(R seed, FoldLeftCallback<R, A> f, A arg)
		{
			for (int i = 0; i < count; i++)
				seed = f(seed, ref data[i], arg);
			return seed;
		}
	}
}

/// <summary>The ref forms of the copy-out lookups; a miss leaves the caller's value unchanged.</summary>
public static class ESTableRefExtensions
{
	public static bool TryGetCopy<T>(this ES.Table<T> table, ulong id, ref T value) where T : ES.IComponent, new()
	{
		int i = table.IndexOf(id);
		if (i < 0) return false;
		value = table.data[i];
		return true;
	}

	public static bool TryCopyFirst<T>(this ES.Table<T> table, System.Func<T, bool> pred, ref T value) where T : ES.IComponent, new()
	{
		T found;
		if (!table.TryCopyFirst(pred, out found)) return false;
		value = found;
		return true;
	}
}
