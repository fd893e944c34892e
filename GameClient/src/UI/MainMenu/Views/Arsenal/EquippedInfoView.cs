/*
 * Shows either an Equipped label or an equip button for an owned item. A click asks the arsenal
 * controller to equip the item, and the completion callback reports to the mediator. SetItem
 * decides which of the two is visible, and Hide clears both.
 */
using UnityEngine;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class EquippedInfoView : IColleague<ArsenalInfo>
	{
		private IObjectConcealer textConcealer;
		private IObjectConcealer buttonConcealer;
		private EquipItemPossession currentItem;
		private IMediator<ArsenalInfo> mediator;
		private ArsenalInfo exchangeInfo;
		
		public EquippedInfoView(Transform rootTransform)
		{
			this.InitButton(rootTransform.FindChildComponent<UnityEngine.UI.Button>("Button"));
			this.BindGameObjects(rootTransform);
		}
		
		public void SetMediator(IMediator<ArsenalInfo> mediator)
		{
			this.mediator = mediator;
		}

		public void SetItem(EquipItemPossession item)
		{
			this.currentItem = item;

			// No possession or a zero amount means the item is not owned, so neither the label nor
			// the button shows.
			if (item == null || item.Amount.Equals(0))
			{
				this.Hide();
				return;
			}

			if (item == null)
			{
				ClientMonitor.logger.Warning(Common.Debug.LogTag.Client, "Item == null, so equipped info view will be hidden");
				this.Hide();
				return;
			}

			if (item.IsEquipped)
			{
				this.textConcealer.Show();
				this.buttonConcealer.Hide();
			}
			else
			{
				this.textConcealer.Hide();
				this.buttonConcealer.Show();
			}
		}

		public void Hide()
		{
			this.textConcealer.Hide();
			this.buttonConcealer.Hide();
		}

		public void Notify(ArsenalInfo info)
		{
		}

		private void BindGameObjects(Transform rootTransform)
		{
			this.textConcealer = new SimpleObjectConcealer(rootTransform.Find("EquippedText").gameObject);
			this.buttonConcealer = new SimpleObjectConcealer(rootTransform.Find("Button").gameObject);
		}

		private void InitButton(UnityEngine.UI.Button button)
		{
			button.onClick.AddListener(() =>
			{
				// currentItem is read at click time, so the request uses whichever possession
				// SetItem stored last.
				MainMenuApplication.Instance.Controller.ArsenalController.RequestEquip(currentItem, SendItemEquipped);
			});
		}

		private void SendItemEquipped()
		{
			if (this.mediator == null)
			{
				return;
			}

			// itemEquipped is reset after sending so that later messages built from the same
			// exchangeInfo do not carry it.
			this.exchangeInfo.itemEquipped = true;
			this.exchangeInfo.itemSelected = this.currentItem;
			this.mediator.Send(this.exchangeInfo, this);
			this.exchangeInfo.itemEquipped = false;
		}
	}
}
