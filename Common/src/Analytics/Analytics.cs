/*
 * Turns lists of report objects into newline-separated JSON objects by reading their public
 * instance fields through reflection. Each object opens with the version string, then the text a
 * caller-supplied callback appends, then one name and value pair per field that is not null.
 */
using System;
using System.Collections.Generic;
using BEPUutilities;
using System.Linq;
using System.Text;
using Common.Debug;
using System.Reflection;
using Common.Lobby;
using Common.Analytics;
using Common.Lobby.Protocol;

namespace Common.Analytics
{
	public class Report
	{
		/// <summary>
		/// Set from local time when the report is created; PackJSON converts it to UTC before
		/// writing.
		/// </summary>
		public DateTime time = DateTime.Now;
	}

	public class Analytics<T> where T : new()
	{
		protected ILogger log;

		public string version = "0";

		protected Analytics(ILogger log)
		{
			this.log = log;
		}

		/// <summary>
		/// Fields are looked up once per call and reused for every element, so all elements are
		/// formatted the same way; an empty list yields an empty string.
		/// </summary>
		protected string PackJSON<D>(List<D> data, Action<StringBuilder> packExtra)
		{
			FieldInfo[] fields = typeof(D).GetFields(BindingFlags.Instance | BindingFlags.Public).ToArray();

			var jsonLogs = new StringBuilder();
			foreach (D event_ in data)
			{
				jsonLogs.Append("{" + "\"version\":\"" + version + "\"" + ",");

				packExtra(jsonLogs);

				foreach (FieldInfo f in fields)
				{
					var val = f.GetValue(event_);
					// A null field is left out entirely rather than written as a JSON null.
					if (val != null)
					{
						jsonLogs.Append(",");
						jsonLogs.Append("\"" + f.Name + "\":");

						string v;
						if(f.FieldType == typeof(string))
						{
							v = DataPacker.PrepareString((string)val);
						}
						else if(f.FieldType == typeof(DateTime))
						{
							DateTime dt = (DateTime)val;
							dt = dt.ToUniversalTime();
							// The round-trip "s" pattern gives yyyy-MM-ddTHH:mm:ss, and the
							// appended Z marks the value as UTC.
							v = "\"" + dt.ToString("s") + "Z\"";
						}
						else if(val is bool)
						{
							v = (bool)val ? "true" : "false";
						}
						else if(val is Enum)
						{
							v = "\"" + val.ToString() + "\"";
						}
						else
						{
							// Other types are written using ToString. Enums are written above as
							// quoted names and bools as true or false.
							v = val.ToString();
						}
						jsonLogs.Append(v);
					}
				}
				jsonLogs.Append("}\n");
			}

			return jsonLogs.ToString();
		}
	}
}
