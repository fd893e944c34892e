using System.Collections.Generic;
using Common.Debug;

namespace GameClient.Analytics
{
	/// <summary>
	/// The devtodev back-end: the library is initialised with Config.DevToDevAppId and DevToDevSecretKey, and each
	/// event of a batch is handed to it as a custom event of the player it belongs to.
	/// </summary>
	public class DevToDevAnalytics : IClientAnalyticsImpl
	{
		private readonly ILogger log;

		public DevToDevAnalytics(ILogger log)
		{
			this.log = log;
			DevToDev.Analytics.Initialize(Launcher.ConfigStorage.DevToDevAppId, Launcher.ConfigStorage.DevToDevSecretKey);
		}

		public void Init(string userId)
		{
			DevToDev.Analytics.UserId = userId;
		}

		public void SendBatchEvents(Queue<GameEvent> events)
		{
			log.Trace(LogTag.GameAnalytics, "devtodev batch of " + events.Count + " events");
			foreach (GameEvent ev in events)
			{
				DevToDev.Analytics.CustomEvent(ev.Name, ev.Params);
			}
		}
	}
}
