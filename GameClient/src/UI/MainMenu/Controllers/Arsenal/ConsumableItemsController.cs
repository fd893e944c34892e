/*
 * Equips and unequips consumables through the current profile's request methods. Each request is
 * wrapped in the lock view, which its callbacks release. The controller also refreshes the
 * consumables, user info and store models on demand.
 */
#region

using Common;
using GameClient.Network;
using GameClient.UI.MainMenu.Models.ArsenalWindow;

#endregion

namespace GameClient.UI.MainMenu.Controllers.Arsenal
{
    /// <summary>
    /// Equips and unequips consumables through profile requests and refreshes the consumables
    /// model.
    /// </summary>
    public class ConsumableItemsController
    {
        public void OnEquipClick(EquipItemPossession item)
        {
            var lockView = MainMenuApplication.Instance.View.LockView;
            // The lock view is kept in a local variable so that both callbacks release the same
            // view that was enabled.
            lockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnEquipClick"), 1);
            // On failure only the lock is cleared.
            LobbyNet.instance.CurrentProfile.RequiestEquip(item, () =>
            {
                lockView.Disable();
                // On success the user info view is refreshed directly, not through
                // UserInfoController.
                MainMenuApplication.Instance.View.UserInfoView.RefreshUserInfo();
            }, lockView.Disable);
        }

        public void OnUnequipClick(EquipItemPossession item)
        {
            LockWindowView lockView = MainMenuApplication.Instance.View.LockView;
            lockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnEquipClick"), 1);
            // Unequipping targets the whole Consumables slot; the item argument is not used.
            LobbyNet.instance.CurrentProfile.RequiestUnequip(EquipmentSlot.Consumables, () =>
            {
                lockView.Disable();
            });
        }

        public void OnItemBought(EquipItemInfo item)
        {
            // The consumables model is refreshed first, then user info and the store panel model.
            MainMenuApplication.Instance.Model.ArsenalPanelModel.ConsumablesModel.RefreshUserInfo();
            MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
            MainMenuApplication.Instance.Model.ArsenalPanelModel.StorePanelModel.RefreshUserInfo();
        }

        public void RefreshUserInfo()
        {
            // ArsenalController.RefreshUserInfo calls this together with the clothes refresh.
            MainMenuApplication.Instance.Model.ArsenalPanelModel.ConsumablesModel.RefreshUserInfo();
        }
    }
}
