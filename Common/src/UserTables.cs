using System;
using ES.Constraints;

namespace Common
{
	/// <summary>
	/// The players' profiles. Tables are in alphabetical order, which is their packing index.
	/// </summary>
	public class UserTables : ES.TableSet<UserTables>
	{
		public ES.Table<Account> account;
		public ES.Table<AccountAchievementQuest> accountAchievementQuest;
		public ES.Table<ActiveExtractor> activeExtractor;
		public ES.Table<CurrentSubscriptionStatus> currentSubscriptionStatus;
		public ES.Table<Equipped> equipped;
		public ES.Table<FittedWeaponModifier> fittedWeaponModifier;
		public ES.Table<GrantedAchievement> grantedAchievement;
		public ES.Table<Loadout> loadout;
		public ES.Table<MatchesCount> matchesCount;
		public ES.Table<Possession> possession;
		public ES.Table<PossessionHealth> possessionHealth;
		public ES.Table<PossessionUpgrade> possessionUpgrade;
		public ES.Table<QuestSlot> questSlot;
		public ES.Table<Rating> rating;
	}

	/// <summary>Keyed by account id.</summary>
	public struct CurrentSubscriptionStatus : ES.IComponent
	{
		public DateTime endTime;

		[Refer("items", "subscriptionStatus")]
		public UInt64 status;
	}

	/// <summary>A possession put into a slot of a loadout.</summary>
	public struct Equipped : ES.IComponent
	{
		[Refer("loadout")]
		public UInt64 loadout;

		[Refer("possession")]
		public UInt64 possession;

		[Size(9)]
		public EquipmentSlot slot;
	}

	/// <summary>A weapon modifier possession fitted to a weapon possession in a loadout.</summary>
	public struct FittedWeaponModifier : ES.IComponent
	{
		[Refer("loadout")]
		public UInt64 loadout;

		[Refer("possession")]
		public UInt64 modifierPossession;

		public int slot;

		[Refer("possession")]
		public UInt64 weaponPossession;
	}

	public struct GrantedAchievement : ES.IComponent
	{
		[Refer("account")]
		public UInt64 account;

		[Refer("items", "achievement")]
		public UInt64 achievement;

		public int amount;
	}

	public struct Loadout : ES.IComponent
	{
		[Refer("account")]
		public UInt64 account;

		[Size(256)]
		public string name;
	}

	/// <summary>Keyed by account id.</summary>
	public struct MatchesCount : ES.IComponent
	{
		public int startedMatchesCount;
		public int wins;
		public int losses;
		public int drops;
		public int disconnects;
		public int kicks;
	}

	public enum PossessionKind
	{
		Normal,
		Lease,
	}

	/// <summary>An amount of an item owned by an account; leased ones expire at expireTime.</summary>
	public struct Possession : ES.IComponent
	{
		[Refer("account")]
		public UInt64 account;

		[Refer("items", "item")]
		public UInt64 item;

		public int amount;

		public DateTime expireTime;

		[Size(1)]
		public PossessionKind kind;
	}

	/// <summary>Keyed by possession id; 100 is a fully repaired item.</summary>
	public struct PossessionHealth : ES.IComponent
	{
		[Size(8)]
		public int health;
	}

	/// <summary>Keyed by possession id.</summary>
	public struct PossessionUpgrade : ES.IComponent
	{
		public int level;
	}

	public struct QuestSlot : ES.IComponent
	{
		public int slotMask;
	}

	/// <summary>Keyed by account id.</summary>
	public struct Rating : ES.IComponent
	{
		[Refer("items", "league")]
		public UInt64 league;

		public int score;
	}

	/// <summary>A row of the match finish table the lobby sends after a match, keyed by user id: the player's team and scores.</summary>
	public struct MatchFinishUserInfo : ES.IComponent
	{
		public UInt64 team;
		public int score;
		public int kills;
		public int deaths;
	}
}
