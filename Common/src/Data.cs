/*
 * Declares the component structs kept as tables for accounts, achievements and quests, extractors,
 * bot item sets and bundles, plus two enums. Attributes on structs and fields set string sizes,
 * column defaults, uniqueness, integer checks, and the named table that a UInt64 field refers to,
 * so most of the data rules live in these declarations rather than in code. Require names another
 * component that a struct is declared against.
 */
using System;
using ES.Definitions;
using ES.Constraints;

namespace Common
{
	public struct Account : ES.IComponent
	{
		[Size(512)]
		public string login;
		[Size(2048)]
		public string avatarUrl;

		[Default(0, true)]
		public int sessionNum;

		[DontPack]
		[CustomType("date")]
		[Default("now()::date", false)]
		public DateTime singupDate;

		[DontPack]
		[CustomType("date")]
		[Default("now()::date", false)]
		public DateTime lastLoginDate;

		/// <summary>
		/// Starts at 1, and the check keeps it from ever dropping below 0.
		/// </summary>
		[Default(1, true)]
		[CheckWithInteger(CheckWithInteger.Operator.GreaterOrEqual, 0)]
		public int freeNameChangesCount;

		[Default(false, true)]
		public bool nameChangedByUser;
	}

	[Require("achievement")]
	public struct AchievementAward : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 award;
	}

	[Require("item")]
	public struct AchievementQuest : ES.IComponent
	{
		[Refer("achievement")]
		public UInt64 achievement;

		/// <summary>
		/// Must be above 0, so a quest always asks for at least one unit.
		/// </summary>
		[CheckWithInteger(CheckWithInteger.Operator.Greater, 0)]
		public int count;

		public enum Rarity
		{
			Common = 0,
			Rare = 1,
			Legendary = 2,
			// Names the UI uses for the same values. Uncommon must differ from Rare, where a
			// switch lists both, so it takes the last value of the 2-bit column.
			Stardart = Common,
			Improved = Rare,
			Expert = Legendary,
			SuperRare = Legendary,
			Uncommon = 3,
		}

		public AchievementQuest.Rarity rarity;

		[Refer("bundle")]
		public UInt64 reward;
	}

	public struct Achievement : ES.IComponent
	{
		[Size(512)]
		[Unique]
		public string name;
	}

	/// <summary>
	/// The unique pair allows an account to hold a given quest only once.
	/// </summary>
	[Unique("quest", "account")]
	public struct AccountAchievementQuest : ES.IComponent
	{
		[Refer("items", "achievementQuest")]
		public UInt64 quest;

		[Refer("account")]
		public UInt64 account;

		/// <summary>
		/// Zero or more; slot below must be at least 1.
		/// </summary>
		[CheckWithInteger(CheckWithInteger.Operator.GreaterOrEqual, 0)]
		public int startCount;

		[CheckWithInteger(CheckWithInteger.Operator.Greater, 0)]
		public int slot;
	}

	/// <summary>
	/// The unique pair allows at most one active extractor per account slot; unlike the quest slot,
	/// this slot carries no range check.
	/// </summary>
	[Unique("account", "slot")]
	public struct ActiveExtractor : ES.IComponent
	{
		[Refer("account")]
		public UInt64 account;

		[Refer("items", "extract")]
		public UInt64 extract;

		public int slot;

		public DateTime endTime;
	}

	public struct BaseCharacterSheetName : ES.IComponent
	{
		[Size(256)]
		[Unique]
		[Default("unnamed", true)]
		public string name;
	}

	/// <summary>
	/// Each item may appear only once per matchStrength and variant combination.
	/// </summary>
	[Unique("item", "matchStrength", "variant")]
	public struct BotItemSet : ES.IComponent
	{
		[Refer("item")]
		public UInt64 item;

		[Default(1, true)]
		public int amount;

		[Default(false, true)]
		public bool equip;

		public int matchStrength;

		public int variant;
	}

	public struct Bundle : ES.IComponent
	{
		[Size(256)]
		[Unique]
		[Default("unnamed bundle", true)]
		public string name;
	}

	public struct BundleCategory : ES.IComponent
	{
		[Size(256)]
		[Unique]
		[Default("unnamed category", true)]
		public string name;
	}

	public struct BundleCategoryMembership : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 bundle;

		[Refer("bundleCategory")]
		public UInt64 category;
	}

	[Unique("bundle", "item")]
	public struct BundleContent : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 bundle;

		[Refer("item")]
		public UInt64 item;

		/// <summary>
		/// Defaults to one unit and must stay above 0; leaseDuration defaults to 0 and cannot be
		/// negative.
		/// </summary>
		[Default(1, true)]
		[CheckWithInteger(CheckWithInteger.Operator.Greater, 0)]
		public int amount;

		[Default(0, true)]
		[CheckWithInteger(CheckWithInteger.Operator.GreaterOrEqual, 0)]
		public int leaseDuration;
	}

	/// <summary>
	/// Within one bundle, each itemName and level pair may appear only once, and its amount must be
	/// above 0.
	/// </summary>
	[Unique("bundle", "itemName", "level")]
	public struct BundleItemPool : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 bundle;
		public string itemName;
		public int level;

		[CheckWithInteger(CheckWithInteger.Operator.Greater, 0)]
		public int amount;
	}

	[Require("bundle")]
	public struct BundleItemPoolAmount: ES.IComponent
	{
		[CheckWithInteger(CheckWithInteger.Operator.Greater, 0)]
		public int amount;
	}

	public struct BundleRatingContent : ES.IComponent
	{
		/// <summary>
		/// Unique on the bundle column, so each bundle has at most one rating row.
		/// </summary>
		[Refer("bundle")]
		[Unique]
		public UInt64 bundle;
		public int rating;
	}

	[Unique("bundle", "item")]
	public struct BundleRequirement : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 bundle;

		[Refer("item")]
		public UInt64 item;

		/// <summary>
		/// Compared against the amount the account holds by using comparisonOperator, which
		/// defaults to GreaterOrEqual.
		/// </summary>
		[Default(1, true)]
		public int amount;

	    [Default(BundleRequirementComparisonOperator.GreaterOrEqual, true)]
		public BundleRequirementComparisonOperator comparisonOperator;
	}

    /// <summary>
    /// Values follow declaration order: GreaterOrEqual is 0, Equal is 1 and LessOrEqual is 2.
    /// </summary>
    public enum BundleRequirementComparisonOperator
    {
        GreaterOrEqual,
        Equal,
        LessOrEqual,
    }

	[Require("bundleRequirement")]
	public struct BundleRequirementUpgrade : ES.IComponent
	{
		public int level;

		[Default(BundleRequirementComparisonOperator.GreaterOrEqual, true)]
		public BundleRequirementComparisonOperator comparisonOperator;
	}

	[Require("bundle")]
	public struct BundleSubscriptionStatusContent : ES.IComponent
	{
		[Refer("subscriptionStatus")]
		public UInt64 status;

		/// <summary>
		/// Defaults to 3600 and must be above 0.
		/// </summary>
		[Default(3600, true)]
		[CheckWithInteger(CheckWithInteger.Operator.Greater, 0)]
		public int duration;
	}

	public struct BundleUnit : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 bundle;

		[CheckWithInteger(CheckWithInteger.Operator.GreaterOrEqual, 0)]
		public int minimumCount;
	}

    public enum AdsType
    {
        MenuAds,
        MatchFinishAds,
    }
}
