/*
 * Converts seconds into simulation ticks at GameState.HZ per second, either as whole ticks or as
 * fractional ticks.
 */
using System;

namespace Common.Game
{
	/// <summary>Seconds to simulation ticks (GameState.HZ per second).</summary>
	public static class ToTicksExtension
	{
		public static int ToTicks(this int seconds)
		{
			return seconds * GameState.HZ;
		}

		public static int ToTicks(this float seconds)
		{
			// Math.Round rounds halves to even by default, so 2.5 ticks becomes 2 and 3.5 ticks
			// becomes 4.
			return (int)Math.Round(seconds * GameState.HZ);
		}

		public static float ToFloatTicks(this float seconds)
		{
			return seconds * GameState.HZ;
		}
	}
}
