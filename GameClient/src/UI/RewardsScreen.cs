/*
 * Plays a rewards reveal as a small state machine driven by an external updater. Show builds or
 * reuses the screen, creates one Reward per item, and enters Title, where the screen and header
 * fade in. In Rewards, it enables one reward every LaunchInterval seconds and stops updating once
 * all are launched and the last one reports Opened. A click while Idle starts Hiding, which fades
 * out and then destroys the screen and its rewards. SetUpdater and Init must be called before
 * Show; otherwise Show logs and returns.
 */
using GameClient.Managers;
using GameClient.Resources;
using GameClient.UI.MainMenu;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	public class RewardsScreen : IUpdatable
	{
		public struct RewardDescription
		{
			public string name;
			public ResourceType type;
			public int amount;
			public Color color;
		}

		public float TitleShowSpeed { get; set; }
		public float LaunchInterval { get; set; }

		private IObservable<IUpdatable> updater;
		private Transform rewardPrefab;

		private bool updateEnabled;
		private float backgroundWidth;
		private Text headerLabel;
		private Image background;
		private CanvasGroup mainCanvasGroup;

		private State state;

		private readonly List<Reward> rewards = new List<Reward>();

		private RewardDescription[] items;

		private int launchedSparks;
		private float launchTime;
		private Transform parent;

		private string headerText;
		private float backgroundAlpha;

		/// <summary>
		/// Registration goes through the updater, so with no updater the flag stays unchanged and
		/// nothing is scheduled.
		/// </summary>
		private bool UpdateEnabled
		{
			get { return updateEnabled; }
			set
			{
				if (updater == null)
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
		public bool Hiding => state == State.Hiding;

		public RewardsScreen()
		{
			rewardPrefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/RewardsScreen/RewardsScreen");
			TitleShowSpeed = 2f;
			LaunchInterval = 0.2f;
			backgroundAlpha = 0.5f;
		}

		public void SetParent(Transform parent)
		{
			this.parent = parent;
		}

		public void SetTitleLabel(Text text)
		{
			// A replaced label is made invisible, because this screen drives the alpha of
			// whichever label it holds.
			if (headerLabel != null)
			{
				headerLabel.color = Color.clear;
			}

			headerLabel = text;
		}

		public void SetTitleText(string text)
		{
			headerText = text;
			if (headerLabel == null)
			{
				return;
			}
			headerLabel.text = text;
		}

		public void SetBackgroundAlpha(byte alpha)
		{
			// For example, 128 becomes about 0.502 of full opacity.
			backgroundAlpha = alpha / 255f;
			if (background != null)
			{
				background.color = new Color(background.color.r, background.color.g, background.color.b, backgroundAlpha);
			}
		}

		public void Show()
		{
			if (updater == null)
			{
				Debug.LogWarning("Updater is required for this script. Call SetUpdater function");
				return;
			}

			if (items == null || items.Length == 0)
			{
				Debug.Log("Items was not inited, so award will no be showed");
				return;
			}

			if (background == null)
			{
				Instantiate();
			}
			else
			{
				// Rewards from an earlier reveal are rebuilt so they start closed again.
				DestroyRewards();
			}

			mainCanvasGroup.alpha = 0;
			mainCanvasGroup.blocksRaycasts = true;

			PrepareRewards();

			state = State.Title;
			UpdateEnabled = true;
		}

		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			if (this.updater != null)
			{
				this.updater.RemoveObserver(this);
			}
			this.updater = updater;

			// Re-registers with the new updater only if updates were running, so an active
			// animation carries on.
			if (this.updater == null)
			{
				updateEnabled = false;
			}
			else if (updateEnabled)
			{
				this.updater.AddObserver(this);
			}
		}

		public void Update()
		{
			switch (state)
			{
				case State.Title:
					// Alpha rises linearly, so with TitleShowSpeed 2 the fade-in takes 0.5 s. The
					// header is faded by hand because it may be an external Text outside the
					// canvas group.
					var nextAlpha = mainCanvasGroup.alpha + TitleShowSpeed * Time.deltaTime;
					if (nextAlpha >= 1)
					{
						headerLabel.color = new Color(headerLabel.color.r, headerLabel.color.g, headerLabel.color.b, 1);
						mainCanvasGroup.alpha = 1;
						state = State.Rewards;
					}
					else
					{
						headerLabel.color = new Color(headerLabel.color.r, headerLabel.color.g, headerLabel.color.b, nextAlpha);
						mainCanvasGroup.alpha = nextAlpha;
					}
					break;
				case State.Rewards:
					// At most one reward starts per frame, and only after LaunchInterval seconds
					// have passed since the previous launch.
					if (launchedSparks < rewards.Count && Time.time - launchTime >= LaunchInterval)
					{
						launchTime = Time.time;
						rewards[launchedSparks].UpdateEnabled = true;
						launchedSparks++;
					}
					// Completion is judged only by the last reward, which is the last one
					// launched.
					if (launchedSparks == rewards.Count && rewards[rewards.Count - 1].Opened)
					{
						UpdateEnabled = false;
						state = State.Idle;
					}
					break;
				case State.Hiding:
					nextAlpha = mainCanvasGroup.alpha - TitleShowSpeed * Time.deltaTime;
					if (nextAlpha <= 0)
					{
						headerLabel.color = new Color(headerLabel.color.r, headerLabel.color.g, headerLabel.color.b, 0);
						mainCanvasGroup.alpha = 0;
						state = State.Idle;
						UpdateEnabled = false;
						Destroy();
					}
					else
					{
						headerLabel.color = new Color(headerLabel.color.r, headerLabel.color.g, headerLabel.color.b, nextAlpha);
						mainCanvasGroup.alpha = nextAlpha;
					}
					break;
			}
		}

		public void Init(params RewardDescription[] items)
		{
			this.items = items;
		}

		private void Instantiate()
		{
			Transform transform = Object.Instantiate(rewardPrefab);
			if (parent == null)
			{
				transform.SetParent(GuiManager.GuiCanvas, false);
			}
			else
			{
				transform.SetParent(parent, false);
			}
			
			BindGameObjects(transform);
		}

		private enum State
		{
			Idle,
			Title,
			Rewards,
			Hiding,
		}

		private void BindGameObjects(Transform transform)
		{
			// An external label set through SetTitleLabel takes priority over the prefab's Header
			// child.
			if (headerLabel == null)
			{
				headerLabel = transform.FindChildComponent<Text>("Header");
			}
			headerLabel.text = headerText;
			background = transform.GetComponent<Image>();
			background.color = new Color(background.color.r, background.color.g, background.color.b, backgroundAlpha);
			backgroundWidth = background.GetComponent<RectTransform>().rect.width;
			mainCanvasGroup = transform.GetComponent<CanvasGroup>();
			// Clicks during the fade-in or the reward launches are ignored; only the Idle state
			// starts hiding.
			transform.GetComponent<Button>().onClick.AddListener(() => {
				if (state != State.Idle)
				{
					return;
				}
				state = State.Hiding;
				UpdateEnabled = true;
			});
		}

		private void PrepareRewards()
		{
			// The list is empty here (cleared by DestroyRewards), so one reward is built per item.
			while (items.Length > rewards.Count)
			{
				rewards.Add(CreateNewReward());
			}
			for (int i = 0; i < items.Length; i++)
			{
				rewards[i].SetAwardItem(items[i]);
			}
			while (items.Length < rewards.Count)
			{
				rewards[rewards.Count - 1].Destroy();
				rewards.RemoveAt(rewards.Count - 1);
			}
			CalculateRewardsTargetPositions();
		}

		private Reward CreateNewReward()
		{
			var reward = new Reward();
			reward.SetParent(background.transform);
			reward.SetUpdater(updater);
			return reward;
		}

		private void CalculateRewardsTargetPositions()
		{
			// Each reward gets an equal share of the screen width. Show has already rejected an
			// empty item list, so the count is never zero here.
			int rewardBlockWidth = Screen.currentResolution.width / rewards.Count;
			for (int i = 0; i < rewards.Count; i++)
			{
				rewards[i].SetWidth(rewardBlockWidth);
				float relativeXPosition = (float)i / rewards.Count;
				// Rewards lie on a parabola in anchor space: y = -x² + x + 0.35 is 0.35 at both
				// ends and 0.6 in the middle. For example, three rewards get x anchors 0, 0.333
				// and 0.667 and y values 0.35, 0.6 and 0.35. Each is shifted right by half a block
				// so it is centred in its slot.
				float relativeX = rewards.Count == 1 ? 0.5f : (float)i / (rewards.Count - 1);
				float yPosition = -(relativeX * relativeX) + relativeX + 0.35f;
				var correctPosition = new Vector2(relativeXPosition, yPosition);

				rewards[i].SetTargetAnchoredPosition(correctPosition, correctPosition, new Vector2(rewardBlockWidth / 2, 0));
			}
		}

		private void Destroy()
		{
			DestroyRewards();
			// The background Image sits on the instantiated root, so this destroys the whole
			// screen. Unity's == then reports background as null, and the next Show instantiates a
			// fresh copy.
			Object.Destroy(background.gameObject);
			UpdateEnabled = false;
		}

		private void DestroyRewards()
		{
			foreach (Reward reward in rewards)
			{
				reward.Destroy();
			}
			rewards.Clear();
			launchedSparks = 0;
		}
	}
}
