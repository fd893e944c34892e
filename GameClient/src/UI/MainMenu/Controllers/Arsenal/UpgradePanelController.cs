/*
 * Upgrades an item, first buying any missing crafting materials with hard currency when asked. The
 * buy-and-upgrade path sums the hard-currency cost and opens the bank if the balance falls short.
 * Otherwise it sends one purchase per material and counts pending requests in materialsCount. The
 * success that brings the count to zero refreshes the top panel and store model and starts the
 * upgrade purchase. Failures clear the lock and show a localized error, logging the material price
 * when one is given.
 */
#region

using System;
using System.Collections.Generic;
using Common.Debug;
using static Common.Lobby.Protocol.L2C;
using GameClient.Analytics;
using GameClient.Network;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using GameClient.UI.MainMenu.Views;
using UnityEngine;

#endregion

namespace GameClient.UI.MainMenu.Controllers.Arsenal
{
    public class UpgradePanelController : IReferencingObject
    {
        /// <summary>
        /// Number of material purchases still awaiting an answer, shared across calls; it is
        /// incremented per request sent and decremented by each success or failure.
        /// </summary>
        private int materialsCount;

        public void InitReferences() {}

        public void OnBuyAndUpgradeButtonClick(EquipItemPossession possession, Dictionary<CraftMaterial.Cost, int> missingMaterialsCost, Action onCompleted)
        {
            // Total hard cost is each material's per-unit HardCurrency times its missing count;
            // for example, 5×3 + 10×2 = 35, and an empty dictionary gives 0.
            var res = 0;
            foreach (var cost in missingMaterialsCost)
            {
                res += cost.Key.HardCurrency*cost.Value;
            }
            if (MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency < res)
            {
                MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.HardCurrency);
                return;
            }
            RequestPurchaiseMaterials(missingMaterialsCost, possession, onCompleted);
        }

        public void OnUpgradeButtonClick(EquipItemPossession possession, Action onComplete = null)
        {
            RequestUpgrade(possession, onComplete);
        }

        private void RequestUpgrade(EquipItemPossession possession, Action onComplete = null)
        {
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnUpgradeClick"));
            // Buys the possession's Recipe price; onComplete runs only on success, after the lock
            // has been cleared.
            LobbyNet.instance.RequestPurchase(possession.Recipe.PriceId,
                (BuyBundleResult result) =>
                 {
                     OnWeaponUpgradeSuccessful(possession);
                     if (onComplete != null) onComplete();
                 },
                () =>
                {
                    OnError();
                });
        }

        private void OnWeaponUpgradeSuccessful(EquipItemPossession possession)
        {
            var gameEvent = new GameEvent("weaponUpgrade");
            gameEvent.AddParam("itemId", possession.Id.ToString());
            gameEvent.AddParam("playerLevel", MainMenuApplication.Instance.Model.UserInfoModel.UserLevel.ToString());
            // Reports Level + 1 as the level reached.
            gameEvent.AddParam("itemLevel", (possession.Level + 1).ToString());
            ClientAnalytics.instance.SendEvent(gameEvent);

            MainMenuApplication.Instance.View.LockView.Disable(); 
        }

        private void RequestPurchaiseMaterials(Dictionary<CraftMaterial.Cost, int> missingMaterialsCost, EquipItemPossession possession, Action onCompleted)
        {
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnMaterialPurchaiseClick"), 0.5f);
            // All requests are sent at once without waiting, each for the missing quantity. With
            // two entries the count rises to 2, the first success drops it to 1 and the second to
            // 0, which starts the upgrade.
            foreach (var kv in missingMaterialsCost)
            {
                // Kept in locals so each failure callback logs its own price id.
                var key = kv.Key.PriceId;
                var value = kv.Value;
                materialsCount++;
                LobbyNet.instance.RequestPurchase(key,
                    (BuyBundleResult result) =>
                    {
                        OnPurchaiseMaterialSuccess(missingMaterialsCost, possession, onCompleted);
                    },
                    () =>
                    {
                        OnError(possession.Recipe, key);
                    }, value);
            }
        }

        private void OnPurchaiseMaterialSuccess(Dictionary<CraftMaterial.Cost, int> missingMaterialsCost, EquipItemPossession possession, Action onCompleted)
        {
            if (--materialsCount == 0)
            {
                MainMenuApplication.Instance.Controller.TopPanelController.RefreshUserInfo();
                MainMenuApplication.Instance.Model.ArsenalPanelModel.StorePanelModel.RefreshUserInfo();
                RequestUpgrade(possession, onCompleted);
            }
        }

        /// <summary>
        /// Logging happens only when a recipe with a nonzero PriceId is passed, as the
        /// material-purchase failure does; the upgrade failure calls this with no arguments.
        /// </summary>
        private void OnError(Recipe recipe = default(Recipe), ulong id = 0)
        {
            if (recipe.PriceId != 0)
            {
                Debug.LogError(string.Format("Can't buy some item in {0}. Error was occurred, when try buy price {1}", recipe.ToString(), id.ToString()));
                ClientMonitor.logger.Error(LogTag.UI, string.Format("Can't buy some item in {0}. Error was occurred, when try buy price {1}", recipe.ToString(), id.ToString()));
            }
            MainMenuApplication.Instance.View.LockView.Disable();
            var header = LocalizationManager.instance.GetLocalizedValue("ErrorMessageEquipUpgradeFailedHeader");
            var text = LocalizationManager.instance.GetLocalizedValue("ErrorMessageEquipUpgradeFailedText");
            MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(header, text);
            // A failed material purchase also counts as finished; a failed upgrade, with no
            // purchase pending, leaves the count at zero.
            if (materialsCount > 0) --materialsCount;
        }
    }
}
