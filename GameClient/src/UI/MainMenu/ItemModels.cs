using System;
using System.Collections.Generic;
using Common;
using GameClient.Network;
using GameClient.Resources;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// The arsenal's categories as flags. An item is in the catalogue categories of the same names.
	/// </summary>
	[Flags]
	public enum ItemCategory
	{
		None = 0,
		Unspecified = None,
		PrimaryWeapon = 1 << 0,
		Armor = 1 << 1,
		Consumables = 1 << 2,
		CapturedWeapon = 1 << 3,
		Legendary = 1 << 4,
		Chest = 1 << 5,
		EquippedItems = 1 << 6,
	}

	/// <summary>A league promotion award: not reached yet, reached and not bought, or bought.</summary>
	public enum LeagueAwardState
	{
		NotAvailable,
		Available,
		Received,
	}

	public class BaseItemInfo
	{
		public ulong Id { get; protected set; }
		public string Name { get; protected set; }
		public EquipmentSlot Slot { get; protected set; }
	}

	/// <summary>
	/// A catalogue item as the menu shows it: what buys it (CraftRecipe), what it requires, its display stats per level and
	/// its upgrade recipes, indexed by the level they reach.
	/// </summary>
	public class EquipItemInfo : BaseItemInfo
	{
		public ItemCategory Category { get; protected set; }
		public int LevelRequirement { get; protected set; }
		public int ArsenalGroup { get; protected set; }
		public Recipe CraftRecipe { get; set; }
		public Dictionary<int, EquipItemStats> Stats { get; protected set; }
		public Recipe[] UpgradeRecipes { get; protected set; }
		public ResourceType ResourceType { get; protected set; }

		/// <summary>Damage lost, in percent, by a worn and by a broken weapon: what the weapon state cards take off.</summary>
		public static int WornDamageReduce { get { return DamageReduce("weapon_worn"); } }
		public static int BrokenDamageReduce { get { return DamageReduce("weapon_broken"); } }

		public EquipItemInfo(ulong id, string name, EquipmentSlot slot, ItemCategory category)
		{
			Id = id;
			Name = name;
			Slot = slot;
			Category = category;
			Stats = new Dictionary<int, EquipItemStats>();
			UpgradeRecipes = new Recipe[0];
			ResourceType = (slot & (EquipmentSlot.RightHand | EquipmentSlot.LeftHand)) != 0 ? ResourceType.Weapon
				: (slot & (EquipmentSlot.Head | EquipmentSlot.Body | EquipmentSlot.Legs)) != 0 ? ResourceType.Clothes : ResourceType.General;
		}

		protected EquipItemInfo(EquipItemInfo info)
		{
			Id = info.Id;
			Name = info.Name;
			Slot = info.Slot;
			Category = info.Category;
			LevelRequirement = info.LevelRequirement;
			ArsenalGroup = info.ArsenalGroup;
			CraftRecipe = info.CraftRecipe;
			Stats = info.Stats;
			UpgradeRecipes = info.UpgradeRecipes;
			ResourceType = info.ResourceType;
		}

		internal void SetRequirements(int level, int arsenalGroup, Recipe craftRecipe, Recipe[] upgradeRecipes)
		{
			LevelRequirement = level;
			ArsenalGroup = arsenalGroup;
			CraftRecipe = craftRecipe;
			UpgradeRecipes = upgradeRecipes;
		}

		/// <summary>Items are the same when their catalogue ids are: a possession equals the catalogue item it is of.</summary>
		public override bool Equals(object obj)
		{
			var other = obj as EquipItemInfo;
			return other != null && other.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		private static int DamageReduce(string cardName)
		{
			var cards = LobbyNet.instance.Cards;
			ulong card = cards.card.First(c => c.name == cardName);
			ulong param = cards.charSheetParamName.First(p => p.name == "weaponDamageBody");
			ModifierValue modifier;
			return cards.modifierValue.TryCopyFirst(m => m.card == card && m.charSheetParamName == param, out modifier)
				? (int)Math.Round((1 - modifier.value) * 100) : 0;
		}
	}

	/// <summary>An amount of an item, as a reward or an account's possession (possession id 0 when not owned).</summary>
	public class ItemPossession : EquipItemInfo, IItemPossession
	{
		public ulong PossessionId { get; protected set; }
		public int Amount { get; protected set; }

		public ItemPossession(EquipItemInfo item, int amount, ulong possessionId) : base(item)
		{
			Amount = amount;
			PossessionId = possessionId;
		}
	}

	/// <summary>
	/// An item the account owns: its upgrade level, health (100 is whole) and the recipe of the next level. Ordered by item id.
	/// </summary>
	public class EquipItemPossession : ItemPossession, IComparable<EquipItemPossession>
	{
		public int Level { get; private set; }
		public int Health { get; private set; }
		/// <summary>Soft currency per missing health point.</summary>
		public int RepairCost { get; private set; }

		public EquipItemPossession(EquipItemInfo item, ulong possessionId, int amount) : base(item, amount, possessionId)
		{
			var users = LobbyNet.instance.Users;
			PossessionUpgrade upgrade;
			Level = users.possessionUpgrade.TryGetCopy(possessionId, out upgrade) ? upgrade.level : 1;
			PossessionHealth health;
			Health = users.possessionHealth.TryGetCopy(possessionId, out health) ? health.health : 100;
			RepairItem repair;
			RepairCost = LobbyNet.instance.Items.repairItem.TryGetCopy(item.Id, out repair) ? repair.repairCost : 0;
		}

		public bool IsMaxLevel { get { return Level + 1 >= UpgradeRecipes.Length || UpgradeRecipes[Level + 1].PriceId == 0; } }

		/// <summary>The recipe that upgrades the item to the next level; empty at the last level.</summary>
		public Recipe Recipe { get { return IsMaxLevel ? default(Recipe) : UpgradeRecipes[Level + 1]; } }

		public bool IsEquipped { get { return LobbyNet.instance.Users.equipped.Any(e => e.possession == PossessionId); } }

		public int CompareTo(EquipItemPossession other)
		{
			return Id.CompareTo(other.Id);
		}
	}

	/// <summary>An item that is only leased, for the durations of its lease recipes.</summary>
	public class LeaseEquipItemInfo : EquipItemInfo
	{
		public LeaseRecipe[] LeaseRecipes { get; private set; }

		public LeaseEquipItemInfo(EquipItemInfo item, LeaseRecipe[] leaseRecipes) : base(item)
		{
			LeaseRecipes = leaseRecipes;
		}
	}

	/// <summary>A leased item the account holds, until its possession expires (in server time).</summary>
	public class LeaseEquipItemPossession : EquipItemPossession
	{
		private readonly DateTime expireTime;

		public LeaseEquipItemPossession(LeaseEquipItemInfo item) : this(item, LobbyNet.instance.CurrentProfile.QueryPossessionId(item.Id))
		{
		}

		public LeaseEquipItemPossession(LeaseEquipItemInfo item, ulong possessionId)
			: base(item, possessionId, LobbyNet.instance.Users.possession.GetCopy(possessionId).amount)
		{
			expireTime = LobbyNet.instance.Users.possession.GetCopy(possessionId).expireTime;
		}

		public EquipItemPossession Possession { get { return this; } }

		public TimeSpan TimeLeft { get { return expireTime.Subtract(MainMenuModel.ServerTime); } }
	}

	public struct LeaseRecipe
	{
		public ulong PriceId;
		public int CurrencyAmount;
		public TimeSpan Duration;
	}

	/// <summary>What a price costs: soft and hard currency, upgrade points and materials.</summary>
	public struct Recipe
	{
		public readonly CraftMaterial[] MaterialRequirements;
		public readonly int SoftCurrency;
		public readonly ulong PriceId;
		public readonly int HardCurrency;
		public readonly int UpgradePoints;
		/// <summary>The arsenal group an item's craft recipe requires (0 for other recipes).</summary>
		public int ArsenalCategory;

		public Recipe(CraftMaterial[] materialRequirements, int softCurrency, ulong priceId, int hardCurrency, int upgradePoints)
		{
			MaterialRequirements = materialRequirements;
			SoftCurrency = softCurrency;
			PriceId = priceId;
			HardCurrency = hardCurrency;
			UpgradePoints = upgradePoints;
			ArsenalCategory = 0;
		}

		public override string ToString()
		{
			return string.Format("recipe price={0} soft={1} hard={2} upgradePoints={3} materials={4}", PriceId, SoftCurrency, HardCurrency,
				UpgradePoints, MaterialRequirements == null ? 0 : MaterialRequirements.Length);
		}
	}

	/// <summary>
	/// An amount of an upgrade material. Materials form chains: a better material is bought with the worse one.
	/// </summary>
	public class CraftMaterial : BaseItemInfo
	{
		/// <summary>The hard-currency price of one unit.</summary>
		public sealed class Cost
		{
			public int HardCurrency;
			public ulong PriceId;
		}

		public int Amount { get; private set; }
		public Cost Price { get; private set; }

		public CraftMaterial(ulong id, int amount)
		{
			Id = id;
			Amount = amount;
			Name = ItemsManager.Instance.GetItemById(id).name;
			Price = ItemsManager.Instance.GetMaterialCost(id);
		}

		public CraftMaterial BetterRelative
		{
			get
			{
				ulong better = ItemsManager.Instance.GetMaterialMadeFrom(Id);
				return better == 0 ? null : new CraftMaterial(better, 1);
			}
		}

		public CraftMaterial WorseRelative
		{
			get
			{
				ulong worse = ItemsManager.Instance.GetMaterialSource(Id);
				return worse == 0 ? null : new CraftMaterial(worse, 1);
			}
		}
	}

	public class MaterialPossession
	{
		public ulong Id;
		public ulong PossessionId;
		public int Amount;
	}

	/// <summary>Display stats of one level: characteristic0..9 and power.</summary>
	public class EquipItemStats
	{
		private readonly EquipItemDisplayStat[] stats;

		public int power;

		public EquipItemStats() : this(new float[10], 0)
		{
		}

		public EquipItemStats(float[] characteristics, int power)
		{
			stats = new EquipItemDisplayStat[characteristics.Length];
			for (int i = 0; i < stats.Length; i++)
			{
				stats[i] = new EquipItemDisplayStat { stat = characteristics[i] };
			}
			this.power = power;
		}

		public int Length { get { return stats.Length; } }

		public EquipItemDisplayStat this[int index] { get { return stats[index]; } }
	}

	public class EquipItemDisplayStat
	{
		public float stat;
	}

	public class RandomItemPossession
	{
	}

	public class ChestItemInfo : EquipItemInfo
	{
		public ChestItemInfo(EquipItemInfo item) : base(item)
		{
		}
	}

	/// <summary>An extractor (chest) running in a slot of the account.</summary>
	public class ActiveExtractorInfo
	{
		public ulong Id;
		public ActiveExtractor Extractor;
	}

	public class ExtractorInfo
	{
		public ulong id;
		public int slot;
	}

	/// <summary>What opens an extractor slot: a level, or a price in hard or soft currency.</summary>
	public class ExtractorOpenConditionInfo
	{
		public int level;
		public int hardCurrency;
		public int softCurrency;
		public ulong priceId;
	}

	/// <summary>What a league promotion gives (an item and currencies) and the price that takes it.</summary>
	public class LeagueIncreaseAward
	{
		public ulong league;
		public EquipItemInfo item;
		public int hardCurrencyAmount;
		public int softCurrencyAmount;
		public ulong priceId;
	}

	/// <summary>The "new" and "action" badges' state, kept between sessions: ids and how many sessions each has been seen.</summary>
	[Serializable]
	public struct NotificationsInfo
	{
		[Serializable]
		public struct DurabilityInfo
		{
			public ulong id;
			public int durability;
		}

		public ulong[] newPossessions;
		public DurabilityInfo[] purchaseAvailable;
		public DurabilityInfo[] upgradeAvailable;
		public DurabilityInfo[] premiumAvailable;
		public DurabilityInfo[] completedQuests;
		public DurabilityInfo emptyQuestSlot;
	}
}
