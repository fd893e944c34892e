using System.Collections.Generic;
using Common.Debug;

namespace GameClient.Analytics
{
	/// <summary>
	/// Collects game events and, once started (after login), hands each update's queue to every analytics back-end as
	/// one batch. Events sent before Start wait in the queue.
	/// </summary>
	public class ClientAnalytics
	{
		public static ClientAnalytics instance;

		public AnalitycsData Data;

		private readonly ClientLogger logger;
		private readonly List<IClientAnalyticsImpl> backEnds = new List<IClientAnalyticsImpl>();
		private readonly Queue<GameEvent> events = new Queue<GameEvent>();
		private bool started;

		public ClientAnalytics(ClientLogger logger)
		{
			this.logger = logger;
		}

		public void AddClientAnalytics(IClientAnalyticsImpl backEnd)
		{
			backEnds.Add(backEnd);
		}

		public void Reset(AnalitycsData data)
		{
			Data = data;
		}

		public void Start()
		{
			started = true;
			logger.Log(LogTag.GameAnalytics, "Analytics started, back-ends: " + backEnds.Count);
		}

		public void SendEvent(GameEvent gameEvent)
		{
			events.Enqueue(gameEvent);
		}

		public void Update()
		{
			if (!started || events.Count == 0)
			{
				return;
			}
			foreach (IClientAnalyticsImpl backEnd in backEnds)
			{
				backEnd.SendBatchEvents(events);
			}
			events.Clear();
		}
	}

	/// <summary>
	/// A named event with its parameters; AddParam returns the event so calls can be chained.
	/// </summary>
	public class GameEvent
	{
		public string Name { get; private set; }
		public Dictionary<string, object> Params { get; private set; }

		public GameEvent(string name)
		{
			Name = name;
			Params = new Dictionary<string, object>();
		}

		public GameEvent AddParam(string name, object value)
		{
			Params[name] = value;
			return this;
		}
	}
}
