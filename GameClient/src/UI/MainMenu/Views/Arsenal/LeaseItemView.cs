/*
 * Tracks whether an item is leasable and leased, showing its activity objects and a countdown of
 * the remaining lease time. Init runs the lease detector for an item id, then stays subscribed to
 * the updater only while a possession exists, so Update ticks the timer. When the time runs out,
 * it unsubscribes, hides the timer and raises OnLeaseOver. BindTimerText must be called before
 * Init, which uses the timer concealer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class LeaseItemView : IUpdatable
	{
		public event Action OnLeaseOver;
		
		protected List<IObjectConcealer> activityObjects = new List<IObjectConcealer>();
		protected LeaseItemDetector detector = new LeaseItemDetector();
		protected Text timerLabel;
		protected IObjectConcealer timerConcealer;
		
		protected IObservable<IUpdatable> updater;

		public LeaseEquipItemInfo CurrentItem { get { return this.detector.ItemInfo; } }
		public LeaseEquipItemPossession CurrentPossession { get { return this.detector.ItemPossession; } }

		public virtual void Init(ulong itemId)
		{
			this.detector.Detect(itemId);

			// Activity objects are shown for any leasable item, whether it is leased or not.
			if (this.detector.ItemInfo == null)
			{
				this.DisableActivityObjects();
			}
			else
			{
				this.EnableActivityObjects();
			}

			if (this.detector.ItemPossession == null)
			{
				this.timerConcealer.Hide();

				if (updater != null)
				{
					updater.RemoveObserver(this);
				}
			}
			else
			{
				this.timerConcealer.Show();
				// Update fills in the timer text right away instead of waiting for the first tick.
				this.Update();

				if (updater != null)
				{
					updater.AddObserver(this);
				}
			}
		}

		public void AddActivityObjects(params IObjectConcealer[] obj)
		{
			for (int i = 0; i < obj.Length; i++)
			{
				this.activityObjects.Add(obj[i]);
			}
		}

		public void BindTimerText(Text label)
		{
			this.timerLabel = label;
			this.timerConcealer = new SimpleObjectConcealer(label.gameObject);
		}
		
		private void EnableActivityObjects()
		{
			for (int i = 0; i < this.activityObjects.Count; i++)
			{
				this.activityObjects[i].Show();
			}
		}

		private void DisableActivityObjects()
		{
			for (int i = 0; i < this.activityObjects.Count; i++)
			{
				this.activityObjects[i].Hide();
			}
		}

		/// <summary>
		/// Moves the subscription from the old updater to the new one, subscribing only if a lease
		/// is already active.
		/// </summary>
		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			if (this.updater != null)
			{
				this.updater.RemoveObserver(this);
			}

			this.updater = updater;

			if (updater == null)
			{
				return;
			}

			if (this.detector.ItemPossession != null)
			{
				updater.AddObserver(this);
			}
		}
		
		public void Update()
		{
			if (this.timerLabel == null)
			{
				ClientMonitor.logger.Trace(Common.Debug.LogTag.Client, "timerLabel == null, the time will not be updated");
				return;
			}

			if (this.detector.ItemPossession == null)
			{
				return;
			}

			// Once the time reaches zero, the view stops listening to the updater, hides the timer
			// and raises OnLeaseOver; the label is still written with the non-positive remaining
			// time.
			if (this.detector.ItemPossession.TimeLeft <= TimeSpan.Zero)
			{
				if (this.updater != null)
				{
					this.updater.RemoveObserver(this);
				}
				this.timerConcealer.Hide();
				if (OnLeaseOver != null)
				{
					OnLeaseOver();
				}
			}
			
			this.timerLabel.text = MainMenuApplication.Instance.View.TimeSpanToString(this.detector.ItemPossession.TimeLeft);
		}
	}
}
