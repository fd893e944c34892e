/*
 * Shows the materials an item upgrade needs and lets the player either upgrade or buy the missing
 * materials. Awake binds the child objects, builds a pool of material buttons (the first pool
 * child is the template, the others are ready buttons) and caches localized strings. ShowRecipe
 * takes one pooled button per requirement, compares owned against required amounts, and wires the
 * upgrade or buy-materials button depending on whether anything is short. The buy path opens a
 * confirmation message whose total hard-currency cost comes from the shortages gathered in
 * ShowRecipe.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Debug;
using GameClient;
using GameClient.Audio;
using GameClient.Network;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GameClient.UI.MainMenu.Views
{
	public sealed class UpgradeRecipeView: MonoBehaviour
	{
		private Text upgradeButtonLabel;
		private Button upgradeButton;
		private Button buyMaterialsButton;
		private Transform recipeGridTransform;
		private string buyMaterialsHeaderLocalized;
		private string buyMaterialsTextLocalized;
		private Text header;
		private Transform prefabsPoolTransform;

		/// <summary>
		/// Hands out pooled buttons via Take and reclaims them via HideAll.
		/// </summary>
		private PrefabButtonsManager <MaterialButtonObject> prefabsManager;


		private string buyLocalizedStr;
		private string upgradeLocalizedStr;
		private string createLocalizedStr;
		private string buyAdditionalLocalizedStr;
		private string backLocalizedStr;



		/// <summary>
		/// Wraps one pooled material button; the click is handled by a SelectableItemHandler on
		/// pointer down, not by a Button.
		/// </summary>
		private sealed class MaterialButtonObject : IPrefabButton
		{
			private DownloadableIcon icon;
			private Text amountLabel;
			private SelectableItemHandler pointerHandler;
			private Color isEnoughtResourcesColor = Color.green;
			private Color isInsufficientlyResourcesColor = Color.red;

			public MaterialButtonObject(Transform bTransform)
			{
				Transform = bTransform;
				pointerHandler = bTransform.GetComponent<SelectableItemHandler>();
				icon = bTransform.FindChildComponent<DownloadableIcon>("ImageFill*/Image*");
				amountLabel = bTransform.FindChildComponent<Text>("CounterBg*/CounterText*");
			}

			public Transform Transform
			{
				get;
				private set;
			}

			/// <summary>
			/// An equal amount counts as enough: 5/5 is green, 4/5 is red.
			/// </summary>
			public void SetCounterLabel(int possessionAmount, int possessionRequirement)
			{
				amountLabel.color = possessionAmount < possessionRequirement ? isInsufficientlyResourcesColor : isEnoughtResourcesColor;
				amountLabel.text = string.Format("{0}/{1}", possessionAmount, possessionRequirement);
			}

			public void DownloadIcon(BaseItemInfo item)
			{
				icon.DownloadIcon(item);
			}

			public void SetParentObject(Transform parent)
			{
				Transform.SetParent(parent, false);
			}

			public void SetOnClickCallback(Action callback)
			{
				pointerHandler.OnPointerDownCallback = callback;
			}

			/// <summary>
			/// Clears the pointer callback. ShowRecipe sets a new callback only when
			/// onMaterialClick is given, so without this a reused button would keep its earlier
			/// one.
			/// </summary>
			public void OnPrefabHide()
			{
				pointerHandler.OnPointerDownCallback = null;
			}
		}

		/// <summary>
		/// Each call first hides all pooled buttons and then takes new ones, so calling it again
		/// for another item replaces the grid instead of appending to it.
		/// </summary>
		public void ShowRecipe(EquipItemPossession possession, Action<CraftMaterial> onMaterialClick = null, Action onUpgradeCompleted = null)
		{
			prefabsManager.HideAll();

			// The header is hidden for items at level 0.
			header.enabled = possession.Level != 0;
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);

			}

			Dictionary <CraftMaterial.Cost, int> prices = new Dictionary <CraftMaterial.Cost, int>();

			List <MaterialPossession> materialPossessionInStore =
				MainMenuApplication.Instance.Model.ArsenalPanelModel.StorePanelModel.MaterialPossessions;

			int totalHardPriceAmount = 0;
			bool isUpgradeEnable = true;
			// With no requirement list, only an error is logged: no buttons are added and the
			// upgrade stays enabled.
			if (possession.Recipe.MaterialRequirements == null)
			{
				ClientMonitor.instance.Log.Error(LogTag.Client, "recipe.MaterialRequirements == null", 0);
			}
			else
			foreach (var requirement in possession.Recipe.MaterialRequirements)
			{
				// A material the player does not own at all counts as an amount of 0.
				var materialPossession = materialPossessionInStore.Find(matPos => matPos.Id == requirement.Id);

				int materialAmount = 0;

				MaterialButtonObject button = prefabsManager.Take();
				button.SetParentObject(recipeGridTransform);
				if (onMaterialClick != null)
				{
					// Each button's callback reports its own requirement, since the foreach
					// variable is captured once per iteration.
					button.SetOnClickCallback(() =>
					{
						onMaterialClick.Invoke(requirement);
					});
				}
				button.DownloadIcon(requirement);
				if (materialPossession != null)
				{
					materialAmount = materialPossession.Amount;
				}
				button.SetCounterLabel(materialAmount, requirement.Amount);

				// Example: 5 required and 2 owned give a difference of 3; with a hard-currency
				// price of 10, that adds 30 and disables the upgrade.
				int difference = requirement.Amount - materialAmount;
				if (difference > 0)
				{
					// Keyed by the requirement's Price; two short requirements with equal Price
					// keys would make Add throw.
					prices.Add(requirement.Price, difference);
					isUpgradeEnable = false;
					totalHardPriceAmount += requirement.Price.HardCurrency * difference;
				}
			}

			// Old listeners are removed so a click does not also run the handler of a previously
			// shown item.
			upgradeButton.onClick.RemoveAllListeners();
			// The buy-materials button is visible only when at least one material is short, and
			// the upgrade button is clickable only when none are.
			buyMaterialsButton.gameObject.SetActive(!isUpgradeEnable);
			upgradeButton.interactable = isUpgradeEnable;
			if (isUpgradeEnable)
			{
				upgradeButton.onClick.AddListener(() =>
				{
					AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buy));
					MainMenuApplication.Instance.Controller.ArsenalController.UpgradePanelController.OnUpgradeButtonClick(possession, onUpgradeCompleted);
				});
			}
			else
			{
				buyMaterialsButton.onClick.RemoveAllListeners();
				buyMaterialsButton.onClick.AddListener(() =>
				{
					AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
					ShowBuyMaterialsQuestion(possession, prices, onUpgradeCompleted);
				});
			}
		}

		/// <summary>
		/// The getter returns null when the label was not found.
		/// </summary>
		public string BuyButtonText
		{
			get
			{
				if (upgradeButtonLabel == null)
				{
					return null;
				}
				return upgradeButtonLabel.text;
			}
			set
			{
				if (upgradeButtonLabel == null)
				{
					Debug.LogWarning("upgradeButtonLabel is not initialized");
				}
				upgradeButtonLabel.text = value;
			}
		}

		/// <summary>
		/// Recomputes the total from the shortages: for each price, its hard-currency cost times
		/// the missing count, summed over all entries, then inserted into the localized question
		/// text.
		/// </summary>
		private void ShowBuyMaterialsQuestion(EquipItemPossession item, Dictionary <CraftMaterial.Cost, int> pricesAmount, Action onUpgradeCompleted)
		{
			string itemNameStr = LocalizationManager.instance.GetLocalizedValue(item.Name);
			int totalHardPriceAmount = 0;
			foreach (var kvp in pricesAmount)
			{
				totalHardPriceAmount += kvp.Key.HardCurrency * kvp.Value;
			}
			MessagesPanelView.ButtonParams buyBtInfo = new MessagesPanelView.ButtonParams
			{
				text = buyAdditionalLocalizedStr,
				action = () =>
				{
					// The message is hidden right after the request is sent; onUpgradeCompleted
					// runs only through the completion callback given to the controller, after the
					// purchase sound.
					MainMenuApplication.Instance.Controller.ArsenalController.UpgradePanelController.OnBuyAndUpgradeButtonClick(item, pricesAmount,
						() =>
						{
							AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buy));
							if (onUpgradeCompleted != null)
							{
								onUpgradeCompleted.Invoke();
							}
						});
					MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
				}
			}; MessagesPanelView.ButtonParams backBtInfo = new MessagesPanelView.ButtonParams
			{
				text = backLocalizedStr,
				action = () =>
				{
					AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
					MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
				}
			};
			MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(buyMaterialsHeaderLocalized
				, string.Format(buyMaterialsTextLocalized, totalHardPriceAmount.ToString()), new MessagesPanelView.ButtonParams[2] { buyBtInfo, backBtInfo });
		}

		/// <summary>
		/// Returns all material buttons to the pool and deactivates the view.
		/// </summary>
		public void DisableRecipe(bool buttonVisibility)
		{
			prefabsManager.HideAll();
			if (gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}
		}

		#region MonoBehaviour lifecycle
		/// <summary>
		/// Binding must come first, because the pool setup reads the prefabs-pool transform that
		/// binding assigns.
		/// </summary>
		private void Awake()
		{
			BindGameObjects();
			InitPrefabsManager();
			FillPrefabsManager();
			GetLocalizedStrings();
		}

		private void BindGameObjects()
		{
			upgradeButton = transform.FindChildComponent<Button>("UpgradeButton*");
			recipeGridTransform = transform.Find("RecipeGrid*");
			prefabsPoolTransform = transform.Find("PrefabsPool*");
			header = transform.FindChildComponent<Text>("Header*");
			buyMaterialsButton = transform.FindChildComponent<Button>("BuyMaterialsButton");
			upgradeButtonLabel = transform.FindChildComponent<Text>("UpgradeButton*/Text*");
		}

		private void GetLocalizedStrings()
		{
			buyLocalizedStr = LocalizationManager.instance.GetLocalizedValue("Buy");
			upgradeLocalizedStr = LocalizationManager.instance.GetLocalizedValue("Upgrade");
			createLocalizedStr = LocalizationManager.instance.GetLocalizedValue("ToCreate");
			buyMaterialsTextLocalized = LocalizationManager.instance.GetLocalizedValue("BuyMaterialsQuestionText");
			buyMaterialsHeaderLocalized = LocalizationManager.instance.GetLocalizedValue("BuyMaterialsQuestionHeader");
			buyAdditionalLocalizedStr = LocalizationManager.instance.GetLocalizedValue("BuyMaterials");
			backLocalizedStr = LocalizationManager.instance.GetLocalizedValue("Back");
		}

		private void InitPrefabsManager()
		{
			// Child 0 serves only as the template for new buttons and is never added to the pool
			// itself.
			var prefab = prefabsPoolTransform.GetChild(0);
			Func<MaterialButtonObject> instantiatePrefabs = delegate { return new MaterialButtonObject (Instantiate(prefab).transform); };
			prefabsManager = new PrefabButtonsManager <MaterialButtonObject>(prefabsPoolTransform, instantiatePrefabs);
		}

		private void FillPrefabsManager()
		{
			// Starts at 1 so the template is skipped; every other existing child becomes a
			// ready-made pooled button.
			for (int child = 1; child < prefabsPoolTransform.childCount; child++)
			{
				prefabsManager.AddItemIntoPool(new MaterialButtonObject (prefabsPoolTransform.GetChild(child)));
			}
		}
		#endregion
	}
}
