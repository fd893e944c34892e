/*
 * Shows a main-menu panel that previews the player's equipped item in each of five slots, and
 * hides or shows itself as other menu panels open and close. The prefab is instantiated on the
 * first Show; BindGameObjects then builds one EquipmentSlotView per slot, and LoadCurrentItems
 * fills them from the current loadout. Incoming mediator notifications drive Show and Hide through
 * a counter of blocking panels. Outgoing messages reuse the single info object: ClearExchangeInfo
 * resets its preview fields, the one field for the event is set, and the object is sent back
 * through the mediator.
 */
using System.Collections.Generic;
using Common;
using GameClient.Network;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GameClient.UI.MainMenu.Views
{
	public sealed class EquipmentPreviewView : HierarchicalObject, IColleague <MainMenuInfo>
	{
		#region IMediator
		/// <summary>
		/// May be null; every send path checks it, and SendActivityChanged logs a warning and sends
		/// nothing in that case.
		/// </summary>
		private IMediator <MainMenuInfo> mediator;
		#endregion

		/// <summary>
		/// Wraps the widgets of one slot; every widget is optional, and each setter that writes to
		/// one checks it for null first, so a slot prefab may omit any of them.
		/// </summary>
		private sealed class EquipmentSlotView
		{
			private System.Action mainButtonCallback;
			private System.Action additionalButtonCallback;

			/// <summary>
			/// Only the slot itself reads the label properties, since their getters are private;
			/// outside code can only assign them.
			/// </summary>
			public Text NameLabel
			{
				private get;
				set;
			}

			public Text AmountLabel
			{
				private get;
				set;
			}

			public Text LevelLabel
			{
				private get;
				set;
			}

			public ShortRepairInfoView RepairInfo
			{
				get;
				set;
			}

			public DownloadableIcon IconLoader
			{
				get;
				set;
			}

			public EquipItemPossession currentItem
			{
				get;
				private set;
			}

			public IObjectConcealer AdditionalButtonConcealer
			{
				get;
				private set;
			}

			public Button MainButton
			{
				set
				{
					if (value == null)
					{
						return;
					}

					// The listener is attached once, when the button is assigned, and reads the
					// callback field at click time, so later SetMainButtonCallback calls change
					// what a click does without stacking listeners.
					value.onClick.AddListener(() =>
						{
							if (mainButtonCallback == null)
							{
								return;
							}

							mainButtonCallback();
						});
				}
			}

			public Button AdditionalButton
			{
				set
				{
					if (value == null)
					{
						return;
					}

					// The concealer is created only when an additional button is assigned, so
					// AdditionalButtonConcealer stays null for slots without one.
					AdditionalButtonConcealer = new SimpleObjectConcealer(value.gameObject);
					value.onClick.AddListener(() =>
						{
							if (additionalButtonCallback == null)
							{
								return;
							}

							additionalButtonCallback();
						});
				}
			}

			/// <summary>
			/// A null item only clears currentItem; the widgets keep whatever they showed before.
			/// </summary>
			public void Init(EquipItemPossession itemPossession)
			{
				currentItem = itemPossession;

				if (currentItem == null)
				{
					return;
				}

				DownloadIcon();
				SetName();
				SetRepairInfo();
				SetAmountLabel();
			}

			public void SetLevel(int level)
			{
				if (LevelLabel == null)
				{
					return;
				}

				LevelLabel.text = level.ToRomanString();
			}

			public void SetMainButtonCallback(System.Action callback)
			{
				mainButtonCallback = callback;
			}

			public void SetAdditionalButtonCallback(System.Action callback)
			{
				additionalButtonCallback = callback;
			}

			private void DownloadIcon()
			{
				if (IconLoader == null)
				{
					return;
				}

				IconLoader.DownloadIcon(currentItem);
			}

			private void SetName()
			{
				if (NameLabel == null)
				{
					return;
				}

				if (currentItem.Amount == 0)
				{
					NameLabel.text = string.Empty;
				}

				NameLabel.text = LocalizationManager.instance.GetLocalizedValue(currentItem.Name);
			}

			private void SetRepairInfo()
			{
				if (RepairInfo == null)
				{
					return;
				}

				RepairInfo.Show(currentItem);
			}

			private void SetAmountLabel()
			{
				if (AmountLabel == null)
				{
					return;
				}

				// For example, an Amount of 3 shows "x3".
				AmountLabel.text = "x" + currentItem.Amount;
			}
		}


		private Transform prefab;

		/// <summary>
		/// Rebuilt by BindGameObjects for every new instance; UpdateSlotPreview throws for any slot
		/// not present here.
		/// </summary>
		private Dictionary<EquipmentSlot, EquipmentSlotView> views = new Dictionary<EquipmentSlot, EquipmentSlotView>();

		private Button arsenalButton;
		private MainMenuInfo info;
		private IObjectConcealer mainConcealer;

		public EquipmentPreviewView(IMediator <MainMenuInfo> mediator)
		{
			// Only loads the prefab asset; nothing is instantiated until the first Show.
			prefab = UnityEngine.Resources.Load <Transform>("Prefabs/UI/MainMenu/EquipmentPreview");
			this.mediator = mediator;

			if (prefab == null)
			{
				Debug.LogError("EquipmentPreview prefab is missing!");
			}
		}

		#region Porperties
		/// <summary>
		/// True as soon as an instance exists, even while its concealer keeps it hidden.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				return transform != null;
			}
		}

		/// <summary>
		/// Counts the other panels reported as active; the preview stays hidden while it is above
		/// zero.
		/// </summary>
		private int blockingObjectsAmount;
		#endregion

		#region Public members

		#region Methods
		/// <summary>
		/// The first call instantiates and binds the prefab (binding leaves it hidden) and loads
		/// the items, so the visibility check below then passes, and Active is reported. Calls made
		/// while already visible send nothing.
		/// </summary>
		public void Show()
		{
			if (transform == null)
			{
				transform = Transform.Instantiate(prefab);
				transform.name = prefab.name;
				SetParent(MainMenuApplication.Instance.transform);
				BindGameObjects();
				LoadCurrentItems();
			}

			if (mainConcealer.IsVisible)
			{
				return;
			}

			mainConcealer.Show();

			SendActivityChanged(ActivityState.Active);
		}

		public void Hide()
		{
			// Skipped before the first Show or when already hidden, so NotActive is reported once
			// per visible period.
			if (transform == null || !mainConcealer.IsVisible)
			{
				return;
			}

			mainConcealer.Hide();
			SendActivityChanged(ActivityState.NotActive);
		}
		#endregion

		#region IColleague implementation
		/// <summary>
		/// Each panel's activity change adjusts the blocking counter in turn. The tutorial is
		/// handled separately, and a click on the to-battle button hides the preview regardless of
		/// the counter.
		/// </summary>
		public void Notify(MainMenuInfo info)
		{
			ProcessActivityInfo(info.bankInfo.activityInfo);
			ProcessActivityInfo(info.matchResultsInfo.activityInfo);
			ProcessActivityInfo(info.arsenalInfo.activityInfo);
			ProcessActivityInfo(info.activityInfo);
			ProcessActivityInfo(info.questsInfo.activityInfo);

			ProcessTutorialInfo(info.tutorialInfo);

			if (info.toBattleButtonClicked)
			{
				Hide();
			}
		}
		#endregion
		#endregion

		#region Private members
		/// <summary>
		/// The tutorial does not touch the blocking counter: when it ends, the preview reappears
		/// only if no other panel is still counted; while it runs, the preview is hidden.
		/// </summary>
		private void ProcessTutorialInfo(TutorialInfo info)
		{
			if (!info.activityInfo.stateChanged)
			{
				return;
			}

			if (info.activityInfo.state == ActivityState.NotActive)
			{
				if (blockingObjectsAmount == 0)
				{
					Show();
				}
			}
			else
			{
				Hide();
			}
		}

		private void SendActivityChanged(ActivityState state)
		{
			if (mediator == null)
			{
				Debug.LogWarning("Mediator == null, info can not be sended");
				return;
			}

			// Clears the other outgoing fields first, so the message carries only this state
			// change.
			ClearExchangeInfo();
			info.equipmentPreviewInfo.activityInfo.stateChanged = true;
			info.equipmentPreviewInfo.activityInfo.state = state;
			mediator.Send(info, this);
		}

		/// <summary>
		/// Example: the bank opens (hide, count 1), the arsenal opens (count 2), the bank closes
		/// (count 1, still hidden), the arsenal closes (count 0, Show). A NotActive report at count
		/// 0 gives -1, which also shows the preview and resets the count to 0.
		/// </summary>
		private void ProcessActivityInfo(ActivityInfo info)
		{
			if (!info.stateChanged)
			{
				return;
			}

			if (info.state == ActivityState.Active)
			{
				Hide();
				++blockingObjectsAmount;
			}
			else if (--blockingObjectsAmount <= 0)
			{
				Show();
				blockingObjectsAmount = 0;
			}
		}

		public void RefreshUserInfo(EquipItemPossession possession)
		{
			if (transform == null)
			{
				return;
			}

			UpdateSlotPreview(possession);
		}

		public void RefreshUserInfo()
		{
			if (transform == null)
			{
				return;
			}

			LoadCurrentItems();
		}

		/// <summary>Shows the level of the weapon in the weapon slot, e.g. after an upgrade.</summary>
		public void SetWeaponLevel(int level)
		{
			if (transform == null)
			{
				return;
			}

			views[EquipmentSlot.Weapon].SetLevel(level);
		}

		/// <summary>Clears the icon of a slot whose item was taken off.</summary>
		public void HideIcon(EquipmentSlot slot)
		{
			if (transform == null || !views.ContainsKey(slot) || views[slot].IconLoader == null)
			{
				return;
			}

			views[slot].IconLoader.HideIcon();
		}

		private void BindGameObjects()
		{
			arsenalButton = transform.FindChildComponent <Button>("ArmoryButton");
			// A click sends only the arsenal flag, after the other outgoing fields are cleared.
			arsenalButton.onClick.AddListener(() =>
				{
					ClearExchangeInfo();
					info.equipmentPreviewInfo.arsenalButtonClicked = true;

					if (mediator != null)
					{
						mediator.Send(info, this);
					}
				});

			var concealer = new AlphaRotateConcealer(transform.gameObject);
			concealer.SpawnDirection = MovementDirection.Left;
			concealer.SetUpdater(MainMenuApplication.Instance);
			// When the hide animation finishes, the view destroys itself.
			concealer.OnHiddenDown.AddListener(() =>
				{
					this.Destroy();
				});
			mainConcealer = concealer;

			// Starts hidden, so the visibility check in Show passes and runs the show animation.
			mainConcealer.Hide();

			// Cleared first because Add throws on keys that are already present, which would
			// happen when a new instance is bound.
			views.Clear();
			views.Add(EquipmentSlot.Weapon, BindSlotView(transform.Find("Equipment/Weapon")));
			views.Add(EquipmentSlot.Head,   BindSlotView(transform.Find("Equipment/Head")));
			views.Add(EquipmentSlot.Body,   BindSlotView(transform.Find("Equipment/Body")));
			views.Add(EquipmentSlot.Legs,   BindSlotView(transform.Find("Equipment/Legs")));
			views.Add(EquipmentSlot.Boost, BindSlotView(transform.Find("Equipment/Consumables")));
		}

		/// <summary>
		/// Only the button-less children are required by this method; the additional button, the
		/// repair info and the amount label are bound only when their child objects exist.
		/// </summary>
		private EquipmentSlotView BindSlotView(Transform rootTransform)
		{
			EquipmentSlotView view = new EquipmentSlotView();
			view.IconLoader = rootTransform.FindChildComponent <DownloadableIcon>("IconFillZone/Icon");
			view.NameLabel = rootTransform.FindChildComponent <Text>("NameText");
			view.LevelLabel = rootTransform.FindChildComponent <Text>("LevelText");
			view.MainButton = rootTransform.GetComponent <Button>();
			Transform buttonTransform = rootTransform.Find("Button");
			if (buttonTransform != null)
			{
				view.AdditionalButton = buttonTransform.GetComponent <Button>();
			}
			Transform repairInfoTransform = rootTransform.Find("RepairInfo");
			if (repairInfoTransform != null)
			{
				view.RepairInfo = new ShortRepairInfoView(repairInfoTransform);
				// Keeps the repair info visible for undamaged items too.
				view.RepairInfo.hideIfFullHealth = false;
			}
			Transform amountLabelTransform = rootTransform.Find("IconFillZone/Icon/Amount");
			if (amountLabelTransform != null)
			{
				view.AmountLabel = amountLabelTransform.GetComponent <Text>();
			}

			return view;
		}

		private void LoadCurrentItems()
		{
			// Slots are filled in a fixed order; a missing slot is skipped and the remaining ones
			// are still filled.
			var loadoutInfo = LobbyNet.instance.CurrentProfile.CurrentLoadout;
			var items = MainMenuApplication.Instance.Model.ArsenalPanelModel.LeaseItemsListModel;

			EquipmentSlot[] slots = { EquipmentSlot.Weapon, EquipmentSlot.Head, EquipmentSlot.Body, EquipmentSlot.Legs, EquipmentSlot.Boost };
			// A slot missing from the loadout makes the dictionary indexer throw
			// KeyNotFoundException; it is caught per slot, so the later slots still load.
			foreach (EquipmentSlot currentItemSlot in slots)
			{
				try
				{
					UpdateSlotPreview(loadoutInfo.Content[currentItemSlot]);
				}
				catch (System.Collections.Generic.KeyNotFoundException)
				{
					// An empty boost slot is expected, so it is not logged.
					if (currentItemSlot != EquipmentSlot.Boost)
					{
						ClientMonitor.logger.Warning(Common.Debug.LogTag.Client, "User does't have equipped item in slot: " + currentItemSlot, 0);
					}
				}
			}
		}

		/// <summary>
		/// Can be called again for the same slot to replace its item; every call rebinds the main
		/// button callback to the new item.
		/// </summary>
		public void UpdateSlotPreview(EquipItemPossession item)
		{
			if (!views.ContainsKey(item.Slot))
			{
				throw new System.NotImplementedException(string.Format("Icon downloading for slot {0} doesn't implemented", item.Slot));
			}

			views[item.Slot].Init(item);
			views[item.Slot].SetMainButtonCallback(() =>
				{
					ClearExchangeInfo();
					// The callback captures this item, so a click reports the item shown at bind
					// time.
					info.equipmentPreviewInfo.itemSelected = item;

					if (mediator != null)
					{
						mediator.Send(info, this);
					}
				});

			// Only the weapon and boost slots set up the additional button; the other slots leave
			// it unchanged.
			switch (item.Slot)
			{
			case EquipmentSlot.Weapon:
				// A weapon at 100 health hides the additional button; at 99 or less, the button
				// offers a repair of that item.
				if (item.Health == 100)
				{
					views[item.Slot].AdditionalButtonConcealer.Hide();
				}
				else
				{
					views[item.Slot].SetAdditionalButtonCallback(() =>
						{
							MainMenuApplication.Instance.CommonFunctions.OfferToRepairItem(item);
						});
				}
				break;
			case EquipmentSlot.Boost:
				views[item.Slot].SetAdditionalButtonCallback(() =>
					{
						MainMenuApplication.Instance.CommonFunctions.OfferToBuyItem(item);
					});
				break;
			}
		}

		/// <summary>
		/// Resets all three outgoing fields of the preview info, so fields from an earlier message
		/// are not sent again.
		/// </summary>
		private void ClearExchangeInfo()
		{
			info.equipmentPreviewInfo.activityInfo.stateChanged = false;
			info.equipmentPreviewInfo.itemSelected = null;
			info.equipmentPreviewInfo.arsenalButtonClicked = false;
		}
		#endregion
	}
}
