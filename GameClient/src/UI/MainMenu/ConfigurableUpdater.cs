/*
 * Relays an upstream update source to its own observers. It registers itself with the upstream
 * updater only while it has at least one observer, and unregisters once the last observer leaves.
 * SetUpdater moves that registration from the old source to the new one.
 */
using System;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu
{
    public class ConfigurableUpdater : Observable<IUpdatable>, IUpdatable
    {
        public float UpdateInterval { set; get; }

        private IObservable<IUpdatable> updater;
        protected float time;

        public ConfigurableUpdater(IObservable<IUpdatable> updater)
        {
            this.updater = updater;
        }

        /// <summary>
        /// Always detaches from the old updater. It attaches to the new one only if it is non-null
        /// and observers are already waiting, so a listener-free updater is never subscribed.
        /// </summary>
        public void SetUpdater(IObservable<IUpdatable> updater)
        {
            if (this.updater != null)
                this.updater.RemoveObserver(this);

            this.updater = updater;

            if (updater == null || observers.Count == 0)
                return;

            updater.AddObserver(this);
        }

        public void Update()
        {
        }

        /// <summary>
        /// Null and duplicate observers are ignored. Only the transition from zero to one observer
        /// subscribes this instance upstream, which avoids registering twice.
        /// </summary>
        public override void AddObserver(IUpdatable observer)
        {
            if (!observers.Contains(observer) && observer != null)
            {
                observers.Add(observer);
                
                if (updater == null)
                    return;

                if (observers.Count == 1)
                    updater.AddObserver(this);
            }
        }

        public override void RemoveObserver(IUpdatable observer)
        {
            if (observers != null)
                observers.Remove(observer);
			
            if (updater == null)
                return;

            // Removing the last observer unsubscribes upstream. Removing an observer that was
            // never added can also unsubscribe when the list is already empty.
            if (observers.Count == 0)
                updater.RemoveObserver(this);
        }
    }
}
