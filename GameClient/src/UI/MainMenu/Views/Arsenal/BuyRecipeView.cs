/*
 * Shows the soft-currency price of an equipment item's craft recipe with a buy button, and asks
 * the arsenal controller to buy the item when the player can afford it. Show(item) stores the
 * item, writes the recipe's price into the label and fades in the cost and button concealers. A
 * null item hides both instead. The button handler reads the stored item, so a non-null Show has
 * to come before any click. On the purchase callback, the view reports the bought item to the
 * mediator given through SetMediator.
 */
using Common;
using Common.Debug;
using GameClient.Network;
using GameClient.Storage;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
    using UnityEngine;

    /// <summary>
    /// Acts both as a recipe view and as a mediator colleague, but it only sends ArsenalInfo;
    /// Notify ignores incoming messages.
    /// </summary>
    public class BuyRecipeView : IRecipeView, IColleague<ArsenalInfo>
    {
        protected Text costText;
        protected IObjectConcealer costObjectConcealer;
        protected IObjectConcealer buyButtonConcealer;
        protected IMediator<ArsenalInfo> mediator;
        private ArsenalInfo exchangeInfo;
        private EquipItemInfo currentItem;

        /// <summary>
        /// Expects children named "CostObject", "CostObject/CostText" and "Button" under
        /// rootTransform.
        /// </summary>
        public BuyRecipeView(Transform rootTransform)
        {
            BindGameObjects(rootTransform);
            InitButton(rootTransform.FindChildComponent<Button>("Button"));
        }

        public void SetMediator(IMediator<ArsenalInfo> mediator)
        {
            this.mediator = mediator;
        }

        public virtual void Notify(ArsenalInfo info) {}

        public virtual void Show(EquipItemInfo item)
        {
            if (item == null)
            {
                ClientMonitor.logger.Warning(LogTag.Client, "Item == null, so the recipe will be hidden");
                Hide();
                return;
            }
            // At tutorial step 4, and only for this one item id, the item's craft recipe is
            // replaced with a fixed Recipe. The replacement is written onto the passed item object
            // itself, so the label and the purchase both use it.
            if (PlayerPreferences.MainMenuTutorStep == 4 && item.Id == 2000200194)
            {
                Recipe TutorialRecipe = new Recipe(null, 0, 4000230013, 0, 0);
                item.CraftRecipe = TutorialRecipe;
            }

            currentItem = item;

            SetCostLabel();
            Show();
        }

        /// <summary>
        /// A possession is cast to EquipItemInfo and goes through the same path.
        /// </summary>
        public virtual void Show(EquipItemPossession item)
        {
            Show((EquipItemInfo)item);
        }

        public virtual void Hide()
        {
            costObjectConcealer.Hide();
            buyButtonConcealer.Hide();
        }

        protected virtual void Show()
        {
            costObjectConcealer.Show();
            buyButtonConcealer.Show();
        }

        protected virtual void SetCostLabel()
        {
            costText.text = currentItem.CraftRecipe.SoftCurrency.ToString();
        }

        protected virtual void InitButton(Button button)
        {
            button.onClick.AddListener(() =>
            {
                // A balance below the recipe price opens the bank on soft currency instead of
                // buying. An equal balance is enough: 100 against a price of 100 proceeds.
                if (MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency < currentItem.CraftRecipe.SoftCurrency)
                {
                    MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.SoftCurrency);
                    return;
                }

                // SendItemBought is handed to the controller as the callback for this request.
                MainMenuApplication.Instance.Controller.ArsenalController.RequestPurchase(currentItem, SendItemBought);
            });
        }

        protected virtual void BindGameObjects(Transform rootTransform)
        {
            costText = rootTransform.FindChildComponent<Text>("CostObject/CostText");

            // Each concealer is given MainMenuApplication.Instance as its updater right after it
            // is created.
            costObjectConcealer = new AlphaScaleConcealer(rootTransform.Find("CostObject").gameObject);
            (costObjectConcealer as AlphaScaleConcealer).SetUpdater(MainMenuApplication.Instance);

            buyButtonConcealer = new AlphaScaleConcealer(rootTransform.Find("Button").gameObject);
            (buyButtonConcealer as AlphaScaleConcealer).SetUpdater(MainMenuApplication.Instance);
        }

        private void SendItemBought()
        {
            if (mediator == null)
            {
                Debug.LogWarning("Mediator == null, so info can not be sent");
                return;
            }
            // The same exchangeInfo is reused for every send, with its fields overwritten each
            // time.
            exchangeInfo.itemSelected = currentItem;
            exchangeInfo.itemBought = true;
            mediator.Send(exchangeInfo, this);
        }
    }
}
