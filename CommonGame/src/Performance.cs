using System;
using System.Text;
using System.Collections.Generic;

namespace Common.Game
{
	/// <summary>
	/// Static holder for per-session timing and memory history; HistorySize is read on every ring
	/// index, so changing it after histories exist makes old arrays and new modulo disagree.
	/// </summary>
	public static class Performance
	{
		public static uint  HistorySize = 90;		// 90 samples at one sample/s

		public class History<S> where S : struct
		{
			public S[] samples;

			public History() { samples = new S[HistorySize]; }
		}

		public class Reports
		{
			public Dictionary<UInt64, Report> reports;

			public Reports() { reports = new Dictionary<UInt64, Report>(); }

			public void AddSession(ulong sessionKey, string name)
			{
				reports[sessionKey] = new Report(name);
			}
			public void DelSession(ulong sessionKey)
			{
				reports.Remove(sessionKey);
			}

			public string PackJSON(int sinceTime) 
			{
				var b = new StringBuilder();
				b.Append("{\n");
				foreach(var session in reports) {
					// Session keys and names go out unquoted and unescaped, so the text is
					// JavaScript-object style rather than strict JSON; every entry keeps a
					// trailing comma.
					b.Append(session.Key + ":{\n" + session.Value.PackJSON(sinceTime) + "},\n");
				}
				b.Append("}");
				return b.ToString();
			}

			public class Report
			{
				public string name;
				Ping[] pings;
				int pingIdx;	// next ping insertion point

				public History<ClientSample> history;
				public uint lastHistory = 0;		// number of history events inserted

				public Report(string name)
				{
					this.name = name;
					pings = new Ping[20];
					pingIdx = 0;
					history = new History<ClientSample>();
				}

				public void AddPing(int time, int ping)
				{
					// The index advances before writing, so slot 0 stays empty until the ring
					// wraps; the newest ping always sits at pingIdx.
					pingIdx = ((pingIdx + 1) % pings.Length);
					pings[pingIdx].time = time;
					pings[pingIdx].ping = ping;
				}

				public string PackJSON(int sinceTime)
				{
					var b = new StringBuilder();

					// A quote in the name ends the quoted value early, since it is written as is.
					b.Append("\tname:'" + name + "',\n");
					b.Append("\tping:[\n");
					// Unwritten slots hold time 0, so they are skipped only when sinceTime is zero
					// or more.
					foreach(var p in pings) {
						if(p.time > sinceTime) {
							b.Append("\t\t{ts:" + p.time + ",ping:" + p.ping + "},\n");
						}
					}
					b.Append("\t],\n");

					// the client history ring buffer
					// idx = [startHistOfs, endHistOfs)
					uint startHistIdx = (uint) sinceTime;
					// Example with HistorySize 90: sinceTime 10, lastHistory 50 gives end 50;
					// sinceTime 60, lastHistory 50 gives end 50, so nothing is walked.
					uint endHistIdx = lastHistory;
					// Once the ring has wrapped, a request older than what it still holds is
					// clamped to the oldest kept sample; lastHistory 200 and sinceTime 5 start at
					// 111.
					if(lastHistory >= Performance.HistorySize && sinceTime <= (lastHistory - Performance.HistorySize)) {
						startHistIdx = lastHistory - Performance.HistorySize + 1;
					}
					b.Append("\tclient_last_time:" + lastHistory + ",\n");
					b.Append("\tclient:[\n");
					for(uint i=startHistIdx; i<endHistIdx; i++) {
						// The slot is the absolute sample time modulo HistorySize, so 95 and 5
						// share slot 5.
						uint x = i % Performance.HistorySize;	// watch out, i is absolute sample time in timeline
						b.Append("\t\t{time:" + history.samples[x].time 
								+ ",real:" + history.samples[x].realTime 
								+ ",lead:" + history.samples[x].gsLead 
								+ ",lastRecv:" + history.samples[x].lastRecevied 
								+ ",usedMem:" + history.samples[x].usedMemoryMB 
								+ ",unusedMem:" + history.samples[x].unusedMemoryMB
								+ ",reservedMem:" + history.samples[x].reservedMemoryMB + "},\n");
					}
					b.Append("\t],\n");

					return b.ToString();
				}
			}
		}

		/// <summary>
		/// Size attributes give a bit width per field; values outside that width may not fit the
		/// packed form.
		/// </summary>
		public struct ClientSample {
            [Size(7)]           public int gsLead;          // how far ahead of server
            [Size(20)]          public int time;            // relative jump table time
            [Size(24)]          public Int64 realTime;    // unity 64-bit gametime
            [Size(20)]          public int lastRecevied;     // last GS update, relative jump table time
            [Size(14)]          public UInt32 usedMemoryMB;   // megabytes
            [Size(14)]          public UInt32 unusedMemoryMB;   // megabytes
            [Size(14)]          public UInt32 reservedMemoryMB;   // megabytes
       }

		public struct Mispredict {
            public int time;               // relative jump table time
       }

		public struct Ping {
            public int time;               // relative jump table time
            public int ping;
       }

	}
}
