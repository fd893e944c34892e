/*
 * Answers arsenal questions about one item for the current user: whether it is unlocked by level,
 * arsenal group or league, whether the profile owns it, and whether the current loadout holds it.
 * Ownership and equip checks read the lobby profile directly, while unlock checks read the user
 * info model and the item manager. On first request it also builds a table, keyed by arsenal
 * group, of what opening that group costs. The table is drawn from bundle requirements and price
 * rows and kept for later calls.
 */
using Common;
using Common.Debug;
using GameClient.Network;
using GameClient.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace GameClient.UI.MainMenu.Models.ArsenalWindow
{
	public partial class ArsenalPanelModel
	{
		public WeaponListModel WeaponsListModel = new WeaponListModel();
		public ConsumablesModel ConsumablesModel = new ConsumablesModel();
		public ClothesPanelModel ClothesPanelModel = new ClothesPanelModel();
		public UpgradesWindowModel UpgradesWindowModel = new UpgradesWindowModel();
		public StorePanelModel StorePanelModel = new StorePanelModel();
		public LeaseItemsListModel LeaseItemsListModel = new LeaseItemsListModel();

		/// <summary>
		/// Null items are logged and treated as locked. A captured weapon is matched by id against
		/// the league award list, and its index there is the league it needs: an item at index 2
		/// unlocks at league 2 or higher. A captured weapon missing from that list, and every other
		/// item, needs both its level and its arsenal group requirement met.
		/// </summary>
		public bool GetIsItemUnlocked(EquipItemInfo item)
		{
			if (item == null)
			{
				ClientMonitor.logger.Log(LogTag.UserInterface, "Item == null and can not be unlocked!");
				return false;
			}
			int level = MainMenuApplication.Instance.Model.UserInfoModel.UserLevel;
			int group = MainMenuApplication.Instance.Model.UserInfoModel.ArsenalGroup;
			UInt64 league = MainMenuApplication.Instance.Model.UserInfoModel.League;
			if ((item.Category & ItemCategory.CapturedWeapon) == ItemCategory.CapturedWeapon)
			{
				LeagueIncreaseAward[] awards = ItemsManager.Instance.LeagueIncreaseAwardInfo;
				for (int i = 0; i < awards.Length; i++)
				{
					if (awards[i].item != null && awards[i].item.Id == item.Id)
					{
						return i <= (int) league;
					}
				}
			}

			return item.LevelRequirement <= level && item.ArsenalGroup <= group;

		}

		public bool GetIsItemBought(EquipItemInfo item)
		{
			// A possession id of zero means the profile does not own the item.
			return LobbyNet.instance.CurrentProfile.QueryPossessionId(item.Id) != 0;
		}
		public EquipItemPossession TryGetPossession(EquipItemInfo item)
		{
			return LobbyNet.instance.CurrentProfile.EquipItemPossessions.Find(it => it.Id == item.Id);
		}
		public bool GetIsItemEquipped(EquipItemInfo item)
		{
			// The loadout is indexed by the item's own slot, so this is true only when that exact
			// item fills the slot.
			return LobbyNet.instance.CurrentProfile.CurrentLoadout.Content[item.Slot].Id == item.Id;
		}
	}

	public partial class ArsenalPanelModel
	{

		/// <summary>
		/// Builds the table on the first call. Returns null for a group that has no entry.
		/// </summary>
		public ArsenalGroupRequirement GetGroupRequirement(int group)
		{
			if (arsenalGroupsOpenRequirements == null)
			{
				FillArsenalGroupRequirements();
			}

			ArsenalGroupRequirement result;
			arsenalGroupsOpenRequirements.TryGetValue(group, out result);

			return result;
		}

		private void FillArsenalGroupRequirements()
		{
			foreach (BundleContent bundle in ItemsManager.Instance.GetBundleContentByItemId(ItemsManager.Instance.ArsenalGroupId))
			{
				List<PriceContent> prices = ItemsManager.Instance.GetPriceContentByBundleId(bundle.bundle);
				BundleRequirement[] requirement = ItemsManager.Instance.GetBundleRequirementsByBundle(bundle.bundle).ToArray();

				int id = 0;
				int upgradePoints = 0;
				UInt64 priceId = 0;

				foreach (BundleRequirement req in requirement)
				{
					if (req.item == ItemsManager.Instance.ArsenalGroupId)
					{
						// The key is one past the group the bundle requires, so a bundle that
						// needs group 2 describes opening group 3. A bundle with no such
						// requirement lands under key 0.
						id = req.amount + 1;
					}
					else if (req.item == ItemsManager.Instance.UpgradePointsId)
					{
						upgradePoints = req.amount;
						// First returns 0 if no price row exists for this bundle.
						priceId = LobbyNet.instance.Items.price.First(price => price.bundle == bundle.bundle);
					}
				}

				if (arsenalGroupsOpenRequirements == null)
				{
					arsenalGroupsOpenRequirements = new Dictionary<int, ArsenalGroupRequirement>();
				}

				if (!arsenalGroupsOpenRequirements.ContainsKey(id))
				{
					arsenalGroupsOpenRequirements.Add(id, new ArsenalGroupRequirement());
				}

				// Values are written only when the bundle asked for upgrade points. Otherwise an
				// entry shared with an earlier bundle keeps that bundle's values.
				if (upgradePoints != 0)
				{
					arsenalGroupsOpenRequirements[id].upgradePoints = upgradePoints;
					arsenalGroupsOpenRequirements[id].priceId = priceId;
				}

				// Price rows are applied after the requirements, so an upgrade-point price
				// replaces the values set above. A hard-currency price fills the forced-purchase
				// amount.
				foreach (PriceContent price in prices)
				{
					if (price.currency == ItemsManager.Instance.UpgradePointsId)
					{
						arsenalGroupsOpenRequirements[id].upgradePoints = price.amount;
						arsenalGroupsOpenRequirements[id].priceId = price.price;
					}
					else if (price.currency == ItemsManager.Instance.HardCurrencyId)
					{
						arsenalGroupsOpenRequirements[id].currencyAmount = price.amount;
						arsenalGroupsOpenRequirements[id].forciblyPurchaisePriceId = price.price;
					}
				}
			}

			// The dictionary is created only inside the loop, so it is still null here when no
			// bundle contains the arsenal group item.
			if (arsenalGroupsOpenRequirements == null)
			{
				ClientMonitor.instance.Log.Error(LogTag.UserInterface, "Arsenal group requirements wasn't filled, check bundles for arsenal group ugrade");
				throw new Exception("Arsenal group requirements wasn't filled, check bundles for arsenal group ugrade");
			}
		}
	}

	public partial class ArsenalPanelModel
	{

		private Dictionary<int, ArsenalGroupRequirement> arsenalGroupsOpenRequirements;
	}

	public class ArsenalGroupRequirement
	{
		public int upgradePoints;
		public int currencyAmount;
		public UInt64 priceId;
		public UInt64 forciblyPurchaisePriceId;
	}
}
