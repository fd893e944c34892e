/*
 * Base for concealers that animate showing and hiding frame by frame instead of toggling at once.
 * Show and Hide flip the logical visibility, let the subclass prepare, and register with the
 * updater. Each Update then advances the subclass animation until it reports completion, fires
 * OnShownUp or OnHiddenDown, and unregisters. With no updater the object is activated or
 * deactivated immediately.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	public abstract class UpdateAnimationObjectConcealer : SimpleObjectConcealer, IUpdatable
	{
		protected bool IsShowing { get; private set; }
		protected bool IsHiding { get; private set; }

		public Button.ButtonClickedEvent OnShownUp { get; set; }
		public Button.ButtonClickedEvent OnHiddenDown { get; set; }

		public override bool IsVisible
		{
			// Reports the requested state, which changes as soon as Show or Hide is called, not
			// when the animation ends.
			get { return isVisible; }
		}

		public UpdateAnimationObjectConcealer(GameObject gameObject) : base(gameObject)
		{
			InitCalbacks();
		}

		public UpdateAnimationObjectConcealer(GameObject gameObject, bool isVisible) : base(gameObject)
		{
			InitCalbacks();
			this.isVisible = isVisible;
		}

		public override void Show()
		{
			// A call for the state already requested is ignored; visibility starts true unless the
			// second constructor says otherwise.
			if (isVisible)
				return;

			isVisible = true;
			if (updater == null)
			{
				Debug.LogWarning("Updater == null, so anim will not be played");
				gameObject.SetActive(true);
				return;
			}
			IsShowing = true;
			IsHiding = false;
			PrepareForShowAnimation();
			updater.AddObserver(this);
		}

		public override void Hide()
		{
			if (!isVisible)
				return;

			isVisible = false;
			if (updater == null)
			{
				Debug.LogWarning("Updater == null, so anim will not be played");
				gameObject.SetActive(false);
				return;
			}
			IsShowing = false;
			IsHiding = true;
			PrepareForHideAnimation();
			updater.AddObserver(this);
		}

		public void Update()
		{
			if (IsShowing)
			{
				// The subclass step methods return true on the frame the animation finishes.
				if (UpdateShowAnimation())
				{
					OnShownUp.Invoke();
					IsShowing = false;
					updater.RemoveObserver(this);
				}
			}
			else if (IsHiding)
			{
				if (UpdateHideAnimation())
				{
					OnHiddenDown.Invoke();
					IsHiding = false;
					updater.RemoveObserver(this);
				}
			}
		}

		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			if (this.updater != null)
				this.updater.RemoveObserver(this);
			this.updater = updater;
		}

		protected abstract bool UpdateShowAnimation();
		protected abstract bool UpdateHideAnimation();

		protected abstract void PrepareForShowAnimation();
		protected abstract void PrepareForHideAnimation();

		private void InitCalbacks()
		{
			OnShownUp = new Button.ButtonClickedEvent();
			OnHiddenDown = new Button.ButtonClickedEvent();
		}

		private IObservable<IUpdatable> updater;
		private bool isVisible = true;
	}
}
