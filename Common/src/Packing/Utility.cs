using System;
using System.IO;
using System.Xml.Serialization;

namespace Common
{
	public static class Utility
	{
		/// <summary>Bits needed to write the numbers 0 to count (0 for an empty range).</summary>
		public static int CalcUsedBits(int count)
		{
			int bits = 0;
			for (uint v = count > 0 ? (uint)count : 0; v != 0; v >>= 1)
				bits++;
			return bits;
		}

		/// <summary>Reads an XML document of T (with the extra types it may hold); null when it does not parse.</summary>
		public static T DeserializeCustomObject<T>(byte[] data, Type[] extraTypes)
		{
			try
			{
				using (var stream = new MemoryStream(data))
				{
					return (T)new XmlSerializer(typeof(T), extraTypes).Deserialize(stream);
				}
			}
			catch (Exception)
			{
				return default(T);
			}
		}

		/// <summary>An angle in degrees brought into (-180, 180].</summary>
		public static float TruncateAngle(float angle)
		{
			angle %= 360f;
			if (angle > 180f) angle -= 360f;
			else if (angle <= -180f) angle += 360f;
			return angle;
		}

		public static float Clamp01(float v)
		{
			return v < 0f ? 0f : v > 1f ? 1f : v;
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float InverseLerp(float a, float b, float v)
		{
			return a == b ? 0f : Clamp01((v - a) / (b - a));
		}
	}
}

namespace Common.Game
{
	/// <summary>Type byte of a game-server datagram; it indexes Net.incoming.</summary>
	public enum PacketType
	{
		Command = 1,
		StateDiff = 5,
		ScoreDiff = 6,
		ClientMetaData = 7,
		CardStore = 8,
		CardStoreDiff = 9,
		MatchState = 10,
		MatchScore = 11,
		PlayerStats = 12,
		UpdateTotalAndBestScore = 13,
		Count = 14,
	}
}
