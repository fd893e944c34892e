using System;
using ES.Constraints;

namespace Common
{
	/// <summary>
	/// The item catalogue. Tables are in alphabetical order, which is their packing index.
	/// </summary>
	public class ItemTables : ES.TableSet<ItemTables>
	{
		public ES.Table<Achievement> achievement;
		public ES.Table<AchievementAward> achievementAward;
		public ES.Table<AchievementQuest> achievementQuest;
		public ES.Table<Beacon> beacon;
		public ES.Table<BotItemSet> botItemSet;
		public ES.Table<Bundle> bundle;
		public ES.Table<BundleAward> bundleAward;
		public ES.Table<BundleCategory> bundleCategory;
		public ES.Table<BundleCategoryMembership> bundleCategoryMembership;
		public ES.Table<BundleContent> bundleContent;
		public ES.Table<BundleItemPool> bundleItemPool;
		public ES.Table<BundleItemPoolAmount> bundleItemPoolAmount;
		public ES.Table<BundleRatingContent> bundleRatingContent;
		public ES.Table<BundleRequirement> bundleRequirement;
		public ES.Table<BundleRequirementUpgrade> bundleRequirementUpgrade;
		public ES.Table<BundleSubscriptionStatusContent> bundleSubscriptionStatusContent;
		public ES.Table<BundleUnit> bundleUnit;
		public ES.Table<BundleUnitContent> bundleUnitContent;
		public ES.Table<BundleUpgrade> bundleUpgrade;
		public ES.Table<Category> category;
		public ES.Table<CategoryMembership> categoryMembership;
		public ES.Table<Clothes> clothes;
		public ES.Table<DefaultItemSet> defaultItemSet;
		public ES.Table<EquipRequirement> equipRequirement;
		public ES.Table<Extract> extract;
		public ES.Table<Extractor> extractor;
		public ES.Table<Grenade> grenade;
		public ES.Table<Item> item;
		public ES.Table<ItemDisplayStats> itemDisplayStats;
		public ES.Table<KillReward> killReward;
		public ES.Table<League> league;
		public ES.Table<LeagueAward> leagueAward;
		public ES.Table<LeagueIncreaseAward> leagueIncreaseAward;
		public ES.Table<Mine> mine;
		public ES.Table<Price> price;
		public ES.Table<PriceContent> priceContent;
		public ES.Table<ProductGoogle> productGoogle;
		public ES.Table<ProductVk> productVk;
		public ES.Table<RepairItem> repairItem;
		public ES.Table<SubscriptionStatus> subscriptionStatus;
		public ES.Table<SubscriptionStatusAwardMultiplier> subscriptionStatusAwardMultiplier;
		public ES.Table<Upgrade> upgrade;
		public ES.Table<Weapon> weapon;
		public ES.Table<WeaponModifier> weaponModifier;
		public ES.Table<WeaponModifierFit> weaponModifierFit;
	}

	/// <summary>
	/// Equipment slots as bit flags (an item's slotMask holds every slot it fits; 9 bits packed).
	/// The other names are the same slots under the names parts of the code use.
	/// </summary>
	[Flags]
	public enum EquipmentSlot
	{
		None = 0,
		RightHand = 1 << 0,
		LeftHand = 1 << 1,
		Head = 1 << 2,
		Body = 1 << 3,
		Legs = 1 << 4,
		FirstConsumables = 1 << 5,
		SecondConsumables = 1 << 6,
		Mine = 1 << 7,
		Beacon = 1 << 8,

		Unspecified = None,
		PrimaryWeapon = RightHand,
		FirstWeapon = RightHand,
		Weapon = RightHand,
		Weapon1 = RightHand,
		SecondWeapon = LeftHand,
		Weapon2 = LeftHand,
		Hat = Head,
		Cap = Head,
		UpperBody = Body,
		Jacket = Body,
		TorsoSkin = Body,
		LowerBody = Legs,
		Pants = Legs,
		LegsSkin = Legs,
		Consumables = FirstConsumables,
		Boost = FirstConsumables,
		Perk = FirstConsumables,
		Perk2 = SecondConsumables,
		// Mines, beacons and grenades go in the Mine and Beacon slots, used by the two
		// consumable buttons.
		Consumeable_0 = Mine,
		Consumeable_1 = Beacon,
		Grenade = Mine,
	}

	/// <summary>Slots of weapon modifiers, as bit flags (a weapon's slotMask; 7 bits packed).</summary>
	[Flags]
	public enum WeaponModifierSlot
	{
		None = 0,
		Sight = 1 << 0,
		Skin = 1 << 1,
		WeaponSkin = 1 << 2,
	}

	/// <summary>Keyed by item id.</summary>
	public struct Beacon : ES.IComponent
	{
	}

	public struct BundleAward : ES.IComponent
	{
	}

	public struct BundleUnitContent : ES.IComponent
	{
		[Refer("bundleUnit")]
		public UInt64 bundleUnit;

		[Refer("bundle")]
		public UInt64 bundle;

		public int value;
	}

	public struct BundleUpgrade : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 bundle;

		[Refer("item")]
		public UInt64 item;

		public int level;
	}

	public struct Category : ES.IComponent
	{
		[Size(256)]
		public string name;
	}

	public struct CategoryMembership : ES.IComponent
	{
		[Refer("item")]
		public UInt64 item;

		[Refer("category")]
		public UInt64 category;
	}

	/// <summary>Keyed by item id.</summary>
	public struct Clothes : ES.IComponent
	{
	}

	/// <summary>Items every new account gets; equip ones are also put on.</summary>
	public struct DefaultItemSet : ES.IComponent
	{
		[Refer("item")]
		public UInt64 item;

		public int amount;

		public bool equip;
	}

	/// <summary>Item can be equipped only while amount of requirement is owned.</summary>
	public struct EquipRequirement : ES.IComponent
	{
		[Refer("item")]
		public UInt64 item;

		[Refer("item")]
		public UInt64 requirement;

		public int amount;
	}

	/// <summary>Keyed by item id: a chest that gives bundle after duration seconds.</summary>
	public struct Extract : ES.IComponent
	{
		public int duration;

		[Refer("bundle")]
		public UInt64 bundle;
	}

	/// <summary>Keyed by item id.</summary>
	public struct Extractor : ES.IComponent
	{
		public int slot;
	}

	/// <summary>Keyed by item id.</summary>
	public struct Grenade : ES.IComponent
	{
		public float activationTime;
	}

	public struct Item : ES.IComponent
	{
		[Size(256)]
		public string name;

		public int possessionLimit;

		[Size(9)]
		public EquipmentSlot slotMask;
	}

	public struct ItemDisplayStats : ES.IComponent
	{
		[Refer("item")]
		public UInt64 item;

		public int level;

		public float characteristic0;
		public float characteristic1;
		public float characteristic2;
		public float characteristic3;
		public float characteristic4;
		public float characteristic5;
		public float characteristic6;
		public float characteristic7;
		public float characteristic8;
		public float characteristic9;

		public int power;
	}

	public struct KillReward : ES.IComponent
	{
		public int amount;

		public float chance;
	}

	public struct League : ES.IComponent
	{
		public int decreaseRating;

		public int increaseRating;
	}

	public struct LeagueAward : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 winBundle;

		[Refer("bundle")]
		public UInt64 loseBundle;

		[Refer("extract")]
		public UInt64 extract;
	}

	public struct LeagueIncreaseAward : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 bundle;
	}

	/// <summary>Keyed by item id.</summary>
	public struct Mine : ES.IComponent
	{
		public float detectionRange;

		public float activationTime;
	}

	/// <summary>Buying a price gives its bundle for its price contents.</summary>
	public struct Price : ES.IComponent
	{
		[Refer("bundle")]
		public UInt64 bundle;
	}

	/// <summary>An amount of a currency item that a price costs.</summary>
	public struct PriceContent : ES.IComponent
	{
		[Refer("price")]
		public UInt64 price;

		[Refer("item")]
		public UInt64 currency;

		public int amount;
	}

	public struct ProductGoogle : ES.IComponent
	{
	}

	public struct ProductVk : ES.IComponent
	{
		public string name;

		public int price;
	}

	/// <summary>Keyed by item id.</summary>
	public struct RepairItem : ES.IComponent
	{
		public int fragility;

		public int repairCost;

		public int costLimit;
	}

	public struct SubscriptionStatus : ES.IComponent
	{
		[Size(256)]
		public string name;
	}

	public struct SubscriptionStatusAwardMultiplier : ES.IComponent
	{
		[Refer("item")]
		public UInt64 item;

		public float multiplier;

		[Refer("subscriptionStatus")]
		public UInt64 status;
	}

	/// <summary>Keyed by item id.</summary>
	public struct Upgrade : ES.IComponent
	{
	}

	/// <summary>Keyed by item id.</summary>
	public struct Weapon : ES.IComponent
	{
		[Size(7)]
		public WeaponModifierSlot slotMask;
	}

	/// <summary>Keyed by item id.</summary>
	public struct WeaponModifier : ES.IComponent
	{
		[Size(7)]
		public WeaponModifierSlot slot;
	}

	public struct WeaponModifierFit : ES.IComponent
	{
		[Refer("weapon")]
		public UInt64 weapon;

		[Refer("weaponModifier")]
		public UInt64 modifier;
	}
}
