using System;
using System.Collections.Generic;
using Common.Debug;

namespace ES
{
	/// <summary>The table-set types registered by name, for the debug tools.</summary>
	public class Schema
	{
		public readonly Dictionary<string, Type> tableSetTypes = new Dictionary<string, Type>();

		public void AddTableSetType(string name, Type tableSetType)
		{
			tableSetTypes[name] = tableSetType;
		}
	}

	/// <summary>
	/// Registry of a match's named table sets, its schema and logger, and the handlers that debug
	/// web tools register (run by a debug server when one is attached).
	/// </summary>
	public class Monitor
	{
		public Schema Schema { get; set; }
		public ILogger Log { get; private set; }
		public Editor Editor { get; protected set; }
		public IDictionary<string, ITableSet> tablesets = new Dictionary<string, ITableSet>();
		public readonly List<Action<AutoServer.Server, Editor>> wwwHandlers = new List<Action<AutoServer.Server, Editor>>();
		public long time;

		public void Init(ILogger logger)
		{
			Log = logger;
		}

		public void AddTableset(string name, ITableSet tableset)
		{
			Schema.AddTableSetType(name, tableset.GetType());
			tablesets[name] = tableset;
		}

		public void RegisterWWW(Action<AutoServer.Server, Editor> register)
		{
			wwwHandlers.Add(register);
		}
	}
}
