/*
 * Keeps main-menu helpers in one place. The constructor loads every category icon sprite from
 * Resources once. It looks up icons by category name plus an "Active" or "NotActive" suffix and
 * maps category flags to tint colours. It also builds localized message-panel dialogs for lease
 * expiry, quitting, repairing and buying. Each dialog button is a closure that plays a sound and
 * then acts: it opens the bank when soft currency is too low, otherwise it forwards the request to
 * ArsenalController, and then it hides the panel.
 */
using GameClient.Audio;
using UnityEngine;
using System.Collections.Generic;
using GameClient.UI.MainMenu.Views;
using Common;

namespace GameClient.UI.MainMenu
{
	public class CommonFunctions
	{
        /// <summary>
        /// Records whether the quit dialog is meant to be showing. It is flipped on every
        /// SwitchQuitQuestion call and changed nowhere else, so it decides whether the next call
        /// shows or hides the panel.
        /// </summary>
        private bool isQuitQuestion;

        private const string CATEGORIES_IMAGES_SPRITES_PATH = "Sprites/UI/CategoriesIcons";
        /// <summary>
        /// Keyed by sprite asset name. If two loaded sprites share a name, the later one in the
        /// LoadAll array replaces the earlier one.
        /// </summary>
        private Dictionary<string, Sprite> categoriesImages = new Dictionary<string, Sprite>();

        public CommonFunctions()
        {
            // Icons are loaded eagerly here so that GetItemCategoryImage only reads the dictionary
            // and never touches Resources.
            DownloadCategoriesIcons();
        }

        public Sprite GetItemCategoryImage(ItemCategory category, bool isActive)
        {
            Sprite result;
            // The key is built from the enum text: for example, Legendary with isActive true gives
            // "LegendaryActive", and with false gives "LegendaryNotActive".
            string imageId = isActive ? category.ToString() + "Active" : category.ToString() + "NotActive";

            // On a miss, TryGetValue leaves result null, so the caller gets null after the warning
            // is logged.
            if (!categoriesImages.TryGetValue(imageId, out result))
                Debug.LogWarning("Categories images does not contains '" + category + "' sprite");

            return result;
        }

        public void ShowMessageAboutLeaseOver()
        {
            string header = LocalizationManager.instance.GetLocalizedValue("MessageLeaseOverHeader");
            string message = LocalizationManager.instance.GetLocalizedValue("MessageLeaseOverText");
            MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(header, message);
        }

        public void SwitchQuitQuestion()
		{
			// Toggling first lets one method both open and close the dialog: a call while it is
			// showing takes the else branch and hides it.
			isQuitQuestion = !isQuitQuestion;

			if (isQuitQuestion)
			{
				MessagesPanelView messagesPanelView = MainMenuApplication.Instance.View.MessagesPanelView;
				string header = LocalizationManager.instance.GetLocalizedValue("ApplicationQuitQuestionHeader");
				string message = LocalizationManager.instance.GetLocalizedValue("ApplicationQuitQuestionText");
				// "Yes" calls Application.Quit directly, without a click sound and without
				// resetting the flag.
				MessagesPanelView.ButtonParams yes = new MessagesPanelView.ButtonParams { 
					text = LocalizationManager.instance.GetLocalizedValue("Yes"), 
					action = new System.Action(Application.Quit) 
				};
				MessagesPanelView.ButtonParams back = new MessagesPanelView.ButtonParams { 
					text = LocalizationManager.instance.GetLocalizedValue("Back"), 
					action = new System.Action(() => { 
						AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
						// Calling back into this method flips the flag to false and reaches the
						// HideMessage branch, which closes the dialog.
						SwitchQuitQuestion();
					}) 
				};
				messagesPanelView.ShowMessage(header, message, new MessagesPanelView.ButtonParams[] { yes, back });
			}
			else
				MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
		}

        public void OfferToRepairItem(EquipItemPossession item)
        {
            // The cost scales with missing health out of 100. For example, Health 70 and
            // RepairCost 5 gives (100 - 70) * 5 = 150, and full health (100) gives 0.
            int reapirCost = (100 - item.Health) * item.RepairCost;

            MessagesPanelView.ButtonParams yes = new MessagesPanelView.ButtonParams
            {
                text = LocalizationManager.instance.GetLocalizedValue("Yes"),
                action = () =>
                {
                    // The cost is captured when the dialog opens but the balance is read when the
                    // button is clicked. With too little soft currency, the bank opens on its
                    // soft-currency tab instead of sending the repair request.
                    if (MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency < reapirCost)
                    {
                        AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                        MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.SoftCurrency);
                    }
                    else
                    {
                        AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                        MainMenuApplication.Instance.Controller.ArsenalController.RequestRepair(item);
                    }
                    // The panel is hidden in both branches, so the offer closes whether the repair
                    // was requested or the bank was opened.
                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                }
            };
            MessagesPanelView.ButtonParams no = new MessagesPanelView.ButtonParams
            {
                text = LocalizationManager.instance.GetLocalizedValue("No"),
                action = () =>
                {
                    AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                }
            };
            // The localized text template receives the localized item name as argument 0 and the
            // repair cost as argument 1.
            MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(
                LocalizationManager.instance.GetLocalizedValue("RepairOfferHeader"),
                string.Format(LocalizationManager.instance.GetLocalizedValue("RepairOfferText"),
                LocalizationManager.instance.GetLocalizedValue(item.Name), reapirCost),
                new MessagesPanelView.ButtonParams[] { yes, no });
        }

        public void OfferToBuyItem(EquipItemPossession item)
        {
            MessagesPanelView.ButtonParams yes = new MessagesPanelView.ButtonParams
            {
                text = LocalizationManager.instance.GetLocalizedValue("Yes"),
                action = () =>
                {
                    // This mirrors the repair offer, but the price is the item's
                    // CraftRecipe.SoftCurrency, and a successful purchase plays the buy sound
                    // instead of a click.
                    if (MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency < item.CraftRecipe.SoftCurrency)
                    {
                        AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                        MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.SoftCurrency);
                    }
                    else
                    {
                        AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buy));
                        MainMenuApplication.Instance.Controller.ArsenalController.RequestPurchase(item, null);
                    }
                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                }
            };
            MessagesPanelView.ButtonParams no = new MessagesPanelView.ButtonParams
            {
                text = LocalizationManager.instance.GetLocalizedValue("No"),
                action = () =>
                {
                    AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                }
            };
            MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(
                LocalizationManager.instance.GetLocalizedValue("BuyOfferHeader"),
                string.Format(LocalizationManager.instance.GetLocalizedValue("BuyOfferText"),
                LocalizationManager.instance.GetLocalizedValue(item.Name), item.CraftRecipe.SoftCurrency),
                new MessagesPanelView.ButtonParams[] { yes, no });
        }

        /// <summary>
        /// Tests the flags in a fixed order. A category with both CapturedWeapon and Legendary set
        /// gets the captured-weapon colour, and one with neither gets white.
        /// </summary>
        public Color32 GetCategoryColor(ItemCategory category)
        {
            if ((category & ItemCategory.CapturedWeapon) == ItemCategory.CapturedWeapon)
            {
                return new Color32(71, 133, 181, 255);
            }

            if ((category & ItemCategory.Legendary) == ItemCategory.Legendary)
            {
                return new Color32(136, 0, 252, 255);
            }

            return Color.white;
        }

        private void DownloadCategoriesIcons()
        {
            // LoadAll returns every Sprite under the folder, including sub-sprites of sliced
            // textures, and each one is stored under its own name.
            Sprite[] icons = UnityEngine.Resources.LoadAll<Sprite>(CATEGORIES_IMAGES_SPRITES_PATH);

            for (int i = 0; i < icons.Length; i++)
                categoriesImages[icons[i].name] = icons[i];
        }
	}
}
