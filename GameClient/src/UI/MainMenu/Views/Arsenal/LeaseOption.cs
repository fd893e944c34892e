/*
 * Displays one lease recipe's duration and currency cost in an instance of a prefab loaded from
 * Resources. SetRecipe may come before or after Instantiate, because the recipe is stored and
 * drawn only once the instance exists.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class LeaseOption : HierarchicalObject
	{
		public LeaseOption() : base()
		{
			// Called from the base constructor, so a subclass override of DownloadPrefab runs
			// before the subclass constructor body.
			DownloadPrefab();
		}
		
		public virtual void SetRecipe(LeaseRecipe recipe)
		{
			currentRecipe = recipe;
			ApplyRecipe();
		}

		public void Instantiate()
		{
			transform = Object.Instantiate(prefab);
			BindGameObjects(transform);
			ApplyRecipe();
		}

		public void Destroy()
		{
			if (transform != null)
			{
				Object.Destroy(transform.gameObject);
			}
		}
		
		protected virtual void ApplyRecipe()
		{
			// Nothing is drawn before Instantiate, or for a recipe whose PriceId is 0.
			if (transform == null || currentRecipe.PriceId == 0)
			{
				return;
			}

			durationLabel.text = MainMenuApplication.Instance.View.TimeSpanToString(currentRecipe.Duration) + " -";
			costLabel.text = currentRecipe.CurrencyAmount.ToString();
		}
		
		protected virtual void BindGameObjects(Transform rootTransform)
		{
			this.durationLabel = rootTransform.FindChildComponent<Text>("Duration*");
			this.costLabel = rootTransform.FindChildComponent<Text>("Cost*");
		}

		protected virtual void DownloadPrefab()
		{
			this.prefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/LeaseOption");
		}

		protected Transform prefab;
		protected Text durationLabel;
		protected Text costLabel;
		protected LeaseRecipe currentRecipe;
	}
}
