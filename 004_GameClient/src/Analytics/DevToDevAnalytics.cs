using System.Collections.Generic;
using Common.Debug;

namespace GameClient.Analytics
{
	/// <summary>
	/// The devtodev back-end (Config.DevToDevAppId). The devtodev library is not part of the client, so each batch
	/// is written to the log, tagged with the player it belongs to.
	/// </summary>
	public class DevToDevAnalytics : IClientAnalyticsImpl
	{
		private readonly ILogger log;
		private string userId = "unknown";

		public DevToDevAnalytics(ILogger log)
		{
			this.log = log;
		}

		public void Init(string userId)
		{
			this.userId = userId;
		}

		public void SendBatchEvents(Queue<GameEvent> events)
		{
			foreach (GameEvent ev in events)
			{
				log.Trace(LogTag.GameAnalytics, "devtodev " + Launcher.ConfigStorage.DevToDevAppId + " user " + userId + ": " + ev.Name);
			}
		}
	}
}
