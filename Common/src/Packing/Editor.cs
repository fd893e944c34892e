using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace Common.Debug
{
	/// <summary>
	/// The debug table editor behind the match server's web tools: it keeps the table sets
	/// registered for editing and the selected entity, and saves or loads a table set as JSON
	/// (every table's ids and rows, and every id counter, by field name).
	/// </summary>
	public class Editor
	{
		public readonly Dictionary<string, Func<ES.ITableSet>> tableSets = new Dictionary<string, Func<ES.ITableSet>>();
		public readonly Dictionary<string, Func<string, Func<string, string>, string>> postHooks = new Dictionary<string, Func<string, Func<string, string>, string>>();
		public ulong selected;

		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

		public void AddTableSetEdit(string name, Func<ES.ITableSet> tableSet, Func<string, Func<string, string>, string> postHook = null)
		{
			tableSets[name] = tableSet;
			postHooks[name] = postHook;
		}

		public void SetSelected(ulong id)
		{
			selected = id;
		}

		public static void Save(ES.ITableSet tableSet, string path)
		{
			var fields = new Dictionary<string, object>();
			foreach (FieldInfo f in tableSet.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				fields[f.Name] = f.GetValue(tableSet);
			File.WriteAllText(path, JsonSerializer.Serialize(fields, options));
		}

		/// <summary>Merges the saved rows into the tables and takes the saved id counters.</summary>
		public static void Load(ES.ITableSet tableSet, string path)
		{
			LoadJson(tableSet, File.ReadAllText(path));
		}

		public static void LoadJson(ES.ITableSet tableSet, string text)
		{
			var saved = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(text, options);
			foreach (FieldInfo f in tableSet.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				JsonElement json;
				if (!saved.TryGetValue(f.Name, out json))
					continue;
				object value = json.Deserialize(f.FieldType, options);
				var table = f.GetValue(tableSet) as ES.IAnyTable;
				if (table != null)
					table.MergeFrom(value);
				else
					f.SetValue(tableSet, value);
			}
		}
	}
}
