using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using Common.Debug;

namespace GameClient
{
	/// <summary>
	/// The client's logger (ClientMonitor.logger). Init reads the logger control config, a LoggerConfig in XML, from
	/// the given url and calls back once it is in; without an answer everything from Info up is logged. Entries that
	/// pass go to the console; a fatal entry also raises OnFatalError.
	/// </summary>
	public class ClientLogger : ILogger
	{
		public static ClientLogger Instance { get; private set; }

		public event Action OnFatalError;

		/// <summary>
		/// The logged-in user, matched against the config's id list for entries that name no user.
		/// </summary>
		public string DistinctId { get; set; }

		private readonly LoggerConfig config;
		private readonly HashSet<string> userIds;
		private readonly Logger output = new Logger(100);

		private ClientLogger(LoggerConfig config)
		{
			this.config = config;
			userIds = new HashSet<string>((config.UserIdList ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
		}

		public static void Init(string url, Action onInitialized)
		{
			new HTTPRequest(new Uri(url), (request, response) => {
				LoggerConfig config = null;
				if (response != null && response.StatusCode == 200)
				{
					config = Common.Utility.DeserializeCustomObject<LoggerConfig>(Encoding.UTF8.GetBytes(response.DataAsText), new[] { typeof(LoggerConfig) });
				}
				Instance = new ClientLogger(config ?? new LoggerConfig { LoggingMode = LoggingMode.LogAll, MinLevel = LogLevel.Info });
				if (config != null)
				{
					Instance.Log(LogTag.CLIENT, "Logger initialised from " + url + " (" + config.LoggingMode + ", " + config.MinLevel + " and above)");
				}
				else
				{
					Instance.Warning(LogTag.CLIENT, "Logger control config not loaded from " + url + " (status " + (response == null ? 0 : response.StatusCode) + "); logging all from Info");
				}
				onInitialized();
			}).Send();
		}

		public void Add(LogLevel level, LogTag tag, string message, ulong userId = 0)
		{
			if (Passes(level, userId))
			{
				switch (level)
				{
					case LogLevel.Trace: output.Trace(tag, message, userId); break;
					case LogLevel.Info: output.Log(tag, message, userId); break;
					case LogLevel.WARNING: output.Warning(tag, message, userId); break;
					case LogLevel.Error: output.Error(tag, message, userId); break;
					default: output.Fatal(tag, message, userId); break;
				}
			}
			if (level == LogLevel.Fatal && OnFatalError != null)
			{
				OnFatalError();
			}
		}

		private bool Passes(LogLevel level, ulong userId)
		{
			if (level < config.MinLevel)
			{
				return false;
			}
			switch (config.LoggingMode)
			{
				case LoggingMode.LogAll:
					return true;
				case LoggingMode.LogByIdList:
					return userIds.Contains(userId != 0 ? userId.ToString() : DistinctId ?? "");
				default:
					return false;
			}
		}

		public void Trace(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.Trace, tag, message, userId); }
		public void Log(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.Info, tag, message, userId); }
		public void Warning(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.WARNING, tag, message, userId); }
		public void Warning(string message) { Add(LogLevel.WARNING, 0, message); }
		public void Error(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.Error, tag, message, userId); }
		public void Fatal(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.Fatal, tag, message, userId); }
	}
}
