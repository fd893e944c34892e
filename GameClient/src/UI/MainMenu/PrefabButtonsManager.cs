/*
 * Pools button objects of one type. Take reuses a hidden button or creates one through the
 * supplied factory, and Hide moves a button back to the pool under the pool transform. Used
 * buttons keep the order in which they were taken, so their indexes work with TakeUsed and Hide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace GameClient.UI.MainMenu
{
	public class PrefabButtonsManager<T> where T : IPrefabButton
	{
		private Transform poolParentTransform;
		private Func<T> createNewButton;
		
		private Stack<T> unusedStack = new Stack<T>();
		private List<T> usedList = new List<T>();

		public PrefabButtonsManager(Transform poolParentTransform, Func<T> CreateButtonMethod)
		{
			this.poolParentTransform = poolParentTransform;
			createNewButton = CreateButtonMethod;
		}

        public T Take()
        {
			// Take neither reparents the button nor calls a show hook, so placing the button is
			// left to the caller.
			if (unusedStack.Count == 0) usedList.Add(createNewButton());
			else usedList.Add(unusedStack.Pop());

			return usedList[usedList.Count - 1];
        }

        public T TakeUsed(int index)
        {
			if (index < 0 || index > usedList.Count - 1)
				throw new IndexOutOfRangeException("There aren't items of type '" + typeof(T) + "'" +
						"added into the arsenal (check the items of this category in the database)");

			return usedList[index];
        }

        public void AddItemIntoPool(T item)
        {
			unusedStack.Push(item);
        }

		public int UsedPrefabsCount { get { return usedList.Count; } }

		public void Hide(int index)
		{
			unusedStack.Push(usedList[index]);
			usedList.RemoveAt(index);
			// Passing false keeps the button's local position, rotation and scale, rather than its
			// world ones, under the new parent.
			unusedStack.Peek().Transform.SetParent(poolParentTransform, false);
			unusedStack.Peek().OnPrefabHide();
		}

		public void Hide(T item)
		{
			for (int i = 0; i < UsedPrefabsCount; i++)
			{
				// T isn't constrained to a class, so == isn't available on T; casting both sides
				// to object compares references instead.
				if (((object)item) == ((object)usedList[i])) // little bit of hardcore here, due to limitations in C# generics
					Hide(i);
			}
		}

		public void HideAll()
		{
			// Hides from the end so that each removal shifts no remaining items.
			while (usedList.Count != 0)
				Hide(usedList.Count - 1);
		}
	}
}
