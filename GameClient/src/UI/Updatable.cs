/*
 * Base for objects ticked by an updater. UpdateEnabled adds the object to or removes it from the
 * updater's observers, and SetUpdater moves an enabled object from the old updater to the new one.
 */
using UnityEngine;

namespace GameClient.UI
{
	public abstract class Updatable : IUpdatable
	{
		public Updatable()
		{
		}

		public Updatable(IObservable<IUpdatable> updater)
		{
			SetUpdater(updater);
		}

		protected bool UpdateEnabled
		{
			get
			{
				return updateEnabled;
			}

			set
			{
				// Without an updater the flag stays unchanged and only a warning is logged.
				if (updater == null)
				{
					Debug.LogWarning("Can not set UpdateEnabled, because updater == null!");
					return;
				}
				updateEnabled = value;
				if (value)
				{
					updater.AddObserver(this);
				}
				else
				{
					updater.RemoveObserver(this);
				}
			}
		}

		public virtual void SetUpdater(IObservable<IUpdatable> updater)
		{
			if (this.updater != null)
			{
				this.updater.RemoveObserver(this);
			}
			this.updater = updater;

			if (updateEnabled && updater != null)
			{
				updater.AddObserver(this);
			}
		}

		public abstract void Update();

		private bool updateEnabled;
		protected IObservable<IUpdatable> updater;
	}
}
