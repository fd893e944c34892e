/*
 * Clickable lease option: a click leases the recipe through the arsenal controller, passing
 * OnItemBought's Invoke as the callback, or opens the bank's hard currency page when the player
 * cannot pay.
 */
using GameClient.Network;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class LeaseOptionButton : LeaseOption
	{
		public LeaseOptionButton() : base()
		{
			OnItemBought = new Button.ButtonClickedEvent();
		}
		
		public Button.ButtonClickedEvent OnItemBought { get; private set; }

		protected override void BindGameObjects(Transform rootTransform)
		{
			base.BindGameObjects(rootTransform);
			var button = rootTransform.GetComponent<Button>();
			button.onClick.AddListener(LeaseItem);
		}

		protected override void DownloadPrefab()
		{
			prefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/LeaseOptionButton");
		}

		private void LeaseItem()
		{
			// The cost is compared with hard currency only, and insufficient funds send the player
			// to the bank without making a request.
			if (MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency < currentRecipe.CurrencyAmount)
			{
				MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.HardCurrency);
				return;
			}

			MainMenuApplication.Instance.Controller.ArsenalController.RequestLease(currentRecipe, OnItemBought.Invoke);
		}
	}
}
