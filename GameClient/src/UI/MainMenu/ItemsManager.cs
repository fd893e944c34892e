using System;
using System.Collections.Generic;
using Common;
using GameClient.Network;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// The client's item catalogue, read from LobbyNet's item tables (the lobby fills them after login). It is
	/// initialised after Singleton, which creates LobbyNet. The item models are built on first use, and again once the
	/// lobby has sent another version of the tables.
	/// </summary>
	public class ItemsManager : IInitializator
	{
		public static ItemsManager Instance { get; private set; }

		/// <summary>The slots that clothes go in.</summary>
		public readonly EquipmentSlot clothesSlots = EquipmentSlot.Head | EquipmentSlot.Body | EquipmentSlot.Legs;

		private Common.ItemTables items;
		private Dictionary<ulong, EquipItemInfo> itemInfos;
		private List<EquipItemInfo> equipItems;
		private HashSet<ulong> materials;
		private int builtVersion;

		public ItemsManager()
		{
			Instance = this;
			SingletonManager.AddInitializator(this);
		}

		public void Initialize()
		{
			items = LobbyNet.instance.Items;
			MainCanvas.AddProgress(0.01f);
		}

		public Common.Item GetItemById(ulong id)
		{
			return items.item.GetCopy(id);
		}

		// The catalogue's items that stand for the currencies and the player's progress, found by name.
		public ulong HardCurrencyId { get { return ItemIdByName("hard_currency"); } }
		public ulong SoftCurrencyId { get { return ItemIdByName("soft_currency"); } }
		public ulong LevelId { get { return ItemIdByName("level"); } }
		public ulong ExperienceId { get { return ItemIdByName("experience"); } }
		public ulong UpgradePointsId { get { return ItemIdByName("upgrade_points"); } }
		public ulong ArsenalGroupId { get { return ItemIdByName("arsenal_group"); } }

		/// <summary>Every item that goes in a slot; items that are only leased are LeaseEquipItemInfo.</summary>
		public List<EquipItemInfo> EquipItems
		{
			get
			{
				BuildItemInfos();
				return equipItems;
			}
		}

		/// <summary>The model of any catalogue item (currencies too), null for an unknown id.</summary>
		public EquipItemInfo GetItemInfoById(ulong id)
		{
			BuildItemInfos();
			EquipItemInfo info;
			return itemInfos.TryGetValue(id, out info) ? info : null;
		}

		/// <summary>The item with the id in the collection, or null.</summary>
		public T SearchItemInCollection<T>(ulong id, IList<T> collection) where T : BaseItemInfo
		{
			for (int i = 0; i < collection.Count; i++)
			{
				if (collection[i] != null && collection[i].Id == id)
				{
					return collection[i];
				}
			}
			return null;
		}

		public List<BundleContent> GetBundleContentByItemId(ulong itemId)
		{
			return Rows(items.bundleContent, c => c.item == itemId);
		}

		public List<BundleRequirement> GetBundleRequirementsByBundle(ulong bundle)
		{
			return Rows(items.bundleRequirement, r => r.bundle == bundle);
		}

		/// <summary>The currencies and amounts of every price that buys the bundle.</summary>
		public List<PriceContent> GetPriceContentByBundleId(ulong bundle)
		{
			var result = new List<PriceContent>();
			for (int i = 0; i < items.price.count; i++)
			{
				if (items.price.data[i].bundle == bundle)
				{
					ulong price = items.price.ids[i];
					result.AddRange(Rows(items.priceContent, c => c.price == price));
				}
			}
			return result;
		}

		/// <summary>The extractor (chest slot) items and their slots.</summary>
		public List<ExtractorInfo> ExtractorsInfo
		{
			get
			{
				var result = new List<ExtractorInfo>();
				for (int i = 0; i < items.extractor.count; i++)
				{
					result.Add(new ExtractorInfo { id = items.extractor.ids[i], slot = items.extractor.data[i].slot });
				}
				return result;
			}
		}

		/// <summary>The leagues, indexed by league id.</summary>
		public League[] LeaguesInfo
		{
			get { return ById(items.league, (ulong id, League l) => l); }
		}

		/// <summary>Indexed by league id: what the promotion to that league gives and the price that takes it.</summary>
		public LeagueIncreaseAward[] LeagueIncreaseAwardInfo
		{
			get
			{
				return ById(items.leagueIncreaseAward, (ulong league, Common.LeagueIncreaseAward row) => {
					var award = new LeagueIncreaseAward { league = league, priceId = items.price.First(p => p.bundle == row.bundle) };
					foreach (var content in Rows(items.bundleContent, c => c.bundle == row.bundle))
					{
						if (content.item == HardCurrencyId)
						{
							award.hardCurrencyAmount = content.amount;
						}
						else if (content.item == SoftCurrencyId)
						{
							award.softCurrencyAmount = content.amount;
						}
						else
						{
							award.item = GetItemInfoById(content.item);
						}
					}
					return award;
				});
			}
		}

		/// <summary>Not reached while the player's league is below it; received once its price has been bought (the item owned).</summary>
		public LeagueAwardState GetLeagueAwardState(ulong league)
		{
			var profile = LobbyNet.instance.CurrentProfile;
			if (profile.Rating.league < league)
			{
				return LeagueAwardState.NotAvailable;
			}
			var awards = LeagueIncreaseAwardInfo;
			var award = league < (ulong)awards.Length ? awards[league] : null;
			return award != null && award.item != null && profile.QueryPossessionId(award.item.Id) != 0
				? LeagueAwardState.Received : LeagueAwardState.Available;
		}

		/// <summary>The maps and the player level each needs.</summary>
		public MapInfo[] MapsInfo
		{
			get
			{
				var maps = LobbyNet.instance.Maps;
				var result = new MapInfo[maps.map.count];
				for (int i = 0; i < result.Length; i++)
				{
					MapRequiredPlayerLevel level;
					maps.mapRequiredPlayerLevel.TryGetCopy(maps.map.ids[i], out level);
					result[i] = new MapInfo { name = maps.map.data[i].name, levelRequirement = level.level };
				}
				return result;
			}
		}

		/// <summary>
		/// Indexed by level: the experience that level starts at and the price that buys it. A level-up is a bundle
		/// that gives the level item; it requires the level before (its level amount) and the experience.
		/// Entry 0 and levels no bundle reaches stay zero.
		/// </summary>
		public LevelUpRequirementInfo[] LevelUpRequirements
		{
			get
			{
				ulong levelId = LevelId, experienceId = ExperienceId;
				var requirements = new LevelUpRequirementInfo[1];
				for (int i = 0; i < items.bundleContent.count; i++)
				{
					if (items.bundleContent.data[i].item != levelId)
					{
						continue;
					}
					ulong bundle = items.bundleContent.data[i].bundle;
					int level = -1, experience = -1;
					foreach (var requirement in GetBundleRequirementsByBundle(bundle))
					{
						if (requirement.item == levelId)
						{
							level = requirement.amount + 1;
						}
						else if (requirement.item == experienceId)
						{
							experience = requirement.amount;
						}
					}
					if (level <= 0 || experience < 0)
					{
						continue;
					}
					if (level >= requirements.Length)
					{
						Array.Resize(ref requirements, level + 1);
					}
					requirements[level] = new LevelUpRequirementInfo {
						experienceRequirement = experience,
						priceId = items.price.First(p => p.bundle == bundle)
					};
				}
				return requirements;
			}
		}

		/// <summary>The price of one unit of a material in hard currency: the price of a bundle that gives just the material.</summary>
		public CraftMaterial.Cost GetMaterialCost(ulong material)
		{
			var cost = new CraftMaterial.Cost();
			foreach (var content in GetBundleContentByItemId(material))
			{
				foreach (var price in GetPriceContentByBundleId(content.bundle))
				{
					if (price.currency == HardCurrencyId)
					{
						cost.HardCurrency = price.amount;
						cost.PriceId = price.price;
						return cost;
					}
				}
			}
			return cost;
		}

		/// <summary>The material whose price is paid in this one (its better relative), or 0.</summary>
		public ulong GetMaterialMadeFrom(ulong material)
		{
			for (int i = 0; i < items.priceContent.count; i++)
			{
				if (items.priceContent.data[i].currency != material)
				{
					continue;
				}
				ulong bundle = items.price.GetCopy(items.priceContent.data[i].price).bundle;
				foreach (var content in Rows(items.bundleContent, c => c.bundle == bundle))
				{
					if (IsMaterial(content.item))
					{
						return content.item;
					}
				}
			}
			return 0;
		}

		/// <summary>The material this one is bought with (its worse relative), or 0.</summary>
		public ulong GetMaterialSource(ulong material)
		{
			foreach (var content in GetBundleContentByItemId(material))
			{
				foreach (var price in GetPriceContentByBundleId(content.bundle))
				{
					if (IsMaterial(price.currency))
					{
						return price.currency;
					}
				}
			}
			return 0;
		}

		/// <summary>A material is an item upgrades are paid in, other than the currencies and upgrade points.</summary>
		public bool IsMaterial(ulong item)
		{
			BuildItemInfos();
			if (materials == null)
			{
				materials = new HashSet<ulong>();
				for (int i = 0; i < items.bundleUpgrade.count; i++)
				{
					foreach (var price in GetPriceContentByBundleId(items.bundleUpgrade.data[i].bundle))
					{
						materials.Add(price.currency);
					}
				}
				materials.ExceptWith(new[] { HardCurrencyId, SoftCurrencyId, UpgradePointsId });
			}
			return materials.Contains(item);
		}

		/// <summary>What a price costs, by currency; the other currencies are materials.</summary>
		public Recipe GetRecipe(ulong priceId)
		{
			int soft = 0, hard = 0, upgradePoints = 0;
			var materials = new List<CraftMaterial>();
			ulong softId = SoftCurrencyId, hardId = HardCurrencyId, pointsId = UpgradePointsId;
			foreach (var content in Rows(items.priceContent, c => c.price == priceId))
			{
				if (content.currency == softId)
				{
					soft = content.amount;
				}
				else if (content.currency == hardId)
				{
					hard = content.amount;
				}
				else if (content.currency == pointsId)
				{
					upgradePoints = content.amount;
				}
				else
				{
					materials.Add(new CraftMaterial(content.currency, content.amount));
				}
			}
			return new Recipe(materials.ToArray(), soft, priceId, hard, upgradePoints);
		}

		/// <summary>
		/// Builds the models: an item that goes in a slot is bought by the first price that costs something of a bundle
		/// that gives it (bundles that upgrade it or give it for free, as awards do, are not bought), and that bundle's
		/// level and arsenal-group requirements are the item's. An item that bundles only lease is a lease item, its
		/// recipes the lease prices.
		/// </summary>
		private void BuildItemInfos()
		{
			if (itemInfos != null && builtVersion == items.Version)
			{
				return;
			}
			builtVersion = items.Version;
			materials = null;
			itemInfos = new Dictionary<ulong, EquipItemInfo>();
			equipItems = new List<EquipItemInfo>();
			ulong levelId = LevelId, groupId = ArsenalGroupId, softId = SoftCurrencyId, hardId = HardCurrencyId;
			for (int i = 0; i < items.item.count; i++)
			{
				ulong id = items.item.ids[i];
				var row = items.item.data[i];
				EquipmentSlot slot = (EquipmentSlot)((int)row.slotMask & -(int)row.slotMask);
				var info = new EquipItemInfo(id, row.name, slot, CategoryOf(id));
				int level = 0, group = 0;
				Recipe craft = default(Recipe);
				var leases = new List<LeaseRecipe>();
				foreach (var content in GetBundleContentByItemId(id))
				{
					if (items.bundleUpgrade.Any(u => u.bundle == content.bundle))
					{
						continue;
					}
					ulong price = items.price.First(p => p.bundle == content.bundle);
					if (price == 0 || craft.PriceId != 0)
					{
						continue;
					}
					if (content.leaseDuration > 0)
					{
						var amount = Rows(items.priceContent, c => c.price == price).Find(c => c.currency == softId || c.currency == hardId);
						leases.Add(new LeaseRecipe { PriceId = price, CurrencyAmount = amount.amount, Duration = TimeSpan.FromSeconds(content.leaseDuration) });
						continue;
					}
					var recipe = GetRecipe(price);
					if (recipe.SoftCurrency == 0 && recipe.HardCurrency == 0 && recipe.UpgradePoints == 0 && recipe.MaterialRequirements.Length == 0)
					{
						continue;
					}
					craft = recipe;
					foreach (var requirement in GetBundleRequirementsByBundle(content.bundle))
					{
						if (requirement.item == levelId)
						{
							level = requirement.amount;
						}
						else if (requirement.item == groupId)
						{
							group = requirement.amount;
						}
					}
				}
				craft.ArsenalCategory = group;
				info.SetRequirements(level, group, craft, UpgradeRecipesOf(id));
				for (int j = 0; j < items.itemDisplayStats.count; j++)
				{
					var stats = items.itemDisplayStats.data[j];
					if (stats.item == id)
					{
						info.Stats[stats.level] = new EquipItemStats(new[] { stats.characteristic0, stats.characteristic1, stats.characteristic2,
							stats.characteristic3, stats.characteristic4, stats.characteristic5, stats.characteristic6, stats.characteristic7,
							stats.characteristic8, stats.characteristic9 }, stats.power);
					}
				}
				if (leases.Count > 0 && craft.PriceId == 0)
				{
					info = new LeaseEquipItemInfo(info, leases.ToArray());
				}
				itemInfos[id] = info;
				if (slot != EquipmentSlot.None)
				{
					equipItems.Add(info);
				}
			}
		}

		/// <summary>Indexed by the level they reach: the prices of the item's upgrade bundles.</summary>
		private Recipe[] UpgradeRecipesOf(ulong id)
		{
			var recipes = new Recipe[0];
			for (int i = 0; i < items.bundleUpgrade.count; i++)
			{
				var upgrade = items.bundleUpgrade.data[i];
				ulong price = upgrade.item == id ? items.price.First(p => p.bundle == upgrade.bundle) : 0;
				if (price == 0)
				{
					continue;
				}
				if (upgrade.level >= recipes.Length)
				{
					Array.Resize(ref recipes, upgrade.level + 1);
				}
				recipes[upgrade.level] = GetRecipe(price);
			}
			return recipes;
		}

		private ItemCategory CategoryOf(ulong id)
		{
			ItemCategory result = ItemCategory.None, category;
			foreach (var membership in Rows(items.categoryMembership, m => m.item == id))
			{
				if (Enum.TryParse(items.category.GetCopy(membership.category).name, out category))
				{
					result |= category;
				}
			}
			return result;
		}

		private ulong ItemIdByName(string name)
		{
			return items.item.First(i => i.name == name);
		}

		private static List<T> Rows<T>(ES.Table<T> table, Func<T, bool> predicate) where T : ES.IComponent, new()
		{
			var result = new List<T>();
			for (int i = 0; i < table.count; i++)
			{
				if (predicate(table.data[i]))
				{
					result.Add(table.data[i]);
				}
			}
			return result;
		}

		private static R[] ById<T, R>(ES.Table<T> table, Func<ulong, T, R> make) where T : ES.IComponent, new()
		{
			ulong max = 0;
			for (int i = 0; i < table.count; i++)
			{
				max = Math.Max(max, table.ids[i]);
			}
			var result = new R[table.count == 0 ? 0 : (int)max + 1];
			for (int i = 0; i < table.count; i++)
			{
				result[table.ids[i]] = make(table.ids[i], table.data[i]);
			}
			return result;
		}
	}

	public struct LevelUpRequirementInfo
	{
		public int experienceRequirement;
		public ulong priceId;
	}
}
