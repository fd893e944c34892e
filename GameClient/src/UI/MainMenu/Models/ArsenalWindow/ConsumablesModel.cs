/*
 * Keeps the consumables view of the current profile in the same way as the clothes model. It holds
 * owned consumable possessions sorted by id, the first loadout's items keyed by slot, and every
 * catalog consumable in display order. The getters run RefreshUserInfo once on first use. The
 * display sort looks up owned items through the item manager's search over the id-sorted owned
 * list.
 */
using Common;
using GameClient.Network;
using System.Collections.Generic;
using System;
namespace GameClient.UI.MainMenu.Models.ArsenalWindow
{
	public sealed class ConsumablesModel
	{
		public EquipItemInfo selectedItem;

		/// <summary>
		/// False until RefreshUserInfo first runs; each getter checks it.
		/// </summary>
		private bool wasRefreshed = false;

		private List<EquipItemPossession> possesed = new List<EquipItemPossession>();
		private Dictionary<EquipmentSlot, EquipItemPossession> equippedItems = new Dictionary<EquipmentSlot, EquipItemPossession>();
		private List<EquipItemInfo> allItems;

		public List<EquipItemPossession> Possessed
		{
			get
			{
				if(!wasRefreshed)
				{
					RefreshUserInfo();
				}
				return possesed;
			}
		}

		public Dictionary<EquipmentSlot, EquipItemPossession> EquippedItems
		{
			get
			{
				if(!wasRefreshed)
				{
					RefreshUserInfo();
				}
				return equippedItems;
			}
		}

		public List<EquipItemInfo> AllItems
		{
			get
			{
				if(!wasRefreshed)
				{
					RefreshUserInfo();
				}
				if(allItems == null)
				{
					allItems = new List<EquipItemInfo>();
					foreach(var item in ItemsManager.Instance.EquipItems)
					{
						if((item.Category & ItemCategory.Consumables) == ItemCategory.Consumables)
						{
							allItems.Add(item);
						}
					}
					// The comparer searches Possessed, which has already been refreshed above, so
					// it does not rebuild this list while it is being sorted.
					allItems.Sort(ItemsListComparer);
				}
				return allItems;
			}
		}

		public void RefreshUserInfo()
		{
			// Set first because the sort at the end reaches Possessed through the comparer. With
			// the flag still false, that getter would start another refresh in the middle of this
			// one.
			wasRefreshed = true;
			if(allItems == null)
			{
				allItems = new List<EquipItemInfo>();
			}
			if(possesed == null)
			{
				possesed = new List<EquipItemPossession>();
			}
			if(equippedItems == null)
			{
				equippedItems = new Dictionary<EquipmentSlot, EquipItemPossession>();
			}

			allItems.Clear();
			equippedItems.Clear();
			possesed.Clear();

			foreach(var item in LobbyNet.instance.CurrentProfile.EquipItemPossessions)
			{
				// Owned items are filtered by category flag here, while the equipped map below
				// takes any possession in the first loadout.
				if((item.Category & ItemCategory.Consumables) == ItemCategory.Consumables)
				{
					possesed.Add(item);
				}

				possesed.Sort((item1, item2) => item1.Id.CompareTo(item2.Id));

				if(LobbyNet.instance.CurrentProfile.Loadouts[0].IsContainsItem(item))
				{
					equippedItems[item.Slot] = item;
				}
			}
			foreach(var item in ItemsManager.Instance.EquipItems)
			{
				if((item.Category & ItemCategory.Consumables) == ItemCategory.Consumables)
				{
					allItems.Add(item);
				}
			}
			allItems.Sort(ItemsListComparer);
		}

		public EquipItemPossession FindItemInPossessed(ulong itemId)
		{
			// Goes through the Possessed getter, which guarantees a refresh has run and supplies
			// the list sorted by id.
			return ItemsManager.Instance.SearchItemInCollection(itemId, Possessed);
		}

		/// <summary>
		/// Orders like the clothes comparer: nulls first, owned before unowned, then level
		/// requirement, then soft-currency craft cost.
		/// </summary>
		int ItemsListComparer(EquipItemInfo item1, EquipItemInfo item2)
		{
			if(item1 == null)
			{
				if(item2 == null)
				{
					return 0;
				}
				else
				{
					return -1;
				}
			}
			if(item2 == null)
			{
				return 1;
			}

			if(FindItemInPossessed(item1.Id) == null)
			{
				if(FindItemInPossessed(item2.Id) == null)
				{
					int result = item1.LevelRequirement.CompareTo(item2.LevelRequirement);
					if(result == 0)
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
				if(FindItemInPossessed(item2.Id) == null)
				{
					return -1;
				}
				else
				{
					int result = item1.LevelRequirement.CompareTo(item2.LevelRequirement);
					if(result == 0)
					{
						return item1.CraftRecipe.SoftCurrency.CompareTo(item2.CraftRecipe.SoftCurrency);
					}
					return result;
				}
			}
		}
	}
}
