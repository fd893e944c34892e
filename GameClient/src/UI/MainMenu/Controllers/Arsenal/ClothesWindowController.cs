/*
 * Buys clothes through the lobby purchase request and equips owned clothes into the profile's
 * current loadout. A buy click saves both currency balances in fields, checks soft currency and,
 * if the balance is enough, shows the lock and sends the purchase. Success goes to
 * OnClothesBoughtSuccessful, which sends the buy event, then the spend events computed as saved
 * balance minus current model balance, and then refreshes the models. Failure goes to
 * OnOperationFailed, which logs, releases the lock and shows the error message. The two balance
 * fields are shared between a click and its later callbacks.
 */
#region

using System;
using Common;
using Common.Debug;
using static Common.Lobby.Protocol.L2C;
using GameClient.Analytics;
using UnityEngine;
using UnityEngine.UI;
using GameClient.Network;
using GameClient.UI.MainMenu.Models;
using GameClient.UI.MainMenu.Views;

#endregion

namespace GameClient.UI.MainMenu.Controllers.Arsenal
{
	/// <summary>
	/// Buys and equips clothes, sending analytics for the purchase and the currency spent.
	/// </summary>
	public class ClothesWindowController : IReferencingObject
    { 
        /// <summary>
        /// Written at the start of every buy click, even one that stops at the bank check, and read
        /// only by the two spend-event methods.
        /// </summary>
        private int hardCurrencySaved;
		private int softCurrencySaved;

	    /// <summary>
	    /// Has no setup to do; ArsenalController.InitReferences calls it together with the upgrade
	    /// panel's.
	    /// </summary>
	    public void InitReferences()
		{
		}

	    public void OnClothesBuyClick(EquipItemInfo itemInfo, Action onSuccesfully)
	    {
	        // The balances are saved before the check so that the spend events can later compare
	        // them with the new balances.
	        hardCurrencySaved = MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency;
            softCurrencySaved = MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency;
            // Only soft currency is checked before buying; the bank opens on the soft-currency tab
            // when the balance is short.
            if (softCurrencySaved < itemInfo.CraftRecipe.SoftCurrency)
            {
                // For example, 300 soft currency against a price of 450 opens the bank with no
                // lock or request, while a balance of exactly 450 lets the purchase go ahead.
                MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.SoftCurrency);
                return;
            }

	        // The lock is shown only after the balance check passes, so the bank path leaves the
	        // screen unlocked.
	        MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnClothesBuy"), 0.5f);
            LobbyNet.instance.RequestPurchase(itemInfo.CraftRecipe.PriceId, (result) =>
            {
                // The controller's own handling runs before the caller's callback, so the caller
                // already sees the refreshed clothes model and user info.
                OnClothesBoughtSuccessful(itemInfo);
                if (onSuccesfully != null) onSuccesfully();
            }, () =>
            {
                // The item is passed so the failure is logged with its name, id and price id.
                OnOperationFailed(itemInfo);
            });
            
	    }

        /// <summary>A clothes button of the arsenal window was switched on or off.</summary>
        public void OnClothesSelect(bool isOn, EquipItemInfo itemInfo)
        {
            // Selection only changes the view; no request is sent.
            MainMenuApplication.Instance.View.ArsenalView.ShowClothesSelection(isOn, itemInfo);
        }

        public void RefreshUserInfo()
        {
            // The clothes model is refreshed before the arsenal view, which is given null rather
            // than a particular item; ArsenalController.RefreshUserInfo calls this.
            MainMenuApplication.Instance.Model.ArsenalPanelModel.ClothesPanelModel.OnUserInfoRefresh();
            MainMenuApplication.Instance.View.ArsenalNewView.RefreshUserInfo(null);
        }

        public void OnEquipButtonClick(EquipItemPossession itemPossession)
        {
            var itemName =  LocalizationManager.instance.GetLocalizedValue(itemPossession.Name);
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnEquipClick"), 0.5f);
	        // OnEquipSuccess does nothing, so the lock enabled above is released only on failure.
	        LobbyNet.instance.RequestEquip(itemPossession.PossessionId, LobbyNet.instance.CurrentProfile.CurrentLoadout.Id, itemPossession.Slot, () =>
	        {
                OnEquipSuccess(itemPossession);
            }, MainMenuApplication.Instance.View.LockView.Disable);
        }

	    private void OnEquipSuccess(EquipItemPossession itemPossession)
	    {
	    }


        /// <summary>
        /// When itemInfo is given, the failed purchase is logged to both the Unity console and the
        /// client monitor.
        /// </summary>
        private void OnOperationFailed(EquipItemInfo itemInfo = null)
        {
            if (itemInfo != null)
            {
                // The same formatted text goes to the Unity console and to the client monitor.
                Debug.LogError(string.Format("Error! Try buy item {0}, id = {1}, priceId = {2}", itemInfo.Name, itemInfo.Id, itemInfo.CraftRecipe.PriceId));
                ClientMonitor.logger.Error(LogTag.UI, string.Format("Error! Try buy item {0}, id = {1}, priceId = {2}", itemInfo.Name, itemInfo.Id, itemInfo.CraftRecipe.PriceId));
            }
            // The lock is released and the message shown whether or not an item was given.
            MainMenuApplication.Instance.View.LockView.Disable();
			var header = LocalizationManager.instance.GetLocalizedValue("ErrorMessageClothesBuyFailedHeader");
			var text = LocalizationManager.instance.GetLocalizedValue("ErrorMessageClothesBuyFailedText");
			MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(header, text);
        }

	    private void OnClothesBoughtSuccessful(EquipItemInfo item)
	    {
	        // The buy event is sent for every successful purchase, while the spend events are sent
	        // only when a balance has dropped.
	        SendClothesBuyEvent(item.Id);
            // These events depend on the user info model already holding the balances after the
            // purchase.
            SendSpentHardCurrency(item.Id);
            SendSpentSoftCurrency(item.Id);

            MainMenuApplication.Instance.Model.ArsenalPanelModel.ClothesPanelModel.OnUserInfoRefresh();
	        MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
	    }

        private void SendSpentHardCurrency(ulong itemId)
        {
            // For example, a saved balance of 100 with 80 now in the model sends an amount of 20,
            // while 100 still in the model gives 0 and no event.
            var spentHardCurrency = hardCurrencySaved - MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency;
            if (spentHardCurrency > 0)
            {
                var gameEvent = new GameEvent("spentHardCurrency");
                // The amount is sent as a string here.
                gameEvent.AddParam("amount", spentHardCurrency.ToString());
                gameEvent.AddParam("playerLevel", MainMenuApplication.Instance.Model.UserInfoModel.UserLevel.ToString());
                gameEvent.AddParam("target", "Clothes buy, id = " + itemId.ToString());
                ClientAnalytics.instance.SendEvent(gameEvent);
            }
        }
        private void SendSpentSoftCurrency(ulong itemId)
        {
            var spentSoftCurrency = softCurrencySaved - MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency;
            if (spentSoftCurrency > 0)
            {
                // The lowercase name "spentSoftCurrency" is what this controller reports for
                // clothes purchases.
                var gameEvent = new GameEvent("spentSoftCurrency");
                gameEvent.AddParam("amount", spentSoftCurrency.ToString());
                gameEvent.AddParam("playerLevel", MainMenuApplication.Instance.Model.UserInfoModel.UserLevel.ToString());
                gameEvent.AddParam("target", "clothes buy, id = " + itemId.ToString());
                ClientAnalytics.instance.SendEvent(gameEvent);
            }
        }

        private void SendClothesBuyEvent(ulong itemId)
        {
            // Clothes purchases send "clothesBought" with the item id and player level as strings.
            var gameEvent = new GameEvent("clothesBought");
            gameEvent.AddParam("itemId", itemId.ToString());
            gameEvent.AddParam("playerLevel", MainMenuApplication.Instance.Model.UserInfoModel.UserLevel.ToString());
            ClientAnalytics.instance.SendEvent(gameEvent);
        }
	}
}
