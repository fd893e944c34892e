/*
 * Defines the tags and severity levels a log entry carries, and a console logger that turns each
 * entry into one timestamped line, prints it and keeps a bounded queue of the latest lines. Every
 * public Logger method passes its level to Add, which trims the queue while holding a lock on it.
 */
using System;
using System.Collections.Generic;

namespace Common.Debug
{
	/// <summary>
	/// Each tag is its own bit, so tags can be OR-ed together, and a combined tag prints as a
	/// comma-separated list such as "API, BANK".
	/// </summary>
	[Flags]
	public enum LogTag : ulong
	{
		API = 1UL << 0, Avatar = 1UL << 1, BANK = 1UL << 2, CLIENT = 1UL << 3, CONTENT = 1UL << 4,
		Client = 1UL << 5, Controller = 1UL << 6, Exception = 1UL << 7, FACEBOOK = 1UL << 8,
		FailureExpected = 1UL << 9, GAME = 1UL << 10, GAME_DATA = 1UL << 11, GUI = 1UL << 12,
		Game = 1UL << 13, GameAnalytics = 1UL << 14, GameResources = 1UL << 15,
		INSTANTIATE_CLIENT = 1UL << 16, Info = 1UL << 17, MAIN_MENU = 1UL << 18, Main = 1UL << 19,
		MainMenu = 1UL << 20, Mediator = 1UL << 21, Misprediction = 1UL << 22, NETWORK = 1UL << 23,
		Note = 1UL << 24, PAYMENT = 1UL << 25, PROGRAM_FLOW = 1UL << 26, Prediction = 1UL << 27,
		PresentationClient = 1UL << 28, RESOURCE = 1UL << 29, Resources = 1UL << 30,
		SERVER_SOCKET = 1UL << 31, System = 1UL << 32, TimerStart = 1UL << 33, TimerStop = 1UL << 34,
		UI = 1UL << 35, UserInterface = 1UL << 36, VK = 1UL << 37, View = 1UL << 38, Weapon = 1UL << 39,
	}

	public enum LogLevel
	{
		Trace,
		Info,
		WARNING,
		Error,
		Fatal,
		ERROR = Error,
	}

	public interface ILogger
	{
		void Trace(LogTag tag, string message, ulong userId = 0);
		void Log(LogTag tag, string message, ulong userId = 0);
		void Warning(LogTag tag, string message, ulong userId = 0);
		void Warning(string message);
		void Error(LogTag tag, string message, ulong userId = 0);
		void Fatal(LogTag tag, string message, ulong userId = 0);
	}

	/// <summary>Writes each entry to the console and keeps the last capacity entries.</summary>
	public class Logger : ILogger
	{
		readonly int capacity;
		/// <summary>
		/// Add locks this queue while it changes it, so other code that reads it should take the
		/// same lock.
		/// </summary>
		public readonly Queue<string> recent = new Queue<string>();

		public Logger(int capacity)
		{
			this.capacity = capacity;
		}

		void Add(LogLevel level, LogTag tag, string message, ulong userId)
		{
			// For example, Error on NETWORK for user 42 gives "12:03:04.567 Error [NETWORK] user
			// 42: text". The time is UTC, and the user part is left out when userId is 0.
			string line = DateTime.UtcNow.ToString("HH:mm:ss.fff") + " " + level + " [" + tag + "]" + (userId != 0 ? " user " + userId : "") + ": " + message;
			lock (recent)
			{
				recent.Enqueue(line);
				// When the queue is longer than capacity, the oldest lines are dropped; with
				// capacity 0, no line is kept.
				while (recent.Count > capacity)
					recent.Dequeue();
			}
			// The line is printed after the lock is released, so the console write does not hold
			// up other threads adding entries.
			Console.WriteLine(line);
		}

		public void Trace(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.Trace, tag, message, userId); }
		public void Log(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.Info, tag, message, userId); }
		public void Warning(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.WARNING, tag, message, userId); }
		/// <summary>
		/// Tag 0 matches no named flag, so the line shows "[0]".
		/// </summary>
		public void Warning(string message) { Add(LogLevel.WARNING, 0, message, 0); }
		public void Error(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.Error, tag, message, userId); }
		public void Fatal(LogTag tag, string message, ulong userId = 0) { Add(LogLevel.Fatal, tag, message, userId); }
	}
}
