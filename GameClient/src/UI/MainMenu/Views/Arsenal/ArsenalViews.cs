using System;
using System.Collections.Generic;
using Common;
using GameClient.Network;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public enum ArsenalItemViewState
	{
		Normal,
		Selected,
		Equipped,
	}

	public enum ButtonState
	{
		Default,
		Selected,
	}

	/// <summary>A list of the arsenal's items in which one item is selected at a time.</summary>
	public interface IItemsListView
	{
	}

	/// <summary>
	/// A row of the arsenal's item list: the item's icon, name and level, and whether it is selected and equipped. Pressing
	/// it selects its item.
	/// </summary>
	public class ArsenalItemObject : Observable<IArsenalItemObjectObserver>
	{
		private readonly Transform transform;
		private readonly Text nameLabel;
		private readonly Text levelLabel;
		private readonly DownloadableIcon icon;
		private readonly GameObject selectedMark;
		private readonly GameObject equippedMark;
		private bool selected;
		private bool equipped;

		public EquipItemInfo CurrentItem { get; private set; }

		public ArsenalItemObject(Transform transform)
		{
			this.transform = transform;
			nameLabel = transform.FindChildComponent<Text>("NameAndLevel*/NameText*");
			levelLabel = transform.FindChildComponent<Text>("Level*");
			icon = transform.FindChildComponent<DownloadableIcon>("IconFillZone*/Icon*");
			selectedMark = transform.FindChildObject("IconActive*");
			equippedMark = transform.FindChildObject("EquippedMark*");
			transform.FindChildComponent<Button>("Button*").onClick.AddListener(() => {
				foreach (var observer in new List<IArsenalItemObjectObserver>(observers))
				{
					observer.SelectItem(CurrentItem);
				}
			});
		}

		public void SetParent(Transform parent)
		{
			transform.SetParent(parent, false);
		}

		public void Update(EquipItemInfo item)
		{
			CurrentItem = item;
			transform.name = item.Id.ToString();
			nameLabel.text = LocalizationManager.instance.GetLocalizedValue(item.Name);
			var possession = MainMenuApplication.Instance.Model.ArsenalPanelModel.TryGetPossession(item);
			levelLabel.text = possession == null ? string.Empty : possession.Level.ToRomanString();
			icon.DownloadIcon(item);
			equipped = possession != null && MainMenuApplication.Instance.Model.ArsenalPanelModel.GetIsItemEquipped(item);
			equippedMark.SetActive(equipped);
		}

		/// <summary>Selecting marks the row; an equipped row stays equipped whether it is selected or not.</summary>
		public void SetState(ArsenalItemViewState state)
		{
			if (state == ArsenalItemViewState.Equipped)
			{
				equipped = true;
			}
			else
			{
				selected = state == ArsenalItemViewState.Selected;
			}
			equippedMark.SetActive(equipped);
			selectedMark.SetActive(selected);
		}

		public ArsenalItemViewState GetViewState()
		{
			return equipped ? ArsenalItemViewState.Equipped : selected ? ArsenalItemViewState.Selected : ArsenalItemViewState.Normal;
		}

		public void Destroy(float time)
		{
			UnityEngine.Object.Destroy(transform.gameObject, time);
		}
	}

	/// <summary>A category filter button; pressing it selects its category.</summary>
	public class CategoryFilterButtonView : Observable<ICategoryFilterObserver>
	{
		private readonly Transform transform;
		private readonly Image icon;
		private readonly ItemCategory category;

		public CategoryFilterButtonView(Transform parent, ItemCategory category)
		{
			this.category = category;
			transform = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/CategoryFilterButton"), parent, false);
			transform.name = category.ToString();
			icon = transform.FindChildComponent<Image>("Icon*");
			transform.GetComponent<Button>().onClick.AddListener(() => {
				foreach (var observer in new List<ICategoryFilterObserver>(observers))
				{
					observer.SelectCategory(this.category);
				}
			});
			SetState(ButtonState.Default);
		}

		public void SetState(ButtonState state)
		{
			icon.sprite = MainMenuApplication.Instance.CommonFunctions.GetItemCategoryImage(category, state == ButtonState.Selected);
		}

		public void SetSiblingIndex(int index)
		{
			transform.SetSiblingIndex(index);
		}

		/// <summary>How visible the button is while its group folds or unfolds.</summary>
		public float Alpha
		{
			set { transform.GetComponent<CanvasGroup>().alpha = value; }
		}

		public float Height
		{
			set
			{
				var rect = (RectTransform)transform;
				rect.sizeDelta = new Vector2(rect.sizeDelta.x, value);
			}
		}
	}

	/// <summary>What a locked item needs: the arsenal group and the level.</summary>
	public class LockedItemInfoView
	{
		private readonly GameObject gameObject;
		private readonly Text groupLabel;
		private readonly Text levelLabel;
		private SimpleObjectConcealer lockedLabelConcealer;

		public LockedItemInfoView(Transform transform)
		{
			gameObject = transform.gameObject;
			groupLabel = transform.FindChildComponent<Text>("GroupText*");
			levelLabel = transform.FindChildComponent<Text>("LevelText*");
		}

		public void SetLockedLabelConcealer(SimpleObjectConcealer concealer)
		{
			lockedLabelConcealer = concealer;
		}

		public void Init(int arsenalGroup, int levelRequirement)
		{
			groupLabel.text = arsenalGroup.ToRomanString();
			levelLabel.text = levelRequirement.ToString();
		}

		public void Show()
		{
			gameObject.SetActive(true);
			if (lockedLabelConcealer != null)
			{
				lockedLabelConcealer.Show();
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			if (lockedLabelConcealer != null)
			{
				lockedLabelConcealer.Hide();
			}
		}
	}

	/// <summary>An owned item's health, with a button that offers to repair it.</summary>
	public class RepairInfoView : ShortRepairInfoView
	{
		public RepairInfoView(Transform rootTransform) : base(rootTransform)
		{
			rootTransform.FindChildComponent<Button>("RepairButton*").onClick.AddListener(() => {
				if (currentItem != null)
				{
					MainMenuApplication.Instance.CommonFunctions.OfferToRepairItem(currentItem);
				}
			});
		}
	}

	/// <summary>The soft-currency price of an owned item's next level, and the button that buys the upgrade.</summary>
	public class SoftCurrencyRecipeView : BuyRecipeView
	{
		private EquipItemPossession possession;

		public SoftCurrencyRecipeView(Transform rootTransform) : base(rootTransform)
		{
		}

		public override void Show(EquipItemInfo item)
		{
			possession = item == null ? null : MainMenuApplication.Instance.Model.ArsenalPanelModel.TryGetPossession(item);
			if (possession == null || possession.IsMaxLevel)
			{
				Hide();
				return;
			}
			SetCostLabel();
			Show();
		}

		protected override void SetCostLabel()
		{
			costText.text = possession.Recipe.SoftCurrency.ToString();
		}

		protected override void InitButton(Button button)
		{
			button.onClick.AddListener(() => {
				var application = MainMenuApplication.Instance;
				if (application.Model.UserInfoModel.SoftCurrency < possession.Recipe.SoftCurrency)
				{
					application.View.BankView.Open(BankView.ProductCategory.SoftCurrency);
					return;
				}
				var upgraded = possession;
				application.Controller.ArsenalController.RequestUpgrade(upgraded, () => {
					if (mediator != null)
					{
						mediator.Send(new ArsenalInfo { itemSelected = upgraded, itemUpgraded = true }, this);
					}
				});
			});
		}
	}

	/// <summary>The material chosen in the store, to be turned into its better relative.</summary>
	public class MaterialsUpgrader
	{
		public CraftMaterial Item { get; private set; }

		public void LoadItem(CraftMaterial item)
		{
			Item = item;
		}

		public void Clear()
		{
			Item = null;
		}
	}

	/// <summary>The store's panel of chests; the arsenal window fades it in and out through its CanvasGroup.</summary>
	public sealed class ChestsPanelView : MonoBehaviour
	{
	}

	/// <summary>
	/// One arsenal group (tier) of the weapons list: the buttons of its weapons and, while the group is locked, an overlay
	/// with what opens it; pressing the overlay shows the locked group panel.
	/// </summary>
	public sealed class ArsenalGroupView : MonoBehaviour, IPrefabButton
	{
		/// <summary>The group every account starts with; owned weapons are listed before it.</summary>
		public const int BASIC_ARSENAL_GROUP = 1;

		private Transform grid;
		private GameObject lockedObject;
		private Text upgradePointsLabel;
		private Text costLabel;

		public Transform Transform { get { return transform; } }

		private void Awake()
		{
			grid = transform.FindChildComponent<Transform>("Grid*");
			lockedObject = transform.FindChildObject("LockedObject*");
			upgradePointsLabel = transform.FindChildComponent<Text>("LockedObject*/UpgradePointsText*");
			costLabel = transform.FindChildComponent<Text>("LockedObject*/CostText*");
		}

		public void AddGameObjectPrefab(Transform weaponButton)
		{
			weaponButton.SetParent(grid, false);
		}

		/// <summary>Buttons taken back by their pool leave the grid, so only the weapons shown now are counted.</summary>
		public int GetWeaponsAmount()
		{
			return grid.childCount;
		}

		public void EnableLockedObject(int upgradePoints, int currencyAmount)
		{
			lockedObject.SetActive(true);
			upgradePointsLabel.text = upgradePoints.ToString();
			costLabel.text = currencyAmount.ToString();
		}

		public void DisableLockedObject()
		{
			lockedObject.SetActive(false);
		}

		public void SetLockedObjectButton(Action callback)
		{
			var button = lockedObject.GetComponent<Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => callback());
		}

		public void OnPrefabHide()
		{
			lockedObject.GetComponent<Button>().onClick.RemoveAllListeners();
		}
	}

	/// <summary>
	/// The arsenal's panel of the selected item: its name, the level an owned item has and the recipe of its next level,
	/// which upgrades it. The panel is open while the menu animator's "ArsenalInfoWindow" is set.
	/// </summary>
	public sealed class UpgradeItemPanelView : MonoBehaviour
	{
		private ArsenalPanelModel model;
		private Animator animator;
		private Text nameLabel;
		private Text levelLabel;
		private UpgradeRecipeView recipeView;

		public void InitReferences()
		{
			model = MainMenuApplication.Instance.Model.ArsenalPanelModel;
			animator = MainMenuApplication.Instance.GetComponent<Animator>();
		}

		private void Awake()
		{
			nameLabel = transform.FindChildComponent<Text>("NameText*");
			levelLabel = transform.FindChildComponent<Text>("LevelText*");
			recipeView = transform.FindChildComponent<UpgradeRecipeView>("UpgradeRecipe*");
		}

		public void Show(EquipItemInfo item)
		{
			FillInfo(item);
			animator.SetBool("ArsenalInfoWindow", true);
		}

		public void Hide()
		{
			animator.SetBool("ArsenalInfoWindow", false);
		}

		/// <summary>A catalogue item the account owns is shown as its possession.</summary>
		public void FillInfo(EquipItemInfo item)
		{
			var possession = item as EquipItemPossession ?? model.TryGetPossession(item);
			model.UpgradesWindowModel.CurrentItem = possession;
			nameLabel.text = LocalizationManager.instance.GetLocalizedValue(item.Name);
			levelLabel.text = possession == null ? string.Empty : possession.Level.ToRomanString();
			if (possession == null || possession.IsMaxLevel)
			{
				recipeView.DisableRecipe(false);
				return;
			}
			recipeView.ShowRecipe(possession, null, () => {
				if (possession.Slot == EquipmentSlot.Weapon)
				{
					MainMenuApplication.Instance.View.ArsenalView.ShowWeaponUpgraded(possession);
				}
				FillInfo(model.TryGetPossession(possession));
			});
		}
	}

	/// <summary>
	/// The store of upgrade materials: a MaterialChain for every chain of materials, worst material first. Choosing a
	/// material makes it the store's target.
	/// </summary>
	public sealed class StorePanelView : MonoBehaviour
	{
		private readonly MaterialsUpgrader upgrader = new MaterialsUpgrader();
		private PrefabButtonsManager<MaterialChain> chains;
		private Transform grid;

		private void Awake()
		{
			grid = transform.FindChildComponent<Transform>("Grid*");
			var pool = transform.FindChildComponent<Transform>("PrefabsPool*");
			var prefab = pool.GetChild(0);
			chains = new PrefabButtonsManager<MaterialChain>(pool, () => Instantiate(prefab).GetComponent<MaterialChain>());
		}

		public void Open()
		{
			UpdateGrid(MainMenuApplication.Instance.Model.ArsenalPanelModel.StorePanelModel.TargetItem);
		}

		/// <summary>Lays the chains out again with the amounts owned now; the given material, if any, is chosen.</summary>
		public void UpdateGrid(CraftMaterial materialToSelect)
		{
			var model = MainMenuApplication.Instance.Model.ArsenalPanelModel.StorePanelModel;
			model.RefreshUserInfo();
			chains.HideAll();
			var items = LobbyNet.instance.Items.item;
			for (int i = 0; i < items.count; i++)
			{
				ulong id = items.ids[i];
				if (ItemsManager.Instance.IsMaterial(id) && ItemsManager.Instance.GetMaterialSource(id) == 0)
				{
					var chain = chains.Take();
					chain.Transform.SetParent(grid, false);
					chain.Init(upgrader, model, grid.GetComponent<ToggleGroup>());
					chain.Load(new CraftMaterial(id, 1), materialToSelect == null ? 0 : materialToSelect.Id);
				}
			}
		}
	}
}
