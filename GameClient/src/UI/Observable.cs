/*
 * Observer lists for the UI. Observable keeps a de-duplicated list for subclasses to notify.
 * ObservableForMovable registers itself with an updater while MovementEnabled is true, and on each
 * Update from that updater it calls Notify.
 */
using System.Collections.Generic;

namespace GameClient.UI
{
	public abstract class Observable<T> : IObservable<T>
	{
		public virtual void AddObserver(T observer)
		{
			// Adding an observer twice keeps one entry, so it is notified once.
			if (observers.Contains(observer) == false)
			{
				observers.Add(observer);
			}
		}

		public virtual void RemoveObserver(T observer)
		{
			observers.Remove(observer);
		}

		protected List<T> observers = new List<T>();
	}

	public abstract class ObservableForMovable : Observable<IMovable>, IUpdatable
	{
		private IObservable<IUpdatable> updater;
		private bool movementEnabled;
		public bool MovementEnabled
		{
			get
			{
				return movementEnabled;
			}

			set
			{
				movementEnabled = value;
				if (movementEnabled)
				{
					updater.AddObserver(this);
				}
				else
				{
					updater.RemoveObserver(this);
				}
			}
		}

		public float Speed { get; set; }

		public virtual MovementDirection MovementDirection { get; set; }

		public ObservableForMovable(IObservable<IUpdatable> updater)
		{
			SetUpdater(updater);
		}

		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			if (this.updater != null)
			{
				this.updater.RemoveObserver(this);
			}
			this.updater = updater;
			// The stored flag is reapplied so that a moving object keeps moving under the new
			// updater; setting MovementEnabled directly needs an updater already set.
			if (updater != null)
				MovementEnabled = movementEnabled;
		}

		public virtual void Update()
		{
			Notify();
		}

		protected abstract void Notify();
	}
}
