using System.Collections.Generic;
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	/// <summary>
	/// The arsenal window, a colleague of the main menu and the mediator of its own parts: the category filters, the
	/// item list, the item's details and the weapon mods list. It opens from the equipment preview (on the item picked
	/// there, or on the equipped items), closes on leaving for battle or when another window opens, and updates the
	/// parts that register with it.
	/// </summary>
	public class ArsenalNew : Observable<IUpdatable>, IColleague<MainMenuInfo>, IMediator<ArsenalInfo>
	{
		private static readonly ItemCategory[] mainCategories = { ItemCategory.EquippedItems, ItemCategory.PrimaryWeapon, ItemCategory.Armor, ItemCategory.Consumables };

		private readonly Transform transform;
		private readonly IMediator<MainMenuInfo> mediator;
		private readonly Dictionary<ItemCategory, CategoryFiltersController> filters = new Dictionary<ItemCategory, CategoryFiltersController>();
		private ItemsList itemsList;
		private DetailedItemView detailedItemView;
		private ModsList modsList;
		private MainMenuInfo exchangeInfo;

		public ArsenalNew(Transform transform, IMediator<MainMenuInfo> mediator)
		{
			this.transform = transform;
			this.mediator = mediator;
		}

		public bool IsVisible { get { return transform.gameObject.activeSelf; } }

		public void Init()
		{
			itemsList = new ItemsList(transform.Find("ItemsList*/Content*"));
			itemsList.SetMediator(this);

			var filtersParent = transform.Find("Filters*");
			var navigationLabel = transform.FindChildComponent<Text>("NavigationLabel*");
			foreach (var category in mainCategories)
			{
				var filter = new CategoryFiltersController(filtersParent);
				filter.SetMainCategory(category);
				if (category == ItemCategory.PrimaryWeapon)
				{
					filter.AddSubCategories(ItemCategory.CapturedWeapon, ItemCategory.Legendary);
				}
				filter.SetNavigationLabel(navigationLabel);
				filter.SetUpdater(this);
				filter.SetMediator(this);
				filter.AddObserver(itemsList);
				filters.Add(category, filter);
			}

			detailedItemView = new DetailedItemView(this, transform.Find("DetailedItem*"));
			detailedItemView.SetMediator(this);
			itemsList.AddObserver(detailedItemView);

			modsList = new ModsList(this, transform.Find("ModsList*").gameObject, transform.Find("ModBuy*").gameObject);

			transform.FindChildComponent<Button>("CloseButton*").onClick.AddListener(Hide);
			transform.gameObject.SetActive(false);
		}

		/// <summary>Driven by the main menu each frame: updates the registered parts.</summary>
		public void Update()
		{
			foreach (var observer in new List<IUpdatable>(observers))
			{
				observer.Update();
			}
		}

		public void Notify(MainMenuInfo info)
		{
			if (info.toBattleButtonClicked || IsActivated(info.activityInfo) || IsActivated(info.questsInfo.activityInfo))
			{
				Hide();
				return;
			}
			var preview = info.equipmentPreviewInfo;
			if (preview.itemSelected != null)
			{
				var item = ItemsManager.Instance.GetItemInfoById(preview.itemSelected.Id);
				itemsList.Mode = ItemsListMode.SelectCustom;
				itemsList.CustomItemToChoose = item;
				Show(MainCategoryOf(item));
			}
			else if (preview.arsenalButtonClicked)
			{
				itemsList.Mode = ItemsListMode.SelectEquipped;
				Show(ItemCategory.EquippedItems);
			}
		}

		/// <summary>
		/// A part's message: a category chosen in one filter folds the others; what was bought, upgraded or equipped is
		/// redrawn. The message then goes on to the main menu.
		/// </summary>
		public void Send(ArsenalInfo info, IColleague<ArsenalInfo> sender)
		{
			if (info.categorySelected != ItemCategory.None)
			{
				foreach (var filter in filters.Values)
				{
					if (filter != sender)
					{
						filter.SelectCategory(info.categorySelected);
					}
				}
			}
			if (info.itemBought || info.itemUpgraded || info.itemEquipped)
			{
				RefreshUserInfo(info.itemSelected);
			}
			exchangeInfo.arsenalInfo = info;
			mediator.Send(exchangeInfo, this);
		}

		public void RefreshUserInfo(EquipItemInfo item = null)
		{
			itemsList.Update(item);
			detailedItemView.Update(item ?? detailedItemView.CurrentItem);
		}

		/// <summary>Shows the mods that fit the slot of the weapon on view, in place of the item list.</summary>
		public void OpenModMenu(WeaponModifierSlot slot)
		{
			modsList.ShowModifiers(detailedItemView.CurrentItem.Id, slot);
			modsList.Enabled = true;
			itemsList.Enabled = false;
			detailedItemView.SetModSlotsIconsVisibility(false);
			detailedItemView.SetModText(slot);
		}

		/// <summary>Back to the item list; a mod only tried on is taken off again.</summary>
		public void HideModMenu()
		{
			modsList.Enabled = false;
			itemsList.Enabled = true;
			detailedItemView.DetachMod(modsList.lastModifierSlot);
			detailedItemView.SetModSlotsIconsVisibility(true);
		}

		/// <summary>Tries the mod on the weapon on view.</summary>
		public void AttachMod(ulong modifier, WeaponModifierSlot slot)
		{
			detailedItemView.AttachMod(modifier, slot);
			detailedItemView.SetModText(modifier);
		}

		public void RefreshModsList()
		{
			modsList.Refresh();
		}

		public void RefreshModStats()
		{
			detailedItemView.RefreshStats();
		}

		public void AttachLastMod()
		{
			detailedItemView.AttachMod(modsList.lastModifierId, modsList.lastModifierSlot);
		}

		public void DetachSelectedMod()
		{
			detailedItemView.DetachMod(modsList.lastModifierSlot);
		}

		private void Show(ItemCategory category)
		{
			bool wasVisible = IsVisible;
			transform.gameObject.SetActive(true);
			filters[category].SelectCategory(category);
			itemsList.Mode = ItemsListMode.SelectFirst;
			if (!wasVisible)
			{
				SendActivityChanged(ActivityState.Active);
			}
		}

		private void Hide()
		{
			if (!IsVisible)
			{
				return;
			}
			if (modsList.Enabled)
			{
				HideModMenu();
			}
			transform.gameObject.SetActive(false);
			SendActivityChanged(ActivityState.NotActive);
		}

		private void SendActivityChanged(ActivityState state)
		{
			exchangeInfo.arsenalInfo = new ArsenalInfo { activityInfo = new ActivityInfo { stateChanged = true, state = state } };
			mediator.Send(exchangeInfo, this);
		}

		private static bool IsActivated(ActivityInfo info)
		{
			return info.stateChanged && info.state == ActivityState.Active;
		}

		private static ItemCategory MainCategoryOf(EquipItemInfo item)
		{
			foreach (var category in mainCategories)
			{
				if (category != ItemCategory.EquippedItems && (item.Category & category) == category)
				{
					return category;
				}
			}
			return ItemCategory.EquippedItems;
		}
	}
}
