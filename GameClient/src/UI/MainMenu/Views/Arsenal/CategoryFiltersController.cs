/*
 * Runs one collapsible group of arsenal filter buttons: the main category button stays shown,
 * while the sub-category buttons fade and shrink when the group collapses. SelectCategory chooses
 * to expand or collapse, marks the matching buttons, rewrites the breadcrumb label, and passes the
 * choice to observers and the mediator. Expanding or collapsing only sets a target alpha and
 * subscribes to the updater. Each Update then steps the animation and unsubscribes once the target
 * is reached, so nothing animates until SetUpdater has been called.
 */
using Common;
using GameClient.Network;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public class CategoryFiltersController : Observable<ICategoryFilterObserver>, ICategoryFilterObserver, IUpdatable, IColleague<ArsenalInfo>
	{
		public float TransformationSpeed { get; set; }
		public bool Expanded { get; private set; }

		private IMediator<ArsenalInfo> mediator;

		private Dictionary<ItemCategory, CategoryFilterButtonView> categories = new Dictionary<ItemCategory, CategoryFilterButtonView>();

		private Text navigationLabel;

		private Transform controllerTransform;
		private Transform decorTransform;
		private ItemCategory mainCategory;

		private IObservable<IUpdatable> updater;
		private VerticalLayoutGroup layoutGroup;

		private float defaultSpacing;
		private float currentAlpha = 1.0f;
		private float defaultHeight = 110f;
		private float resultAlpha;
		private float alphaError = 0.01f;

		private bool updateEnabled;

		/// <summary>
		/// Subscribes or unsubscribes only when the value actually changes, so the controller is
		/// never added twice; without an updater the flag stays false.
		/// </summary>
		private bool UpdateEnabled
		{
			get { return updateEnabled; }
			set
			{
				if (updater == null || updateEnabled == value)
				{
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

		public CategoryFiltersController(Transform parent)
		{
			controllerTransform = Object.Instantiate(UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/FiltersContainer"), parent, false);
			decorTransform = controllerTransform.Find("Decor");

			layoutGroup = controllerTransform.GetComponent<VerticalLayoutGroup>();
			defaultSpacing = layoutGroup.spacing;

			TransformationSpeed = 5f;
			Expanded = true;
		}

		public void SetMediator(IMediator<ArsenalInfo> mediator)
		{
			this.mediator = mediator;
		}

		public void Update()
		{
			if (!updateEnabled)
			{
				return;
			}

			if (UpdateTransformation())
			{
				UpdateEnabled = false;
			}
		}
		/// <summary>
		/// updateEnabled can only be true once an updater has been set, so a running animation
		/// moves its subscription from the old updater to the new one.
		/// </summary>
		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			if (updateEnabled)
			{
				this.updater.RemoveObserver(this);
				updater.AddObserver(this);
			}
			this.updater = updater;
		}

		public void SetMainCategory(ItemCategory category)
		{
			mainCategory = category;
			controllerTransform.name = category.ToString();

			categories[category] = new CategoryFilterButtonView(controllerTransform, category);
			categories[category].AddObserver(this);

			// Sibling index 0 keeps the main button first in the vertical layout, whatever order
			// the buttons were added in.
			categories[category].SetSiblingIndex(0);
		}

		public void AddSubCategories(params ItemCategory[] categories)
		{
			for (int i = 0; i < categories.Length; i++)
			{
				AddCategory(categories[i]);
			}
		}

		/// <summary>
		/// Expand or collapse runs first so that the Expanded flag sent to the mediator is already
		/// current: the main category closes an open group, a known category expands it, and
		/// anything else collapses it.
		/// </summary>
		public virtual void SelectCategory(ItemCategory category)
		{
			if (category == mainCategory && Expanded)
			{
				Minimize();
			}
			else if (categories.ContainsKey(category))
			{
				Expand();
			}
			else
			{
				Minimize();
			}

			foreach (var item in categories)
			{
				// A button counts as selected when all its flag bits are set in category; each
				// match notifies the observers and the mediator again.
				if ((category & item.Key) == item.Key)
				{
					item.Value.SetState(ButtonState.Selected);
					SetNavigationLabel(category);

					for (int i = 0; i < observers.Count; i++)
					{
						observers[i].SelectCategory(category);
					}

					if (category != ItemCategory.None)
					{
						SendCategorySelected(category);
					}
				}
				else
				{
					item.Value.SetState(ButtonState.Default);
				}

			}
		}
		public void SetNavigationLabel(Text label)
		{
			navigationLabel = label;
		}

		private void AddCategory(ItemCategory category)
		{
			categories[category] = new CategoryFilterButtonView(controllerTransform, category);
			categories[category].AddObserver(this);
		}

		/// <summary>
		/// Example breadcrumb: Armory/&lt;main&gt; for the main category, otherwise
		/// Armory/&lt;main&gt;/&lt;category&gt;, with the last segment in white rich text; each
		/// part is localized by its enum name.
		/// </summary>
		private void SetNavigationLabel(ItemCategory category)
		{
			if (navigationLabel == null)
			{
				return;
			}

			string arsenalLabel = LocalizationManager.instance.GetLocalizedValue("Armory");

			if (category == mainCategory)
			{
				arsenalLabel = string.Format("{0}/<color=white>{1}</color>", arsenalLabel, LocalizationManager.instance.GetLocalizedValue(mainCategory.ToString()));
			}

			if (category != mainCategory)
			{
				arsenalLabel = string.Format("{0}/{1}/<color=white>{2}</color>", arsenalLabel, LocalizationManager.instance.GetLocalizedValue(mainCategory.ToString()), LocalizationManager.instance.GetLocalizedValue(category.ToString()));
			}

			navigationLabel.text = arsenalLabel;
		}

		private void Minimize()
		{			
			Expanded = false;
			resultAlpha = 0.0f;
			UpdateEnabled = true;
		}

		private void Expand()
		{
			Expanded = true;
			resultAlpha = 1.0f;
			UpdateEnabled = true;
		}

		private bool UpdateTransformation()
		{
			bool doneTransformation = false;

			// A lone main button has nothing to fade, so the transformation finishes at once.
			if (categories.Count < 2)
			{
				return true;
			}

			// Each frame closes deltaTime*speed of the remaining gap, e.g. 0.016 s at speed 5
			// takes alpha from 1 to 0.92 when collapsing; within 0.01 of the target it snaps and
			// reports done.
			currentAlpha = Mathf.Lerp(currentAlpha, resultAlpha, Time.deltaTime * TransformationSpeed);

			if (Mathf.Abs(currentAlpha - resultAlpha) < alphaError)
			{
				currentAlpha = resultAlpha;
				doneTransformation = true;
			}

			foreach (var item in categories)
			{
				if (item.Key == mainCategory)
				{
					continue;
				}

				// An alpha of 0.5 gives a 55-unit sub-button; the main button is skipped and keeps
				// its full size.
				item.Value.Alpha = currentAlpha;
				item.Value.Height = currentAlpha * defaultHeight;

				layoutGroup.spacing = currentAlpha * defaultSpacing;
			}

			return doneTransformation;
		}

		public void Notify(ArsenalInfo info) { }

		private void SendCategorySelected(ItemCategory category)
		{
			if (mediator == null)
			{
				Debug.LogWarning("Mediator == null, can not send info");
				return;
			}

			exchangeInfo.categorySelected = category;
			exchangeInfo.categoryExpanded = Expanded;

			mediator.Send(exchangeInfo, this);
		}

		private ArsenalInfo exchangeInfo;
	}
}
