/*
 * Maintains the scrolling list of arsenal item entries. Choosing a category rebuilds the list from
 * the player's profile and the item catalog, reusing existing entry objects, and then auto-selects
 * an entry according to Mode. A selection highlights one entry, informs the observers and sends
 * the item to the mediator; Update redraws entries after item data changes.
 */
using Common;
using Common.Debug;
using GameClient.Network;
using System.Collections.Generic;
using UnityEngine;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class ItemsList : Observable<IArsenalItemObjectObserver>, IArsenalItemObjectObserver, ICategoryFilterObserver, IColleague<ArsenalInfo>
	{
		/// <summary>
		/// Shows or hides the parent of the content transform, not the content itself.
		/// </summary>
		public bool Enabled 
		{ 
			get { return transform.parent.gameObject.activeSelf; }
			set { transform.parent.gameObject.SetActive(value); }
		}
		public void SetMediator(IMediator<ArsenalInfo> mediator)
		{
			this.mediator = mediator;
		}
		public ItemsListMode Mode { get; set; }
		public EquipItemInfo CustomItemToChoose { get; set; }

		private Transform transform;
		private Transform arsenalItemObjectPrefab;

		private IMediator<ArsenalInfo> mediator;
		private ArsenalInfo exchangeInfo;

		private List<ArsenalItemObject> objects = new List<ArsenalItemObject>();

		public ItemsList(Transform contentParent)
		{
			if (contentParent == null)
			{
				Debug.LogWarning("Content parent can not be null!");
				return;
			}

			arsenalItemObjectPrefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/ArsenalItemObject");

			transform = contentParent;
		}

		public void SelectItem(EquipItemInfo item)
		{
			if (item == null)
			{
				Debug.LogWarning("selected item can not be null!");
				return;
			}

			for (int j = 0; j < objects.Count; j++)
			{
				// Entries match by Id, so a different instance of the same item still highlights
				// its entry.
				if (objects[j].CurrentItem.Id == item.Id)
				{
					objects[j].SetState(ArsenalItemViewState.Selected);
				}
				else
				{
					objects[j].SetState(ArsenalItemViewState.Normal);
				}
			}

			NotifyObservers(item);

			exchangeInfo.itemSelected = item;
			SendExchangeInfo();
		}

		public void SelectCategory(ItemCategory category)
		{
			var items = GetItemsByCategory(category);

			FillList(items);

			// Modes not listed here leave the list with nothing selected.
			switch (Mode)
			{
				default:
					return;
				case ItemsListMode.SelectFirst:
					SelectFirst();
					break;
				case ItemsListMode.SelectEquipped:
					SelectEquipped();
					break;
				case ItemsListMode.SelectCustom:
					SelectCustom();
					break;
			}
		}

		public void Update(EquipItemInfo changedItem = null)
		{
			// Can update full list
			if (changedItem == null)
			{
				UpdateAll();
				return;
			}

			// Or update only particular item and all equipped items in list
			for (int i = 0; i < objects.Count; i++)
			{
				if (objects[i].GetViewState() == ArsenalItemViewState.Equipped)
				{
					objects[i].Update(objects[i].CurrentItem);
				}

				if (objects[i].CurrentItem.Id == changedItem.Id)
				{
					objects[i].Update(changedItem);
				}
			}
		}

		public void Notify(ArsenalInfo info) { }

		private void UpdateAll()
		{
			for (int i = 0; i < objects.Count; i++)
			{
				objects[i].Update(objects[i].CurrentItem);
			}
		}

		private void NotifyObservers(EquipItemInfo selectedItem)
		{
			for (int i = 0; i < observers.Count; i++)
			{
				observers[i].SelectItem(selectedItem);
			}
		}

		private EquipItemInfo[] GetItemsByCategory(ItemCategory category)
		{
			List<EquipItemInfo> items = new List<EquipItemInfo>();

			// The equipped view takes the items of the first loadout that have a slot; other
			// categories list owned items first, then catalog items not already in the list, with
			// each group sorted.
			if (category == ItemCategory.EquippedItems)
			{
				var loadout = LobbyNet.instance.CurrentProfile.Loadouts[0];

				foreach (var item in loadout.Content.Values)
				{
					if (item.Slot != EquipmentSlot.Unspecified)
					{
						items.Add(item);
					}

					SortList(items);
				}
			}
			else
			{
				// An item matches when it has every bit of category set.
				var possessions = LobbyNet.instance.CurrentProfile.EquipItemPossessions.FindAll((item) => (item.Category & category) == category);

				SortList(possessions);

				items = possessions.ConvertAll<EquipItemInfo>((item) => item);

				var newItems = ItemsManager.Instance.EquipItems.FindAll(
					(item) => ((item.Category & category) == category && !items.Contains(item)));

				SortList(newItems);

				items.AddRange(newItems);
			}

			return items.ToArray();
		}

		private ArsenalItemObject CreateNewObject()
		{
			objects.Add(new ArsenalItemObject(Object.Instantiate(arsenalItemObjectPrefab)));

			objects[objects.Count - 1].SetParent(transform);
			objects[objects.Count - 1].AddObserver(this);

			return objects[objects.Count - 1];
		}

		/// <summary>
		/// Three passes: update existing entries in place, destroy the surplus, create the missing
		/// ones; e.g. 5 entries and 3 items update 3 and destroy 2, while 2 entries and 4 items
		/// update 2 and create 2.
		/// </summary>
		private void FillList(EquipItemInfo[] newItems)
		{
			int i = 0;

			for (; i < newItems.Length; i++)
			{
				if (i >= objects.Count)
				{
					break;
				}

				objects[i].Update(newItems[i]);
			}

			// RemoveAt shifts the list down, so i stays fixed until the surplus is gone.
			for (; i < objects.Count; )
			{
				objects[i].Destroy(0.0f);
				objects.RemoveAt(i);
			}

			for (; i < newItems.Length; i++)
			{
				CreateNewObject().Update(newItems[i]);
			}
		}

		/// <summary>
		/// Sorts in ascending order: first by level-1 power when both items have level-1 stats and
		/// the powers differ, then by level requirement, then by the craft recipe's soft currency
		/// value.
		/// </summary>
		private void SortList<T>(List<T> items) where T : EquipItemInfo
		{
			items.Sort((item1, item2) =>
					   {
						   if (item1.Stats.ContainsKey(1) && item2.Stats.ContainsKey(1) && item1.Stats[1].power != item2.Stats[1].power)
						   {
							   return item1.Stats[1].power.CompareTo(item2.Stats[1].power);
						   }

						   if (item1.LevelRequirement != item2.LevelRequirement)
						   {
							   return item1.LevelRequirement.CompareTo(item2.LevelRequirement);
						   }

						   return item1.CraftRecipe.SoftCurrency.CompareTo(item2.CraftRecipe.SoftCurrency);
					   });
		}

		private void SelectFirst()
		{
			if (objects.Count == 0)
			{
				ClientMonitor.logger.Trace(LogTag.MainMenu, "Nothing to select!", 0ul);
				return;
			}

			SelectItem(objects[0].CurrentItem);
		}

		/// <summary>
		/// Falls back to the first entry when no entry is in the Equipped state.
		/// </summary>
		private void SelectEquipped()
		{
			for (int i = 0; i < objects.Count; i++)
			{
				if (objects[i].GetViewState() == ArsenalItemViewState.Equipped)
				{
					SelectItem(objects[i].CurrentItem);
					return;
				}
			}

			ClientMonitor.logger.Trace(LogTag.MainMenu, "There are not equipped items in the list! Try select first", 0ul);

			SelectFirst();
		}

		/// <summary>
		/// A null CustomItemToChoose is logged here and again by SelectItem, which then selects
		/// nothing.
		/// </summary>
		private void SelectCustom()
		{
			if (CustomItemToChoose == null)
			{
				Debug.LogWarning("CustomItemToChoose == null! Set it!");
			}

			SelectItem(CustomItemToChoose);
		}

		/// <summary>
		/// Without a mediator the selection stays local, and nothing is logged.
		/// </summary>
		private void SendExchangeInfo()
		{
			if (mediator == null)
			{
				return;
			}

			mediator.Send(exchangeInfo, this);
		}
	}
}
