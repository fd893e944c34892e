/*
 * Component form of the observer list: a MonoBehaviour that adds each observer once, removes it on
 * request and leaves Notify to subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameClient.UI
{
	public abstract class ObservableMonoBehaviour<T> : MonoBehaviour, IObservable<T>
	{
		public virtual void AddObserver(T observer)
		{
			if (observers.Contains(observer))
			{
				return;
			}
			observers.Add(observer);
		}

		public virtual void RemoveObserver(T observer)
		{
			observers.Remove(observer);
		}

		protected List<T> observers = new List<T>();

		protected abstract void Notify();
	}
}
