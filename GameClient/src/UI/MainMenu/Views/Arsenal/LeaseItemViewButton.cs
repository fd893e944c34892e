/*
 * Adds a rent button to the lease view. The button shows for leasable items that are not leased or
 * whose lease has expired, and it opens the lease options popup for the item.
 */
using GameClient.Network;
using UnityEngine;
using Button = UnityEngine.UI.Button;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class LeaseItemViewButton : LeaseItemView
	{
		public LeaseItemViewButton() : base()
		{
			// Re-evaluates the button when a lease expires, so the rent button reappears.
			OnLeaseOver += SetButtonVision;
		}
		
		public override void Init(ulong itemId)
		{
			base.Init(itemId);
			SetButtonVision();
		}

		public void SetButton(Button button)
		{
			// Detaches ToRent from a previously bound button so that button no longer opens the
			// popup.
			if (this.button != null)
			{
				this.button.onClick.RemoveListener(ToRent);
			}

			this.button = button;
			this.buttonConcealer = new SimpleObjectConcealer(button.gameObject);

			button.onClick.AddListener(ToRent);
		}

		private void ToRent()
		{
			leaseOptionsPopup.Show();
			leaseOptionsPopup.SetItem(detector.ItemInfo);
		}

		private void SetButtonVision()
		{
			if (this.button == null)
			{
				ClientMonitor.logger.Warning(Common.Debug.LogTag.Client, "buttonConcealer == null! The button will not be processed");
				return;
			}

			// An item the detector does not recognise as leasable never gets a rent button.
			if (detector.ItemInfo == null)
			{
				this.buttonConcealer.Hide();
				return;
			}

			if (this.detector.ItemPossession == null || this.detector.ItemPossession.TimeLeft <= System.TimeSpan.Zero)
			{
				this.buttonConcealer.Show();
			}
			else
			{
				this.buttonConcealer.Hide();
			}
		}

		private IObjectConcealer buttonConcealer;
		private Button button;
		private LeaseOptionsPopup leaseOptionsPopup = new LeaseOptionsPopup();
	}
}
