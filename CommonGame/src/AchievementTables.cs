using ES;

namespace Common.Game
{
	/// <summary>
	/// Achievements of a match, pending (until granted) or granted. Each award is one entity from
	/// achievmentEntity with an AwardedClient row and a row in the table of its kind.
	/// </summary>
	public class AchievementTables : TableSet<AchievementTables>
	{
		[Range(1UL, ulong.MaxValue)] public EIDRange achievmentEntity;
		public Table<AchievementTag> assistKill;
		public Table<AwardedClient> awardedClient;
		public Table<AchievementTag> backStab;
		public Table<AchievementTag> comeBack;
		public Table<AchievementTag> doubleHeadShot;
		public Table<AchievementTag> doubleKill;
		public Table<AchievementTag> farKill;
		public Table<AchievementTag> firstKill;
		public Table<AchievementTag> headShot;
		public Table<AchievementTag> jumpkill;
		public Table<Kill> kill;
		public Table<AchievementTag> multiKill;
		public Table<AchievementTag> quadrupleKill;
		public Table<AchievementTag> rescueKill;
		public Table<AchievementTag> rescuer;
		public Table<AchievementTag> revenge;
		public Table<AchievementTag> suicide;
		public Table<AchievementTag> teamKill;
		public Table<AchievementTag> teamKillForLife;
		public Table<AchievementTag> teamRescue;
		public Table<AchievementTag> tripleKill;
		public Table<AchievementTag> zombieKill;
	}

	/// <summary>Row of an achievement kind that carries nothing but its entity.</summary>
	public struct AchievementTag : IComponent { }

	public struct AwardedClient : IComponent
	{
		public ulong client;
		/// <summary>Time the award window closes.</summary>
		public int endTime;
	}

	public struct Kill : IComponent
	{
		/// <summary>The killer's kill count before this kill.</summary>
		public int index;
		public ulong victimPrimaryWeapon;
	}
}
