using Common.Lobby.Protocol;
using GameClient.Network;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.MatchResults
{
	/// <summary>
	/// The main menu's match results panel, a colleague of the main menu. When the menu opens after a match it shows
	/// the lobby's finish table (outcome, score, rating change) and the match award once it arrives; closing it, or
	/// opening the menu with nothing to show, tells the other panels that the award has been shown.
	/// </summary>
	public class MatchResultsView : MonoBehaviour, IColleague<MainMenuInfo>
	{
		/// <summary>
		/// The player's rating (league and score) when the lobby last confirmed a match; the results are shown
		/// against it.
		/// </summary>
		public static Common.Rating LastFixedRating { get; private set; }

		/// <summary>The match whose results were shown last, so that a later menu does not show them again.</summary>
		private static ulong shownMatchId;

		/// <summary>The last match award; it may come while the menu is loading again, before this panel exists.</summary>
		private static L2C.MatchAward lastAward;

		private IMediator<MainMenuInfo> mediator;
		private MainMenuInfo info;
		private bool awardShown;
		private GameObject window;
		private Text resultLabel;
		private Text scoreLabel;
		private Text ratingLabel;
		private Text awardLabel;

		public static void UpdateLastFixedRating()
		{
			var rating = LobbyNet.instance.Users.rating;
			if (rating.count > 0)
			{
				LastFixedRating = rating.data[0];
			}
		}

		public void SetMediator(IMediator<MainMenuInfo> mediator)
		{
			this.mediator = mediator;
		}

		public void Notify(MainMenuInfo info)
		{
		}

		private void Awake()
		{
			window = transform.Find("Window*").gameObject;
			resultLabel = transform.FindChildComponent<Text>("Window*/ResultText*");
			scoreLabel = transform.FindChildComponent<Text>("Window*/ScoreText*");
			ratingLabel = transform.FindChildComponent<Text>("Window*/RatingText*");
			awardLabel = transform.FindChildComponent<Text>("Window*/AwardText*");
			transform.FindChildComponent<Button>("Window*/CloseButton*").onClick.AddListener(Close);
			window.SetActive(false);
			LobbyNet.instance.onMatchAwardReceivedCallback -= KeepAward;
			LobbyNet.instance.onMatchAwardReceivedCallback += KeepAward;
		}

		private static void KeepAward(L2C.MatchAward award)
		{
			lastAward = award;
		}

		/// <summary>Waits while the finish table is still asked for; then shows it, or reports at once when there is none.</summary>
		private void Update()
		{
			if (window.activeSelf && awardLabel.text.Length == 0 && lastAward != null && lastAward.matchId == shownMatchId)
			{
				ShowAward(lastAward);
			}
			if (awardShown || window.activeSelf || LobbyNet.instance.UncompletedMatchInfoRequest)
			{
				return;
			}
			L2C.MatchFinishTable table = LobbyNet.instance.LastMatchFinishTable;
			if (table == null || table.matchId == shownMatchId)
			{
				SendAwardShown();
				return;
			}
			shownMatchId = table.matchId;
			Show(table);
		}

		private void Show(L2C.MatchFinishTable table)
		{
			var player = table.matchFinishUserInfo.GetCopyOrNew(LobbyNet.instance.CurrentProfile.UserId);
			bool won = player.team == 1 ? table.score1 > table.score2 : table.score2 > table.score1;
			resultLabel.text = LocalizationManager.instance.GetLocalizedValue(won ? "MatchResultVictory" : "MatchResultDefeat");
			scoreLabel.text = string.Format("{0} : {1}", table.score1, table.score2);
			int rating = LobbyNet.instance.CurrentProfile.Rating.score;
			int change = rating - LastFixedRating.score;
			ratingLabel.text = string.Format("{0} ({1}{2})", rating, change >= 0 ? "+" : "", change);
			awardLabel.text = string.Empty;
			window.SetActive(true);
			SendActivityChanged(ActivityState.Active);
		}

		/// <summary>The currencies of the award's bundles; the profile it changed is drawn again.</summary>
		private void ShowAward(L2C.MatchAward award)
		{
			int soft = 0, hard = 0;
			foreach (var received in award.receivedAwards)
			{
				foreach (var content in LobbyNet.instance.Items.bundleContent.data)
				{
					if (content.bundle != received.bundle)
					{
						continue;
					}
					int amount = Mathf.RoundToInt(content.amount * received.amount);
					if (content.item == ItemsManager.Instance.SoftCurrencyId)
					{
						soft += amount;
					}
					else if (content.item == ItemsManager.Instance.HardCurrencyId)
					{
						hard += amount;
					}
				}
			}
			awardLabel.text = string.Format("+{0} {1}  +{2} {3}", soft, LocalizationManager.instance.GetLocalizedValue("SoftCurrency"),
				hard, LocalizationManager.instance.GetLocalizedValue("HardCurrency"));
			MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
		}

		private void Close()
		{
			window.SetActive(false);
			SendAwardShown();
		}

		private void SendActivityChanged(ActivityState state)
		{
			if (mediator == null)
			{
				return;
			}
			info.matchResultsInfo.activityInfo.stateChanged = true;
			info.matchResultsInfo.activityInfo.state = state;
			mediator.Send(info, this);
			info.matchResultsInfo.activityInfo.stateChanged = false;
		}

		/// <summary>Reported once: the panel is closed and the award chest, then the home panels, may follow.</summary>
		private void SendAwardShown()
		{
			if (mediator == null)
			{
				return;
			}
			awardShown = true;
			info.matchResultsInfo.awardShown = true;
			info.matchResultsInfo.activityInfo.stateChanged = true;
			info.matchResultsInfo.activityInfo.state = ActivityState.NotActive;
			mediator.Send(info, this);
			info.matchResultsInfo.awardShown = false;
			info.matchResultsInfo.activityInfo.stateChanged = false;
		}
	}
}
