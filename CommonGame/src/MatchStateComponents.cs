using ES;

namespace Common.Game
{
	// Components of MatchStateTables. Packed fields in name order; [Size] as the generated diff
	// writes it.

	public enum MatchMode { WaitingForPlayers = 0, Frozen = 1, Gameplay = 2, Play = Gameplay, Closing = 3, Finished = 4 }

	public struct ClientMetaData : IComponent
	{
		/// <summary>Deaths since the last kill.</summary>
		public int innocentDeaths;
		public int killSequence;
		public int killSequenceEndTime;
		public int startPlayingTime;
	}

	/// <summary>
	/// Scores of one client. The total score system adds every field of the live score into the
	/// total by reflection, so fields are int or float only; the two team masks are OR-ed.
	/// </summary>
	public struct ClientScore : IComponent
	{
		[Size(32)] public int aimKills;
		[Size(24)] public int aimTime;
		[Size(32)] public int assists;
		[Size(32)] public int backStabs;
		[Size(32)] public int crouchKills;
		[Size(32)] public int crouchTime;
		[Size(32)] public int damage;
		[Size(32)] public int deaths;
		public float flyDistance;
		[Size(32)] public int headshots;
		[Size(32)] public int hipShots;
		[Size(32)] public int hits;
		[Size(32)] public int jumpCount;
		[Size(32)] public int killedEnemyTeam;
		[Size(32)] public int kills;
		[Size(24)] public int playingTime;
		[Size(32)] public int qteDeaths;
		[Size(32)] public int qteKills;
		[Size(32)] public int regeneration;
		[Size(32)] public int rescuedTeam;
		[Size(32)] public int rescues;
		public float runDistance;
		[Size(32)] public int score;
		[Size(32)] public int shots;
		public float walkDistance;
		[Size(32)] public int zombieKills;
	}

	public struct MatchSettings : IComponent
	{
		public float closingDuration;
		public float freezeDuration;
		public float matchDuration;
		[Size(32)] public int mimimumAvatarsToStart;
	}

	public struct MatchState : IComponent
	{
		[Size(3)] public MatchMode matchMode;
		[Size(24)] public int matchModeSwitchTime;
	}

	public struct ScoringSettings : IComponent
	{
		[Size(32)] public int personalRewardForAvatar;
		[Size(32)] public int personalRewardForZombie;
		[Size(32)] public int teamRewardForAvatar;
		[Size(32)] public int teamRewardForZombie;
		[Size(32)] public int teamScoreToWin;
	}

	/// <summary>mask: the bits of the team's clients (Client.mask).</summary>
	public struct Team : IComponent { [Size(32)] public int mask; }

	public struct TeamScore : IComponent
	{
		[Size(32)] public int bestManScore;
		[Size(32)] public int score;
	}

	public struct UpdateTotalAndBestScore : IComponent { }
}
