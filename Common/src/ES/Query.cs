using System;

namespace ES
{
	/// <summary>Handed to every Prepare; the queries need nothing from it yet.</summary>
	public class QueryExecutor
	{
		public Monitor monitor;

		public QueryExecutor(Monitor monitor = null)
		{
			this.monitor = monitor;
		}
	}

	/// <summary>
	/// Query builder: new Query().Join&lt;T1&gt;().Components(...).Join&lt;T2&gt;(sel, key)...Prepare(qe).
	/// The nested node classes (Query.Generated.cs) only record the plan; Exec walks the rows of
	/// entity 1's first table in id order and looks up one row per further table (inner joins).
	/// </summary>
	public partial class Query
	{
		internal readonly Plan plan;

		public Query() : this(new Plan(new Part[0], new Ent[0])) { }

		internal Query(Plan plan)
		{
			this.plan = plan;
		}

		// Forms for a Prepared held in a variable of type Query; the callback must fit its shape.
		public void Exec<T1, C1>(T1 ts1, QueryCallback_1<C1> f) where C1 : IComponent, new()
		{
			Exec(ts1, 0, f);
		}

		public void Exec<T1, C1>(T1 ts1, int time, QueryCallback_1<C1> f) where C1 : IComponent, new()
		{
			var c = plan.Start(time, ts1);
			var t0 = (Table<C1>)c.tables[0];
			while (c.Next()) f(c.ids[0], ref t0.data[c.rows[0]]);
		}

		public void Exec<T1, C1, C2>(T1 ts1, QueryCallback_2<C1, C2> f) where C1 : IComponent, new() where C2 : IComponent, new()
		{
			var c = plan.Start(0, ts1);
			var t0 = (Table<C1>)c.tables[0];
			var t1 = (Table<C2>)c.tables[1];
			while (c.Next()) f(c.ids[0], ref t0.data[c.rows[0]], ref t1.data[c.rows[1]]);
		}

		public void Exec<T1, T2, C1, C2, C3>(T1 ts1, T2 ts2, QueryCallback_2_1<C1, C2, C3> f) where C1 : IComponent, new() where C2 : IComponent, new() where C3 : IComponent, new()
		{
			var c = plan.Start(0, ts1, ts2);
			var t0 = (Table<C1>)c.tables[0];
			var t1 = (Table<C2>)c.tables[1];
			var t2 = (Table<C3>)c.tables[2];
			while (c.Next()) f(c.ids[0], ref t0.data[c.rows[0]], ref t1.data[c.rows[1]], c.ids[1], ref t2.data[c.rows[2]]);
		}
	}

	/// <summary>One component of a query: its table selector and optional row filter.</summary>
	internal sealed class Part
	{
		public int entity;
		public Func<object, object> select;
		public Func<object, int, int, bool> filter;
	}

	/// <summary>One entity of a query: its parts, and how its id comes from an earlier entity.</summary>
	internal sealed class Ent
	{
		public int first, count;
		public int joinTo;
		public int keyPart = -1;
		public Func<object, int, ulong> key;
	}

	internal sealed class Plan
	{
		internal readonly Part[] parts;
		internal readonly Ent[] ents;

		internal Plan(Part[] parts, Ent[] ents)
		{
			this.parts = parts;
			this.ents = ents;
		}

		static X[] Append<X>(X[] a, X x)
		{
			var r = new X[a.Length + 1];
			a.CopyTo(r, 0);
			r[a.Length] = x;
			return r;
		}

		/// <summary>Starts a new entity joined to entity joinTo (0-based) by id, or by the key of part keyPart.</summary>
		internal Plan Entity(int joinTo, int keyPart, Func<object, int, ulong> key)
		{
			var e = new Ent { first = parts.Length, joinTo = joinTo, keyPart = keyPart, key = key };
			return new Plan(parts, Append(ents, e));
		}

		internal static Func<object, int, ulong> Key<C>(Func<C, ulong> key) where C : IComponent, new()
		{
			return (t, i) => key(((Table<C>)t).data[i]);
		}

		Plan Add(Func<object, object> select, Func<object, int, int, bool> filter)
		{
			var e = ents[ents.Length - 1];
			var ne = new Ent { first = e.first, count = e.count + 1, joinTo = e.joinTo, keyPart = e.keyPart, key = e.key };
			var na = (Ent[])ents.Clone();
			na[na.Length - 1] = ne;
			return new Plan(Append(parts, new Part { entity = ents.Length - 1, select = select, filter = filter }), na);
		}

		internal Plan Add<T, C>(Func<T, Table<C>> s) where C : IComponent, new()
		{
			return Add(ts => s((T)ts), null);
		}

		internal Plan Add<T, C>(Func<T, Table<C>> s, Func<C, bool> f) where C : IComponent, new()
		{
			return Add(ts => s((T)ts), (t, i, time) => f(((Table<C>)t).data[i]));
		}

		internal Plan Add<T, C>(Func<T, Table<C>> s, Func<C, int, bool> f) where C : IComponent, new()
		{
			return Add(ts => s((T)ts), (t, i, time) => f(((Table<C>)t).data[i], time));
		}

		internal Cursor Start(int time, params object[] tableSets)
		{
			return new Cursor(this, time, tableSets);
		}
	}

	/// <summary>One run of a plan: after each true Next, rows[p] is the row of part p and ids[e] the id of entity e.</summary>
	internal sealed class Cursor
	{
		internal readonly object[] tables;
		internal readonly int[] rows;
		internal readonly ulong[] ids;
		readonly Plan plan;
		readonly int time;
		int row = -1;
		ulong lastId;

		internal Cursor(Plan plan, int time, object[] tableSets)
		{
			this.plan = plan;
			this.time = time;
			tables = new object[plan.parts.Length];
			for (int p = 0; p < tables.Length; p++)
				tables[p] = plan.parts[p].select(tableSets[plan.parts[p].entity]);
			rows = new int[tables.Length];
			ids = new ulong[plan.ents.Length];
		}

		internal bool Next()
		{
			var driver = (IAnyTable)tables[0];
			while (true)
			{
				// The callback may add or delete rows of the driver table: carry on after the last id seen.
				if (row >= 0 && (row >= driver.Count || driver.IdAt(row) != lastId))
				{
					int i = driver.IndexOf(lastId);
					row = i >= 0 ? i : ~i - 1;
				}
				if (++row >= driver.Count) return false;
				lastId = driver.IdAt(row);
				if (Match()) return true;
			}
		}

		bool Match()
		{
			for (int e = 0; e < plan.ents.Length; e++)
			{
				var ent = plan.ents[e];
				ulong id = e == 0 ? lastId : ent.keyPart < 0 ? ids[ent.joinTo] : ent.key(tables[ent.keyPart], rows[ent.keyPart]);
				ids[e] = id;
				for (int p = ent.first; p < ent.first + ent.count; p++)
				{
					int r = p == 0 ? row : ((IAnyTable)tables[p]).IndexOf(id);
					if (r < 0) return false;
					rows[p] = r;
					var filter = plan.parts[p].filter;
					if (filter != null && !filter(tables[p], r, time)) return false;
				}
			}
			return true;
		}
	}
}
