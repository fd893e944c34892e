/*
 * Tracks the lease items in the catalog and which of them the user holds with time left, and
 * reports when the nearest lease runs out. The first read of AllItems builds the sorted catalog
 * list, fills the held list and hooks up a timer. Every refresh after that restarts the timer for
 * the soonest expiry. The timer handler can run on another thread, so the held list is read and
 * rebuilt under a lock. The callback receives the id of the item whose lease ended.
 */
using Common;
using Common.Debug;
using GameClient.Network;
using System;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Linq;

namespace GameClient.UI.MainMenu.Models.ArsenalWindow
{
	public sealed class LeaseItemsListModel
	{
		private bool leaseItemsInited = false;
		private Timer timer = new Timer();
		private List<LeaseEquipItemInfo> allItems = new List<LeaseEquipItemInfo>();
		private List<LeaseEquipItemPossession> possessedItems;
		public System.Action<ulong> onItemLeaseDurationOver;
		private ulong itemWithMinLeaseDurationId;
		private readonly object possessedItemsLock = new object();

		public LeaseEquipItemInfo[] AllItems
		{
			get
			{
				if(!leaseItemsInited)
				{
					// Set before the work because UpdatePossessedItems reads AllItems. The nested
					// read then returns a copy at once instead of initializing again.
					leaseItemsInited = true;
					foreach(var item in ItemsManager.Instance.EquipItems)
					{
						if (item is LeaseEquipItemInfo)
						{
							allItems.Add(item as LeaseEquipItemInfo);
						}
					}
					allItems.Sort((item1, item2) => item1.LevelRequirement.CompareTo(item2.LevelRequirement));

					possessedItems = new List<LeaseEquipItemPossession>();
					UpdatePossessedItems();

					timer.Elapsed += (source, args) =>
					{
						ulong expiredItemId;
						lock (possessedItemsLock)
						{
							// The id is taken before the refresh, which may choose a new nearest
							// item. The callback fires only if that earlier item is no longer
							// held.
							expiredItemId = itemWithMinLeaseDurationId;
							UpdatePossessedItems();
						}
						if (onItemLeaseDurationOver != null && FindItemInPossessed(expiredItemId) == null)
						{
							onItemLeaseDurationOver.Invoke(expiredItemId);
						}
					};

					ClientMonitor.logger.Log(LogTag.UserInterface, "Lease items inited");
				}
				return allItems.ToArray();
			}
		}

		public LeaseEquipItemPossession FindItemInPossessed(ulong itemId)
		{
			lock (possessedItemsLock)
			{
				return ItemsManager.Instance.SearchItemInCollection(itemId, possessedItems);
			}
		}

		public LeaseEquipItemInfo TryFindItem(ulong itemId)
		{
			for(int i = 0; i < AllItems.Length; ++i)
			{
				if(allItems[i].Id.Equals(itemId))
				{
					return allItems[i];
				}
			}
			return ItemsManager.Instance.SearchItemInCollection(itemId, AllItems);
		}

		/// <summary>
		/// Blocks battle only when the equipped weapon is a lease item whose lease is not currently
		/// held.
		/// </summary>
		public bool GetIsItAllowedToGoIntoBattle()
		{
			EquipItemPossession weapon = MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel.EquippedWeapon;
			LeaseEquipItemInfo item = TryFindItem(weapon.Id);

			if (item!= null && FindItemInPossessed(item.Id) == null)
			{
				return false;
			}
			return true;
		}

		public void RefreshUserInfo()
		{
			lock (possessedItemsLock)
			{
				UpdatePossessedItems();
			}
		}

		private void UpdatePossessedItems()
		{
			Possession possession = new Possession();
			LeaseEquipItemInfo leaseEquipInfo;
			double minExpiredTime = 0;

			possessedItems.Clear();
			timer.Stop();

			for (int i = 0; i < AllItems.Length; ++i)
			{
				if (LobbyNet.instance.Users.possession.TryCopyFirst(item => item.item == allItems[i].Id, ref possession))
				{
					// Remaining time is the expiry minus the current time shifted by the
					// client-server time difference.
					TimeSpan timeOfTheEnd = possession.expireTime.Subtract(DateTime.Now.Subtract(MainMenuModel.ClientServerTimeDiff));

					if (timeOfTheEnd > TimeSpan.Zero)
					{
						possessedItems.Add(new LeaseEquipItemPossession(allItems[i]));

						// Zero means no expiry has been found yet in this pass.
						if (minExpiredTime > timeOfTheEnd.TotalMilliseconds || minExpiredTime == 0)
						{
							minExpiredTime = timeOfTheEnd.TotalMilliseconds;
							itemWithMinLeaseDurationId = possession.item;
						}
					}
				}
			}

			possessedItems.Sort((item1, item2) => item1.Id.CompareTo(item2.Id));

			if (possessedItems.Count > 0)
			{
				// Fires one millisecond after the nearest expiry: 5000 ms remaining gives an
				// interval of 5001. The value is capped at int.MaxValue milliseconds.
				timer.Interval = Math.Min(minExpiredTime + 1, int.MaxValue);

				timer.Start();
			}

			ClientMonitor.logger.Log(LogTag.UserInterface, "Possessed lease items count updated. Count: " + possessedItems.Count + ", next update after: " + minExpiredTime + " ms");
		}
	}
}
