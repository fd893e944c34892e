/*
 * Generic contract for adding and removing observers of type T.
 */
using System;

namespace GameClient.UI
{
	public interface IObservable<T>
	{
		void AddObserver(T observer);
		void RemoveObserver(T observer);
	}
}
