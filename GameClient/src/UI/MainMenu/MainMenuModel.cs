/*
 * Holds the data the main-menu panels read. MainMenuModel creates one of each panel model. The
 * user info model copies its profile figures once when it is created and again on each
 * RefreshUserInfo call, so between refreshes it keeps the old numbers. The bank and premium models
 * read LobbyNet's item and user tables each time they are asked, and build new lists on every
 * read. ServerTime converts the local clock to the lobby's time for the premium countdown.
 */
using System;
using System.Collections.Generic;
using Common;
using GameClient.Network;
using GameClient.UI.MainMenu.Models;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using GameClient.UI.MainMenu.Models.ExtractableItemsWindow;
using UnityEngine.Purchasing;

namespace GameClient.UI.MainMenu
{
	/// <summary>The main menu's models.</summary>
	public class MainMenuModel
	{
		/// <summary>How far the client's clock is ahead of the lobby's.</summary>
		public static TimeSpan ClientServerTimeDiff { get { return LobbyNet.instance.ClientServerTimeDiff; } }

		/// <summary>
		/// The difference is subtracted from the local time. For example, with a difference of 5
		/// minutes and a local time of 12:05, the server time is 12:00.
		/// </summary>
		public static DateTime ServerTime { get { return DateTime.Now.Subtract(ClientServerTimeDiff); } }

		/// <summary>
		/// The constructor of this model reads LobbyNet's current profile at once, so the profile
		/// must be loaded before MainMenuModel is created.
		/// </summary>
		public readonly UserInfoModel UserInfoModel = new UserInfoModel();
		public readonly ArsenalPanelModel ArsenalPanelModel = new ArsenalPanelModel();
		public readonly BankPanelModel BankPanelModel = new BankPanelModel();
		public readonly PremiumPanelModel PremiumPanelModel = new PremiumPanelModel();
		public readonly RewardPanelModel RewardPanelModel = new RewardPanelModel();
		public readonly ExtractableItemsPanelModel ExtractableItemsPanelModel = new ExtractableItemsPanelModel();
	}

	/// <summary>
	/// The profile figures the menu shows, as read at the last refresh; the spend analytics compare a purchase's
	/// balances with the ones before it.
	/// </summary>
	public class UserInfoModel
	{
		public int UserLevel { get; private set; }
		public int Experience { get; private set; }
		public int HardCurrency { get; private set; }
		public int SoftCurrency { get; private set; }
		public int UpgradePoints { get; private set; }
		public int ArsenalGroup { get; private set; }
		public ulong League { get; private set; }
		public int Rating { get; private set; }

		public UserInfoModel()
		{
			RefreshUserInfo();
		}

		/// <summary>
		/// Each figure comes from a Profile getter. Those getters scan the possession table and add
		/// up every row of the account for the item, so the values here change only when this
		/// method runs again.
		/// </summary>
		public void RefreshUserInfo()
		{
			var profile = LobbyNet.instance.CurrentProfile;
			var items = ItemsManager.Instance;
			UserLevel = profile.Level;
			Experience = profile.Experience;
			HardCurrency = profile.HardCurrency;
			SoftCurrency = profile.OwnedAmount(items.SoftCurrencyId);
			UpgradePoints = profile.OwnedAmount(items.UpgradePointsId);
			ArsenalGroup = profile.ArsenalGroup;
			League = profile.Rating.league;
			Rating = profile.Rating.score;
		}
	}

	/// <summary>The premium subscription: the time it has left (zero or less when there is none).</summary>
	public class PremiumPanelModel
	{
		public TimeSpan GetPremiumTimeLeft()
		{
			CurrentSubscriptionStatus status;
			if (!LobbyNet.instance.Users.currentSubscriptionStatus.TryGetCopy(LobbyNet.instance.CurrentProfile.UserId, out status))
			{
				// A missing subscription row counts as no premium time left.
				return TimeSpan.Zero;
			}
			// The result is negative once the subscription has ended. For example, an end time of
			// 10:00 and a server time of 9:30 give 30 minutes.
			return status.endTime.Subtract(MainMenuModel.ServerTime);
		}
	}

	/// <summary>
	/// The bank's products: currency packs sold by the store (their bundles are in the hard- and soft-currency bundle
	/// categories) and premium bundles, bought with hard currency or with a premium voucher item.
	/// </summary>
	public class BankPanelModel
	{
		public List<CurrencyProductPriceInfo> HardCurrencyProductsInfo { get { return CurrencyProducts(ItemsManager.Instance.HardCurrencyId); } }

		public List<CurrencyProductPriceInfo> SoftCurrencyProductsInfo { get { return CurrencyProducts(ItemsManager.Instance.SoftCurrencyId); } }

		public List<PremiumProductPriceInfo> PremiumProductPriceInfo
		{
			get
			{
				var items = LobbyNet.instance.Items;
				var result = new List<PremiumProductPriceInfo>();
				ulong hardId = ItemsManager.Instance.HardCurrencyId;
				// One entry is made per subscription bundle. Among its price rows, the row in hard
				// currency sets the hard-currency cost and price, and any other currency becomes
				// the alternative. With several such rows, the last one wins. If a bundle has no
				// hard-currency row, its hard-currency cost stays 0.
				for (int i = 0; i < items.bundleSubscriptionStatusContent.count; i++)
				{
					ulong bundle = items.bundleSubscriptionStatusContent.ids[i];
					var info = new PremiumProductPriceInfo { BundleName = items.bundle.GetCopy(bundle).name };
					info.ProductName = LocalizationManager.instance.GetLocalizedValue(info.BundleName);
					foreach (var content in ItemsManager.Instance.GetPriceContentByBundleId(bundle))
					{
						if (content.currency == hardId)
						{
							info.HardCurrencyCost = content.amount;
							info.HardCurrencyPriceId = content.price;
						}
						else
						{
							info.AlternativeCurrencyId = content.currency;
							info.AlternativeCurrencyPriceId = content.price;
						}
					}
					result.Add(info);
				}
				return result;
			}
		}

		public int GetItemPossessionAmount(ulong item)
		{
			// Adds up all of the account's rows for the item and returns 0 when it owns none.
			return LobbyNet.instance.CurrentProfile.OwnedAmount(item);
		}

		/// <summary>Store products whose bundle gives the currency; the store sets their cost.</summary>
		private static List<CurrencyProductPriceInfo> CurrencyProducts(ulong currency)
		{
			var items = LobbyNet.instance.Items;
			var result = new List<CurrencyProductPriceInfo>();
			for (int i = 0; i < items.productGoogle.count; i++)
			{
				ulong bundle = items.productGoogle.ids[i];
				BundleContent content;
				// A store product is listed only if its bundle contains this currency. Only the
				// first matching content row counts.
				if (!items.bundleContent.TryCopyFirst(c => c.bundle == bundle && c.item == currency, out content))
				{
					continue;
				}
				string name = items.bundle.GetCopy(bundle).name;
				// The name joins the amount and the localized currency name, so a bundle of 500
				// reads "500" followed by that name.
				result.Add(new CurrencyProductPriceInfo {
					ProductId = bundle,
					BundleName = name,
					ProductName = content.amount + " " + LocalizationManager.instance.GetLocalizedValue(items.item.GetCopy(currency).name),
					Cost = StoreController.LocalizedPrice(name),
					LocalizedCurrencyName = LocalizationManager.instance.GetLocalizedValue("StoreCurrency")
				});
			}
			return result;
		}
	}

	public class CurrencyProductPriceInfo
	{
		/// <summary>
		/// This is the bundle id. The bank controller looks up the bundle's name from it when it
		/// starts a store purchase.
		/// </summary>
		public ulong ProductId;
		public string BundleName;
		public string ProductName;
		public decimal Cost;
		public string LocalizedCurrencyName;
	}

	public class PremiumProductPriceInfo
	{
		public string BundleName;
		public string ProductName;
		public int HardCurrencyCost;
		public ulong HardCurrencyPriceId;
		public ulong AlternativeCurrencyId;
		public ulong AlternativeCurrencyPriceId;
	}
}
