using System;
using System.Collections.Generic;
using GameClient.UI.MainMenu.Views;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// Blocks the menu while a request runs. Its message shows only once the lock has lasted the given delay, so quick
	/// replies do not flash it.
	/// </summary>
	public class LockWindowView : MonoBehaviour
	{
		private Text messageLabel;
		private GameObject messageObject;
		private float delayLeft;

		private void Awake()
		{
			messageLabel = transform.FindChildComponent<Text>("Text*");
			messageObject = messageLabel.gameObject;
			gameObject.SetActive(false);
		}

		public void Enable(string message = null, float delay = 0)
		{
			messageLabel.text = message ?? string.Empty;
			delayLeft = delay;
			messageObject.SetActive(delay <= 0);
			gameObject.SetActive(true);
			transform.SetAsLastSibling();
		}

		public void Disable()
		{
			gameObject.SetActive(false);
		}

		private void Update()
		{
			if (delayLeft > 0 && (delayLeft -= Time.deltaTime) <= 0)
			{
				messageObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// The panel that offers an advert for a reward, opened by the menu's ads button. While it is open the home panels
	/// hear it as active; its text says when no advert is ready.
	/// </summary>
	public class AdsPanelView : MonoBehaviour, IColleague<MainMenuInfo>
	{
		private IMediator<MainMenuInfo> mediator;
		private MainMenuInfo exchangeInfo;
		private Text messageLabel;

		private void Awake()
		{
			messageLabel = transform.FindChildComponent<Text>("Text*");
			transform.FindChildComponent<Button>("CloseButton*").onClick.AddListener(() => SetOpen(false));
			gameObject.SetActive(false);
		}

		/// <summary>The ads button is the panel's sibling, placed by the menu before the panel.</summary>
		public void SetMediator(IMediator<MainMenuInfo> mediator)
		{
			this.mediator = mediator;
			transform.parent.FindChildComponent<Button>("AdsPanelOpenButton*").onClick.AddListener(() => SetOpen(true));
		}

		public void Notify(MainMenuInfo info)
		{
		}

		private void SetOpen(bool open)
		{
			messageLabel.text = Advertisement.IsReady() ? string.Empty : LocalizationManager.instance.GetLocalizedValue("AdsNotReady");
			gameObject.SetActive(open);
			exchangeInfo.activityInfo.stateChanged = true;
			exchangeInfo.activityInfo.state = open ? ActivityState.Active : ActivityState.NotActive;
			mediator.Send(exchangeInfo, this);
			exchangeInfo.activityInfo.stateChanged = false;
		}
	}

	/// <summary>
	/// The map of leagues, one promotion award per league. Opened for a chosen league, it shows that league's award only;
	/// else every award.
	/// </summary>
	public class LeaguesMapView : MonoBehaviour
	{
		public ulong CustomLeagueToOpen { get; set; }
		public bool OpenCustomLeague { get; set; }

		private readonly Dictionary<ulong, LeagueAwardView> awards = new Dictionary<ulong, LeagueAwardView>();

		private void Awake()
		{
			int count = ItemsManager.Instance.LeagueIncreaseAwardInfo.Length;
			for (int league = 0; league < count; league++)
			{
				var awardTransform = transform.FindChildRecursively("LeagueAward" + league);
				if (awardTransform == null)
				{
					continue;
				}
				var award = new LeagueAwardView(awardTransform);
				award.Init((ulong)league);
				awards.Add((ulong)league, award);
			}
		}

		public void AddObserver(ILeagueAwardViewObserver observer)
		{
			foreach (var award in awards.Values)
			{
				award.AddObserver(observer);
			}
		}

		/// <summary>Redraws the awards.</summary>
		public void OnEnable()
		{
			foreach (var award in awards)
			{
				if (OpenCustomLeague && award.Key != CustomLeagueToOpen)
				{
					award.Value.Hide();
				}
				else
				{
					award.Value.Show();
				}
				award.Value.Update();
			}
		}
	}

	/// <summary>Plays the menu's effect animations: an effect prefab put on a target for the length of its animation.</summary>
	public class AnimationEffectsManager : MonoBehaviour
	{
		private const string EFFECTS_PATH = "Prefabs/UI/MainMenu/Effects/";

		private readonly List<AnimationEffectsHandler> playing = new List<AnimationEffectsHandler>();

		public AnimationEffectsHandler PlayAnim(string name, Transform target, Action onComplete = null)
		{
			var prefab = UnityEngine.Resources.Load<GameObject>(EFFECTS_PATH + name);
			var effect = prefab == null ? null : Instantiate(prefab, target, false);
			var animation = effect == null ? null : effect.GetComponent<Animation>();
			var handler = new AnimationEffectsHandler(effect, animation == null || animation.clip == null ? 0 : animation.clip.length, onComplete);
			playing.Add(handler);
			return handler;
		}

		private void Update()
		{
			playing.RemoveAll(handler => handler.Tick(Time.deltaTime));
		}
	}

	/// <summary>An effect being played; it ends after its length (at the next frame for a still effect) or when stopped.</summary>
	public class AnimationEffectsHandler
	{
		private readonly GameObject effect;
		private readonly Action onComplete;
		private float timeLeft;
		private bool stopped;

		public AnimationEffectsHandler(GameObject effect, float length, Action onComplete)
		{
			this.effect = effect;
			this.onComplete = onComplete;
			timeLeft = length;
		}

		public void Stop()
		{
			stopped = true;
			if (effect != null)
			{
				UnityEngine.Object.Destroy(effect);
			}
		}

		internal bool Tick(float deltaTime)
		{
			if (stopped)
			{
				return true;
			}
			if ((timeLeft -= deltaTime) > 0)
			{
				return false;
			}
			Stop();
			if (onComplete != null)
			{
				onComplete();
			}
			return true;
		}
	}

	/// <summary>A tutorial arrow that points at a menu object from the side given by its direction.</summary>
	public class ArrowPopup : PopupObject
	{
		private MovementDirection direction = MovementDirection.Left;

		public void SetDirection(MovementDirection direction)
		{
			this.direction = direction;
			if (transform != null)
			{
				ApplyDirection();
			}
		}

		public override void Show()
		{
			base.Show();
			ApplyDirection();
		}

		protected override Transform DownloadPrefab()
		{
			return UnityEngine.Resources.Load<Transform>("Prefabs/UI/ArrowPopup");
		}

		private void ApplyDirection()
		{
			float angle = direction == MovementDirection.Left ? 0 : direction == MovementDirection.Up ? 90
				: direction == MovementDirection.Right ? 180 : 270;
			transform.FindChildComponent<Transform>("Arrow*").localRotation = Quaternion.Euler(0, 0, angle);
		}
	}

	/// <summary>A tab button whose label takes the enabled colour while the tab is on.</summary>
	public class BookmarkView
	{
		private readonly Toggle toggle;
		private readonly Text label;

		public Color32 EnabledLabelColor { get; set; }
		public Color32 DisabledLabelColor { get; set; }

		public BookmarkView(Transform transform)
		{
			toggle = transform.GetComponent<Toggle>();
			label = transform.FindChildComponent<Text>("Text*");
			toggle.onValueChanged.AddListener(isOn => label.color = isOn ? EnabledLabelColor : DisabledLabelColor);
		}

		/// <summary>Setting it on runs the tab's listeners even when it is on already.</summary>
		public bool IsOn
		{
			get { return toggle.isOn; }
			set
			{
				if (value && toggle.isOn)
				{
					toggle.onValueChanged.Invoke(true);
				}
				else
				{
					toggle.isOn = value;
				}
			}
		}

		public void AddListener(Action<bool> listener)
		{
			toggle.onValueChanged.AddListener(isOn => listener(isOn));
		}

		public void Hide()
		{
			toggle.gameObject.SetActive(false);
		}
	}
}
