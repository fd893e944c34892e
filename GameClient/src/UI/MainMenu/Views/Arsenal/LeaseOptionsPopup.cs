/*
 * Popup listing one button per lease recipe of an item. Show instantiates the window once under
 * the application transform, and SetItem or Show fill it through ApplyItem. Clicking the window
 * root or the close button, or a bought lease, calls Hide, which destroys the window.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public sealed class LeaseOptionsPopup
	{
		public LeaseOptionsPopup()
		{
			prefab = UnityEngine.Resources.Load<GameObject>("Prefabs/UI/MainMenu/LeaseOptionsPopup");
		}

		public void SetItem(LeaseEquipItemInfo item)
		{
			currentItem = item;
			ApplyItem();
		}

		public void Show()
		{
			// An open window is reused; after Hide, Unity's null check on a destroyed object lets
			// a later Show build a new window.
			if (transform != null)
			{
				return;
			}

			GameObject window = Object.Instantiate(prefab);
			BindGameObjects(window.transform);
			transform.SetParent(MainMenuApplication.Instance.transform, false);

			ApplyItem();
		}

		public void Hide()
		{
			if (transform == null)
			{
				return;
			}

			// The list is emptied so the next window starts without this window's buttons.
			optionsButtons.Clear();
			Object.Destroy(transform.gameObject);
		}

		private void BindGameObjects(Transform rootTransform)
		{
			transform = rootTransform;
			this.gridTransform = rootTransform.Find("Bg*");

			rootTransform.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Hide);
			rootTransform.FindChildComponent<UnityEngine.UI.Button>("Bg*/CloseButton*").onClick.AddListener(Hide);
		}

		private void ApplyItem()
		{
			if (currentItem == null)
			{
				return;
			}

			int i;

			// Existing buttons are reused for the first recipes, extra buttons are destroyed and
			// missing ones are created: with 3 buttons and 2 recipes, index 2 is destroyed and no
			// button is created.
			for (i = 0; i < currentItem.LeaseRecipes.Length && i < optionsButtons.Count; i++)
			{
				optionsButtons[i].SetRecipe(currentItem.LeaseRecipes[i]);
			}

			while (i < optionsButtons.Count)
			{
				optionsButtons[i].Destroy();
				optionsButtons.RemoveAt(i);
			}

			for (; i < currentItem.LeaseRecipes.Length; i++)
            {
                CreateLeaseOptionButton(currentItem.LeaseRecipes[i]);
            }
		}

		private void CreateLeaseOptionButton(LeaseRecipe recipe)
		{
			LeaseOptionButton button = new LeaseOptionButton();
			button.Instantiate();
			button.SetParent(this.gridTransform);
			button.SetRecipe(recipe);

			button.OnItemBought.AddListener(Hide);
			
			optionsButtons.Add(button);
		}
		
		private	GameObject prefab;
		private Transform transform;
		private Transform gridTransform;
		private LeaseEquipItemInfo currentItem;
		private List<LeaseOptionButton> optionsButtons = new List<LeaseOptionButton>();
	}
}
