/*
 * Base for modal popups. Show throws away any previous instance, builds a darkened background from
 * a prefab and fades it in; once it is shown, the subclass's animation plays and the stored text
 * fades in. A click on the background calls Hide, and when the fade-out ends the objects are
 * destroyed and onWindowClosed is raised. SetUpdater must be called before Show, because the
 * concealers take the updater when they are built.
 */
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameClient.UI
{
	public abstract class SecondaryWindow : HierarchicalObject
	{
		private Transform backgroundPrefab;
		protected IObservable<IUpdatable> updater;

		private IObjectConcealer mainConcealer;
		private IObjectConcealer textConcealer;
		private Text label;
		private Text lastLabel;
		protected AnimationPlayer animationPlayer;
		private string text;

		private bool updateEnabled;

		public SecondaryWindow()
		{
			BackgroundAlpha = 200;
			// CreateAnimationPlayer runs here, inside the base constructor, so an override cannot
			// rely on fields that its own constructor sets.
			animationPlayer = CreateAnimationPlayer();
			backgroundPrefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/SecondaryWindowBackground");
		}

		public byte BackgroundAlpha { get; set; }

		public System.Action onWindowClosed
		{
			get;
			set;
		}

		protected abstract AnimationPlayer CreateAnimationPlayer();

		public bool IsVisible
		{
			get { return this.transform != null; }
		}

		public virtual void Show()
		{
			if (this.transform != null)
			{
				if (animationPlayer != null)
				{
					animationPlayer.ClearCreatedObjects();  
				}
				textConcealer = null;
				mainConcealer = null;
				Destroy();
			}
			Instantiate();

			// Hiding before showing restarts the fade from invisible.
			mainConcealer.Hide();
			mainConcealer.Show();
		}

		public virtual void Hide()
		{
			mainConcealer.Hide();
			textConcealer.Hide();
			animationPlayer.Hide();
		}

		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			this.updater = updater;
		}

		protected void SetText(string text)
		{
			this.text = text;
		}

		private void Instantiate()
		{
			transform = Object.Instantiate(backgroundPrefab);
			transform.SetParent(parent, false);
			transform.GetComponent<Image>().color = new Color32(0, 0, 0, BackgroundAlpha);
			
			var mainConcealer = new AlphaConcealer(transform.gameObject);
			mainConcealer.SetUpdater(updater);
			mainConcealer.OnShownUp.AddListener(() =>
			{
				animationPlayer.Play(transform);
				label.text = text;
				this.textConcealer.Show();
			});
			mainConcealer.OnHiddenDown.AddListener(() =>
			{
				Destroy();
				if (onWindowClosed != null)
				{
					onWindowClosed();
				}
			});
			this.mainConcealer = mainConcealer;


			label = transform.FindChildComponent<Text>("Text");
			// The label stays empty until the background has faded in.
			label.text = string.Empty;

			// The text starts hidden and is revealed in OnShownUp.
			var textConcealer = new AlphaScaleConcealer(label.gameObject, isVisible: false);
			textConcealer.SetUpdater(updater);
			this.textConcealer = textConcealer;

			transform.GetComponent<Button>().onClick.AddListener(Hide);
		}
	}
}
