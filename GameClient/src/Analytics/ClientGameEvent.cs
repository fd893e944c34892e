/*
 * Declares a per-session data record and a sink that takes queued game events as one batch.
 */
using System.Collections.Generic;

namespace GameClient.Analytics
{
	public struct AnalitycsData
	{
		public int sessionNum;

		public string signupDate;

		public int matchesCountInCurrentSeesion;

	}

	public interface IClientAnalyticsImpl
	{
		void SendBatchEvents(Queue<GameEvent> events);
	}
}
