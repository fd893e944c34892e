/*
 * Fills the arsenal's detail panel for one selected item: its name, stats, 3D model or icon, buy,
 * craft or upgrade recipe, repair, lock, lease and captured info, description, legendary
 * decoration and weapon mod slot buttons. The constructor binds every child view under the root
 * transform once. SelectItem then drives all of them from the item, the player's possession and
 * the player's profile, and caches the item and level so RefreshStats can redraw the stats alone.
 * Child views that report back get this object as their mediator, and Send forwards their messages
 * to the outer mediator set through SetMediator. Mod slot buttons open the mod menu through the
 * owning ArsenalNew, while attaching, detaching and mod name lookups go to a ModLoader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Debug;
using GameClient.Inventory.Weapons;
using GameClient.Network;
using GameClient.Resources;
using static GameClient.Utility;
using Transform = UnityEngine.Transform;
using UnityObject = UnityEngine.Object;
using ResourceUtility = GameClient.Resources.ResourceUtility;
using TextAsset = UnityEngine.TextAsset;
using UnityResources = UnityEngine.Resources;
using Sprite = UnityEngine.Sprite;
using GameObject = UnityEngine.GameObject;
using CanvasGroup = UnityEngine.CanvasGroup;
using RectTransform = UnityEngine.RectTransform;
using HorizontalLayoutGroup = UnityEngine.UI.HorizontalLayoutGroup;
using Graphic = UnityEngine.UI.Graphic;
using Image = UnityEngine.UI.Image;
using RawImage = UnityEngine.UI.RawImage;
using Text = UnityEngine.UI.Text;
using Vector3 = UnityEngine.Vector3;
using Button = UnityEngine.UI.Button;
using Events = UnityEngine.Events;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class DetailedItemView : IArsenalItemObjectObserver, IColleague<ArsenalInfo>, IMediator<ArsenalInfo>
	{
		public WeaponStatsView WeaponStatsView { get; private set; }
		public GameObject ItemModel { get { return itemModelViewer.RenderingModel; } }
		public EquipItemInfo CurrentItem { get; private set; }
		/// <summary>
		/// Id of the item most recently passed to SelectItem, set together with lastItem.
		/// </summary>
		public ulong LastItemId { get; private set; }

		private readonly ArsenalNew arsenalNew;
		private readonly Transform rootTransform;
		private ArsenalInfo info;
		private IMediator<ArsenalInfo> mediator;
		private Text nameLabel;
		private EquippedInfoView equippedInfo;
		private StatsViewFacade statsView;
		private HorizontalItems3DViewer itemModelViewer;
		private DownloadableIcon itemIconLoader;
		internal IRecipeView upgradeRecipeView;
		private IRecipeView buyRecipeView;
		private IRecipeView craftRecipeView;
		private IRepairInfoView repairView;
		private LeaseItemViewButton leaseItemView = new LeaseItemViewButton();
		private LockedItemInfoView lockedItemInfoView;
		private CapturedItemInfoView capturedItemInfoView;
		private IObjectConcealer[] weaponStatsBgConcealers;
		private IObjectConcealer legendaryIconConcealer;
		/// <summary>
		/// One button for each WeaponModifierSlot value except None, built in BindGameObjects;
		/// SelectItem shows only the slots listed in a weapon's mods description.
		/// </summary>
		private Dictionary<WeaponModifierSlot, ModSlot> slots = new Dictionary<WeaponModifierSlot, ModSlot>();
		private RectTransform slotsButtonsTransform;
		private RectTransform slotButtonsBgTransform;
		private CanvasGroup slotsCanvasGroup;
		private HorizontalLayoutGroup slotsHorizontalLayoutGroup;
		private GameObject legendaryBackground;
		private Text descriptionLabel;
		private ModLoader modLoader;
		private GameObject equippedObject;
		private struct ModSlot
		{
			public GameObject gameObject;
			public CanvasGroup canvasGroup;
		}

		/// <summary>
		/// Item and level from the last SelectItem, reused by RefreshStats so stats can be redrawn
		/// without looking up the possession again.
		/// </summary>
		private EquipItemInfo lastItem;
		private int lastLevel;

		public DetailedItemView(ArsenalNew arsenalNew, Transform rootTransform)
		{
			this.arsenalNew = arsenalNew;
			this.rootTransform = rootTransform;
			// BindGameObjects assigns a new LeaseItemViewButton to leaseItemView, replacing the
			// field-initialized one, so the updater and lease-over handler must be attached after
			// binding to reach the instance actually shown.
			this.BindGameObjects();
			this.leaseItemView.SetUpdater(MainMenuApplication.Instance.View.ArsenalNewView);
			// When the displayed item's lease runs out, the equipped block is hidden, matching
			// what SelectItem does for a leasable item that is not rented.
			this.leaseItemView.OnLeaseOver += () => 
			{
				if (this.CurrentItem.Id.Equals(this.leaseItemView.CurrentPossession.Id))
				{
					this.equippedInfo.Hide();
				}
			};
		}

		public void SelectItem(EquipItemInfo item)
		{
			this.lastItem = item;
			this.LastItemId = this.lastItem.Id;
			// Lease state must be detected before the equipped info and recipe choices below,
			// because they read leaseItemView.CurrentItem and CurrentPossession.
			this.leaseItemView.Init(item.Id);
			var itemPossession = MainMenuApplication.Instance.Model.ArsenalPanelModel.TryGetPossession(item);
			// A missing possession counts as level 1 (see GetItemLevel).
			this.lastLevel = this.GetItemLevel(itemPossession);

			// CurrentItem must be set before SetName and the Show helpers, which read it instead
			// of taking the item as a parameter.
			this.CurrentItem = item;
			this.SetName(item.Name);

			// A leasable item with no current lease is not owned, so nothing about equipping is
			// shown.
			if (this.leaseItemView.CurrentItem != null && this.leaseItemView.CurrentPossession == null)
			{
				this.equippedInfo.Hide();
			}
			else
			{
				this.equippedInfo.SetItem(itemPossession);
			}

			this.ShowStats(item, this.lastLevel);
			this.ShowItemView(item);
			this.ShowRecipe(itemPossession);
			this.ShowRepairInfo(itemPossession);
			this.ShowLockedItemInfo();
			this.SetCapturedInfoView();

			// Items whose Slot shares no bit with this mask get an empty description; the others
			// look up a localization key formed from the item name plus the ArsenalDescr suffix.
			var showDescriptionMask = (EquipmentSlot)508;
			string itemDescription = (item.Slot & showDescriptionMask) == 0 ? string.Empty : LocalizationManager.instance.GetLocalizedValue(item.Name + "ArsenalDescr");
			this.descriptionLabel.text = itemDescription;

			if ((item.Category & ItemCategory.Legendary) == ItemCategory.Legendary)
			{
				this.legendaryIconConcealer.Show();
				this.legendaryBackground.SetActive(true);
			}
			else
			{
				this.legendaryIconConcealer.Hide();
				this.legendaryBackground.SetActive(false);
			}

			int modsCount;
			
			// All slot buttons are hidden first so none stay visible from a previously selected
			// weapon.
			foreach (ModSlot slot in slots.Values)
			{
				slot.gameObject.SetActive(false);
			}

			modsCount = 0;
			// Mod slots appear only for a first-slot weapon that the user owns in the LobbyNet
			// possessions; if the weapon has no description asset, modsCount stays 0.
			if (item.Slot == EquipmentSlot.FirstWeapon && LobbyNet.instance.Users.possession.Any(p => p.item == item.Id))
			{
				TextAsset descriptionAsset = UnityResources.Load<TextAsset>(ResourceUtility.GetPathForResource(WeaponUtility.GetWeaponArsenalModsDescriptionFileNameExtension(item.Name),
					ResourceType.WeaponMod, ResourceFormat.Description));

				if (descriptionAsset != null)
				{
					WeaponArsenalModsDescription modsDescription = Common.Utility.DeserializeCustomObject<WeaponArsenalModsDescription>(descriptionAsset.bytes, WeaponArsenalModsDescription.ExtraTypes);

					foreach (var modIcon in modsDescription.modIcons)
					{
						// Each icon entry picks its button by slot and moves it to the listed
						// position; a slot missing from the dictionary, such as None, makes the
						// indexer throw KeyNotFoundException.
						GameObject obj = this.slots[modIcon.slot].gameObject;
						obj.transform.localPosition = new Vector3(modIcon.posX, modIcon.posY, 0f);

						obj.SetActive(true);
						modsCount++;
					}
				}
			}

			// The background width is 96 for each visible slot plus spacing for half the slots
			// rounded up, using integer division: with 3 mods and spacing 10 it is 3*96 + (4/2)*10
			// = 308.
			slotButtonsBgTransform.sizeDelta = new UnityEngine.Vector2(
				modsCount * 96 + (modsCount + 1) / 2 * (int)slotsHorizontalLayoutGroup.spacing, slotButtonsBgTransform.sizeDelta.y);

			// With no mods the whole slot strip becomes transparent.
			slotsCanvasGroup.alpha = modsCount == 0 ? 0 : 1;
		}

		/// <summary>
		/// Redraws stats from the cached item and level; before any SelectItem, lastItem is null
		/// and reading its Stats throws.
		/// </summary>
		public void RefreshStats()
		{
			this.ShowStats(this.lastItem, this.lastLevel);
		}

		/// <summary>
		/// Only makes the slot buttons transparent; unlike SetModSlotsIconsVisibility(false), it
		/// leaves them interactable.
		/// </summary>
		public void HideModSlots()
		{
			foreach (ModSlot slot in this.slots.Values)
			{
				slot.canvasGroup.alpha = 0;
			}

			slotsCanvasGroup.alpha = 0;
		}

		/// <summary>
		/// Observer callback for a changed item: SelectItem is run again only when the item has the
		/// same Id as the displayed one, and null items or an empty panel are ignored.
		/// </summary>
		public void Update(EquipItemInfo changedItem)
		{
			if (changedItem == null || this.CurrentItem == null)
			{
				return;
			}

			if (this.CurrentItem.Id == changedItem.Id)
			{
				this.SelectItem(changedItem);
			}
		}

		public void SetMediator(IMediator<ArsenalInfo> mediator)
		{
			this.mediator = mediator;
		}

		/// <summary>
		/// Incoming notifications are ignored.
		/// </summary>
		public void Notify(ArsenalInfo info)
		{
		}

		/// <summary>
		/// Relays a child view's message to the outer mediator with this view as the sender, so the
		/// sender argument is dropped; without a mediator the message is discarded.
		/// </summary>
		public void Send(ArsenalInfo info, IColleague<ArsenalInfo> sender)
		{
			if (this.mediator == null)
			{
				return;
			}

			this.mediator.Send(info, this);
		}

		private void SetName(string name)
		{
			// The name colour comes from the current item's category, not from the name passed in.
			this.nameLabel.color = (UnityEngine.Color)MainMenuApplication.Instance.CommonFunctions.GetCategoryColor(this.CurrentItem.Category);
			this.nameLabel.text = LocalizationManager.instance.GetLocalizedValue(name);
		}

		private void ShowStats(EquipItemInfo item, int level)
		{
			var displayStats = this.GetItemStats(item, level);
			this.statsView.Show(displayStats, item);

			// Both stat backgrounds are shown only for items in the PrimaryWeapon category and are
			// hidden for all others.
			if ((item.Category & ItemCategory.PrimaryWeapon) == ItemCategory.PrimaryWeapon)
			{
				foreach (var concealer in this.weaponStatsBgConcealers)
				{
					concealer.Show();
				}
			}
			else
			{
				foreach (var concealer in this.weaponStatsBgConcealers)
				{
					concealer.Hide();
				}
			}
		}

		/// <summary>
		/// Only FirstWeapon slot items get the 3D model and notify the mod loader; every other slot
		/// shows a downloaded icon instead.
		/// </summary>
		private void ShowItemView(EquipItemInfo item)
		{
			if (item.Slot != EquipmentSlot.FirstWeapon)
			{
				this.itemModelViewer.Hide();

				this.itemIconLoader.DownloadIcon(item);
			}
			else
			{
				this.itemIconLoader.HideIcon();

				this.itemModelViewer.SetItem(item.Name, item.ResourceType);
				this.itemModelViewer.Show();

				this.modLoader.WeaponChanged(item);
			}
		}

		private void ShowRepairInfo(EquipItemPossession item)
		{
			// Repair info appears only for owned items that the arsenal model reports as unlocked.
			if (item == null || !MainMenuApplication.Instance.Model.ArsenalPanelModel.GetIsItemUnlocked(item))
			{
				this.repairView.Hide();
				return;
			}

			this.repairView.Show(item);
		}

		private void ShowRecipe(EquipItemPossession item)
		{
			int arsenalGroup = MainMenuApplication.Instance.Model.UserInfoModel.ArsenalGroup;
			int userLevel = MainMenuApplication.Instance.Model.UserInfoModel.UserLevel;
			
			// Lease items, items above the player's arsenal group or level, and captured weapons
			// show no recipe at all.
			if (this.leaseItemView.CurrentItem != null || arsenalGroup < this.CurrentItem.ArsenalGroup || userLevel < this.CurrentItem.LevelRequirement ||
				(this.CurrentItem.Category & ItemCategory.CapturedWeapon) == ItemCategory.CapturedWeapon)
			{
				this.buyRecipeView.Hide();
				this.upgradeRecipeView.Hide();
				this.craftRecipeView.Hide();
				return;
			}

			// An item that is not owned (no possession or zero amount) is crafted if legendary and
			// bought otherwise; an owned item gets the upgrade recipe, so exactly one of the three
			// views stays visible.
			if (item == null || item.Amount == 0)
			{
				if ((this.CurrentItem.Category & ItemCategory.Legendary) == ItemCategory.Legendary)
				{
					this.craftRecipeView.Show(this.CurrentItem);
					this.buyRecipeView.Hide();
				}
				else
				{
					this.buyRecipeView.Show(this.CurrentItem);
					this.craftRecipeView.Hide();
				}
				
				this.upgradeRecipeView.Hide();
			}
			else
			{
				this.upgradeRecipeView.Show(this.CurrentItem);
				this.buyRecipeView.Hide();
				this.craftRecipeView.Hide();
			}
		}

		private void ShowLockedItemInfo()
		{
			int arsenalGroup = MainMenuApplication.Instance.Model.UserInfoModel.ArsenalGroup;
			int userLevel = MainMenuApplication.Instance.Model.UserInfoModel.UserLevel;

			// Uses the same group and level conditions as ShowRecipe, so a locked item shows lock
			// info and no recipe.
			if (arsenalGroup < this.CurrentItem.ArsenalGroup || this.CurrentItem.LevelRequirement > userLevel)
			{
				this.lockedItemInfoView.Init(this.CurrentItem.ArsenalGroup, this.CurrentItem.LevelRequirement);
				this.lockedItemInfoView.Show();
			}
			else
			{
				this.lockedItemInfoView.Hide();
			}
		}

		private EquipItemStats GetItemStats(EquipItemInfo item, int level)
		{
			// Level 0 is looked up as level 1.
			if (level == 0)
			{
				level = 1;
			}
			
			EquipItemStats itemStats;

			// A missing level is logged and yields a default EquipItemStats instead of failing.
			if (!item.Stats.TryGetValue(level, out itemStats))
			{
				ClientMonitor.logger.Log(LogTag.Client, "Item " + item.Name + " does not has display stats for the level " + level);
				return new EquipItemStats();
			}

			return itemStats;
		}

		private void SetCapturedInfoView()
		{
			if (this.CurrentItem == null)
			{
				this.capturedItemInfoView.Hide();
				return;
			}

			if ((this.CurrentItem.Category & ItemCategory.CapturedWeapon) != ItemCategory.CapturedWeapon)
			{
				this.capturedItemInfoView.Hide();
				return;
			}

			this.capturedItemInfoView.Init(this.CurrentItem);
			this.capturedItemInfoView.Show();
		}

		/// <summary>
		/// No possession means level 1, consistent with GetItemStats treating level 0 as 1.
		/// </summary>
		private int GetItemLevel(EquipItemPossession item)
		{
			if (item == null)
			{
				return 1;
			}
			else
			{
				return item.Level;
			}
		}

		public void AttachMod(ulong id, WeaponModifierSlot slot)
		{
			this.modLoader.AttachMod(id, slot);
		}

		public void DetachMod(WeaponModifierSlot slot)
		{
			this.modLoader.DetachMod(slot);
		}

		/// <summary>
		/// Showing the icons restores the item's name and equipped block, undoing SetModText;
		/// hiding them also makes the buttons non-interactable but leaves the name label as it is.
		/// </summary>
		public void SetModSlotsIconsVisibility(bool value)
		{			
			foreach (var slot in slots)
			{
				slot.Value.canvasGroup.alpha = value ? 1 : 0;
				slot.Value.canvasGroup.interactable = value;
				slotsCanvasGroup.alpha = value ? 1 : 0;
			}

			if (value)
			{
				this.SetName(CurrentItem.Name);
				equippedObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// Puts the localized name of the item with this id, read from a copy of its LobbyNet item
		/// entry, into the name label, and hides the equipped block until
		/// SetModSlotsIconsVisibility(true) brings it back.
		/// </summary>
		public void SetModText(UInt64 id)
		{
			nameLabel.text = LocalizationManager.instance.GetLocalizedValue(LobbyNet.instance.Items.item.GetCopy(id).name);
			
			equippedObject.SetActive(false);
		}

		public void SetModText(WeaponModifierSlot slot)
		{
			string modName = this.modLoader.GetModNameBySlot(slot);
			
			// An empty name from the mod loader blanks the label instead of being passed to
			// localization.
			if (modName == "")
			{
				nameLabel.text = "";
			}
			else
			{
				nameLabel.text = LocalizationManager.instance.GetLocalizedValue(modName);
			}
			
			equippedObject.SetActive(false);
		}
		
		private void BindGameObjects()
		{
			// All lookups are relative to rootTransform, except the legendary background, which is
			// a sibling found through its parent.
			nameLabel = rootTransform.FindChildComponent<Text>("NameAndEquipInfo/NameText");
			Transform equippedInfoObject = rootTransform.Find("NameAndEquipInfo/NameText/EquipInfoObject");
			this.equippedObject = equippedInfoObject.gameObject;
			equippedInfo = new EquippedInfoView(equippedInfoObject);
			equippedInfo.SetMediator(this);

			this.WeaponStatsView = new WeaponStatsView(rootTransform.Find("WeaponStats"));
			var clothesStatsView = new ClothesStatsView(rootTransform.Find("ClothesStats"));
			statsView = new StatsViewFacade(this.WeaponStatsView, clothesStatsView);

			var renderer = rootTransform.FindChildComponent<RawImage>("IconFillZone/3dIcon");
			itemModelViewer = new HorizontalItems3DViewer(renderer);
			itemIconLoader = rootTransform.FindChildComponent<DownloadableIcon>("IconFillZone/Icon");

			var upgradeRecipe = new SoftCurrencyRecipeView(rootTransform.Find("UpgradeRecipe"));
			upgradeRecipe.SetMediator(this);
			upgradeRecipeView = upgradeRecipe;

			var buyRecipe = new BuyRecipeView(rootTransform.Find("BuyRecipe"));
			buyRecipe.SetMediator(this);
			buyRecipeView = buyRecipe;

			craftRecipeView = new CraftRecipeView(rootTransform.Find("CraftRecipe"));
			
			repairView = new RepairInfoView(rootTransform.Find("RepairInfo"));

			leaseItemView = new LeaseItemViewButton();
			// The lease crown is registered as an activity object, so it shows only for items the
			// lease detector recognises.
			var crownConcealer = new SimpleObjectConcealer(rootTransform.Find("NameAndEquipInfo/NameText/EquipInfoObject/LeaseCrown").gameObject);
			leaseItemView.AddActivityObjects(crownConcealer);
			leaseItemView.BindTimerText(rootTransform.FindChildComponent<Text>("TimerText"));
			leaseItemView.SetButton(rootTransform.FindChildComponent<Button>("NameAndEquipInfo/NameText/EquipInfoObject/ToRentButton"));

			lockedItemInfoView = new LockedItemInfoView(rootTransform.Find("LockedItemInfo"));
			lockedItemInfoView.SetLockedLabelConcealer(
				new SimpleObjectConcealer(rootTransform.Find("NameAndEquipInfo/NameText/EquipInfoObject/LockedText").gameObject));

			IObjectConcealer capturedIconConcealer = new SimpleObjectConcealer(rootTransform.Find("NameAndEquipInfo/NameText/EquipInfoObject/CapturedIcon").gameObject);
			capturedItemInfoView = new CapturedItemInfoView(rootTransform.Find("CapturedWeaponInfo"));
			capturedItemInfoView.SetMediator(this);
			capturedItemInfoView.AddActivityObjects(capturedIconConcealer);

			this.legendaryIconConcealer = new SimpleObjectConcealer(rootTransform.Find("NameAndEquipInfo/NameText/EquipInfoObject/LegendaryIcon").gameObject);

			// The two stat backgrounds are toggled together by ShowStats and animate through
			// AlphaScaleConcealer, driven by the application's updater.
			this.weaponStatsBgConcealers = new IObjectConcealer[2];
			var statsBgConcealer = new AlphaScaleConcealer(rootTransform.Find("StatsBg").gameObject);
			statsBgConcealer.SetUpdater(MainMenuApplication.Instance);
			this.weaponStatsBgConcealers[0] = statsBgConcealer;
			var secondStatsBgConcealer = new AlphaScaleConcealer(rootTransform.Find("StatsBg1").gameObject);
			secondStatsBgConcealer.SetUpdater(MainMenuApplication.Instance);
			this.weaponStatsBgConcealers[1] = secondStatsBgConcealer;

			legendaryBackground = rootTransform.parent.Find("LegendaryBackground*").gameObject;
			// Starts hidden until a legendary item is selected.
			legendaryBackground.SetActive(false);

			var parentTransform = rootTransform.Find("ModSlotsButtons*");

			this.slotsCanvasGroup = parentTransform.GetComponent<CanvasGroup>();
			this.slotButtonsBgTransform = parentTransform.Find("ModSlotsButtonsBg*").GetComponent<RectTransform>();
			this.slotsButtonsTransform = slotButtonsBgTransform.Find("Buttons*").GetComponent<RectTransform>();
			this.slotsHorizontalLayoutGroup = slotsButtonsTransform.GetComponent<HorizontalLayoutGroup>();
			
			this.descriptionLabel = rootTransform.FindChildComponent<Text>("ItemDescriptionLabel");

			// The Slot* child is a template: it is cloned once per slot and destroyed after the
			// loop, so only the clones remain.
			var objButton = slotsButtonsTransform.Find("Slot*").gameObject;
			Array arrSlots = Enum.GetValues(typeof(WeaponModifierSlot));

			foreach (WeaponModifierSlot slot in arrSlots)
			{
				if (slot == WeaponModifierSlot.None)
				{
					continue;
				}

				var obj = UnityObject.Instantiate(objButton, objButton.transform.parent, false) as GameObject;
				Image imgIcon = obj.transform.GetChild(0).GetComponent<Image>();
				// Icons are loaded by slot name; a missing sprite disables the image instead of
				// showing an empty one.
				Sprite modIco = UnityResources.Load<Sprite>("Sprites/UI/MainMenu/Mods/" + slot);

				if (modIco == null)
				{
					imgIcon.enabled = false;
				}
				else
				{
					imgIcon.sprite = modIco;
					imgIcon.enabled = true;
				}

				// Each button's listener opens the mod menu for its own slot through ArsenalNew.
				var slotValue = slot;
				obj.GetComponent<Button>().onClick.AddListener(() => { arsenalNew.OpenModMenu(slotValue); });
			
				this.slots.Add(slot, new ModSlot
				{
					gameObject = obj,
					canvasGroup = obj.GetComponent<CanvasGroup>()
				});
			}

			UnityObject.Destroy(objButton);

			// Created last, after every slot and view is bound, and given this view.
			modLoader = new ModLoader(this);
		}
	}
}
