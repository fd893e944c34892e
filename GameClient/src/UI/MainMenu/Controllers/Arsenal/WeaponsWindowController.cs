using GameClient.Network;
using GameClient.UI.MainMenu.Views;

namespace GameClient.UI.MainMenu.Controllers.Arsenal
{
    /// <summary>
    /// The weapons list of the arsenal window: selecting a weapon and opening the next arsenal group, with upgrade points
    /// once the account has enough of them, or bought with hard currency from the locked group panel.
    /// </summary>
    public class WeaponsWindowController
    {
        public void OnWeaponButtonClick(bool isOn, EquipItemInfo weapon)
        {
            MainMenuApplication.Instance.View.ArsenalView.ShowWeaponSelection(isOn, weapon);
        }

        /// <summary>Opens groups with upgrade points for as long as the account has the points the next group needs.</summary>
        public void TryOpenGroup()
        {
            var weaponListModel = MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel;
            int requirement = weaponListModel.UpgradePointsRequirement;
            if (requirement != 0 && MainMenuApplication.Instance.Model.UserInfoModel.UpgradePoints >= requirement)
            {
                OpenGroup(weaponListModel.GroupOpenPriceId, "WaitMessageOnGroupBuyAuto", TryOpenGroup);
            }
        }

        public void OnGroupBuyClick()
        {
            var weaponListModel = MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel;
            if (MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency < weaponListModel.CurrencyRequirement)
            {
                MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.HardCurrency);
                return;
            }
            OpenGroup(weaponListModel.GroupBuyPriceId, "WaitMessageOnGroupBuy", null);
        }

        private void OpenGroup(ulong priceId, string waitMessage, System.Action onOpened)
        {
            var view = MainMenuApplication.Instance.View;
            view.LockView.Enable(LocalizationManager.instance.GetLocalizedValue(waitMessage), 0.5f);
            LobbyNet.instance.RequestPurchase(priceId, result =>
            {
                view.LockView.Disable();
                MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel.RefreshUserInfo();
                view.ArsenalView.ShowArsenalGroupOpened();
                if (onOpened != null) onOpened();
            }, () =>
            {
                view.LockView.Disable();
                view.MessagesPanelView.ShowMessage(LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralHeader"),
                    LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralText"));
            });
        }
    }
}
