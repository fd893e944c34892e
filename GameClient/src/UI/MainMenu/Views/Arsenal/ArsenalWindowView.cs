/*
 * Drives the arsenal window. Four bookmark toggles switch between the weapon, clothes, consumables
 * and chest panels by fading their CanvasGroups. The Show methods refresh list views, the upgrade
 * panel and the equipment preview after purchases, upgrades, equips and repairs. Awake finds child
 * views and toggles by wildcard paths, and Start attaches the listeners and reads the Animator, so
 * the bookmarks and several Show methods work only after both have run. Many reactions depend on
 * the main menu Animator's ArsenalInfoWindow flag, which decides whether the first item is
 * selected or the upgrade panel is filled or hidden.
 */
using System.Collections.Generic;
using Common;
using System.Collections;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using UnityEngine;
using UnityEngine.UI;
using System;
using static Common.Lobby.Protocol.L2C;
using Common;

namespace GameClient.UI.MainMenu.Views.Arsenal {
	/// <summary>
	/// As an IReferencingObject, InitReferences only forwards to the upgrade panel, which Awake
	/// must already have bound.
	/// </summary>
	public sealed class ArsenalWindowView : MonoBehaviour, IReferencingObject {
		/// <summary>
		/// Groups the four bookmark toggles with their labels and select animations; each label
		/// switches between the two colors as its toggle turns on or off.
		/// </summary>
		public class BookmarksView {
			public Toggle WeaponsToggle {get; set;}

			public Toggle ClothesToggle {get; set;}

			public Toggle ConsumablesToggle {get; set;}

			public Toggle StoreToggle {get; set;}

			public Text WeaponsLabel {get; set;}

			public Text ClothesLabel {get; set;}

			public Text ConsumablesLabel {get; set;}

			public Text StoreLabel {get; set;}

			public Animation WeaponsToggleAnim {get; set;}

			public Animation ClothesToggleAnim {get; set;}

			public Animation ConsumablesToggleAnim {get; set;}

			public Animation StoreToggleAnim {get; set;}

			public Color32 EnabledLabelColor = new Color32(243, 187, 24, 255);

			public Color32 DisabledLabelColor = new Color32(22, 7, 7, 255);
		}

		public WeaponListView WeaponsListView {get; private set;}

		public ClothesListView ClothesListView {get; private set;}

		public ConsumablesListView ConsumablesListView {get; private set;}

		public UpgradeItemPanelView UpgradeItemPanelView {get; private set;}

		public LockedGroupPanelView LockedGroupPanelView {get; private set;}

		public StorePanelView StorePanelView {get; private set;}

		/// <summary>
		/// Seconds for a fade; a fade that starts partway still takes this long, because speed is
		/// scaled to the remaining gap.
		/// </summary>
		public float transitionTime = 0.2f;

		private ChestOpenAnimationController chestOpenAnimator;

		private Animator animator;

		private BookmarksView bookmarksView;

		/// <summary>
		/// Maps each category to the panel faded in for it; only four keys are added, and ShowGroup
		/// throws for any other category.
		/// </summary>
		private Dictionary<ItemCategory, CanvasGroup> canvasGroups = new Dictionary<ItemCategory, CanvasGroup>();

		public void InitReferences()
		{
			UpgradeItemPanelView.InitReferences();
		}

		void Awake()
		{
			BindGameObjects();
		}

		void Start()
		{
			BindInteractiveElements();
			// animator stays null until this runs, so ShowClothesSelection and the equip methods
			// depend on Start having run.
			animator = MainMenuApplication.Instance.GetComponent<Animator>();
		}

		#region BindInteractiveElements

		private void BindInteractiveElements()
		{
			// Weapons toggle
			var mainMenuAnimator = MainMenuApplication.Instance.GetComponent<Animator>();
			// Each bookmark listener plays its select animation and fades its panel in through
			// ShowGroup. If the info window flag is set, it also selects the first item; turning
			// the bookmark off clears that list's selection.
			bookmarksView.WeaponsToggle.onValueChanged.AddListener((isOn) =>{
				if (isOn) {
					bookmarksView.WeaponsToggleAnim.PlayQueued("BookmarkSelectAnim", QueueMode.PlayNow);
					ShowGroup(ItemCategory.PrimaryWeapon);
					// The flag is read when the toggle changes, not when the listener is attached.
					if (mainMenuAnimator.GetBool("ArsenalInfoWindow")) 
					{
						WeaponsListView.SelectFirst();
					}
				} else {
					WeaponsListView.UnselectItem();
				}
				bookmarksView.WeaponsLabel.color = isOn? bookmarksView.EnabledLabelColor : bookmarksView.DisabledLabelColor;
			});

			// Armor toggle
			bookmarksView.ClothesToggle.onValueChanged.AddListener((isOn) =>{
				if (isOn) {
					bookmarksView.ClothesToggleAnim.PlayQueued("BookmarkSelectAnim", QueueMode.PlayNow);
					ShowGroup(ItemCategory.Armor);
					if (mainMenuAnimator.GetBool("ArsenalInfoWindow")) 
					{
						ClothesListView.SelectFirst();
					}
				} else {
					ClothesListView.UnselectItem();
				}
				bookmarksView.ClothesLabel.color = isOn? bookmarksView.EnabledLabelColor : bookmarksView.DisabledLabelColor;
			});

			// Used toggle
			bookmarksView.ConsumablesToggle.onValueChanged.AddListener((isOn) =>{
				if (isOn) {
					bookmarksView.ConsumablesToggleAnim.PlayQueued("BookmarkSelectAnim", QueueMode.PlayNow);
					ShowGroup(ItemCategory.Consumables);
					if (mainMenuAnimator.GetBool("ArsenalInfoWindow")) 
					{
						ConsumablesListView.SelectFirst();
					}
				} else {
					ConsumablesListView.UnselectItem();
				}
				bookmarksView.ConsumablesLabel.color = isOn? bookmarksView.EnabledLabelColor : bookmarksView.DisabledLabelColor;
			});

			// Chests toggle
			bookmarksView.StoreToggle.onValueChanged.AddListener((isOn) =>{
				if (isOn) {
					bookmarksView.StoreToggleAnim.PlayQueued("BookmarkSelectAnim", QueueMode.PlayNow);
					// The chest bookmark opens the store instead of selecting an item, and turning
					// it off only changes the label color.
					ShowGroup(ItemCategory.Chest);
					StorePanelView.Open();
				}
				bookmarksView.StoreLabel.color = isOn? bookmarksView.EnabledLabelColor : bookmarksView.DisabledLabelColor;
			});

		}

		#endregion

		#region BindGameObjects
		private void BindGameObjects() 
		{			
			// Find game objects
			WeaponsListView = transform.FindChildComponent<WeaponListView>("ArsenalWindow*/Weapons*");
			ClothesListView = transform.FindChildComponent<ClothesListView>("ArsenalWindow*/Clothes*/ClothesScrollView*");
			ConsumablesListView = transform.FindChildComponent<ConsumablesListView>("ArsenalWindow*/Consumables*/ConsumablesScrollView*");
			canvasGroups.Add(ItemCategory.PrimaryWeapon, transform.FindChildComponent<CanvasGroup>("ArsenalWindow*/Weapons*"));
			canvasGroups.Add(ItemCategory.Armor, transform.FindChildComponent<CanvasGroup>("ArsenalWindow*/Clothes*"));
			canvasGroups.Add(ItemCategory.Consumables, transform.FindChildComponent<CanvasGroup>("ArsenalWindow*/Consumables*"));
			// The chest panel is found anywhere in the loaded scene rather than under this
			// window's transform.
			canvasGroups.Add(ItemCategory.Chest, FindObjectOfType<ChestsPanelView>().GetComponent<CanvasGroup>());
			UpgradeItemPanelView = transform.FindChildComponent<UpgradeItemPanelView>("UpgradeItemPanel*");
			LockedGroupPanelView = transform.FindChildComponent<LockedGroupPanelView>("LockedGroupPanel*");
			StorePanelView = transform.FindChildComponent<StorePanelView>("StorePanel*");
			// Also searched scene-wide; used only by ShowChestBought.
			chestOpenAnimator = FindObjectOfType<ChestOpenAnimationController>();

			// Find bookmarks game objects
			bookmarksView = new BookmarksView
			{
				WeaponsToggle = transform.FindChildComponent<Toggle>("ArsenalWindow*/Slots*/Weapons*"),
				ClothesToggle = transform.FindChildComponent<Toggle>("ArsenalWindow*/Slots*/Clothes*"),
				ConsumablesToggle = transform.FindChildComponent<Toggle>("ArsenalWindow*/Slots*/Consumables*"),
				StoreToggle = transform.FindChildComponent<Toggle>("ArsenalWindow*/Slots*/Store*"),

				WeaponsLabel = transform.FindChildComponent<Text>("ArsenalWindow*/Slots*/Weapons*/Checkmark*/slotName*"),
				ClothesLabel = transform.FindChildComponent<Text>("ArsenalWindow*/Slots*/Clothes*/Checkmark*/slotName*"),
				ConsumablesLabel = transform.FindChildComponent<Text>("ArsenalWindow*/Slots*/Consumables*/Checkmark*/slotName*"),
				StoreLabel = transform.FindChildComponent<Text>("ArsenalWindow*/Slots*/Store*/Checkmark*/slotName*"),

				WeaponsToggleAnim = transform.FindChildComponent<Animation>("ArsenalWindow*/Slots*/Weapons*"),
				ClothesToggleAnim = transform.FindChildComponent<Animation>("ArsenalWindow*/Slots*/Clothes*"),
				ConsumablesToggleAnim = transform.FindChildComponent<Animation>("ArsenalWindow*/Slots*/Consumables*"),
				StoreToggleAnim = transform.FindChildComponent<Animation>("ArsenalWindow*/Slots*/Store*")
			};
		}
		#endregion

		/// <summary>
		/// Shows the selection.
		/// </summary>
		/// <param name="isOn">If set to <c>true</c> is on.</param>
		public void ShowWeaponSelection(bool isOn, EquipItemInfo itemInfo)
		{
			// Deselection always hides the panel here, unlike ShowClothesSelection.
			if (isOn) 
			{
				UpgradeItemPanelView.Show(itemInfo);
			}
			else 
			{
				UpgradeItemPanelView.Hide();
			}
		}

		/// <summary>
		/// Shows the selection.
		/// </summary>
		/// <param name="isOn">If set to <c>true</c> is on.</param>
		public void ShowClothesSelection(bool isOn, EquipItemInfo itemInfo) 
		{
			// Deselection hides the panel only while the ArsenalInfoWindow flag is set; otherwise
			// the panel is left as it is.
			if (isOn) 
			{
				UpgradeItemPanelView.Show(itemInfo);
			}
			else if(animator.GetBool("ArsenalInfoWindow"))
			{
				UpgradeItemPanelView.Hide();
			}
		}

		/// <summary>
		/// Updates the weapon list.
		/// </summary>
		public void UpdateWeaponList()
		{
			// Passes no item, whereas ShowWeaponBought and the equip and upgrade paths pass the
			// affected one.
			WeaponsListView.UpdateWeaponsList(null);
		}

		/// <summary>
		/// Shows the weapon bought.
		/// </summary>
		/// <param name="itemInfo">Weapon item info.</param>
		public void ShowWeaponBought(EquipItemInfo itemInfo)
		{
			WeaponsListView.UpdateWeaponsList(itemInfo);
		}

		/// <summary>
		/// Shows the clothes bought.
		/// </summary>
		/// <param name="itemInfo">Clothes item info.</param>
		public void ShowClothesBought(EquipItemInfo itemInfo)
		{
			// Releases the main menu lock view before refreshing the clothes list; the weapon
			// purchase path does not do this.
			MainMenuApplication.Instance.View.LockView.Disable();
			ClothesListView.UpdateClothesList(itemInfo);
		}

		/// <summary>
		/// Shows the weapon upgraded.
		/// </summary>
		/// <param name="upgradedItem">Upgraded item.</param>
		public void ShowWeaponUpgraded(EquipItemPossession upgradedItem)
		{
			ArsenalPanelModel model = MainMenuApplication.Instance.Model.ArsenalPanelModel;
			// Refreshes the groups first, then the list with the upgraded item.
			WeaponsListView.UpdateGroups ();
			WeaponsListView.UpdateWeaponsList (upgradedItem);
			EquipItemPossession equippedWeapon = model.WeaponsListModel.EquippedWeapon;
			// The preview level changes only when the upgraded weapon is the equipped one,
			// compared by Id, and is passed as Level + 1; e.g. Level 2 is passed as 3.
			if (equippedWeapon.Id == upgradedItem.Id) {
				MainMenuApplication.Instance.View.EquipmentPreviewView.SetWeaponLevel (upgradedItem.Level + 1);
			}
		}

		/// <summary>
		/// Shows the weapon equipped.
		/// </summary>
		/// <param name="itemPossession">Item possession.</param>
		public void ShowWeaponEquipped(EquipItemPossession itemPossession)
		{
			WeaponsListView.UpdateWeaponsList(itemPossession);
			// The upgrade panel is refilled only while the info window flag is set; the preview
			// slot is updated either way.
			if (animator.GetBool("ArsenalInfoWindow"))
			{
				UpgradeItemPanelView.FillInfo(itemPossession);
			}
			MainMenuApplication.Instance.View.EquipmentPreviewView.UpdateSlotPreview(itemPossession);
		} 

		public void ShowClothesEquipped(EquipItemPossession item)
		{
			ClothesListView.UpdateClothesList (item);
			// Clothes equips also update the 3D player model, which weapon equips do not.
			MainMenuApplication.Instance.View.PlayerModel3DView.SetItemToSlot (item);
			if (animator.GetBool("ArsenalInfoWindow"))
			{
				UpgradeItemPanelView.FillInfo(item);
			}
			MainMenuApplication.Instance.View.EquipmentPreviewView.UpdateSlotPreview(item);
		} 

		public void ShowLeaseItemEquipped(LeaseEquipItemPossession item)
		{
			// Leased items go through the weapons list selection rather than a list refresh, then
			// a localized message built from two keys is shown.
			WeaponsListView.SelectItem(item);
			MainMenuApplication.Instance.View.EquipmentPreviewView.UpdateSlotPreview(item);
			string messageHeader = LocalizationManager.instance.GetLocalizedValue("MessageItemLeasedAndEquippedHeader");
			string messageText = LocalizationManager.instance.GetLocalizedValue("MessageItemLeasedAndEquippedText");
			MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(messageHeader, messageText);
		}

		/// <summary>
		/// Shows the weapon repaired.
		/// </summary>
		/// <param name="possession">Repaired item possession.</param>
		public void ShowWeaponRepaired(EquipItemPossession possession)
		{
			ArsenalPanelModel model = MainMenuApplication.Instance.Model.ArsenalPanelModel;
			WeaponsListView.SelectItem(possession);
			EquipItemPossession equippedWeapon = model.WeaponsListModel.EquippedWeapon;
			// The preview is refreshed only when the repaired weapon is the equipped one, compared
			// by Id.
			if (equippedWeapon.Id == possession.Id) 
			{
				MainMenuApplication.Instance.View.EquipmentPreviewView.UpdateSlotPreview(equippedWeapon);
			}
		}

		/// <summary>
		/// Opens the category.
		/// </summary>
		/// <param name="category">Category.</param>
		public void OpenCategory(ItemCategory category)
		{
			// Turning a toggle on fires its listener, which fades the matching panel in; any
			// category other than these three, Chest included, throws.
			switch(category) {
			case ItemCategory.PrimaryWeapon:
				if (!bookmarksView.WeaponsToggle.isOn) 
				{
					bookmarksView.WeaponsToggle.isOn = true;
				}
				break;
			case ItemCategory.Armor:
				if (!bookmarksView.ClothesToggle.isOn) 
				{
					bookmarksView.ClothesToggle.isOn = true;
				}
				break;
			case ItemCategory.Consumables:
				if (!bookmarksView.ConsumablesToggle.isOn) 
				{
					bookmarksView.ConsumablesToggle.isOn = true;
				}
				break;
			default:
				throw new NotImplementedException(category.ToString() + " isn't implemented in arsenal");
			}
		}

		/// <summary>
		/// Shows the chest bought.
		/// </summary>
		/// <param name="receivedItems">Received items.</param>
		/// <param name="chest">Chest item info.</param>
		public void ShowChestBought(BuyBundleResult receivedItems, ChestItemInfo chest)
		{
			StorePanelView storePanelView = MainMenuApplication.Instance.View.ArsenalView.StorePanelView;
			StorePanelModel storeModel = MainMenuApplication.Instance.Model.ArsenalPanelModel.StorePanelModel;
			// Plays the chest spawn animation with the received items, then refreshes the store
			// grid from the store model's target item.
			chestOpenAnimator.ShowChestSpawn(receivedItems, chest.Name);
			storePanelView.UpdateGrid(storeModel.TargetItem);
		}

		#region Control arsenal groups

		/// <summary>
		/// Shows the group.
		/// </summary>
		/// <param name="category">Category.</param>
		private void ShowGroup(ItemCategory category) {
			// All main menu panels are disabled before the key check, so an unknown category still
			// disables them before throwing.
			MainMenuApplication.Instance.View.SetAllPanelsDisabled();
			if (!canvasGroups.ContainsKey(category)) 
			{
				throw new NotImplementedException("ShowGroup function doesn't implemented for category: " + category);
			}
			// Stops every coroutine on this component, including half-done fades, so a quick
			// second switch restarts the fades from the current alpha instead of two fades
			// fighting over it.
			StopAllCoroutines ();
			// Fades the chosen group in and every other group out, each in its own coroutine.
			foreach(var key in canvasGroups.Keys) 
			{
				if (category == key) 
				{
					StartCoroutine(EnableCanvasGroup(canvasGroups[key]));
				} 
				else 
				{
					StartCoroutine(DisableCanvasGroup(canvasGroups[key]));
				}
			}
			// The upgrade panel is hidden on every group switch.
			UpgradeItemPanelView.Hide ();
		}

		public void ShowArsenalGroupOpened() 
		{
			// Hides the locked panel, then refreshes the groups and the weapon list with no item.
			LockedGroupPanelView.Hide();
			WeaponsListView.UpdateGroups ();
			WeaponsListView.UpdateWeaponsList (null);
		}

		/// <summary>
		/// Unselects the toggles.
		/// </summary>
		public void UnselectToggles () {
			WeaponsListView.UnselectItem ();
			ClothesListView.UnselectItem ();
			ConsumablesListView.UnselectItem ();
		}

		/// <summary>
		/// Enables the canvas group.
		/// </summary>
		/// <returns>The canvas group.</returns>
		/// <param name="group">Group.</param>
		private IEnumerator EnableCanvasGroup(CanvasGroup group) 
		{
			float deltaAlpha = 0.0f;
			// Speed covers the remaining gap in transitionTime; e.g. from alpha 0.4 with 0.2 s,
			// speed is 3 per second. At alpha 1, speed is 0 and the loop is skipped.
			float speed = (1.0f - group.alpha) / transitionTime;
			// deltaAlpha is assigned inside the condition, so the same step is tested and then
			// applied; the step that would reach 1 is replaced by the snap below.
			while(group.alpha + (deltaAlpha = Time.deltaTime * speed) < 1.0f)
			{
				group.alpha += deltaAlpha;
				yield return null;
			}
			group.alpha = 1.0f;
			// Interaction returns only once the group is fully visible.
			group.interactable = true;
			group.blocksRaycasts = true;
		}

		/// <summary>
		/// Disables the canvas group.
		/// </summary>
		/// <returns>The canvas group.</returns>
		/// <param name="group">Group.</param>
		private IEnumerator DisableCanvasGroup(CanvasGroup group)
		{
			float deltaAlpha = 0.0f;
			// Input is cut off at the start of a fade-out, before any alpha change, so a fading
			// panel takes no clicks.
			group.interactable = false;
			group.blocksRaycasts = false;
			// At alpha 0, speed is 0, so the loop is skipped and only the final assignment runs.
			float speed = (group.alpha) / transitionTime;
			while(group.alpha - (deltaAlpha = Time.deltaTime * speed) > 0.0f)
			{
				group.alpha -= deltaAlpha;
				yield return null;
			}
			group.alpha = 0.0f;
		}

		#endregion

	}
}
