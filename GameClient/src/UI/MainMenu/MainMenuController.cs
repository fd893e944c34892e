using System.Collections.Generic;
using GameClient.Network;
using GameClient.UI.MainMenu.Controllers;
using GameClient.UI.MainMenu.Controllers.Arsenal;
using GameClient.UI.MainMenu.Views;
using UnityEngine.Purchasing;

namespace GameClient.UI.MainMenu
{
	/// <summary>The main menu's controllers.</summary>
	public class MainMenuController
	{
		public readonly ArsenalController ArsenalController = new ArsenalController();
		public readonly UserInfoController UserInfoController = new UserInfoController();
		public readonly BankController BankController = new BankController();
		public readonly RewardPanelController RewardPanelController = new RewardPanelController();
		public readonly ToBattleButtonController ToBattleButtonController = new ToBattleButtonController();

		/// <summary>The top panel's texts are the user info view's, so its controller is the user info controller.</summary>
		public UserInfoController TopPanelController { get { return UserInfoController; } }
	}

	/// <summary>Reads the profile into the user info model again and redraws the user info view.</summary>
	public class UserInfoController
	{
		public void RefreshUserInfo()
		{
			var application = MainMenuApplication.Instance;
			application.Model.UserInfoModel.RefreshUserInfo();
			application.View.UserInfoView.RefreshUserInfo();
			application.View.BankView.OnUserInfoRefresh();
		}
	}

	/// <summary>
	/// Purchases in the bank. Currency packs are sold by the platform's store, named by their bundle; the receipt of a
	/// paid one goes to the lobby, which credits the pack. Premium is bought through the lobby, with a premium voucher
	/// when the player owns one, else with hard currency.
	/// </summary>
	public class BankController
	{
		public void OnCurrencyBuyButtonClick(ulong productId)
		{
			MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnPurchase"), 0.5f);
			StoreController.InitiatePurchase(LobbyNet.instance.Items.bundle.GetCopy(productId).name,
				receipt => LobbyNet.instance.BuyProductGoogle(receipt, OnPurchaseSuccess), OnPurchaseFail);
		}

		public void OnPremiumActivateClick(PremiumProductPriceInfo priceInfo)
		{
			var application = MainMenuApplication.Instance;
			bool voucher = application.Model.BankPanelModel.GetItemPossessionAmount(priceInfo.AlternativeCurrencyId) > 0;
			if (!voucher && application.Model.UserInfoModel.HardCurrency < priceInfo.HardCurrencyCost)
			{
				application.View.BankView.Open(BankView.ProductCategory.HardCurrency);
				return;
			}
			ulong price = voucher ? priceInfo.AlternativeCurrencyPriceId : priceInfo.HardCurrencyPriceId;
			application.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnPurchase"), 0.5f);
			LobbyNet.instance.RequestPurchase(price, result => {
				application.Controller.UserInfoController.RefreshUserInfo();
				application.View.BankView.ShowPremiumActivated(priceInfo);
			}, () => application.View.BankView.ShowPremiumActivationFailed(price));
		}

		/// <summary>The store has taken a payment: the lobby's profile has the bought currency.</summary>
		public void OnPurchaseSuccess()
		{
			LobbyNet.instance.RequestProfile(() => {
				MainMenuApplication.Instance.View.LockView.Disable();
				MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
			});
		}

		public void OnPurchaseFail()
		{
			var view = MainMenuApplication.Instance.View;
			view.LockView.Disable();
			view.MessagesPanelView.ShowMessage(LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralHeader"),
				LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralText"));
		}
	}

	/// <summary>The controller the reward panel holds.</summary>
	public class RewardPanelController
	{
	}

	/// <summary>The level-up awards not yet shown, by level.</summary>
	public class AwardManager
	{
		private static AwardManager instance;

		public static AwardManager Instance { get { return instance ?? (instance = new AwardManager()); } }

		public readonly Dictionary<int, List<ItemPossession>> NotShownLevelUpAward = new Dictionary<int, List<ItemPossession>>();
	}
}
