/*
 * Keeps the clothes view of the current profile: owned clothing possessions sorted by id, the
 * first loadout's items keyed by slot, and every armor item in the catalog in display order. Each
 * getter triggers one lazy refresh, and OnUserInfoRefresh rebuilds all three collections from the
 * lobby profile and the item manager. The display order depends on FindItemInPossessed, a binary
 * search that needs the owned list sorted by id. For that reason the owned list is rebuilt before
 * the catalog list is sorted.
 */
using Common;
using System.Collections.Generic;

namespace GameClient.UI.MainMenu.Models.ArsenalWindow
{
	public class ClothesPanelModel
	{
		public EquipItemInfo selectedItem;

		/// <summary>
		/// False until the first refresh; any getter that sees false runs one.
		/// </summary>
		private bool wasRefreshed = false;

		private List<EquipItemPossession> possesed = new List<EquipItemPossession>();
		private Dictionary<EquipmentSlot, EquipItemPossession> equippedItems = new Dictionary<EquipmentSlot, EquipItemPossession>();
		private List<EquipItemInfo> allClothes;

		public List<EquipItemPossession> Possesed
		{
			get
			{
				if (wasRefreshed == false)
				{
					OnUserInfoRefresh();
				}

				return possesed;
			}
		}

		public Dictionary<EquipmentSlot, EquipItemPossession> EquippedItems
		{
			get
			{
				if (wasRefreshed == false)
				{
					OnUserInfoRefresh();
				}

				return equippedItems;
			}
		}

		public List<EquipItemInfo> AllClothes
		{
			get
			{
				if (wasRefreshed == false)
				{
					OnUserInfoRefresh();
				}
				if (allClothes == null)
				{
					allClothes = new List<EquipItemInfo>();
					foreach (var item in ItemsManager.Instance.EquipItems)
					{
						if ((item.Category & ItemCategory.Armor) == ItemCategory.Armor)
						{
							allClothes.Add(item);
						}
					}

					// Sorting calls FindItemInPossessed, so the refresh is done before this list
					// is built.
					allClothes.Sort(ItemsListComparer);
				}
				return allClothes;
			}
		}

		/// <summary>
		/// Can be called again after the profile changes to rebuild everything from scratch.
		/// </summary>
		public void OnUserInfoRefresh()
		{
			// Set first because the sort at the end reaches Possesed through the comparer. With
			// the flag still false, that getter would start another refresh in the middle of this
			// one.
			wasRefreshed = true;
			if (allClothes == null)
			{
				allClothes = new List<EquipItemInfo>();
			}
			if (possesed == null)
			{
				possesed = new List<EquipItemPossession>();
			}
			if (equippedItems == null)
			{
				equippedItems = new Dictionary<EquipmentSlot, EquipItemPossession>();
			}

			allClothes.Clear();
			equippedItems.Clear();
			possesed.Clear();

			foreach (var item in Network.LobbyNet.instance.CurrentProfile.EquipItemPossessions)
			{
				if (item.ResourceType == Resources.ResourceType.Clothes)
				{
					possesed.Add(item);
				}

				possesed.Sort((item1, item2) => item1.Id.CompareTo(item2.Id));

				// Equipped entries come from every possession, not only clothing. A later
				// possession in the same slot replaces an earlier one.
				if (Network.LobbyNet.instance.CurrentProfile.Loadouts[0].IsContainsItem(item))
				{
					equippedItems[item.Slot] = item;
				}
			}
			foreach (var item in ItemsManager.Instance.EquipItems)
			{
				if ((item.Category & ItemCategory.Armor) == ItemCategory.Armor)
				{
					allClothes.Add(item);
				}
			}
			allClothes.Sort(ItemsListComparer);
		}

		/// <summary>
		/// Ids below the first or above the last owned id are rejected before searching. Example
		/// with ids 3, 7, 9 and target 9: f=0, l=2, m=1; 7 is smaller, so f=2. The loop ends with f
		/// equal to l, and the final check finds index 2.
		/// </summary>
		public EquipItemPossession FindItemInPossessed(ulong itemId)
		{
			int l = Possesed.Count - 1;
			int f = 0;
			int m = 0;

			//end of search
			if (Possesed.Count == 0)
			{
				return null;
			}

			if (Possesed[0].Id > itemId)
			{
				return null;
			}

			if (Possesed[Possesed.Count - 1].Id < itemId)
			{
				return null;
			}

			//binary search
			while (f < l)
			{
				m = f + (l - f) / 2;

				if (itemId == Possesed[m].Id)
				{
					return Possesed[m];
				}

				if (itemId < Possesed[m].Id)
				{
					// l moves to m rather than m - 1 because m may still be the match; the check
					// after the loop covers it.
					l = m;
				}
				else
				{
					f = m + 1;
				}
			}

			if (Possesed[l].Id == itemId)
			{
				return Possesed[l];
			}
			return null;
		}

		/// <summary>
		/// Nulls sort first and owned items come before unowned ones. Within each group, lower
		/// level requirement comes first, and soft-currency craft cost breaks ties.
		/// </summary>
		int ItemsListComparer(EquipItemInfo item1, EquipItemInfo item2)
		{
			if (item1 == null)
			{
				if (item2 == null)
				{
					return 0;
				}
				else
				{
					return -1;
				}
			}
			if (item2 == null)
			{
				return 1;
			}

			if (FindItemInPossessed(item1.Id) == null)
			{
				if (FindItemInPossessed(item2.Id) == null)
				{
					int result = item1.LevelRequirement.CompareTo(item2.LevelRequirement);
					if (result == 0)
					{
						return item1.CraftRecipe.SoftCurrency.CompareTo(item2.CraftRecipe.SoftCurrency);
					}
					return result;
				}
				else
				{
					return 1;
				}
			}
			else
			{
				if (FindItemInPossessed(item2.Id) == null)
				{
					return -1;
				}
				else
				{
					int result = item1.LevelRequirement.CompareTo(item2.LevelRequirement);
					if (result == 0)
					{
						return item1.CraftRecipe.SoftCurrency.CompareTo(item2.CraftRecipe.SoftCurrency);
					}
					return result;
				}
			}
		}
	}
}
