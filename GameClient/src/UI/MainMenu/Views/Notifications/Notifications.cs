/*
 * Drives the main menu's "new" and "action" markers, small popups attached to named scene objects
 * that flag new possessions and items the player can now buy, upgrade, activate or claim. The
 * constructor loads saved state, raises per-id session counters and picks the ids whose counters
 * reached a limit. After that, Notify passes each menu update to per-screen processors, which show
 * or hide markers and save the state whenever it changes. Markers come from per-purpose pools that
 * are reused when hidden. While the main menu tutorial is at steps 1 to 4, nothing is loaded and
 * all updates are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using UnityEngine;
using GameClient.Network;
using GameClient.Storage;
using GameClient.UI.MainMenu.Models;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using Object = UnityEngine.Object;

namespace GameClient.UI.MainMenu.Views.Notifications
{
	/// <summary>
	/// Acts as a mediator colleague. All state lives in the instance, apart from the possession
	/// snapshot, which is static and outlives recreation of the instance.
	/// </summary>
	public class Notifications : IColleague<MainMenuInfo>
	{
		#region Fields
		/// <summary>
		/// Session limits compared with durability counters. A counter starts at 0 the first
		/// session an id qualifies and grows by one in each later construction where it qualifies
		/// again, so a limit of 3 means the id must qualify in four constructions before its marker
		/// appears.
		/// </summary>
		private static int SESSIONS_FOR_UPGRADE_MARKER = 3;
		private static int SESSIONS_FOR_PURCHASE_MARKER = 3;
		private static int SESSIONS_FOR_PREMIUM_LIMIT = 3;
		private static int SESSIONS_FOR_QUESTS_LIMIT = 3;

		/// <summary>
		/// Kept only through SetMediator; no code here sends anything back through it.
		/// </summary>
		private IMediator<MainMenuInfo> mediator;

		/// <summary>
		/// Loads and saves the whole notificationsInfo. Every change that must survive a restart is
		/// followed by a Save call.
		/// </summary>
		private NotificationsSavingManager savingManager = new NotificationsSavingManager();
		private MarkersNewBuilder markersNewBuilder = new MarkersNewBuilder();
		private MarkersActionBuilder markersActionBuilder = new MarkersActionBuilder();

		private NewPossessionsDeterminator determinator = new NewPossessionsDeterminator();
		/// <summary>
		/// Persistent state: ids of unviewed new possessions, counters for purchase, upgrade,
		/// premium and completed quests, and the empty quest slot counter.
		/// </summary>
		private NotificationsInfo notificationsInfo;
		/// <summary>
		/// Sorts the new possession ids into equipment, quest and premium groups after Init is
		/// called with them.
		/// </summary>
		private ItemsDistributor distributor = new ItemsDistributor();

		/// <summary>
		/// Snapshot of the user's possession table, compared with the live table to detect new
		/// possessions. It is static, so an empty table means no snapshot has been taken in this
		/// process yet.
		/// </summary>
		private static ES.Table<Possession> oldPossessions = new ES.Table<Possession>();

		/// <summary>
		/// Last arsenal category whose item markers were placed; selecting it again does not
		/// rebuild them.
		/// </summary>
		private ItemCategory lastArsenalCategory;
		/// <summary>
		/// Items whose upgrade or purchase counter reached its limit and that are still affordable.
		/// They are sorted by Id in the constructor.
		/// </summary>
		private List<EquipItemInfo> needUpgradeItems = new List<EquipItemInfo>();
		private List<EquipItemInfo> needPurchaseItems = new List<EquipItemInfo>();
		/// <summary>
		/// Mask that splits an item category. The base is Category &amp; mask and the sub is
		/// Category ^ base, which is every bit outside the mask. For example, Armor plus one extra
		/// flag F gives base Armor and sub F.
		/// </summary>
		private ItemCategory mainCategories = ItemCategory.PrimaryWeapon | ItemCategory.Armor | ItemCategory.Consumables;
		private BankView.ProductCategory lastBankCategory;

		/// <summary>
		/// Set once the player selects a premium item that had an action counter. Reset only when
		/// the premium counters are empty and the bank view no longer shows the premium category
		/// with nothing selected.
		/// </summary>
		private bool premiumActionItemWasSelected;
		#endregion


		#region Containers
		/// <summary>
		/// Action markers on single named buttons and on bank and quest entries. They are found
		/// again through ids that are either item ids or string hash codes.
		/// </summary>
		private List<MarkerAction> markersAction = new List<MarkerAction>();
		/// <summary>
		/// Action markers on arsenal item slots, keyed by item id.
		/// </summary>
		private List<MarkerAction> markersActionForItems = new List<MarkerAction>();
		/// <summary>
		/// Action markers on arsenal category tabs, keyed by the category hash code.
		/// </summary>
		private List<MarkerAction> markersActionForArsenalCategories = new List<MarkerAction>();

		/// <summary>
		/// Pool and ids for new quest items. Quest ids double as marker ids.
		/// </summary>
		private List<MarkerNew> questItemsMarkers = new List<MarkerNew>();
		private List<ulong> newQuestPossessions = new List<ulong>();

		/// <summary>
		/// Pool and ids for new premium items.
		/// </summary>
		private List<MarkerNew> premiumItemsMarkers = new List<MarkerNew>();
		private List<ulong> newPremiumPossessions = new List<ulong>();

		/// <summary>
		/// Separate pools for new-item markers on arsenal item slots and on category tabs, so item
		/// ids and category hash codes never need to be told apart in one list.
		/// </summary>
		private List<MarkerNew> arsenalItemsMarkers = new List<MarkerNew>();
		private List<MarkerNew> arsenalCategoriesMarkers = new List<MarkerNew>();
		private List<EquipItemPossession> newEquipPossessions = new List<EquipItemPossession>();
		#endregion


		/// <summary>
		/// The order of the steps matters: counters are raised for this session first, then the ids
		/// past their limit are collected, then anything no longer affordable is dropped.
		/// </summary>
		public Notifications(IMediator<MainMenuInfo> mediator)
		{
			SetMediator(mediator);

			// Empty arrays come first, so every array is non-empty-safe even when the tutorial
			// check below returns before anything is loaded.
			notificationsInfo.newPossessions = new ulong[0];
			notificationsInfo.premiumAvailable = new NotificationsInfo.DurabilityInfo[0];
			notificationsInfo.purchaseAvailable = new NotificationsInfo.DurabilityInfo[0];
			notificationsInfo.upgradeAvailable = new NotificationsInfo.DurabilityInfo[0];
			notificationsInfo.completedQuests = new NotificationsInfo.DurabilityInfo[0];

			// Tutorial steps 1 to 4 leave the state empty. Notify applies the same check.
			if (PlayerPreferences.MainMenuTutorStep > 0 && PlayerPreferences.MainMenuTutorStep < 5)
			{
				return;
			}

			// Replaces all of notificationsInfo, including the empty arrays set above.
			notificationsInfo = savingManager.Load();
			// Если придут слишком старые маркеры, то мы определим, что отдельных возможностей нету и не будет, но мы сможем
			// достать максимально возможное количество
			// 1 ID маркера - это только 1 покупка/апгрейд (т.к. мы не храним количество сессий для каждого предмета отдельно)
			AnalizeAvailableActions();
			// Но свежие маркеры могут что-то добавить
			needUpgradeItems.AddRange(FindItemsRequiredActionMarkers(notificationsInfo.upgradeAvailable, SESSIONS_FOR_UPGRADE_MARKER));
			// Both lists start empty here, so they hold only the ids whose counters have reached
			// the limit.
			needPurchaseItems.AddRange(FindItemsRequiredActionMarkers(notificationsInfo.purchaseAvailable, SESSIONS_FOR_PURCHASE_MARKER));


			// The dropped ids are ignored because no markers have been placed yet. The call can
			// also clear the premium counters while premium time is still running.
			VerifyAvailableActions();

			// Sorted by Id so the arsenal lists keep a stable order.
			needUpgradeItems.Sort((item1, item2) => item1.Id.CompareTo(item2.Id));
			needPurchaseItems.Sort((item1, item2) => item1.Id.CompareTo(item2.Id));
			// Also takes the first possession snapshot, or compares against one kept from an
			// earlier instance.
			UpdateNewPossessions();
		}


		#region Implementation of IColleague<MainMenuInfo>
		/// <summary>
		/// Only stores the reference. The constructor calls it before anything else.
		/// </summary>
		public void SetMediator(IMediator<MainMenuInfo> mediator)
		{
			this.mediator = mediator;
		}


		/// <summary>
		/// Processes awards first, so newly received items are redistributed before any view places
		/// markers. Each view's new-item markers are handled before its action markers.
		/// </summary>
		public void Notify(MainMenuInfo info)
		{
			if (PlayerPreferences.MainMenuTutorStep > 0 && PlayerPreferences.MainMenuTutorStep < 5)
			{
				return;
			}

			ProcessReceivedAwardInfo(info.receivedAwardInfo);
			ProcessArsenalInfo(info.arsenalInfo);
			ProcessQuestsInfo(info.questsInfo);
			ProcessQuestsInfoForActions(info.questsInfo);
			ProcessEquipmentPreviewInfo(info.equipmentPreviewInfo);
			ProcessTopPanelInfo(info.topPanelInfo);
			ProcessBankInfo(info.bankInfo);
			ProcessBankInfoForActions(info.bankInfo);
		}
		#endregion


		#region Processors
		/// <summary>
		/// Shows new-premium markers in the bank. When the bank opens, one marker goes on the
		/// premium slot. When it closes, every new premium id counts as viewed. Choosing the
		/// premium category puts a marker on each item, and choosing another category hides those
		/// markers.
		/// </summary>
		private void ProcessBankInfo(BankInfo info)
		{
			// With no new premium ids there is nothing to mark. This also holds after the bank has
			// been closed once, because closing clears the list.
			if (newPremiumPossessions.Count == 0)
			{
				return;
			}

			if (info.activityInfo.stateChanged == true)
			{
				if (info.activityInfo.state == ActivityState.Active)
				{
					// Returns null when no object matches the path, so the result is checked
					// before use.
					MarkerNew marker = TrySetMarkerToGameObject("BankView/Slots*/Premium*", premiumItemsMarkers, markersNewBuilder);
					if (marker != null)
					{
						marker.SetObjectAlignment(TextAnchor.UpperRight, false);
						marker.SetAnchoredPosition(Vector2.zero);
					}
				}
				else
				{
					// Leaving the bank counts as viewing every new premium item. The save makes
					// that survive a restart.
					SetPossessionsViewed(newPremiumPossessions.ToArray());
					savingManager.Save(notificationsInfo);
					newPremiumPossessions.Clear();
					HideMarkers(premiumItemsMarkers);
				}
			}

			if (info.isCategorySelected == true)
			{
				if (info.selectedCategory == BankView.ProductCategory.Premium)
				{
					// Re-selecting the current category keeps the existing markers.
					// lastBankCategory already holds this value.
					if (info.selectedCategory == lastBankCategory)
					{
						return;
					}

					foreach (ulong id in newPremiumPossessions)
					{
						// Each premium item's scene object is named by its decimal id. Setting Id
						// lets HideMarker find the marker again.
						MarkerNew marker = TrySetMarkerToGameObject(id.ToString(), premiumItemsMarkers, markersNewBuilder);
						marker.Id = id;
						marker.SetObjectAlignment(TextAnchor.UpperRight, true);
						marker.SetAnchoredPosition(new Vector2(-2.0f, -52.0f));
					}
				}
				else
				{
					foreach (ulong id in newPremiumPossessions)
					{
						HideMarker(id, premiumItemsMarkers);
					}
				}

				// Updated only when a category was selected.
				lastBankCategory = info.selectedCategory;
			}
		}


		/// <summary>
		/// Shows action markers for premium items the player owns but has not activated, while
		/// premium time is not running. It ends by moving the marker to the buy button once one of
		/// them is selected.
		/// </summary>
		private void ProcessBankInfoForActions(BankInfo info)
		{
			// With no premium counters left, the buy button marker stays only while the premium
			// category is open and nothing is selected or activated. Any other state resets the
			// flag and hides it.
			if (notificationsInfo.premiumAvailable.Length == 0)
			{
				if (info.selectedCategory == BankView.ProductCategory.Premium &&
				    info.premiumItemSelected == 0 &&
				    info.premiumItemActivated == 0)
				{
					return;
				}


				premiumActionItemWasSelected = false;
				// Marker ids for named buttons are the string hash code cast to ulong. A negative
				// hash becomes a large ulong, and the same string gives the same id within the
				// process.
				HideMarker((ulong)"BankView/BuyButton*".GetHashCode(), markersAction);
				return;
			}

			// On entering premium, the slot and top panel markers give way to one marker per
			// premium item. Any other category puts a single marker back on the premium slot.
			if (info.isCategorySelected == true)
			{
				if (info.selectedCategory == BankView.ProductCategory.Premium)
				{
					HideMarker((ulong)"BankView/Slots*/Premium*".GetHashCode(), markersAction);
					HideMarker((ulong)"TopPanel*/NameObject*/PlayerName*/Premium/Button".GetHashCode(), markersAction);
					foreach (NotificationsInfo.DurabilityInfo item in notificationsInfo.premiumAvailable)
					{
						ulong id = item.id;
						MarkerAction marker = TrySetMarkerToGameObject(id.ToString(), markersAction, markersActionBuilder);
						marker.Id = item.id;
						marker.SetObjectAlignment(TextAnchor.LowerRight, true);
						marker.SetAnchoredPosition(new Vector2(0.0f, 32.0f));
					}
				}
				else
				{
					MarkerAction marker = TrySetMarkerToGameObject("BankView/Slots*/Premium*", markersAction, markersActionBuilder);
					marker.Id = (ulong)"BankView/Slots*/Premium*".GetHashCode();
					marker.SetObjectAlignment(TextAnchor.MiddleRight, false);
					marker.SetAnchoredPosition(new Vector2(-24.0f, 0.0f));
					foreach (NotificationsInfo.DurabilityInfo item in notificationsInfo.premiumAvailable)
					{
						HideMarker(item.id, markersAction);
					}
				}
			}

			// Selecting a premium item that has a counter clears all premium counters and saves,
			// so these markers do not come back in later sessions. Selecting any other item
			// re-shows the per-item markers.
			if (info.premiumItemSelected != 0)
			{
				foreach (NotificationsInfo.DurabilityInfo item in notificationsInfo.premiumAvailable)
				{
					if (item.id == info.premiumItemSelected)
					{
						premiumActionItemWasSelected = true;
						break;
					}
				}

				if (premiumActionItemWasSelected == true)
				{
					foreach (NotificationsInfo.DurabilityInfo item in notificationsInfo.premiumAvailable)
					{
						HideMarker(item.id, markersAction);
					}

					HideMarker((ulong)"TopPanel*/NameObject*/PlayerName*/Premium/Button".GetHashCode(), markersAction);

					// Empties the counters, so the next call takes the early branch at the top and
					// handles the buy button marker.
					notificationsInfo.premiumAvailable = new NotificationsInfo.DurabilityInfo[0];
					savingManager.Save(notificationsInfo);
					MarkerAction marker = TrySetMarkerToGameObject("BankView/BuyButton*", markersAction, markersActionBuilder);
					marker.Id = (ulong)"BankView/BuyButton*".GetHashCode();
					marker.SetObjectAlignment(TextAnchor.LowerRight, true);
					marker.SetAnchoredPosition(new Vector2(18.0f, -14.0f));

					HideMarker((ulong)"BankView/Slots*/Premium*".GetHashCode(), markersAction);
				}
				else
				{
					foreach (NotificationsInfo.DurabilityInfo item in notificationsInfo.premiumAvailable)
					{
						ulong id = item.id;
						MarkerAction marker = TrySetMarkerToGameObject(id.ToString(), markersAction, markersActionBuilder);
						marker.Id = item.id;
						marker.SetObjectAlignment(TextAnchor.LowerRight, true);
						marker.SetAnchoredPosition(new Vector2(0.0f, 32.0f));
					}
				}
			}
		}


		/// <summary>
		/// The first call in the process only takes the snapshot. Later calls add the ids the
		/// determinator reports between the old and the live table to the stored new ids, then take
		/// a fresh snapshot so the same change is not reported twice.
		/// </summary>
		private void DeterminateNewPossessions()
		{
			if (oldPossessions.Count == 0)
			{
				oldPossessions.Copy(LobbyNet.instance.Users.possession);
				return;
			}

			List<ulong> newPossessions = new List<ulong>();
			// Earlier unviewed ids are kept, and new ones are appended without checking for
			// duplicates.
			newPossessions.AddRange(notificationsInfo.newPossessions);
			newPossessions.AddRange(determinator.DeterminatePossessions(oldPossessions, LobbyNet.instance.Users.possession));
			notificationsInfo.newPossessions = newPossessions.ToArray();
			oldPossessions.Copy(LobbyNet.instance.Users.possession);
		}


		/// <summary>
		/// Acts only when the preview is activated, and never hides anything on deactivation. It
		/// puts a new-item marker on the armory button when there are new equipment possessions,
		/// and an action marker when any purchase or upgrade candidate remains.
		/// </summary>
		private void ProcessEquipmentPreviewInfo(EquipmentPreviewInfo info)
		{
			if (info.activityInfo.stateChanged == false)
			{
				return;
			}

			if (info.activityInfo.state == ActivityState.Active)
			{
				if (newEquipPossessions.Count > 0)
				{
					MarkerNew marker = TrySetMarkerToGameObject("EquipmentPreview/ArmoryButton", arsenalItemsMarkers, markersNewBuilder);
					marker.SetObjectAlignment(TextAnchor.UpperRight, false);
					marker.SetAnchoredPosition(Vector2.zero);
				}

				if (needPurchaseItems.Count == 0 && needUpgradeItems.Count == 0)
				{
					return;
				}

				MarkerAction action = TrySetMarkerToGameObject("EquipmentPreview/ArmoryButton", markersAction, markersActionBuilder);
				action.SetObjectAlignment(TextAnchor.LowerRight, true);
				action.SetAnchoredPosition(Vector2.zero);
				action.Id = (ulong)"EquipmentPreview/ArmoryButton".GetHashCode();
			}
		}
		/// <summary>
		/// Manages premium markers on the player's name button. Deactivation hides both kinds that
		/// use the button's hash id. Activation moves the new-premium marker there and adds an
		/// action marker once any premium counter reaches its limit.
		/// </summary>
		private void ProcessTopPanelInfo(TopPanelInfo info)
		{
			if (info.activityInfo.stateChanged == true)
			{
				ulong markerId = (ulong)"TopPanel*/NameObject*/PlayerName*/Premium/Button".GetHashCode();
				if (info.activityInfo.state != ActivityState.Active)
				{
					HideMarker(markerId, premiumItemsMarkers);
					HideMarker(markerId, markersAction);
				}
				else
				{
					if (newPremiumPossessions.Count != 0)
					{
						// Hides every new-premium marker first, so the pooled marker on the button
						// is the only one visible.
						HideMarkers(premiumItemsMarkers);
						MarkerNew marker = TrySetMarkerToGameObject("TopPanel*/NameObject*/PlayerName*/Premium/Button", premiumItemsMarkers, markersNewBuilder);
						marker.SetObjectAlignment(TextAnchor.UpperLeft, false);
						marker.SetAnchoredPosition(new Vector2(15.0f, -12.0f));
						marker.Id = markerId;
					}

					if (notificationsInfo.premiumAvailable.Length != 0)
					{
						foreach (NotificationsInfo.DurabilityInfo itemInfo in notificationsInfo.premiumAvailable)
						{
							// One action marker is enough, so the loop returns at the first
							// counter at or above the limit.
							if (itemInfo.durability >= SESSIONS_FOR_PREMIUM_LIMIT)
							{
								MarkerAction marker = TrySetMarkerToGameObject("TopPanel*/NameObject*/PlayerName*/Premium/Button", markersAction, markersActionBuilder);
								marker.SetObjectAlignment(TextAnchor.LowerRight, false);
								marker.SetAnchoredPosition(new Vector2(-36.0f, 28.0f));
								marker.Id = markerId;
								return;
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Selecting a new quest marks it viewed, saves, and hides its marker. Activating the quest
		/// list re-places markers for the quests still new. Opening the preview adds one marker on
		/// its Open button.
		/// </summary>
		private void ProcessQuestsInfo(QuestsViewInfo info)
		{
			if (info.questSelected != 0 && newQuestPossessions.Exists(id => id == info.questSelected))
			{
				SetPossessionsViewed(info.questSelected);
				savingManager.Save(notificationsInfo);
				newQuestPossessions.Remove(info.questSelected);
				HideMarker(info.questSelected, questItemsMarkers);
			}

			if (info.activityInfo.stateChanged == true)
			{
				if (info.activityInfo.state == ActivityState.Active)
				{
					// Hides the whole pool first, so markers left over from earlier placements are
					// reused rather than kept visible.
					HideMarkers(questItemsMarkers);
					for (int i = 0; i < newQuestPossessions.Count; ++i)
					{
						MarkerNew marker = TrySetMarkerToGameObject(newQuestPossessions[i].ToString(), questItemsMarkers, markersNewBuilder);
						if (marker != null)
						{
							marker.SetObjectAlignment(TextAnchor.UpperRight, true);
							marker.SetAnchoredPosition(Vector2.zero);
							marker.Id = newQuestPossessions[i];
						}
					}
				}
			}

			if (info.previewActivityInfo.stateChanged == true)
			{
				if (info.previewActivityInfo.state == ActivityState.Active)
				{
					if (newQuestPossessions.Count != 0)
					{
						MarkerNew marker = TrySetMarkerToGameObject("QuestPreview/Title/Open", questItemsMarkers, markersNewBuilder);
						marker.SetObjectAlignment(TextAnchor.UpperLeft, true);
						marker.SetAnchoredPosition(new Vector2(-20.0f, 6.0f));
					}
				}
			}
		}

		/// <summary>
		/// Shows quest action markers once completed quests or the empty slot counter reach the
		/// limit, then resets those counters after one display.
		/// </summary>
		private void ProcessQuestsInfoForActions(QuestsViewInfo info)
		{
			// Selecting a quest or claiming an award only hides the related marker, and the return
			// skips the display logic for this update.
			if (info.questSelected != 0)
			{
				HideMarker((ulong)info.questSelected.ToString().GetHashCode(), markersAction);
				return;
			}

			if (info.questAwardReceived != 0)
			{
				HideMarker(info.questAwardReceived, markersAction);
				return;
			}

			if (info.previewActivityInfo.stateChanged && info.previewActivityInfo.state == ActivityState.Active)
			{
				bool itsTimeToShowActionMarker = false;
				// The empty slot counter starts at 1 in its first session, because it is rebuilt
				// as old + 1, while quest counters start at 0. The +1 makes both need four
				// sessions for a limit of 3.
				if (notificationsInfo.emptyQuestSlot.durability >= SESSIONS_FOR_QUESTS_LIMIT + 1)
				{
					itsTimeToShowActionMarker = true;
				}
				else
				{
					foreach (NotificationsInfo.DurabilityInfo item in notificationsInfo.completedQuests)
					{
						if (item.durability >= SESSIONS_FOR_QUESTS_LIMIT)
						{
							itsTimeToShowActionMarker = true;
							break;
						}
					}
				}

				if (itsTimeToShowActionMarker)
				{
					MarkerAction marker = TrySetMarkerToGameObject("QuestPreview/Title/Open", markersAction, markersActionBuilder);
					marker.Id = (ulong)"QuestPreview/Title/Open".GetHashCode();
					marker.SetObjectAlignment(TextAnchor.LowerRight, true);
					marker.SetAnchoredPosition(new Vector2(18.0f, 0.0f));
				}
			}

			// Nothing has reached a limit, so no marker is placed or hidden.
			if (notificationsInfo.completedQuests.Length == 0 && notificationsInfo.emptyQuestSlot.durability < SESSIONS_FOR_QUESTS_LIMIT + 1)
			{
				return;
			}

			if (info.activityInfo.stateChanged == true)
			{
				if (info.activityInfo.state == ActivityState.Active)
				{
					foreach (NotificationsInfo.DurabilityInfo item in notificationsInfo.completedQuests)
					{
						ulong id = item.id;
						MarkerAction marker = TrySetMarkerToGameObject(id.ToString(), markersAction, markersActionBuilder);
						marker.Id = item.id;
						marker.SetObjectAlignment(TextAnchor.LowerRight, true);
						marker.SetAnchoredPosition(new Vector2(0.0f, 18.0f));
					}

					// With a limit of 3 this fires at durability 2 or more. It reaches this point
					// only when a completed quest exists or the counter is already 4 or more.
					if (notificationsInfo.emptyQuestSlot.durability + 1 >= SESSIONS_FOR_QUESTS_LIMIT)
					{
						// Every child of the quest list content gets a marker, keyed by the hash
						// of its name so the else branch can hide it.
						foreach (Transform slot in GameObject.Find("QuestList/ContentWithMessage/Content").transform)
						{
							MarkerAction marker = TrySetMarkerToGameObject(slot.name, markersAction, markersActionBuilder);
							marker.Id = (ulong)slot.name.GetHashCode();
							marker.SetObjectAlignment(TextAnchor.LowerRight, true);
							marker.SetAnchoredPosition(new Vector2(23.0f, -10.0f));
						}
					}


					// Counters are reset and saved right after placement, so counting starts again
					// next session. Later calls then return at the check above.
					notificationsInfo.emptyQuestSlot = default(NotificationsInfo.DurabilityInfo);
					notificationsInfo.completedQuests = new NotificationsInfo.DurabilityInfo[0];
					savingManager.Save(notificationsInfo);
				}
				else
				{
					foreach (NotificationsInfo.DurabilityInfo item in notificationsInfo.completedQuests)
					{
						HideMarker(item.id, markersAction);
					}

					foreach (Transform slot in GameObject.Find("QuestList/ContentWithMessage/Content").transform)
					{
						HideMarker((ulong)slot.name.GetHashCode(), markersAction);
					}
				}
			}
		}


		/// <summary>
		/// Handles the arsenal. Opening it places new and action markers on categories. Selecting
		/// an item consumes its new or action state and updates the category markers. A purchase or
		/// upgrade re-checks every candidate. Selecting another category rebuilds the item markers
		/// for that category.
		/// </summary>
		private void ProcessArsenalInfo(ArsenalInfo info)
		{
			if (info.activityInfo.stateChanged)
			{
				if (info.activityInfo.state == ActivityState.NotActive)
				{
					// The item-slot new markers are not hidden here. They are hidden when another
					// category is selected.
					HideMarkers(arsenalCategoriesMarkers);
					HideMarkers(markersActionForItems);
					HideMarkers(markersActionForArsenalCategories);
				}
				else
				{
					// Расставляем метки на категориях
					List<ItemCategory> displayedCategories = new List<ItemCategory>();
					// Расставляем основные метки новых предметов
					for (int i = 0; i < newEquipPossessions.Count; ++i)
					{
						// Each new item marks both its base tab, at path "Base/Base", and its sub
						// tab, at "Base/Sub". The shared list stops a category from being marked
						// twice.
						ItemCategory baseCategory = newEquipPossessions[i].Category & mainCategories;
						if (!displayedCategories.Contains(baseCategory))
						{
							displayedCategories.Add(baseCategory);
							MarkerNew marker = TrySetMarkerToGameObject(string.Format("{0}/{1}", baseCategory.ToString(), baseCategory.ToString()), arsenalCategoriesMarkers, markersNewBuilder);
							marker.SetObjectAlignment(TextAnchor.UpperRight, true);
							marker.SetAnchoredPosition(Vector2.zero);
							marker.Id = (ulong)baseCategory.GetHashCode();
						}

						// XOR strips the base bits. An item with only base bits gives a sub of
						// None.
						ItemCategory subCategory = newEquipPossessions[i].Category ^ baseCategory;
						if (!displayedCategories.Contains(subCategory))
						{
							displayedCategories.Add(subCategory);
							MarkerNew marker = TrySetMarkerToGameObject(string.Format("{0}/{1}", baseCategory.ToString(), subCategory.ToString()), arsenalCategoriesMarkers, markersNewBuilder);
							marker.SetObjectAlignment(TextAnchor.UpperRight, true);
							marker.SetAnchoredPosition(Vector2.zero);
							marker.Id = (ulong)subCategory.GetHashCode();
						}
					}

					// Расставляем метки "можно улучшить" и "можно купить" на категориях
					displayedCategories.Clear();
					displayedCategories = AddActionMarkersToArsenalCategories(needUpgradeItems, displayedCategories);
					// The list is shared by both passes, so an item that is both buyable and
					// upgradable marks its categories once.
					displayedCategories = AddActionMarkersToArsenalCategories(needPurchaseItems, displayedCategories);
				}
			}

			// Each selection first hides the buy and upgrade button markers, so they reappear only
			// for an item that still has that action.
			if (info.itemSelected != null)
			{
				EquipItemPossession markedItem = ItemsManager.Instance.SearchItemInCollection(info.itemSelected.Id, newEquipPossessions);
				EquipItemInfo cachedItem = ItemsManager.Instance.SearchItemInCollection(info.itemSelected.Id, needPurchaseItems);
				EquipItemInfo upgradableItem = ItemsManager.Instance.SearchItemInCollection(info.itemSelected.Id, needUpgradeItems);
				ItemCategory baseCategory = info.itemSelected.Category & mainCategories;
				ItemCategory subCategory = info.itemSelected.Category ^ baseCategory;
				bool notifyNotification = false;
				HideMarker((ulong)"UpgradeRecipe/Button".GetHashCode(), markersAction);
				HideMarker((ulong)"BuyRecipe/Button".GetHashCode(), markersAction);

				if (markedItem != null)
				{
					// Метка была просмотрена
					SetPossessionsViewed(info.itemSelected.Id);
					newEquipPossessions.Remove(markedItem);
					// Скрываем
					HideMarker(info.itemSelected.Id, arsenalItemsMarkers);
					// The category marker is hidden only when no remaining new item shares that
					// base or sub category.
					if (!CheckItemsWithCategory(baseCategory, newEquipPossessions))
					{
						HideMarker((ulong)baseCategory.GetHashCode(), arsenalCategoriesMarkers);
					}

					if (!CheckItemsWithCategory(subCategory, newEquipPossessions))
					{
						HideMarker((ulong)subCategory.GetHashCode(), arsenalCategoriesMarkers);
					}

					notifyNotification = true;
				}

				if (cachedItem != null)
				{
					// Deleting the counter means that if the item qualifies again later, counting
					// restarts from 0.
					SetActionViewed(ref notificationsInfo.purchaseAvailable, info.itemSelected.Id);
					needPurchaseItems.RemoveAll(item => item.Id == info.itemSelected.Id);
					// The upgrade branch below hides the slot marker in its own case, so it is
					// hidden here only when no upgrade is pending.
					if (upgradableItem == null)
					{
						HideMarker(info.itemSelected.Id, markersActionForItems);
					}

					MarkerAction marker = TrySetMarkerToGameObject("BuyRecipe/Button", markersAction, markersActionBuilder);
					if (marker != null)
					{
						marker.Id = (ulong)"BuyRecipe/Button".GetHashCode();
						marker.SetObjectAlignment(TextAnchor.LowerRight, true);
						marker.SetAnchoredPosition(Vector2.zero);
					}
				}

				if (upgradableItem != null)
				{
					SetActionViewed(ref notificationsInfo.upgradeAvailable, info.itemSelected.Id);
					needUpgradeItems.RemoveAll(item => item.Id == info.itemSelected.Id);
					HideMarker(info.itemSelected.Id, markersActionForItems);
					MarkerAction marker = TrySetMarkerToGameObject("UpgradeRecipe/Button", markersAction, markersActionBuilder);
					if (marker != null)
					{
						marker.Id = (ulong)"UpgradeRecipe/Button".GetHashCode();
						marker.SetObjectAlignment(TextAnchor.MiddleCenter, true);
						marker.SetAnchoredPosition(Vector2.zero);
					}
				}

				// A category action marker stays while any purchase or upgrade candidate still
				// shares that category.
				if (cachedItem != null || upgradableItem != null)
				{
					if (!CheckItemsWithCategory(baseCategory, needPurchaseItems) && !CheckItemsWithCategory(baseCategory, needUpgradeItems))
					{
						HideMarker((ulong)baseCategory.GetHashCode(), markersActionForArsenalCategories);
					}

					if (!CheckItemsWithCategory(subCategory, needPurchaseItems) && !CheckItemsWithCategory(subCategory, needUpgradeItems))
					{
						HideMarker((ulong)subCategory.GetHashCode(), markersActionForArsenalCategories);
					}

					notifyNotification = true;
				}

				// One save covers every change made for this selection.
				if (notifyNotification == true)
				{
					savingManager.Save(notificationsInfo);
				}
			}

			// After a purchase or upgrade, candidates that are no longer affordable or valid are
			// dropped and their markers hidden. The snapshot is refreshed so the acquired item is
			// not reported as a new possession.
			if (info.itemBought == true || info.itemUpgraded == true)
			{
				HideRemovedItemsMarkersInArsenal(VerifyAvailableActions());
				oldPossessions.Copy(LobbyNet.instance.Users.possession);
			}

			// None, or the current category, leaves the item markers as they are.
			if (info.categorySelected == ItemCategory.None || info.categorySelected == lastArsenalCategory)
			{
				return;
			}

			HideMarkers(arsenalItemsMarkers);
			HideMarkers(markersActionForItems);
			for (int i = 0; i < newEquipPossessions.Count; ++i)
			{
				// Выводим метки, относящиеся к выбранной категории
				if ((newEquipPossessions[i].Category & info.categorySelected) == info.categorySelected)
				{
					MarkerNew marker = TrySetMarkerToGameObject(newEquipPossessions[i].Id.ToString(), arsenalItemsMarkers, markersNewBuilder);
					if (marker != null)
					{
						marker.SetObjectAlignment(TextAnchor.UpperLeft, true);
						marker.SetAnchoredPosition(new Vector2(35.0f, -27.0f));
						marker.Id = newEquipPossessions[i].Id;
					}
				}
			}

			// Shared across both passes, so an item that is both buyable and upgradable gets one
			// slot marker.
			List<ulong> markedItems = new List<ulong>();
			markedItems = AddActionMarkersToItems(info.categorySelected, needPurchaseItems, markedItems);
			markedItems = AddActionMarkersToItems(info.categorySelected, needUpgradeItems, markedItems);

			lastArsenalCategory = info.categorySelected;
		}

		/// <summary>
		/// Places action markers on item slots of the selected category and returns the same list,
		/// extended. An id is recorded only when a marker was actually placed, so a later pass can
		/// try again for an item whose object was missing.
		/// </summary>
		private List<ulong> AddActionMarkersToItems(ItemCategory selectedCategory, List<EquipItemInfo> items, List<ulong> markedItems)
		{
			for (int i = 0; i < items.Count; ++i)
			{
				if ((items[i].Category & selectedCategory) == selectedCategory && !markedItems.Contains(items[i].Id))
				{
					MarkerAction marker = TrySetMarkerToGameObject(items[i].Id.ToString(), markersActionForItems, markersActionBuilder);
					if (marker != null)
					{
						markedItems.Add(items[i].Id);
						marker.Id = items[i].Id;
						marker.SetObjectAlignment(TextAnchor.LowerRight, true);
						marker.SetAnchoredPosition(Vector2.zero);
					}
				}
			}

			return markedItems;
		}

		/// <summary>
		/// True when any item's base or sub category equals the given category exactly; containing
		/// it is not enough. An empty pool gives false.
		/// </summary>
		private bool CheckItemsWithCategory<T>(ItemCategory category, IEnumerable<T> itemsPool) where T : EquipItemInfo
		{
			foreach (T item in itemsPool)
			{
				ItemCategory itemBaseCategory = item.Category & mainCategories;
				ItemCategory itemSubCategory = item.Category ^ itemBaseCategory;
				if (itemBaseCategory == category || itemSubCategory == category)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Removes every counter entry matching any of the ids. The rebuilt array is written back
		/// through ref, which replaces the caller's field. Ids with no entry are ignored.
		/// </summary>
		private void SetActionViewed(ref NotificationsInfo.DurabilityInfo[] source, params ulong[] ids)
		{
			List<NotificationsInfo.DurabilityInfo> workspace = new List<NotificationsInfo.DurabilityInfo>(source);
			foreach (ulong id in ids)
			{
				workspace.RemoveAll(item => item.id == id);
			}

			source = workspace.ToArray();
		}

		/// <summary>
		/// List.Remove drops only the first occurrence, so each id removes at most one copy from
		/// the new possessions.
		/// </summary>
		private void SetPossessionsViewed(params ulong[] id)
		{
			List<ulong> tempList = new List<ulong>(notificationsInfo.newPossessions.Length);
			tempList.AddRange(notificationsInfo.newPossessions);
			for (int i = 0; i < id.Length; ++i)
			{
				tempList.Remove(id[i]);
			}

			notificationsInfo.newPossessions = tempList.ToArray();
		}

		/// <summary>
		/// Recomputes new possessions only when an award actually delivered items.
		/// </summary>
		private void ProcessReceivedAwardInfo(ReceivedAwardInfo info)
		{
			if (info.receivedItems == null || info.receivedItems.Length == 0)
			{
				return;
			}

			UpdateNewPossessions();
		}
		#endregion


		#region Common
		/// <summary>
		/// Hides every marker but keeps it in the pool, so TakeHidden can reuse it later.
		/// </summary>
		private void HideMarkers<T>(List<T> target) where T : PopupObject
		{
			for (int i = 0; i < target.Count; ++i)
			{
				target[i].Hide();
			}
		}

		/// <summary>
		/// Returns the first hidden marker, or default when every pooled marker is visible. The
		/// caller then builds a new one.
		/// </summary>
		private T TakeHidden<T>(List<T> pool) where T : IPopupObject, IMarker
		{
			for (int i = 0; i < pool.Count; ++i)
			{
				T item = pool[i];
				if (item.IsVisible == false)
				{
					return pool[i];
				}
			}

			return default(T);
		}

		/// <summary>
		/// Finds the target object by name or path and logs and returns null when it is missing.
		/// Otherwise it reuses a hidden marker or builds and pools a new one, reparents it, applies
		/// default alignment and position, and shows it. Callers then override the alignment and
		/// position and set Id.
		/// </summary>
		private T TrySetMarkerToGameObject<T>(string gameObjectName, List<T> markersPool, IMarkerBuilder<T> markerBuilder) where T : PopupObject, IMarker
		{
			GameObject targetButton = GameObject.Find(gameObjectName);
			if (targetButton == null)
			{
				Debug.Log("Can not find item " + gameObjectName + ". Return null");
				return default(T);
			}

			T marker = TakeHidden(markersPool);
			if (marker == null)
			{
				markersPool.Add(markerBuilder.BuildMarker());
				marker = markersPool[markersPool.Count - 1];
			}

			marker.SetParent(targetButton.transform);
			marker.SetObjectAlignment(TextAnchor.MiddleRight, true);
			marker.SetAnchoredPosition(Vector2.zero);
			marker.Show();
			return marker;
		}

		/// <summary>
		/// Rebuilds the three new-possession lists from scratch: it updates the stored ids, splits
		/// them by kind, sorts them, removes ids the player no longer owns and saves.
		/// </summary>
		private void UpdateNewPossessions()
		{
			newEquipPossessions.Clear();
			newQuestPossessions.Clear();
			newPremiumPossessions.Clear();
			DeterminateNewPossessions();
			distributor.Init(notificationsInfo.newPossessions);
			newEquipPossessions.AddRange(distributor.TakeEquipItems());
			newQuestPossessions.AddRange(distributor.TakeQuestItems());
			newPremiumPossessions.AddRange(distributor.TakePremiumItems());
			newEquipPossessions.Sort((item1, item2) => item1.Id.CompareTo(item2.Id));
			newQuestPossessions.Sort();
			newPremiumPossessions.Sort();

			// Может возникнуть ситуация, что запись в хранилище остается, но предмет уже был удален из списка
			ulong[] invalidItems = VerifyNewItems();
			if (invalidItems != null)
			{
				List<ulong> tempList = new List<ulong>(notificationsInfo.newPossessions);
				foreach (ulong itemId in invalidItems)
				{
					tempList.Remove(itemId);
				}

				notificationsInfo.newPossessions = tempList.ToArray();
			}

			savingManager.Save(notificationsInfo);
		}

		/// <summary>
		/// Hides only the first marker with the id and reports whether one was found.
		/// </summary>
		private bool HideMarker<T>(ulong id, List<T> markers) where T : IMarker
		{
			for (int i = 0; i < markers.Count; ++i)
			{
				if (markers[i].Id == id)
				{
					markers[i].Hide();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Drops candidates that are no longer valid. An owned upgrade candidate stays only while
		/// it is below max level and its next recipe is affordable. Candidates that are not owned
		/// are left alone. A purchase candidate goes when it is unaffordable or already bought. It
		/// returns the dropped ids, where one item can appear twice, and also clears the premium
		/// counters while premium time runs.
		/// </summary>
		private ulong[] VerifyAvailableActions()
		{
			int playerCoins = MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency;
			ArsenalPanelModel arsenalPanelModel = MainMenuApplication.Instance.Model.ArsenalPanelModel;
			List<NotificationsInfo.DurabilityInfo> equipPurchaseList = new List<NotificationsInfo.DurabilityInfo>(notificationsInfo.purchaseAvailable);
			List<NotificationsInfo.DurabilityInfo> equipUpgradeList = new List<NotificationsInfo.DurabilityInfo>(notificationsInfo.upgradeAvailable);

			EquipItemPossession[] userItems = LobbyNet.instance.CurrentProfile.EquipItemPossessions.ToArray();
			List<ulong> actionsIds = new List<ulong>();
			List<EquipItemInfo> affectedItemsInfo = new List<EquipItemInfo>();
			for (int i = 0; i < needUpgradeItems.Count; ++i)
			{
				EquipItemPossession userItem = ItemsManager.Instance.SearchItemInCollection(needUpgradeItems[i].Id, userItems);
				if (userItem != null)
				{
					if (userItem.IsMaxLevel == false)
					{
						// UpgradeRecipes[Level + 1] is the recipe for the next level. For example,
						// with 100 coins, a next-level cost of 150 drops the item.
						if (userItem.UpgradeRecipes[userItem.Level + 1].SoftCurrency <= playerCoins)
						{
							continue;
						}
					}

					equipUpgradeList.RemoveAll(item => item.id == userItem.Id);
					actionsIds.Add(userItem.Id);
					affectedItemsInfo.Add(needUpgradeItems[i]);
					// The i-- keeps the loop on the element that moved into the removed index.
					needUpgradeItems.RemoveAt(i--);
				}
			}

			for (int i = 0; i < needPurchaseItems.Count; ++i)
			{
				EquipItemInfo itemInfo = needPurchaseItems[i];
				if (itemInfo.CraftRecipe.SoftCurrency > playerCoins || arsenalPanelModel.GetIsItemBought(itemInfo))
				{
					equipPurchaseList.RemoveAll(item => item.id == needPurchaseItems[i].Id);
					actionsIds.Add(needPurchaseItems[i].Id);
					if (!affectedItemsInfo.Contains(needPurchaseItems[i]))
					{
						affectedItemsInfo.Add(needPurchaseItems[i]);
					}

					needPurchaseItems.RemoveAt(i--);
				}
			}

			// After the removals, a category's action marker is hidden only when no upgrade or
			// purchase candidate shares it.
			foreach (EquipItemInfo itemInfo in affectedItemsInfo)
			{
				ItemCategory baseCategory = itemInfo.Category & mainCategories;
				ItemCategory subCategory = itemInfo.Category ^ baseCategory;

				if (CheckItemsWithCategory(baseCategory, needUpgradeItems) == false && CheckItemsWithCategory(baseCategory, needPurchaseItems) == false)
				{
					HideMarker((ulong)baseCategory.GetHashCode(), markersActionForArsenalCategories);
				}

				if (CheckItemsWithCategory(subCategory, needUpgradeItems) == false && CheckItemsWithCategory(subCategory, needPurchaseItems) == false)
				{
					HideMarker((ulong)subCategory.GetHashCode(), markersActionForArsenalCategories);
				}
			}

			// Active premium makes premium action markers pointless, so the counters are cleared
			// and saved.
			if (MainMenuApplication.Instance.Model.PremiumPanelModel.GetPremiumTimeLeft() > TimeSpan.Zero)
			{
				if (notificationsInfo.premiumAvailable.Length != 0)
				{
					notificationsInfo.premiumAvailable = new NotificationsInfo.DurabilityInfo[0];
					savingManager.Save(notificationsInfo);
				}
			}

			return actionsIds.ToArray();
		}
		/// <summary>
		/// Removes new-possession ids the player no longer owns and returns them. Equipment is
		/// checked against the current profile. Quest and premium ids count as missing when the
		/// possession table's First lookup returns 0.
		/// </summary>
		private ulong[] VerifyNewItems()
		{
			EquipItemPossession[] userEquip = LobbyNet.instance.CurrentProfile.EquipItemPossessions.ToArray();
			List<ulong> invalidItems = new List<ulong>();
			for (int i = 0; i < newEquipPossessions.Count; ++i)
			{
				EquipItemPossession userEquipPossession = ItemsManager.Instance.SearchItemInCollection(newEquipPossessions[i].Id, userEquip);
				if (userEquipPossession == null)
				{
					invalidItems.Add(newEquipPossessions[i].Id);
					newEquipPossessions.RemoveAt(i--);
				}
			}

			for (int i = 0; i < newQuestPossessions.Count; ++i)
			{
				if (LobbyNet.instance.Users.possession.First(possession => possession.item == newQuestPossessions[i]) == 0)
				{
					invalidItems.Add(newQuestPossessions[i]);
					newQuestPossessions.RemoveAt(i--);
				}
			}

			for (int i = 0; i < newPremiumPossessions.Count; ++i)
			{
				if (LobbyNet.instance.Users.possession.First(possession => possession.item == newPremiumPossessions[i]) == 0)
				{
					invalidItems.Add(newPremiumPossessions[i]);
					newPremiumPossessions.RemoveAt(i--);
				}
			}


			return invalidItems.ToArray();
		}

		/// <summary>
		/// For each dropped id, hides its slot marker and any category marker that no longer has a
		/// purchase or upgrade candidate.
		/// </summary>
		private void HideRemovedItemsMarkersInArsenal(ulong[] items)
		{
			foreach (ulong itemId in items)
			{
				HideMarker(itemId, markersActionForItems);
				// Looks the id up in the full catalogue, because the item has already been removed
				// from the candidate lists.
				EquipItemInfo itemInfo = ItemsManager.Instance.SearchItemInCollection(itemId, ItemsManager.Instance.EquipItems);
				ItemCategory baseCategory = itemInfo.Category & mainCategories;
				ItemCategory subCategory = itemInfo.Category ^ baseCategory;

				if (CheckItemsWithCategory(baseCategory, needPurchaseItems) == false && CheckItemsWithCategory(baseCategory, needUpgradeItems) == false)
				{
					HideMarker((ulong)baseCategory.GetHashCode(), markersActionForArsenalCategories);
				}

				if (CheckItemsWithCategory(subCategory, needPurchaseItems) == false && CheckItemsWithCategory(subCategory, needUpgradeItems) == false)
				{
					HideMarker((ulong)subCategory.GetHashCode(), markersActionForArsenalCategories);
				}
			}
		}

		/// <summary>
		/// Runs once per construction and is what counts sessions. It raises the counters of every
		/// id that qualifies now; ids that do not qualify keep their old counters.
		/// </summary>
		private void AnalizeAvailableActions()
		{
			int playerCoins = MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency;
			ArsenalPanelModel arsenalPanelModel = MainMenuApplication.Instance.Model.ArsenalPanelModel;
			List<EquipItemInfo> commonEquip = ItemsManager.Instance.EquipItems;

			List<ulong> upgradeActionIds = new List<ulong>();
			List<ulong> purchaseActionIds = new List<ulong>();

			for (int i = 0; i < commonEquip.Count; ++i)
			{
				// Locked items never get a counter.
				if (arsenalPanelModel.GetIsItemUnlocked(commonEquip[i]) == false)
				{
					continue;
				}

				EquipItemPossession userItem = arsenalPanelModel.TryGetPossession(commonEquip[i]);
				// Если предмета не существует - значит маркер на покупку возможен
				if (userItem == null)
				{
					// Проверяем, не легендарный ли это предмет
					if ((commonEquip[i].Category & ItemCategory.Legendary) == ItemCategory.Legendary)
					{
						continue;
					}

					// Проверяем, не бесплатный ли это предмет
					if (commonEquip[i].CraftRecipe.SoftCurrency == 0)
					{
						continue;
					}

					// Purchase needs strictly more coins than the cost, while upgrade allows
					// equal. With 100 coins, a 100-coin item is not a purchase candidate, but a
					// 100-coin upgrade is.
					if (commonEquip[i].CraftRecipe.SoftCurrency < playerCoins)
					{
						purchaseActionIds.Add(commonEquip[i].Id);
					}

					continue;
				}

				if (userItem.IsMaxLevel == false)
				{
					// Количество денег позволяет улучшиться, значит улучшеную можно
					if (userItem.UpgradeRecipes[userItem.Level + 1].SoftCurrency <= playerCoins)
					{
						upgradeActionIds.Add(commonEquip[i].Id);
					}
				}
			}

			AddItemIntoDurabilityInfo(ref notificationsInfo.upgradeAvailable, upgradeActionIds.ToArray());
			AddItemIntoDurabilityInfo(ref notificationsInfo.purchaseAvailable, purchaseActionIds.ToArray());

			// Премиум
			if (MainMenuApplication.Instance.Model.PremiumPanelModel.GetPremiumTimeLeft() <= TimeSpan.Zero)
			{
				List<ulong> premiumsIds = new List<ulong>();
				ulong[] bankItems = distributor.GetPremiumBankItemsIds();
				for (int i = 0; i < bankItems.Length; ++i)
				{
					Possession premiumPossession = new Possession();
					if (LobbyNet.instance.Users.possession.TryCopyFirst(p => p.item == bankItems[i] && p.amount != 0, ref premiumPossession))
					{
						premiumsIds.Add(bankItems[i]);
					}
				}

				AddItemIntoDurabilityInfo(ref notificationsInfo.premiumAvailable, premiumsIds.ToArray());
			}

			AccountAchievementQuest[] accountQuests = LobbyNet.instance.Users.accountAchievementQuest.data;
			List<ulong> completedQuestIds = new List<ulong>();
			// A taken quest is complete when the granted amount minus the start count reaches the
			// required count. For example, a count of 10 with a start of 5 needs an amount of 15
			// or more.
			for (int i = 0; i < LobbyNet.instance.Users.accountAchievementQuest.Count; ++i)
			{
				AchievementQuest requirement = new AchievementQuest();
				if (LobbyNet.instance.Items.achievementQuest.TryGetCopy(accountQuests[i].quest, ref requirement))
				{
					GrantedAchievement achievement = new GrantedAchievement();
					if (LobbyNet.instance.Users.grantedAchievement.TryCopyFirst(data => data.achievement == requirement.achievement, ref achievement))
					{
						if (requirement.count <= achievement.amount - accountQuests[i].startCount)
						{
							completedQuestIds.Add(accountQuests[i].quest);
						}
					}
				}
			}

			AddItemIntoDurabilityInfo(ref notificationsInfo.completedQuests, completedQuestIds.ToArray());

			// With fewer than three quests taken, one owned quest that has not been taken is
			// enough to raise the empty slot counter once per session. The return ends the scan.
			if (LobbyNet.instance.Users.accountAchievementQuest.Count < 3)
			{
				for (int i = 0; i < LobbyNet.instance.Items.achievementQuest.Count; ++i)
				{
					// Если есть приобретенный квест, но он не взят в работу - значит можно куда-то нажать и попросить
					if (LobbyNet.instance.Users.possession.First(pos => pos.item == LobbyNet.instance.Items.achievementQuest.ids[i] && pos.amount != 0) != 0 &&
					    LobbyNet.instance.Users.accountAchievementQuest.First(item => item.quest == LobbyNet.instance.Items.achievementQuest.ids[i]) == 0)
					{
						// The new value has a default id, and only its durability carries over.
						notificationsInfo.emptyQuestSlot = new NotificationsInfo.DurabilityInfo
							{
								durability = notificationsInfo.emptyQuestSlot.durability + 1
							};
						return;
					}
				}
			}
		}

		/// <summary>
		/// Raises the counter of ids already present and adds unknown ids at 0. For example, an
		/// entry [7:2] with ids 7 and 9 becomes [7:3, 9:0]. An id repeated in the input is
		/// incremented again for each repeat.
		/// </summary>
		private void AddItemIntoDurabilityInfo(ref NotificationsInfo.DurabilityInfo[] info, params ulong[] itemsIds)
		{
			List<NotificationsInfo.DurabilityInfo> infoList = new List<NotificationsInfo.DurabilityInfo>(info);
			int index;
			for (int i = 0; i < itemsIds.Length; ++i)
			{
				if ((index = infoList.FindIndex(entry => entry.id == itemsIds[i])) >= 0)
				{
					infoList[index] = new NotificationsInfo.DurabilityInfo
					{
						id = itemsIds[i],
						durability = infoList[index].durability + 1
					};
				}
				else
				{
					infoList.Add(new NotificationsInfo.DurabilityInfo
					{
						id = itemsIds[i],
						durability = 0
					});
				}
			}

			info = infoList.ToArray();
		}

		/// <summary>
		/// Turns the counters that reached the limit into item infos by looking them up in the full
		/// equipment catalogue. Ids missing from the catalogue are skipped.
		/// </summary>
		private EquipItemInfo[] FindItemsRequiredActionMarkers(NotificationsInfo.DurabilityInfo[] allItems, int durabilityLimit)
		{
			// The check is ≥, so with a limit of 3 a counter qualifies at 3, its fourth counted
			// session.
			List<EquipItemInfo> resultCollect = new List<EquipItemInfo>();
			foreach (NotificationsInfo.DurabilityInfo itemInfo in allItems)
			{
				if (itemInfo.durability >= durabilityLimit)
				{
					EquipItemInfo item = ItemsManager.Instance.SearchItemInCollection(itemInfo.id, ItemsManager.Instance.EquipItems);
					if (item != null)
					{
						resultCollect.Add(item);
					}
				}
			}

			return resultCollect.ToArray();
		}

		/// <summary>
		/// Places action markers on the base and sub tabs of every item, using paths "Base/Base"
		/// and "Base/Sub", and skips categories already in the list. It returns the same list,
		/// extended. Category hash codes serve as marker ids.
		/// </summary>
		private List<ItemCategory> AddActionMarkersToArsenalCategories(List<EquipItemInfo> items, List<ItemCategory> markedCategories)
		{
			for (int i = 0; i < items.Count; ++i)
			{
				ItemCategory baseCategory = items[i].Category & mainCategories;
				ItemCategory subCategory = items[i].Category ^ baseCategory;

				// A category is recorded before placement, so a tab whose object is missing is not
				// tried again in this pass.
				if (!markedCategories.Contains(baseCategory))
				{
					markedCategories.Add(baseCategory);
					MarkerAction marker = TrySetMarkerToGameObject(string.Format("{0}/{1}", baseCategory.ToString(), baseCategory.ToString()), markersActionForArsenalCategories, markersActionBuilder);
					if (marker != null)
					{
						marker.SetObjectAlignment(TextAnchor.LowerRight, true);
						marker.SetAnchoredPosition(Vector2.zero);
						marker.Id = (ulong)baseCategory.GetHashCode();
					}
				}

				if (!markedCategories.Contains(subCategory))
				{
					markedCategories.Add(subCategory);
					MarkerAction marker = TrySetMarkerToGameObject(string.Format("{0}/{1}", baseCategory.ToString(), subCategory.ToString()), markersActionForArsenalCategories, markersActionBuilder);
					marker.SetObjectAlignment(TextAnchor.LowerRight, true);
					marker.SetAnchoredPosition(Vector2.zero);
					marker.Id = (ulong)subCategory.GetHashCode();
				}
			}

			return markedCategories;
		}
		#endregion
	}
}
