/*
 * Drives the main-menu chest window. It plays the chest spawn and open animations, can offer to
 * pay hard currency to open a still-locked chest early, and reports the window state to other menu
 * parts through the mediator. Either ShowChestSpawn overload plays the spawn animation and stores
 * a callback. InvokeOnChestSpawnedCallback later runs that callback, which either starts the 3D
 * open animation or shows the open-now/continue buttons. When the 3D open animation completes, the
 * Animator gets the ChestOpen trigger. Every message reuses the one info object, with flags set
 * just before a send and cleared right after it.
 */
using GameClient.Audio;

using UnityEngine;
using UnityEngine.UI;

using Common;
using Common.Lobby;
using static Common.Lobby.Protocol.L2C;
using static Common.Lobby.Protocol.L2C.Item;

using GameClient.Network;
using GameClient.UI.MainMenu.Views;

using System;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// Takes part in the main-menu mediator: Notify receives the shared MainMenuInfo, and the
	/// private Send helpers push the same type back.
	/// </summary>
	public sealed class ChestOpenAnimationController : MonoBehaviour, IColleague<MainMenuInfo>
	{
		#region MonoBehaviour callbacks

		private void Awake()
		{
			// BindGameObjects must run first, because the next two statements dereference
			// chest3dAnimation and backButton.
			BindGameObjects();
			chest3dAnimation.OnAnimationComplete = () => { animator.SetTrigger("ChestOpen"); };
			backButton.OnPointerDownCallback += delegate
			{
				// A tap does one thing only: while the 3D chest animation plays it skips that
				// animation; otherwise it fires the Animator Skip trigger, which
				// PlayChestSpawnAnim resets for each new chest.
				if (chest3dAnimation.GetIsPlaying())
					chest3dAnimation.SkipAnimation();
				else
					animator.SetTrigger("Skip");
			};
		}
		#endregion

		#region Public
		public void SetMediator(IMediator<MainMenuInfo> mediator)
		{
			this.mediator = mediator;
		}
		/// <summary>
		/// Used after a purchase. The items already come with the buy result, so no server request
		/// is made here, and the stored callback goes straight to the open animation once the chest
		/// has spawned.
		/// </summary>
		public void ShowChestSpawn(IBuyOperationResult result, string chestName)
		{
			windowOpened = true;

			SendActivityChanged(ActivityState.Active);
			PlayChestSpawnAnim(chestName);

			extractResult = result.ItemAmountType;
			SetOnChestSpawnedCallback(chest3dAnimation.PlayOpenAnimation);
		}
		/// <summary>
		/// Used for an extractor chest that may still be counting down. The remaining time, minus
		/// the user's free time, sets a price of one hard-currency unit per started hour. A
		/// positive price shows the open-now/continue buttons; otherwise the content is taken from
		/// the server right after the spawn.
		/// </summary>
		public void ShowChestSpawn(ActiveExtractorInfo extractorInfo)
		{
			windowOpened = true;

			SendActivityChanged(ActivityState.Active);

			string chestName = ItemsManager.Instance.GetItemById(extractorInfo.Extractor.extract).name;
			// Now minus ClientServerTimeDiff turns the local clock into server time, so
			// subtracting that from endTime gives what remains.
			TimeSpan timeLeft = extractorInfo.Extractor.endTime.Subtract(DateTime.Now.Subtract(MainMenuModel.ClientServerTimeDiff));
			TimeSpan freeTime = Functions.GetExtractFreeTime(LobbyNet.instance.Users, LobbyNet.instance.CurrentProfile.UserId, ItemsManager.Instance.LevelId);
			timeLeft -= freeTime;
			// Any started hour costs a full unit: 90 minutes left gives 1.5 and a cost of 2. No
			// time left gives 0 or less, which takes the branch without buttons below.
			int cost = (int)Math.Ceiling(timeLeft.TotalSeconds / 3600);

			if (cost > 0)
			{
				PlayChestSpawnAnim(chestName);

				Action onContinueButtonClick = delegate
				{
					CloseWindow();
					openOptionsButtonsObj.Hide();
				};

				// The balance is checked at tap time. Without enough hard currency the bank opens
				// on its hard-currency page and the chest window closes.
				Action onOpenNowButtonClick = delegate
				{
					if (MainMenuApplication.Instance.Model.UserInfoModel.HardCurrency >= cost)
					{
						MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnChestOpen"), 0.5f);
						openOptionsButtonsObj.Hide();
						// The open animation starts only when the server replies. The lock view
						// shown above stays up until the profile reload finishes and the user info
						// is refreshed.
						LobbyNet.instance.TakeExtractedContent(extractorInfo.Id, delegate (TakeExtractedContentResult result)
						{
							extractResult = result.ItemAmountType;

							chest3dAnimation.PlayOpenAnimation();
							LobbyNet.instance.RequestProfile(delegate
							{
								MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();

								MainMenuApplication.Instance.View.LockView.Disable();
							});
						}, null, true);
					}
					else
					{
						MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.HardCurrency);
						CloseWindow();
					}
				};

				// Only stored here: it runs when InvokeOnChestSpawnedCallback is called, so the
				// buttons appear after the spawn rather than immediately.
				onChestSpawnedCallback = delegate
				{
					openOptionsButtonsObj.Show(timeLeft, cost, onOpenNowButtonClick, onContinueButtonClick);
				};
			}
			else
			{
				PlayChestSpawnAnim(chestName);
				// With nothing to pay, the content is requested as soon as the chest has spawned,
				// and no buttons are shown.
				onChestSpawnedCallback = delegate
				{
					MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnChestOpen"), 0.5f);

					LobbyNet.instance.TakeExtractedContent(extractorInfo.Id, delegate (TakeExtractedContentResult result)
					{
						this.extractResult = result.ItemAmountType;

						chest3dAnimation.PlayOpenAnimation();
						LobbyNet.instance.RequestProfile(delegate
						{
							MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();

							MainMenuApplication.Instance.View.LockView.Disable();

							chest3dAnimation.PlayOpenAnimation();
						});
					}, null, false);
				};
			}
		}

		public void SetOnChestSpawnedCallback(Action callback)
		{
			onChestSpawnedCallback = callback;
		}
		/// <summary>
		/// Does nothing if no callback has been stored yet.
		/// </summary>
		public void InvokeOnChestSpawnedCallback()
		{
			if (onChestSpawnedCallback != null)
				onChestSpawnedCallback();
		}
        public void Notify(MainMenuInfo info)
		{
			// An extractor chest with a nonzero Id takes priority, and the rest of the message is
			// ignored for this call.
			if (info.activeExtractorInfo != null && info.activeExtractorInfo.Id != 0)
			{
				ShowChestSpawn(info.activeExtractorInfo);
				return;
			}
			ProcessActivityInfo(info.activityInfo);
			// Activity is read both from the top-level message and from the award window's part,
			// and either one turning NotActive closes this window.
			ProcessActivityInfo(info.awardWindowInfo.activityInfo);
			ProcessMatchResultsInfo(info.matchResultsInfo);
		}
		#endregion

		#region Private

		private void ProcessActivityInfo(ActivityInfo info)
		{
			// Reacts only to a change into NotActive, so messages that merely repeat a state are
			// ignored.
			if (info.stateChanged && info.state == ActivityState.NotActive)
			{
				CloseWindow();
			}
		}
		private void ProcessMatchResultsInfo(MatchResultsViewInfo info)
		{
			// Once the match award has been shown, a pending chest reward opens its chest. With no
			// reward, the award step is reported as finished at once.
			if (info.awardShown)
			{
				if (LobbyNet.instance.ChestReward != 0)
					ShowChestSpawn(new ActiveExtractorInfo() { Id = LobbyNet.instance.ChestReward, Extractor = LobbyNet.instance.Users.activeExtractor.GetCopy(LobbyNet.instance.ChestReward) });
				else
					SendMatchAwardChestShown();
			}
		}
		/// <summary>
		/// Notify others, that chest is played after match finished
		/// </summary>
		private void SendMatchAwardChestShown()
		{
			// Before SetMediator nothing is sent and matchAwardChestShown stays false, so a later
			// CloseWindow can still report it.
			if (mediator == null)
				return;
			matchAwardChestShown = true;
			info.chestAnimationInfo.matchAwardChestShown = true;
			mediator.Send(info, this);
			// Cleared right after the send so that later messages built from the shared info don't
			// repeat the flag.
			info.chestAnimationInfo.matchAwardChestShown = false;
			Debug.Log("SendMatchAwardChestShown");
		}
		/// <summary>
		///	Notify others, that on chest canvas was opened or closed
		/// </summary>
		private void SendActivityChanged(ActivityState newState)
		{
			if (mediator == null)
				return;
			info.activityInfo.stateChanged = true;
			info.activityInfo.state = newState;
			// receivedItems is cleared so that an activity message isn't read as another item
			// award.
			info.receivedAwardInfo.receivedItems = null;
			mediator.Send(info, this);
			info.activityInfo.stateChanged = false;
		}

		private void CloseWindow()
		{
			// Closing happens once per opening; repeated calls skip the close animation and the
			// NotActive message.
			if (windowOpened)
			{
				animator.SetTrigger("WindowClose");

				SendActivityChanged(ActivityState.NotActive);
				windowOpened = false;
			}
			// Nothing in this class sets matchAwardChestShown back to false, so after the first
			// report, later closes don't send it again.
			if (matchAwardChestShown == false)
				SendMatchAwardChestShown();
		}
		private void PlayChestSpawnAnim(string chestName)
		{
			AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.ChestShow));
			// Hides the buttons of any previous chest at once, without waiting for their fade.
			openOptionsButtonsObj.HideInstantly();

			string chestMaterialPath = CHESTS_MATERIALS_PATH + chestName;
			// The material path is built from the chest name, e.g. Materials/Chests/Gold for a
			// chest named Gold. Resources.Load returns null when no asset has that path.
			Material chestMaterial = UnityEngine.Resources.Load<Material>(chestMaterialPath);
			chest3dAnimation.SetChestMaterial(chestMaterial);

			// An Animator trigger stays set until it is consumed, so a Skip left over from the
			// previous chest would otherwise skip this one. The 3D model is also reset before
			// WindowOpen and ChestSpawn fire.
			animator.ResetTrigger("Skip");
			chest3dAnimation.SetDefaultState();
			animator.SetTrigger("WindowOpen");
			animator.SetTrigger("ChestSpawn");
		}
		/// <summary>
		/// Sends the extracted items to the other colleagues with stateChanged false, so the
		/// message isn't taken as an open or a close. The items are then cleared from the shared
		/// info.
		/// </summary>
		private void CreateReceivedMaterials()
		{
			info.activityInfo.stateChanged = false;
			info.receivedAwardInfo.SetConent(extractResult);
           
			mediator.Send(info, this);
			info.receivedAwardInfo.receivedItems = null;
		}
		private void BindGameObjects()
		{
			// The child paths are fixed: OpenOptionsButtons and Item_box must exist under this
			// object, and the back button handler and Animator must sit on the same GameObject.
			openOptionsButtonsObj = new OpenOptionsButtonsObject(transform.Find("OpenOptionsButtons"));
			chest3dAnimation = transform.FindChildComponent<ChestModelAnimationsManager>("Item_box");
			backButton = GetComponent<SelectableItemHandler>();
			animator = GetComponent<Animator>();
        }
        #endregion

        #region Fields
        private const float TIME_BETWEEN_MATERIALS_SPAWN = 0.15f;

		private IMediator<MainMenuInfo> mediator;
		private MainMenuInfo info;
		private bool matchAwardChestShown = false;

		private Animator animator;
		private SelectableItemHandler backButton;
		private ChestModelAnimationsManager chest3dAnimation;

		/// <summary>
		/// Replaced on every ShowChestSpawn call; InvokeOnChestSpawnedCallback runs whichever
		/// callback is current.
		/// </summary>
		private Action onChestSpawnedCallback;

		private OpenOptionsButtonsObject openOptionsButtonsObj;

		private const string CHESTS_MATERIALS_PATH = "Materials/Chests/";
		private bool windowOpened = false;

		/// <summary>
		/// Items of the current chest, filled from the buy result or from the TakeExtractedContent
		/// reply and read by CreateReceivedMaterials.
		/// </summary>
		private ItemAmountType[] extractResult;
		#endregion

		/// <summary>
		/// Wraps the open-now/continue panel: its two buttons, the price and wait-time texts, and a
		/// legacy Animation that fades its CanvasGroup.
		/// </summary>
		private sealed class OpenOptionsButtonsObject
		{
			#region Construction
			public OpenOptionsButtonsObject(Transform objTransform)
			{
				anim = objTransform.GetComponent<Animation>();

				openNowButton = objTransform.FindChildComponent<Button>("OpenNowButton");
				continueButton = objTransform.FindChildComponent<Button>("ContinueButton");
				costText = objTransform.FindChildComponent<Text>("OpenNowButton/PriceText");
				openTimeText = objTransform.FindChildComponent<Text>("TimeToOpenChestText");

				// Used in Show as a format string whose only argument is the remaining time.
				chestWillBeOpenedInLocalized = LocalizationManager.instance.GetLocalizedValue("ChestWillBeOpenedIn");

				canvasGroup = objTransform.GetComponent<CanvasGroup>();

			}
			#endregion

			public void Show(TimeSpan timeLeft, int cost, Action onExtractNowClick, Action onContinueButtonClick)
			{
				costText.text = cost.ToString();

				openTimeText.text = string.Format(chestWillBeOpenedInLocalized, MainMenuApplication.Instance.View.TimeSpanToString(timeLeft));

				// Earlier listeners are removed before new ones are added, so reopening the panel
				// doesn't stack handlers.
				openNowButton.onClick.RemoveAllListeners();
				if (onExtractNowClick != null)
				{
					openNowButton.onClick.AddListener(delegate
					{
						AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
						onExtractNowClick();
						// The open-now handler removes itself after it runs once, so a second tap
						// can't start another purchase.
						openNowButton.onClick.RemoveAllListeners();
					});
				}

				continueButton.onClick.RemoveAllListeners();
				if (onContinueButtonClick != null)
				{
					continueButton.onClick.AddListener(delegate
					{
						AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
						onContinueButtonClick();
					});
				}

				anim.Play(CommonAnimations.ShowCanvasGroup.ToString());
			}
			public void Hide()
			{
				anim.Stop();
				// Stopping first means no running clip holds the queue, so the hide clip plays
				// right away.
				anim.PlayQueued(CommonAnimations.HideCanvasGroup.ToString());
			}
			/// <summary>
			/// Switch canvas group to invisible state without play any animation
			/// </summary>
			public void HideInstantly()
			{
				// Clearing the clip, setting alpha to zero and blocking no raycasts make the panel
				// invisible and unclickable in the same frame.
				anim.clip = null;
				canvasGroup.alpha = 0f;
				canvasGroup.blocksRaycasts = false;
			}

			#region Private

			private CanvasGroup canvasGroup;
			private Animation anim;

			private Button openNowButton, continueButton;
			private Text costText, openTimeText;

			private string chestWillBeOpenedInLocalized;

			#endregion
		}
	}
}
