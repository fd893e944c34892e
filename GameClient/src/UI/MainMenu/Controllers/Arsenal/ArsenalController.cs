/*
 * Drives the arsenal screen's server actions. Repair, purchase, upgrade, equip, lease and
 * weapon-modifier changes each show a wait lock, send a LobbyNet request and, in the callbacks,
 * clear the lock and refresh models and views. Most success paths either refetch the profile
 * before refreshing views or go through OnItemPurchaised or OnItemEquipSuccessful. Most failures
 * go through OnError, which clears the lock and shows a localized message. RequestPurchase and
 * RequestUpgrade snapshot both currency balances first, so OnItemPurchaised can report the amounts
 * spent to analytics. After an upgrade, TryOpenArsenalGroup may chain group purchases while
 * upgrade points suffice.
 */
#region

using System;
using Common;
using Common.Lobby;
using Common.Debug;
using static Common.Lobby.Protocol.L2C;
using GameClient.Analytics;
using GameClient.Network;
using GameClient.UI.MainMenu.Models;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using GameClient.UI.MainMenu.Views;
using Debug = UnityEngine.Debug;

#endregion

namespace GameClient.UI.MainMenu.Controllers.Arsenal
{
    /// <summary>
    /// Holds the sub-controllers for the arsenal panels, together with the request methods that act
    /// on items, mods and leases.
    /// </summary>
    public class ArsenalController : IReferencingObject
    {
        public ClothesWindowController  ClothesWindowController  = new ClothesWindowController();
        public UpgradePanelController   UpgradePanelController   = new UpgradePanelController();
        public LeaseItemsController     LeaseItemsController     = new LeaseItemsController();
        public ConsumableItemsController ConsumableItemsController = new ConsumableItemsController();
        public WeaponsWindowController  WeaponsWindowController  = new WeaponsWindowController();

        /// <summary>
        /// Balances captured just before a purchase or upgrade request, for the spent-currency
        /// events; each new request overwrites them.
        /// </summary>
        private int hardCurrencySaved;
        private int softCurrencySaved;

        /// <summary>
        /// Forwards only to the clothes and upgrade-panel controllers.
        /// </summary>
        public void InitReferences()
        {
            ClothesWindowController.InitReferences();
            UpgradePanelController.InitReferences();
        }

        /// <summary>
        /// Forwards only to the clothes and consumable controllers.
        /// </summary>
        public void RefreshUserInfo()
        {
            ClothesWindowController.RefreshUserInfo();
            ConsumableItemsController.RefreshUserInfo();
        }

        /// <summary>
        /// On success the profile is refetched before any view is refreshed, so the views read the
        /// refetched data. On failure a localized repair error is shown here rather than through
        /// OnError.
        /// </summary>
        public void RequestRepair(EquipItemPossession possession)
        {
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnRepairClick"), 0.5f);
            LobbyNet.instance.RequestRepairPossession(possession.PossessionId, isSuccess =>
            {
                MainMenuApplication.Instance.View.LockView.Disable();
                if (isSuccess)
                {
                    LobbyNet.instance.RequestProfile(() =>
                        {
                            // Replaces the captured possession with the entry of the same Id in
                            // the refetched profile, so the views below get that instance rather
                            // than the one passed in.
                            possession = LobbyNet.instance.CurrentProfile.EquipItemPossessions.Find(item => item.Id == possession.Id); 
                            MainMenuApplication.Instance.View.ArsenalNewView.RefreshUserInfo(possession);
                            MainMenuApplication.Instance.View.EquipmentPreviewView.RefreshUserInfo(possession);
                            MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                        });
                }
                else
                {
                    var header = LocalizationManager.instance.GetLocalizedValue("ErrorMessageRepairFailedHeader");
                    var text = LocalizationManager.instance.GetLocalizedValue("ErrorMessageRepairFailedText");
                    MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(header, text);
                }
            });
        }

        /// <summary>
        /// A result of Ok refetches the profile and then refreshes the mods list. Any other result
        /// shows the repair-failure message, and a request that errors out goes to OnError.
        /// </summary>
        public void RequestModPurchase(ulong priceId)
        {
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnUpgradeClick"), 0.5f);
            LobbyNet.instance.RequestPurchase(priceId, (result) =>
            {
                MainMenuApplication.Instance.View.LockView.Disable();
                if (result.result == BuyBundleResult.Result.Ok)
                {
                    LobbyNet.instance.RequestProfile(() =>
                    {
                        MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                        MainMenuApplication.Instance.View.ArsenalNewView.RefreshModsList();
                    });
                }
                else
                {
                    var header = LocalizationManager.instance.GetLocalizedValue("ErrorMessageRepairFailedHeader");
                    var text = LocalizationManager.instance.GetLocalizedValue("ErrorMessageRepairFailedText");
                    MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(header, text);
                }
            }, OnError);
        }

        /// <summary>
        /// The lock is cleared as soon as the server answers, before the profile refetch, so the
        /// view updates below run with the lock already gone.
        /// </summary>
        public void RequestEquipWeaponModifier(ulong loadout, ulong weaponPossession, ulong modifierPossession)
        {
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnUpgradeClick"), 0.5f);
            LobbyNet.instance.RequestEquipWeaponModifier(loadout, weaponPossession, modifierPossession, () =>
            {
                MainMenuApplication.Instance.View.LockView.Disable();
                LobbyNet.instance.RequestProfile(() =>
                {
                    MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                    MainMenuApplication.Instance.View.ArsenalNewView.RefreshModsList();
                    // AttachLastMod runs after the list refresh, whereas the unequip path detaches
                    // the selected mod before refreshing the list.
                    MainMenuApplication.Instance.View.ArsenalNewView.AttachLastMod();
                    MainMenuApplication.Instance.View.ArsenalNewView.RefreshModStats();
                });
            }, () =>
            {
                MainMenuApplication.Instance.View.LockView.Disable();
                OnError();
            });
        }

        public void RequestUnequipWeaponModifier(ulong loadout, ulong weaponPossession, ulong modifierPossession)
        {
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnUpgradeClick"), 0.5f);
            LobbyNet.instance.RequestUnequipWeaponModifier(loadout, weaponPossession, modifierPossession, () =>
            {
                MainMenuApplication.Instance.View.LockView.Disable();
                LobbyNet.instance.RequestProfile(() =>
                {
                    MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                    MainMenuApplication.Instance.View.ArsenalNewView.DetachSelectedMod();
                    MainMenuApplication.Instance.View.ArsenalNewView.RefreshModsList();
                    MainMenuApplication.Instance.View.ArsenalNewView.RefreshModStats();
                });
            }, () =>
            {
                MainMenuApplication.Instance.View.LockView.Disable();
                OnError();
            });
        }

        /// <summary>
        /// On the purchase callback this refreshes via OnItemPurchaised and finds the possession
        /// whose Id matches the item's Id in the current profile for the preview. It then logs an
        /// ItemBought event and finally calls onSuccess.
        /// </summary>
        public void RequestPurchase(EquipItemInfo item, Action onSuccess = null)
        {
            // Snapshot for the spent-currency events; for example, 500 hard before and 350 after
            // reports 150 spent.
            hardCurrencySaved = MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency;
            softCurrencySaved = MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency;
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnUpgradeClick"));
            LobbyNet.instance.RequestPurchase(item.CraftRecipe.PriceId, result =>
            {
                OnItemPurchaised(item);

                var itemPossession = LobbyNet.instance.CurrentProfile.EquipItemPossessions.Find(it => it.Id == item.Id);
                MainMenuApplication.Instance.View.EquipmentPreviewView.RefreshUserInfo(itemPossession);
                SendItemBuyEvent(item.Id);
                if (onSuccess != null) onSuccess();
            }, OnError);
        }

        /// <summary>
        /// Items already at max level are rejected with only a warning, so no request is sent and
        /// onSuccess is not called.
        /// </summary>
        public void RequestUpgrade(EquipItemPossession item, Action onSuccess)
        {
            if (item.IsMaxLevel)
            {
                ClientMonitor.logger.Warning(LogTag.UI, "Item " + item.Name + " + has max level, so the upgrade can not be done");
                return;
            }

            hardCurrencySaved = MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency;
            softCurrencySaved = MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency;
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnUpgradeClick"));
            // The price comes from the recipe at index Level + 1, the next level; the IsMaxLevel
            // check returns before this lookup.
            LobbyNet.instance.RequestPurchase(item.UpgradeRecipes[item.Level + 1].PriceId, result =>
            {
                OnItemPurchaised(item);
                // Runs after OnItemPurchaised, which clears the lock; in the other order, that
                // Disable would remove the lock TryOpenArsenalGroup enables for the group
                // purchase.
                TryOpenArsenalGroup();
                // Reports Level + 1, the level this upgrade was bought for.
                SendItemUpgradeEvent(item.Id, item.Level + 1);
                if (onSuccess != null) onSuccess();
            }, OnError);
        }

        /// <summary>
        /// A null item is rejected with a warning. On failure, OnError clears the lock and shows an
        /// error message.
        /// </summary>
        public void RequestEquip(EquipItemPossession item, Action onSuccess = null)
        {
            if (item == null)
            {
                ClientMonitor.logger.Warning(LogTag.UI, "Item == null, it can not be equipped");
                return;
            }

            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnEquipClick"), 0.5f);
            // Equips into the item's own slot of the profile's current loadout.
            LobbyNet.instance.RequestEquip(item.PossessionId, LobbyNet.instance.CurrentProfile.CurrentLoadout.Id, item.Slot, () =>
            {
                OnItemEquipSuccessful(item);
                if (onSuccess != null) onSuccess();
             }, OnError);
        }

        /// <summary>
        /// Follows the same flow as LeaseItemsController.OnBuyButtonClick but without its
        /// hard-currency check; failure shows a fixed, unlocalized message instead of using
        /// OnError.
        /// </summary>
        public void RequestLease(LeaseRecipe recipe, Action onItemBought)
        {
            MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnLevelUp"), 1);
            LobbyNet.instance.RequestPurchase(recipe.PriceId, result =>
            {
                var listModel = MainMenuApplication.Instance.Model.ArsenalPanelModel.LeaseItemsListModel;
                listModel.RefreshUserInfo();
                // Only the first entry of the purchase result is looked up, after the lease list
                // model has been refreshed.
                var item = listModel.FindItemInPossessed(result.ItemAmountType[0].item);

                // The lock is cleared before RequestEquip, which enables its own; clearing it
                // afterwards would drop the equip lock while that request is still pending.
                MainMenuApplication.Instance.View.LockView.Disable();
                MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                RequestEquip(item.Possession);
                if (onItemBought != null)
                    onItemBought();
                
            }, () =>
            {
                MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage("Error!", "RequiestPurchaise failed...");
                MainMenuApplication.Instance.View.LockView.Disable();
            });
        }

        /// <summary>
        /// Buys the next arsenal group when a nonzero upgrade-point requirement is met, and returns
        /// true. A requirement of 0, or too few points, returns false with no request. On success
        /// it calls itself again, so several groups can open in a row; the chain ends when that
        /// check fails, which clears the lock and refreshes user info and the arsenal view. For
        /// example, a requirement of 10 with 25 points buys, while 10 with 9 points returns false.
        /// </summary>
        private bool TryOpenArsenalGroup()
        {
            var userInfoModel = MainMenuApplication.Instance.Model.UserInfoModel;
            var weaponListModel = MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel;
            var arsenalGroup = LobbyNet.instance.CurrentProfile.ArsenalGroup;
            var upgradePointsRequirement = weaponListModel.UpgradePointsRequirement;
            if (upgradePointsRequirement != 0 && userInfoModel.UpgradePoints >= upgradePointsRequirement)
            {
                MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnGroupBuyAuto"), 0.5f);
                LobbyNet.instance.RequestPurchase(weaponListModel.GroupOpenPriceId, result => 
                {
                    if (TryOpenArsenalGroup() == false)
                    {
                        MainMenuApplication.Instance.View.LockView.Disable();
                        MainMenuApplication.Instance.Model.UserInfoModel.RefreshUserInfo();
                        MainMenuApplication.Instance.View.ArsenalNewView.RefreshUserInfo(null);
                    }
                }, () =>
                {
                    ClientMonitor.logger.Error(LogTag.UI, "Arsenal group unlock failed");
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared tail of RequestPurchase and RequestUpgrade: it reports currency spent against the
        /// snapshots, clears the lock, and refreshes the user info controller and the arsenal view
        /// for the item.
        /// </summary>
        private void OnItemPurchaised(EquipItemInfo item)
        {
            SendSpentHardCurrency(item.Id);
            SendSpentSoftCurrency(item.Id);
            MainMenuApplication.Instance.View.LockView.Disable();
            MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
            MainMenuApplication.Instance.View.ArsenalNewView.RefreshUserInfo(item);
        }

        /// <summary>
        /// Common failure handler: it clears whichever lock the request enabled and shows the
        /// localized equip/upgrade failure message, whatever the request was.
        /// </summary>
        private void OnError()
        {
            MainMenuApplication.Instance.View.LockView.Disable();
            var header = LocalizationManager.instance.GetLocalizedValue("ErrorMessageEquipUpgradeFailedHeader");
            var text = LocalizationManager.instance.GetLocalizedValue("ErrorMessageEquipUpgradeFailedText");
            MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(header, text);
        }

        /// <summary>
        /// Clears the lock, updates the arsenal view and places the item on its slot of the 3D
        /// player model.
        /// </summary>
        private void OnItemEquipSuccessful(EquipItemPossession itemPossession)
        {
            MainMenuApplication.Instance.View.LockView.Disable();
            MainMenuApplication.Instance.View.ArsenalNewView.RefreshUserInfo(itemPossession);
            MainMenuApplication.Instance.View.PlayerModel3DView.SetItemToSlot(itemPossession);
        }

        /// <summary>
        /// Only a decrease is reported: a zero or negative difference, such as when the balance
        /// rose meanwhile, sends nothing.
        /// </summary>
        private void SendSpentSoftCurrency(ulong itemId)
        {
            var spentSoftCurrency = softCurrencySaved - MainMenuApplication.Instance.Model.UserInfoModel.SoftCurrency;
            if (spentSoftCurrency > 0)
            {
                var gameEvent = new GameEvent("SpentSoftCurrency");
                gameEvent.AddParam("amount", spentSoftCurrency);
                gameEvent.AddParam("playerLevel", MainMenuApplication.Instance.Model.UserInfoModel.UserLevel.ToString());
                gameEvent.AddParam("target", "weapon buy, id = " + itemId);
                ClientAnalytics.instance.SendEvent(gameEvent);
            }
        }

        /// <summary>
        /// Hard-currency counterpart of SendSpentSoftCurrency, with its own event name and target
        /// text.
        /// </summary>
        private void SendSpentHardCurrency(ulong itemId)
        {
            var spentHardCurrency = hardCurrencySaved - MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency;
            if (spentHardCurrency > 0)
            {
                var gameEvent = new GameEvent("spentHardCurrency");
                gameEvent.AddParam("amount", spentHardCurrency);
                gameEvent.AddParam("playerLevel", MainMenuApplication.Instance.Model.UserInfoModel.UserLevel.ToString());
                gameEvent.AddParam("target", "Item bought, id = " + itemId);
                ClientAnalytics.instance.SendEvent(gameEvent);
            }
        }

        private void SendItemBuyEvent(ulong itemId)
        {
            var gameEvent = new GameEvent("ItemBought");
            gameEvent.AddParam("itemId", itemId.ToString());
            gameEvent.AddParam("playerLevel", MainMenuApplication.Instance.Model.UserInfoModel.UserLevel.ToString());
            ClientAnalytics.instance.SendEvent(gameEvent);
        }

        /// <summary>
        /// RequestUpgrade passes Level + 1 as level.
        /// </summary>
        private void SendItemUpgradeEvent(ulong itemId, int level)
        {
            var gameEvent = new GameEvent("ItemUpgrade");
            gameEvent.AddParam("itemId", itemId.ToString());
            gameEvent.AddParam("playerLevel", MainMenuApplication.Instance.Model.UserInfoModel.UserLevel.ToString());
            gameEvent.AddParam("itemLevel", level.ToString());
            ClientAnalytics.instance.SendEvent(gameEvent);
        }
    }
}
