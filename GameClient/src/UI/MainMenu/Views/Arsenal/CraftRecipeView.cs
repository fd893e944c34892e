/*
 * Shows how many units of a recipe's first required material the player owns against how many are
 * needed, and shows the craft button only once that need is met. Show stores the item, writes an
 * owned/required label and fades in the cost. The button appears only when the owned amount
 * reaches the requirement. Clicking compares soft currency with the recipe price; it opens the
 * bank when the player is short, otherwise it sends a purchase request for the stored item. Only
 * the first entry of MaterialRequirements is ever read.
 */
using Common;
using Common.Debug;
using GameClient.Network;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
    public class CraftRecipeView : IRecipeView
    {
        protected Text costText;
        protected IObjectConcealer costObjectConcealer;
        protected IObjectConcealer buyButtonConcealer;
        private EquipItemInfo currentItem;

        public CraftRecipeView(Transform rootTransform)
        {
            BindGameObjects(rootTransform);
            InitButton(rootTransform.FindChildComponent<Button>("Button"));
        }

        public virtual void Show(EquipItemInfo item)
        {
            if (item == null)
            {
                ClientMonitor.logger.Warning(LogTag.Client, "Item == null, so the recipe will be hidden");
                Hide();
                return;
            }

            currentItem = item;

            SetCostLabel();
            Show();
        }

        public virtual void Show(EquipItemPossession item)
        {
            Show((EquipItemInfo) item);
        }

        public virtual void Hide()
        {
            costObjectConcealer.Hide();
            buyButtonConcealer.Hide();
        }

        protected virtual void Show()
        {
            costObjectConcealer.Show();

            // With 3 owned and 5 required the button hides; with 5 or more it shows.
            if (GetCurrentItemAmount() >= currentItem.CraftRecipe.MaterialRequirements[0].Amount)
                buyButtonConcealer.Show();
            else
                buyButtonConcealer.Hide();
        }

        protected virtual void SetCostLabel()
        {
            // Reads like "3/5": units owned, then units required.
            costText.text = GetCurrentItemAmount() + "/" + currentItem.CraftRecipe.MaterialRequirements[0].Amount;
        }

        /// <summary>
        /// Takes the amount from the first possession whose item is the first required material, or
        /// 0 if the player owns none.
        /// </summary>
        private int GetCurrentItemAmount()
        {
            var amount = 0;
            Possession possession = new Possession();
            if (LobbyNet.instance.Users.possession.TryCopyFirst(p => p.item == currentItem.CraftRecipe.MaterialRequirements[0].Id, ref possession))
                amount = possession.amount;
            return amount;
        }

        protected virtual void InitButton(Button button)
        {
            button.onClick.AddListener(() =>
            {
                if (MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency < currentItem.CraftRecipe.SoftCurrency)
                {
                    MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.SoftCurrency);
                    return;
                }

                // The request is sent without a completion callback.
                MainMenuApplication.Instance.Controller.ArsenalController.RequestPurchase(currentItem);
            });
        }

        protected virtual void BindGameObjects(Transform rootTransform)
        {
            costText = rootTransform.FindChildComponent<Text>("CostObject/CostText");

            costObjectConcealer = new AlphaScaleConcealer(rootTransform.Find("CostObject").gameObject);
            (costObjectConcealer as AlphaScaleConcealer).SetUpdater(MainMenuApplication.Instance);

            buyButtonConcealer = new AlphaScaleConcealer(rootTransform.Find("Button").gameObject);
            (buyButtonConcealer as AlphaScaleConcealer).SetUpdater(MainMenuApplication.Instance);
        }
    }
}
