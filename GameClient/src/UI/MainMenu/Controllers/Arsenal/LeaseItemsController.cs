/*
 * Handles the lease buy button. After checking the hard-currency balance against the recipe, it
 * buys the lease, refreshes the lease list model, finds the possession granted by the first result
 * entry and equips it. With too little currency it opens the bank's hard-currency page and sends
 * no request.
 */
using System;
using static Common.Lobby.Protocol.L2C;
using GameClient.Network;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using GameClient.UI.MainMenu.Views;

namespace GameClient.UI.MainMenu.Controllers.Arsenal
{
    public sealed partial class LeaseItemsController
    {
        public void OnBuyButtonClick(LeaseRecipe recipe, Action onSuccessfully)
        {
            // For example, a balance of 40 against a CurrencyAmount of 50 opens the bank, while 50
            // or more proceeds.
            if (MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency < recipe.CurrencyAmount)
            {
                MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.HardCurrency);
                return;
            }

            var lockView = MainMenuApplication.Instance.View.LockView;
            lockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnLevelUp"), 1);
            // The trailing 1 fills the argument that UpgradePanelController uses for a material
            // count.
            LobbyNet.instance.RequestPurchase(recipe.PriceId, (BuyBundleResult result) =>
            {
                var listModel = MainMenuApplication.Instance.Model.ArsenalPanelModel.LeaseItemsListModel;
                listModel.RefreshUserInfo();
                var item = listModel.FindItemInPossessed(result.ItemAmountType[0].item);

                // The lock is cleared before OnEquipButtonClick runs, and onSuccessfully is called
                // last.
                lockView.Disable();
                MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                OnEquipButtonClick(item);
                if (onSuccessfully != null)
                    onSuccessfully();
            }, 
            () =>
            {
                MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage("Error!", "RequiestPurchaise failed...");
                lockView.Disable();
            }, 
            1);
            
        }
    }
}
