/*
 * Drives the main-menu match-search overlay. When the mediator reports a battle-button click, it
 * sends a battle request and fades the panel in. After that fade it starts a scrolling strip of
 * map thumbnails and a countdown chosen at random between 7 and 10 seconds. Each frame Update
 * advances that countdown and then a one-second wait, and forwards an update to every registered
 * observer. When the countdown drops below one second, it either shows the confirmed map and loads
 * its scene, or hides itself and shows a general error; a confirmation that arrives while the user
 * is already in a match shows a continue/leave prompt instead.
 */
using System;
using System.Collections;
using Common;
using GameClient.Audio;
using GameClient.Loaders;
using GameClient.Network;
using GameClient.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.MatchSearching
{
    public class MatchSearchingScreen : ObservableMonoBehaviour<IUpdatable>, IColleague<MainMenuInfo>
    {
        /// <summary>
        /// Set through SetMediator; every send helper below returns without doing anything while
        /// this is still null.
        /// </summary>
        private IMediator<MainMenuInfo> mediator;
        /// <summary>
        /// Reused for every message sent to the mediator; each send helper raises one flag, sends,
        /// and clears it again so later messages do not carry a stale flag.
        /// </summary>
        private MainMenuInfo info;

        private HorizontalLoopedMover mapsMiniImagesMover;
        private MapInfoObject mapInfoObject;

        private Animation mapsMiniImagesMoverAnimation;
        private Animation mapFoundObjectAnim;
        private Animation mainAnim;

        private CanvasGroup mainCanvasGroup;
        private CanvasGroup mapFoundObjectCanvasGroup;

        private RectTransform mapsMoverTransform;

        private string scanningLocalized;
        private string scanningFinishedLocalized;
        private string searchingTimeLeftLocalized;

        private Text headerText;
        private Text timeLeftText;
        private Text mapDescriptionText;
        private Text mapNameText;

        private DownloadableIcon mapImageBig;

        private IObjectConcealer continueButtonConcealer;
        private IObjectConcealer leaveButtonConcealer;

        /// <summary>
        /// Lower and upper bounds, in seconds, for the random scanning countdown chosen in
        /// ShowMatchSearchingScreen.
        /// </summary>
        private const int MIN_MAPS_AMOUNT = 3;
        private const float MIN_SEARCHING_TIME = 7f;
        private const float MAX_SEARCHING_TIME = 10f;
        /// <summary>
        /// Also the countdown threshold: scanning ends once fewer than this many seconds remain,
        /// and the confirmed scene then loads after this many seconds.
        /// </summary>
        private const float WAITING_TIME_AFTER_SEARCHING = 1f;

        private float searchingTimeLeft;
        private float waitingTimeLeft;
        /// <summary>
        /// Whole-second value last written to timeLeftText, so the label is reformatted only when
        /// the truncated second changes.
        /// </summary>
        private int lastShowedSearchingTime;
        /// <summary>
        /// While true, Update runs the scanning countdown.
        /// </summary>
        private bool isMapSearchingScreen;
        /// <summary>
        /// While true, Update counts down waitingTimeLeft and then loads the confirmed scene.
        /// </summary>
        private bool isWaitingForSceneLoadingStart;
        /// <summary>
        /// Guards StartSearching against a second battle request and is exposed through IsEnabled.
        /// </summary>
        private bool isSearching;

        public bool IsEnabled
        {
            get
            {
                return isSearching;
            }
        }

        /// <summary>
        /// Resets every state flag so Update stops both countdowns, then fades the main panel out
        /// and reports the screen as not active.
        /// </summary>
        public void Hide()
        {
            isSearching = false;
            // Cancels the delayed call queued by StartSearching; without it, hiding during the
            // fade-in would let the scanning strip reopen afterwards. The string must match the
            // method name exactly.
            CancelInvoke("ShowMatchSearchingScreen");
            isMapSearchingScreen = false;
            isWaitingForSceneLoadingStart = false;
            mapsMiniImagesMover.MovementEnabled = false;
            mainAnim.PlayQueued(CommonAnimations.HideCanvasGroup.ToString(), QueueMode.PlayNow);
            SendActivityChanged(ActivityState.NotActive);
        }

        #region IColleague<MainMenuInfo> implementation

        public void SetMediator(IMediator<MainMenuInfo> mediator)
        {
            this.mediator = mediator;
        }

        #endregion

        /// <summary>
        /// After hiding, it shows the lease-over message only when the lease model says the user
        /// may not go into battle.
        /// </summary>
        public void ShowSceneConfirmingError()
        {
            Hide();
            if (!MainMenuApplication.Instance.Model.ArsenalPanelModel.LeaseItemsListModel.GetIsItAllowedToGoIntoBattle())
            {
                MainMenuApplication.Instance.CommonFunctions.ShowMessageAboutLeaseOver();
            }
        }
        
        /// <summary>
        /// Reads the scene from MatchSearchingModel and logs a warning and returns if none is
        /// confirmed. With isUserInTheMatch it shows the continue/leave prompt; otherwise it shows
        /// the map's name and description and arms the one-second wait before loading.
        /// </summary>
        public void ShowConfirmedMapScreen(bool isUserInTheMatch)
        {
            string confirmedScene = MatchSearchingModel.ConfirmedScene;
            if (confirmedScene == null)
            {
                Debug.LogWarning("The scene is not confirmed! Can not show confirmed scene screen.");
                return;
            }
            mapImageBig.DownloadIcon(confirmedScene, ResourceType.MapMiniature);

            headerText.text = scanningFinishedLocalized;
            mapFoundObjectAnim.PlayQueued(CommonAnimations.ShowCanvasGroup.ToString(), QueueMode.PlayNow);

            timeLeftText.enabled = false;
            if (isUserInTheMatch)
            {
                ShowLeaveMessage();
            }
            else
            {
                HideLeaveMessageButtons();
                mapNameText.text = LocalizationManager.instance.GetLocalizedValue(confirmedScene);
                mapDescriptionText.text = LocalizationManager.instance.GetLocalizedValue(confirmedScene + "_description");
                mapsMiniImagesMover.MovementEnabled = false;
                waitingTimeLeft = WAITING_TIME_AFTER_SEARCHING;
                // Fades the main panel in only when it is fully transparent, so a panel that is
                // already visible is not restarted.
                if (mainCanvasGroup.alpha == 0.0f)
                {
                    mainAnim.PlayQueued(CommonAnimations.ShowCanvasGroup.ToString(), QueueMode.PlayNow);
                }
                isWaitingForSceneLoadingStart = true;
            }
        }

        /// <summary>
        /// Reacts only to the battle-button flag; other fields of the incoming info are ignored
        /// here.
        /// </summary>
        public void Notify(MainMenuInfo info)
        {
            if (info.toBattleButtonClicked)
            {
                StartSearching();
            }
        }

        #region Internal

        private void SendActivityChanged(ActivityState state)
        {
            // Without a mediator the state change is silently dropped.
            if (mediator == null)
            {
                return;
            }
            info.activityInfo.stateChanged = true;
            info.activityInfo.state = state;
            mediator.Send(info, this);
            info.activityInfo.stateChanged = false;
        }

        /// <summary>
        /// Makes the panel visible and clickable at once, without the fade, so the continue and
        /// leave buttons can be used right away.
        /// </summary>
        private void ShowLeaveMessage()
        {
            SendActivityChanged(ActivityState.Active);
            mainCanvasGroup.alpha = 1.0f;
            mainCanvasGroup.blocksRaycasts = true;
            mapNameText.text = LocalizationManager.instance.GetLocalizedValue("YouAreAlredyInMatch");
            mapDescriptionText.text = string.Empty;
            continueButtonConcealer.Show();
            leaveButtonConcealer.Show();
        }

        private void HideLeaveMessageButtons()
        {
            continueButtonConcealer.Hide();
            leaveButtonConcealer.Hide();
        }

        /// <summary>
        /// Entry point for a search. It does nothing while the lobby reports the user as in a
        /// match, and it only logs a warning if a request is already pending.
        /// </summary>
        private void StartSearching()
        {
            if (LobbyNet.instance.InMatch)
            {
                return;
            }
            if (isSearching)
            {
                Debug.LogWarning("ToBattleRequest has already been sent!");
                return;
            }
            SendActivityChanged(ActivityState.Active);
            isSearching = true;
            // Cleared before the request so that a confirmation left from an earlier search is not
            // treated as the result of this one.
            MatchSearchingModel.ConfirmedScene = null;
            LobbyNet.instance.SendToBattleRequest("");
            // Stops and hides the map-found panel left over from a previous search.
            mapFoundObjectAnim.Stop();
            mapFoundObjectCanvasGroup.alpha = 0.0f;
            mainAnim.PlayQueued(CommonAnimations.ShowCanvasGroup.ToString(), QueueMode.PlayNow);
            // The delay equals the length of the show clip, so the scanning strip and countdown
            // begin only after the panel has faded in.
            Invoke("ShowMatchSearchingScreen", mainAnim[CommonAnimations.ShowCanvasGroup.ToString()].length);
        }
        
        /// <summary>
        /// Order matters: the thumbnail strip is built before the remaining children are looked up,
        /// and all of these lookups happen before any searching method uses the fields.
        /// </summary>
        private void Start()
        {
            GetLocalizedTexts();
            InitMapsMiniImagesMover();
            BindGameObjects();
        }

        private void BindGameObjects()
        {
            // Child paths are fixed names in this prefab's hierarchy; renaming a child in the
            // prefab breaks the matching lookup.
            mapsMiniImagesMoverAnimation = transform.FindChildComponent<Animation>("MapsViewport");
            mapFoundObjectAnim = transform.FindChildComponent<Animation>("MapFound");
            mainAnim = GetComponent<Animation>();

            headerText = transform.FindChildComponent<Text>("HeaderText");
            timeLeftText = transform.FindChildComponent<Text>("TimeLeftText");

            mainCanvasGroup = GetComponent<CanvasGroup>();
            mapFoundObjectCanvasGroup = transform.FindChildComponent<CanvasGroup>("MapFound");
            mapDescriptionText = transform.FindChildComponent<Text>("MapFound/MapDescriptionText");
            mapNameText = transform.FindChildComponent<Text>("MapFound/MapNameText");

            mapImageBig = transform.FindChildComponent<DownloadableIcon>("MapFound/MapImageBig");
            
            var continueButton = transform.FindChildComponent<Button>("MapFound/ButtonContinue");
            var leaveButton = transform.FindChildComponent<Button>("MapFound/ButtonLeave");

            // Continue loads the confirmed scene at once, skipping the one-second wait that the
            // not-in-match path uses.
            continueButton.onClick.AddListener
            (
                delegate
                {
                    HideLeaveMessageButtons();
                    mapNameText.text = LocalizationManager.instance.GetLocalizedValue(MatchSearchingModel.ConfirmedScene);
                    mapDescriptionText.text = LocalizationManager.instance.GetLocalizedValue(MatchSearchingModel.ConfirmedScene + "_description");
                    StartConfirmedSceneLoading();
                }
            );

            // Leave disconnects from the game server, lowers the cached score of the first rating
            // entry locally, refreshes the user info, hides the screen and tells the mediator.
            leaveButton.onClick.AddListener
            (
                delegate
                {
                    LobbyNet.instance.DisconnectFromGameServer();

                    Rating rating = LobbyNet.instance.Users.rating.data[0];
                    // The new score is score minus 25, raised to the league's decreaseRating when
                    // it would fall below it, and set to 0 when it would go negative. For example,
                    // score 30 with decreaseRating 10 gives 10; score 40 gives 15; score 20 gives
                    // 0.
                    if (rating.score - 25 < 0)
                    {
                        LobbyNet.instance.Users.rating.data[0].score = 0;
                    }
                    else if (rating.score - 25 < ItemsManager.Instance.LeaguesInfo[rating.league].decreaseRating)
                    {
                        LobbyNet.instance.Users.rating.data[0].score = ItemsManager.Instance.LeaguesInfo[rating.league].decreaseRating;
                    }
                    else
                    {
                        LobbyNet.instance.Users.rating.data[0].score = rating.score - 25;
                    }
                    MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                    Hide();

                    SendLeaveButtonClicked();
                }
            );

            continueButtonConcealer = new SimpleObjectConcealer(continueButton.gameObject);
            leaveButtonConcealer = new SimpleObjectConcealer(leaveButton.gameObject);
        }

        /// <summary>
        /// Cached once at start; searchingTimeLeftLocalized is used as a format string whose first
        /// placeholder receives the remaining seconds.
        /// </summary>
        private void GetLocalizedTexts()
        {
            scanningLocalized = LocalizationManager.instance.GetLocalizedValue("ScanningText");
			scanningFinishedLocalized = LocalizationManager.instance.GetLocalizedValue("ScanningFinished");
			searchingTimeLeftLocalized = LocalizationManager.instance.GetLocalizedValue("SearchingTimeLeft");
        }

        /// <summary>
        /// Runs through Invoke after the fade-in. It activates and starts the thumbnail strip,
        /// shows the time label and picks the countdown, for example 8.4 seconds.
        /// </summary>
        private void ShowMatchSearchingScreen()
        {
            headerText.text = scanningLocalized;
            mapsMoverTransform.gameObject.SetActive(true);
            mapsMiniImagesMover.MovementEnabled = true;
            mapsMiniImagesMoverAnimation.PlayQueued(CommonAnimations.ShowCanvasGroup.ToString(), QueueMode.PlayNow);
            timeLeftText.enabled = true;
            searchingTimeLeft = UnityEngine.Random.Range(MIN_SEARCHING_TIME, MAX_SEARCHING_TIME);
            isMapSearchingScreen = true;
        }

        /// <summary>
        /// Fades only the thumbnail strip out and stops the scanning countdown; the main panel
        /// stays visible for the map-found view.
        /// </summary>
        private void HideMatchSearchingScreen()
        {
            mapsMiniImagesMoverAnimation.PlayQueued(CommonAnimations.HideCanvasGroup.ToString(), QueueMode.PlayNow);
            isMapSearchingScreen = false;
        }

        /// <summary>
        /// Builds one thumbnail per entry in ItemsManager's map list. The first entry reuses the
        /// object made from the MapInfoPrefab child, and every later entry is a clone of it wrapped
        /// again in ScaledMapInfoObject. Each thumbnail gets its localized name, unlock level and
        /// image, and is added as an observer of the mover.
        /// </summary>
        private void InitMapsMiniImagesMover()
        {
            mapsMoverTransform = transform.FindChildComponent<RectTransform>("MapsViewport");
            var originalObject = transform.FindChildComponent<RectTransform>("MapsViewport/MapInfoPrefab");
            mapInfoObject = new ScaledMapInfoObject(new MapInfoObject(originalObject));
            mapsMiniImagesMover = new HorizontalLoopedMover(mapsMoverTransform, this);
            mapsMiniImagesMover.MovementDirection = MovementDirection.Left;
            var infos = ItemsManager.Instance.MapsInfo;

            // The working area is at least as wide as the screen's current resolution width; the
            // mover runs leftwards at speed 350 with at least 100 between items.
            mapsMiniImagesMover.SetMinSpacing(100f);
            mapsMiniImagesMover.SetMinWorkingSpaceSize(Screen.currentResolution.width);
            mapsMiniImagesMover.Speed = 350f;
            for (int i = 0; i < infos.Length; ++i)
            {
                MapInfoObject miniImage = null;
                if (i == 0)
                {
                    miniImage = mapInfoObject;
                }
                else
                {
                    miniImage = new ScaledMapInfoObject(mapInfoObject.Clone());
                }

                miniImage.SetName(LocalizationManager.instance.GetLocalizedValue(infos[i].name));
                miniImage.SetUnlockLevel(infos[i].levelRequirement);
                miniImage.TryDownloadImage(infos[i].name);
                mapsMiniImagesMover.AddObserver(miniImage);
            }
            // Kept inactive until ShowMatchSearchingScreen turns it on.
            mapsMoverTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Casting to int truncates, so 8.7 seconds shows "8" and the label changes again only when
        /// the time passes 7.99. The label is not updated once the time has gone negative.
        /// </summary>
        private void UpdateSearchingTimeLeft()
        {
            searchingTimeLeft -= Time.deltaTime;

            if ((int)searchingTimeLeft != lastShowedSearchingTime && searchingTimeLeft >= 0.0f)
            {
                timeLeftText.text = string.Format(searchingTimeLeftLocalized, ((int)searchingTimeLeft).ToString());
                lastShowedSearchingTime = (int)searchingTimeLeft;
            }

            // Once fewer than one second remains, the confirmed scene decides the outcome. For
            // example, at 0.98 seconds the label first shows "0", and then this branch runs. Both
            // branches clear isMapSearchingScreen, so it runs only once per search.
            if (searchingTimeLeft < WAITING_TIME_AFTER_SEARCHING)
            {
                if (MatchSearchingModel.ConfirmedScene != null)
                {
                    HideMatchSearchingScreen();
                    ShowConfirmedMapScreen(false);
                }
                else
                {
                    Hide();
                    MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage
                    (
                        LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralHeader"),
                        LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralText")
                    );
                }
            }
        }

        /// <summary>
        /// Counts down the one second armed by ShowConfirmedMapScreen. It clears its flag before
        /// loading so the scene load is started only once.
        /// </summary>
        private void UpdateWaitingTimeLeft()
        {
            waitingTimeLeft -= Time.deltaTime;

            if (waitingTimeLeft <= 0.0f)
            {
                isWaitingForSceneLoadingStart = false;
                StartConfirmedSceneLoading();
            }
        }

        private void StartConfirmedSceneLoading()
        {
            SceneLoader.LoadScene(MatchSearchingModel.ConfirmedScene, SceneLoader.SceneType.Game);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Calls Update on every observer registered with this screen, once per frame from Update.
        /// </summary>
        protected override void Notify()
        {
            for (int i = 0; i < observers.Count; ++i)
            {
                observers[i].Update();
            }
        }

        /// <summary>
        /// Both countdowns run before observers are notified, so state changes made this frame are
        /// already visible to them.
        /// </summary>
        private void Update()
        {
            if (isMapSearchingScreen)
            {
                UpdateSearchingTimeLeft();
            }

            if (isWaitingForSceneLoadingStart)
            {
                UpdateWaitingTimeLeft();
            }

            Notify();
        }

        #endregion

        #region Delayed invoke

        /// <summary>
        /// Runs the action once after the given number of seconds using a coroutine on this
        /// component; a null action is skipped when the delay ends.
        /// </summary>
        private void DelayedInvoke(Action action, float time)
        {
            StartCoroutine(DelayedInvokeIEnumerator(action, time));
        }

        private IEnumerator DelayedInvokeIEnumerator(Action action, float time)
        {
            yield return new WaitForSeconds(time);
            if (action != null)
            {
                action();
            }
        }

        #endregion

        /// <summary>
        /// Shows a warning with Back and Continue buttons. Both play the click sound; Continue also
        /// starts a search through the main menu's match searching view before closing the message.
        /// </summary>
        private void ShowMessageAboutExtractors()
        {
            var noButtonsParams = new MessagesPanelView.ButtonParams
            {
                text = LocalizationManager.instance.GetLocalizedValue("Back"),
                action = (() =>
                {
                    AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                })
            };

            var yesButtonsParams = new MessagesPanelView.ButtonParams
            {
                text = ToLowerBesidesFirst(LocalizationManager.instance.GetLocalizedValue("Continue")),
                action = (() =>
                {
                    AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                    MainMenuApplication.Instance.View.MatchSearchingView.StartSearching();
                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                })
            };

            var header = LocalizationManager.instance.GetLocalizedValue("WarningAboutMissingExtractorHeader");
            var text = LocalizationManager.instance.GetLocalizedValue("WarningAboutMissingExtractorText");

            MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(header, text, noButtonsParams, yesButtonsParams);
        }

        /// <summary>
        /// Like the extractor warning, but without click sounds. damageReduce is inserted into the
        /// localized text's first format placeholder.
        /// </summary>
        private void ShowMessageAboutBrokenWeapon(int damageReduce)
        {
            var noButtonsParams = new MessagesPanelView.ButtonParams
            {
                text = LocalizationManager.instance.GetLocalizedValue("Back"),
                action = (MainMenuApplication.Instance.View.MessagesPanelView.HideMessage)
            };

            var yesButtonsParams = new MessagesPanelView.ButtonParams
            {
                text = ToLowerBesidesFirst(LocalizationManager.instance.GetLocalizedValue("Continue")),
                action = (() =>
                {
                    MainMenuApplication.Instance.View.MatchSearchingView.StartSearching();
                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                })
            };

            var header = LocalizationManager.instance.GetLocalizedValue("WarningAboutBrokenWeaponHeader");
            var text = string.Format(LocalizationManager.instance.GetLocalizedValue("WarningAboutBrokenWeaponText"), damageReduce);

            MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(header, text, noButtonsParams, yesButtonsParams);
        }

        /// <summary>
        /// Uppercases the first character and lowercases the rest, so "CONTINUE" becomes
        /// "Continue".
        /// </summary>
        private string ToLowerBesidesFirst(string str)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(str);
            stringBuilder[0] = char.ToUpper(stringBuilder[0]);

            for (int i = 1; i < stringBuilder.Length; ++i)
            {
                stringBuilder[i] = char.ToLower(stringBuilder[i]);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Pairs with the subscription in Awake so the static event keeps no reference to a
        /// destroyed screen.
        /// </summary>
        private void OnDestroy()
        {
            MatchSearchingModel.OnSceneConfirmed -= ProcessSceneConfirming;
        }

        /// <summary>
        /// Subscribes in Awake rather than Start so that confirmations raised before the first
        /// frame are not missed.
        /// </summary>
        private void Awake()
        {
            MatchSearchingModel.OnSceneConfirmed += ProcessSceneConfirming;
        }

        /// <summary>
        /// Handles confirmations only while the user is already in a match, and ignores empty scene
        /// names. It shows the leave prompt and tells the mediator it was created; outside a match,
        /// confirmations are picked up by the scanning countdown instead.
        /// </summary>
        private void ProcessSceneConfirming(string sceneName)
        {
            if (LobbyNet.instance.InMatch)
            {
                if (string.IsNullOrEmpty(sceneName))
                {
                    return;
                }
                ShowConfirmedMapScreen(true);

                SendLeaveMessageCreated();
            }
        }

        /// <summary>
        /// Raises leaveMessageCreated for a single send and then clears it; this does nothing while
        /// no mediator is set.
        /// </summary>
        private void SendLeaveMessageCreated()
        {
            if (mediator == null)
            {
                return;
            }
            info.matchSearchingInfo.leaveMessageCreated = true;
            mediator.Send(info, this);
            info.matchSearchingInfo.leaveMessageCreated = false;
        }

        /// <summary>
        /// Raises leaveButtonClicked for a single send and then clears it; this does nothing while
        /// no mediator is set.
        /// </summary>
        private void SendLeaveButtonClicked()
        {
            if (mediator == null)
            {
                return;
            }
            info.matchSearchingInfo.leaveButtonClicked = true;
            mediator.Send(info, this);
            info.matchSearchingInfo.leaveButtonClicked = false;
        }
    }
}
