/*
 * Drives the mobile profile screen, which has three sub-windows (profile, leagues map,
 * leaderboards) shown one at a time inside a panel that opens and closes through the main menu
 * animator's "ProfileWindow" bool. BindGameObjects looks up every widget by child name and wires
 * the buttons, so it must run before Update, RefreshUserInfo, Open or Close touch those fields.
 * Each frame Update drains messages from the nested VkOption, which polls group membership, and
 * advances a polling state machine that fetches and shows the VkApi avatar. Outgoing events share
 * one MainMenuInfo object: a flag is raised, the object is sent through the mediator, and the flag
 * is lowered again. League award states reported by the leagues map are kept in a sorted list that
 * steers the leaderboards button and a top-panel animation.
 */
using System;
using System.Collections.Generic;
using GameClient.UI.MainMenu.Models;
using UnityEngine;
using static GameClient.Launcher;
using Common;
using Common.Debug;
using static Common.Lobby.Protocol.C2L;
using GameClient.Managers;
using GameClient.Network;
using GameClient.UI.MainMenu.Controllers;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views
{
    using LeagueAwardState       = GameClient.UI.MainMenu.LeagueAwardState;
    using RewardDescription      = RewardsScreen.RewardDescription;
    using WarningMessageCategory = Common.Lobby.Protocol.C2L.WarningMessageCategory;
    
    #region Classes
    /// <summary>
    /// Контроллер, который обрабатывает информацию, приходящую с сервера, о профиле игрока, а так же
    /// обрабатывает нажатия пользователем кнопок для его изменения.
    /// </summary>
    public class UserInfoViewMobile : UserInfoView, ILeagueAwardViewObserver
    {
        #region Methods
        #region IObserver implementation
        /// <summary>
        /// The three activity checks run before the arsenal check. So if one message both
        /// deactivates an activity and asks to jump to a league, the panel is closed first and then
        /// reopened on the leagues map.
        /// </summary>
        public override void Notify(MainMenuInfo info)
        {
            ProcessActivityInfo(info.bankInfo.activityInfo);
            ProcessActivityInfo(info.arsenalInfo.activityInfo);
            ProcessActivityInfo(info.activityInfo);
            ProcessArsenalInfo(info.arsenalInfo);
        }

        /// <summary>
        /// Returns without effect when no mediator is set. The received items are cleared right
        /// after the send, so later sends of the same shared info object do not repeat them. The
        /// header name is left in place.
        /// </summary>
        public void ProcessAwardReceived(string awardName, params RewardDescription[] receivedItems)
        {
            if (mediator == null) return;
            info.receivedAwardInfo.awardNameHeader = awardName;
            info.receivedAwardInfo.receivedItems   = receivedItems;
            mediator.Send(info, this);
            info.receivedAwardInfo.receivedItems   = null;
        }
        #endregion

        /// <summary>
        /// The stateChanged flag is true only while Send runs, so receivers see a one-off event.
        /// The state value itself stays on the shared object after the flag is cleared.
        /// </summary>
        private void SendStateChanged(ActivityState state)
        {
            if (mediator == null) return;
            info.activityInfo.stateChanged = true;
            info.activityInfo.state        = state;
            mediator.Send(info, this);
            info.activityInfo.stateChanged = false;
        }

        /// <summary>
        /// Same one-shot pattern as SendStateChanged: windowSwitched is raised only for the
        /// duration of the send, together with the window that is now current.
        /// </summary>
        private void SendWindowSwitched()
        {
            if (mediator == null) return;
            info.profileWindowInfo.windowSwitched = true;
            info.profileWindowInfo.currentWindow  = currentWindow;
            mediator.Send(info, this);
            info.profileWindowInfo.windowSwitched = false;
        }

        /// <summary>
        /// OpenCustomLeague is true only around Open and the direct OnEnable call, so the map opens
        /// CustomLeagueToOpen during that call and behaves normally on later enables. The direct
        /// call matters when the map is already active, because SetActive(true) on an active object
        /// raises no OnEnable. The parameter shadows the info field.
        /// </summary>
        private void ProcessArsenalInfo(ArsenalInfo info)
        {
            if (! info.toLeaguesClicked) return;
            leaguesMapWindow.CustomLeagueToOpen = info.leagueToSelect;
            leaguesMapWindow.OpenCustomLeague   = true;
            Open(WindowType.LeaguesMap);
            leaguesMapWindow.OnEnable();
            leaguesMapWindow.OpenCustomLeague   = false;
        }

        /// <summary>
        /// Only a change to NotActive closes the panel; no change, or a change to any other state,
        /// is ignored. Close itself does nothing if the panel is already closed.
        /// </summary>
        private void ProcessActivityInfo(ActivityInfo info)
        {
            if (! info.stateChanged || info.state != ActivityState.NotActive) return;
            Close();
        }

        /// <summary>
        /// Transform.Find returns null for a missing child, so the chained .gameObject and
        /// GetComponent calls fail here, at bind time, when the prefab hierarchy does not match
        /// these names.
        /// </summary>
        protected override void BindGameObjects(TopPanelView topPanelView)
        {
            base.BindGameObjects(topPanelView);

            #region Дефинит
            transform.GetComponent<CanvasGroup>().alpha = 0.0f;    //  Предотвращаем моргание на старте игры
            Transform profile         = transform.Find("Profile*");
            profileWindow             = profile.gameObject;

            Transform avatarTransform = profile.Find("Avatar*");
            defaultAvatarImage        = avatarTransform.Find("DefaultImage*").GetComponent<Image>();
            avatarImage               = avatarTransform.GetComponent<RawImage>();
            // The raw avatar image stays hidden until Update has downloaded a texture; until then
            // the default image is the visible one.
            avatarImage.enabled       = false;

            leaguesMapWindow          = transform.FindChildComponent<LeaguesMapView>("LeaguesMap*");
            // Registers this view, an ILeagueAwardViewObserver, with the map so that award state
            // changes can reach ProcessLeagueAwardUpdated.
            leaguesMapWindow.AddObserver(this);
            leaderboardsWindow        = transform.Find("Leaderboards*").gameObject;
            leaderboardsView          = leaderboardsWindow.GetComponent<LeaderboardsView>();

            messageWindowObject       = profile.Find("MessageWindow*").gameObject;
            messageWindowText         = messageWindowObject.transform.Find("Window*/Text*").GetComponent<Text>();
            // The message window starts hidden and its button only hides it again; Update shows it
            // whenever VkOption leaves a message.
            messageWindowObject.SetActive(false);
            messageWindowObject.transform.Find("Window*/Button*").GetComponent<Button>().onClick.AddListener(() => { messageWindowObject.SetActive(false); });

            nickNameLabel             = profile.FindChildComponent<Text>("Nickname*");
            upgradePointsLabel        = profile.FindChildComponent<Text>("UpgradePointsTextContainer*/Amount*");

            Transform experience = profile.Find("ExperiencePointsTextContainer*/Values*");
            currentExperienceLabel    = experience.FindChildComponent<Text>("Current*");
            requiredExperienceLabel   = experience.FindChildComponent<Text>("Required*");

            openProfileButton         = topPanelView.transform.FindChildComponent<Button>("OpenProfileButton*");
            openLeaderboardsButton    = topPanelView.transform.FindChildComponent<Button>("OpenTopButton*");

            awardAvailableAnim        = topPanelView.transform.FindChildComponent<Animation>("AwardAvailableAnim");

            Transform accountChoiceWindowTransform                = profile.Find("AccountChoiceWindow*");
            // Built before the Google option, because that option's constructor takes this window
            // as an argument.
            accountChoiceWindow                                   = new AccountChoiceWindow(accountChoiceWindowTransform);

            Transform linkOptions                                 = profile.Find("LinkOptions*");
            googleLinkOption                                      = new GoogleLinkOption(linkOptions.Find("GooglePlay*"), accountChoiceWindow);
            vkOption                                              = new VkOption(linkOptions.Find("Vk*"), this);
            // Each click instantiates a new invite view from Resources. Passing false to SetParent
            // keeps the prefab's local layout under the main canvas instead of preserving its
            // world position.
            vkOption.inviteFriendsButton.onClick.AddListener(delegate
                {
                    ((GameObject)Instantiate(UnityEngine.Resources.Load<GameObject>("Prefabs/UI/MainMenu/InviteFriendsView"))).transform.SetParent(MainCanvas.Canvas.transform, false);
                });

            closeButton               = transform.FindChildComponent<Button>("CloseButton*");
            // Close plays no sub-window logic of its own; it only flips the animator bool and
            // reports NotActive.
            closeButton.onClick.AddListener(Close);

            openProfileButton.onClick.AddListener
            (() =>
                {
                    Open(WindowType.Profile);
                });

            openLeaderboardsButton.onClick.AddListener
            (() =>
                {
                    // While any league award is pending, the top button opens the leagues map at
                    // the first id in the list instead of the leaderboards. The list is kept
                    // sorted, so this is the lowest id. For example, awards for leagues 7 and 3
                    // give [3, 7], and league 3 is opened.
                    if (availableLeagueAwards.Count > 0)
                    {
                        leaguesMapWindow.OpenCustomLeague   = true;
                        leaguesMapWindow.CustomLeagueToOpen = availableLeagueAwards[0];
                        Open(WindowType.LeaguesMap);
                        leaguesMapWindow.OnEnable();
                        leaguesMapWindow.OpenCustomLeague   = false;
                        return;
                    }
                    Open(WindowType.Leaderboards);
                });

            Transform changeName = profile.Find("ChangeName*");

            changeName.FindChildComponent<Button>("ChangeNicknameButton*").onClick.AddListener(ShowChangeNameWindow);

            // The three tab buttons only switch the visible sub-window. Unlike Open, they do not
            // touch the animator and send no state-changed event.
            profileButton             = transform.FindChildComponent<Button>("ProfileButton*");
            profileButton.onClick.AddListener(ShowProfile);

            leaguesMapButton          = transform.FindChildComponent<Button>("LeaguesMapButton*");
            leaguesMapButton.onClick.AddListener(ShowLeaguesMap);

            leaderboardsButton        = transform.FindChildComponent<Button>("LeaderboardsButton*");
            leaderboardsButton.onClick.AddListener(ShowLeaderboards);

            // Shown only when no free name changes remain; RefreshUserInfo toggles it.
            changeNamePriceContainer  = changeName.Find("ChangeNickPriceContainer*").gameObject;
            #endregion
        }

        /// <summary>
        /// Each frame, VkOption's polling runs first and any message it produced is shown once. The
        /// rest of the method is the avatar state machine, which only advances while VkApi reports
        /// a login.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            vkOption.Update();
            if (! String.IsNullOrEmpty(vkOption.message))
            {
                messageWindowText.text = vkOption.message;
                messageWindowObject.SetActive(true);
                // Clearing the message makes it display once instead of reopening the window every
                // frame.
                vkOption.message = null;
            }

            // On logout the avatar falls back to the default image and lastVkUserIdAvatar goes
            // back to 0, but avatarLoadingState is kept. After a later login, a Complete state
            // therefore sees 0 != UserId and starts a fresh load.
            if (! VkApi.IsLoggedIn())
            {
                avatarImage.enabled        = false;
                avatarImage.texture        = null;
                defaultAvatarImage.enabled = true;
                lastVkUserIdAvatar         = 0;
                return;
            }

            // The normal path is Inactive, then WaitingAvatarUrl, then DownloadingImage, then
            // Complete. Any failure lands in Error, which has no case here and stays put until
            // Open resets it to Inactive.
            switch (avatarLoadingState)
            {
                case AvatarLoadingState.Inactive:
                    // Remembers which user the load is for, so that the Complete case can detect
                    // an account switch.
                    lastVkUserIdAvatar = VkApi.UserId;
                    VkApi.GetAvatarUrlRequest();
                    avatarLoadingState = AvatarLoadingState.WaitingAvatarUrl;
                    break;
                case AvatarLoadingState.WaitingAvatarUrl:
                    // Polled once per frame. Any status other than Complete or InProgress counts
                    // as failure.
                    switch (VkApi.GetRequestStatus(VkApi.RequestType.GetAvatarUrl))
                    {
                        case VkApi.RequestStatus.Complete:
                            // GetTexture gives the request a DownloadHandlerTexture, which the
                            // cast in the DownloadingImage case relies on. Send starts it
                            // asynchronously, and later frames poll it.
                            downloadingAvatarRequest = UnityWebRequest.GetTexture(VkApi.AvatarUrl);
                            downloadingAvatarRequest.Send();
                            avatarLoadingState       = AvatarLoadingState.DownloadingImage;
                            break;
                        case VkApi.RequestStatus.InProgress:
                            break;
                        default:
                            avatarLoadingState = AvatarLoadingState.Error;
                            ClientMonitor.logger.Add(LogLevel.Error, LogTag.VK, "Receiving VK Avatar URL failed!", 0UL);
                            break;
                    }
                    break;
                case AvatarLoadingState.DownloadingImage:
                    // The error check comes before isDone because a failed request also finishes,
                    // and its texture must not be read. Both exits dispose the request and null
                    // the field.
                    if (downloadingAvatarRequest.isError)
                    {
                        avatarLoadingState = AvatarLoadingState.Error;
                        ClientMonitor.logger.Add(LogLevel.Error, LogTag.VK, "Downloading AvatarImage error: " + downloadingAvatarRequest.error, 0UL);
                        downloadingAvatarRequest.Dispose();
                        downloadingAvatarRequest = null;
                        break;
                    }

                    if (downloadingAvatarRequest.isDone)
                    {
                        avatarImage.texture        = ((DownloadHandlerTexture)downloadingAvatarRequest.downloadHandler).texture;
                        avatarImage.enabled        = true;
                        defaultAvatarImage.enabled = false;
                        downloadingAvatarRequest.Dispose();
                        downloadingAvatarRequest   = null;
                        avatarLoadingState         = AvatarLoadingState.Complete;
                    }
                    break;
                case AvatarLoadingState.Complete:
                    // A different UserId than the one recorded means the account changed. The old
                    // texture is dropped and the state machine restarts on the next frame.
                    if (lastVkUserIdAvatar != VkApi.UserId)
                    {
                        avatarImage.texture        = null;
                        avatarImage.enabled        = false;
                        defaultAvatarImage.enabled = true;
                        avatarLoadingState         = AvatarLoadingState.Inactive;
                    }
                    break;
            }
        }

        /// <summary>
        /// Labels are filled from the lobby profile and the user model after the base refresh. The
        /// VkApi group membership is marked for re-query, and the name-change price only shows when
        /// no free changes remain.
        /// </summary>
        public override void RefreshUserInfo()
        {
            UserInfoModel userInfo = MainMenuApplication.Instance.Model.UserInfoModel;
            base.RefreshUserInfo();

            nickNameLabel.text      = LobbyNet.instance.CurrentProfile.PlayerName;
            upgradePointsLabel.text = userInfo.UpgradePoints.ToString();

            currentExperienceLabel.text = userInfo.Experience.ToString();

            LevelUpRequirementInfo[] levelUpRequirements = ItemsManager.Instance.LevelUpRequirements;
            // Shows the experience needed for the next level when the table has that entry, and
            // falls back to the current level's entry otherwise. With a table of 10 entries, level
            // 8 reads index 9. Level 9 also reads index 9, because 10 is not below the length.
            requiredExperienceLabel.text = (levelUpRequirements.Length > userInfo.UserLevel + 1 ?
                                                                         levelUpRequirements[ userInfo.UserLevel + 1 ].experienceRequirement :
                                                                         levelUpRequirements[ userInfo.UserLevel ]    .experienceRequirement).ToString();
            
            vkOption.UpdateView();
            // Resets a finished membership check so that VkOption.Update queries both groups
            // again.
            vkOption.RefreshGroupMemberInfo();

            googleLinkOption.UpdateView();

            changeNamePriceContainer.SetActive(LobbyNet.instance.CurrentProfile.FreeNameChangesCount == 0);
        }

        /// <summary>
        /// Exactly one sub-window is active, and its tab button is made non-interactable so it
        /// can't be pressed again. After the layout is applied, the switch is broadcast.
        /// </summary>
        private void UpdateWindows()
        {
            profileWindow.SetActive            (currentWindow == WindowType.Profile);
            leaguesMapWindow.gameObject.SetActive(currentWindow == WindowType.LeaguesMap);
            leaderboardsWindow.SetActive       (currentWindow == WindowType.Leaderboards);

            // The league selector is reset every time the leaderboards become current, including
            // when Open picks them while they are already shown.
            if (currentWindow == WindowType.Leaderboards) leaderboardsView.ResetLeagueSelector();

            profileButton.interactable         = currentWindow != WindowType.Profile;
            leaguesMapButton.interactable      = currentWindow != WindowType.LeaguesMap;
            leaderboardsButton.interactable    = currentWindow != WindowType.Leaderboards;

            SendWindowSwitched();
        }

        /// <summary>
        /// The animator is looked up lazily because Open can run before anything else has fetched
        /// it. The Active event is sent only when the "ProfileWindow" bool actually turns from
        /// false to true, so opening while already open only switches sub-windows.
        /// </summary>
        public void Open(WindowType windowType)
        {
            currentWindow = windowType;
            if (mainMenuAnimator == null) mainMenuAnimator = MainMenuApplication.Instance.GetComponent<Animator>();
            if (! mainMenuAnimator.GetBool("ProfileWindow"))
            {
                mainMenuAnimator.SetBool("ProfileWindow", true);
                SendStateChanged(ActivityState.Active);
            }
            UpdateWindows();
            vkOption.UpdateView();
            vkOption.RefreshGroupMemberInfo();

            googleLinkOption.UpdateView();

            // Clearing the Error state lets the next Update retry the avatar load each time the
            // panel is opened.
            if (avatarLoadingState == AvatarLoadingState.Error) avatarLoadingState = AvatarLoadingState.Inactive;
        }

        /// <summary>
        /// Does nothing when the panel is already closed. NotActive is sent while the bool is still
        /// true, and the animator is switched off afterwards.
        /// </summary>
        public void Close()
        {
            if (mainMenuAnimator == null) mainMenuAnimator = MainMenuApplication.Instance.GetComponent<Animator>();
            if (! mainMenuAnimator.GetBool("ProfileWindow")) return;
            SendStateChanged(ActivityState.NotActive);
            mainMenuAnimator.SetBool("ProfileWindow", false);
        }

        /// <summary>
        /// Level values are passed straight to the choice window, whose buttons then decide which
        /// account data is kept.
        /// </summary>
        public void ShowAccountsToLink(Int32 newLevel, Int32 oldLevel)
        {
            accountChoiceWindow.Show(newLevel, oldLevel);
        }
        
        /// <summary>
        /// Keeps availableLeagueAwards as a sorted list of unique league ids. An Available state
        /// adds the id once, and any other state removes it; removing an absent id changes nothing.
        /// For example, [3, 7] becomes [3, 5, 7] when league 5 turns Available, and [3, 7] when it
        /// is later claimed.
        /// </summary>
        public void ProcessLeagueAwardUpdated(UInt64 league, LeagueAwardState state)
        {
            if (state == LeagueAwardState.Available)
            {
                if (! availableLeagueAwards.Contains(league)) availableLeagueAwards.Add(league);
            }
            else
            {
                availableLeagueAwards.Remove(league);
            }
            availableLeagueAwards.Sort();
            SetAwardAvailableAnimation();
        }

        /// <summary>
        /// Повторить анимацию "AWARD_AVAILABLE_ANIM_IDLE" или включить останавливающую ее анимацию "AWARD_AVAILABLE_ANIM_STOP".
        /// </summary>
        private void SetAwardAvailableAnimation()
        {
            // With awards pending, the start clip plays only when nothing is playing. The idle
            // clip is queued with CompleteOthers, so it runs after whatever is playing finishes.
            if (availableLeagueAwards.Count > 0)
            {
                //  Если анимация не запущена, запустим ее
                if (! awardAvailableAnim.isPlaying) awardAvailableAnim.PlayQueued(AWARD_AVAILABLE_ANIM_START_NAME, QueueMode.PlayNow);

                //  Поставим "idle" анимацию в очередь по завершению предыдущих
                awardAvailableAnim.PlayQueued(AWARD_AVAILABLE_ANIM_IDLE_NAME, QueueMode.CompleteOthers);
                // Returning here keeps the stop clip below from being queued while awards are
                // still pending.
                return;
            }

            //  Если анимация активна, то поставим в очередь анимацию остановки
            if (awardAvailableAnim.isPlaying) awardAvailableAnim.PlayQueued(AWARD_AVAILABLE_ANIM_STOP_NAME, QueueMode.PlayNow, PlayMode.StopAll);
        }

        /// <summary>
        /// With no free name changes and fewer than 25 hard currency, the bank is opened on its
        /// hard currency page instead. For example, 0 free and 24 currency opens the bank, 0 free
        /// and 25 opens the dialog, and 1 free with 0 currency also opens the dialog.
        /// </summary>
        private void ShowChangeNameWindow()
        {
            if (LobbyNet.instance.CurrentProfile.FreeNameChangesCount == 0 && LobbyNet.instance.CurrentProfile.HardCurrency < 25)
            {
                MainMenuApplication.Instance.View.BankView.Open(BankView.ProductCategory.HardCurrency);
                return;
            }
            ((GameObject)Instantiate(UnityEngine.Resources.Load<GameObject>("Prefabs/UI/MainMenu/NameChange"))).transform.SetParent(MainCanvas.Canvas.transform, false);
        }

        /// <summary>
        /// This handler and the next two are the tab handlers. Each sets the window and relayouts
        /// through UpdateWindows, which also broadcasts the switch.
        /// </summary>
        private void ShowProfile()
        {
            currentWindow = WindowType.Profile;
            UpdateWindows();
        }

        private void ShowLeaguesMap()
        {
            currentWindow = WindowType.LeaguesMap;
            UpdateWindows();
        }

        private void ShowLeaderboards()
        {
            currentWindow = WindowType.Leaderboards;
            UpdateWindows();
        }
        #endregion

        #region Nested types

        /// <summary>
        /// A single button toggles the Google link. When logged in, a click logs out and refreshes
        /// the label at once. Otherwise it starts linking, and the label is refreshed later when
        /// the outer view calls UpdateView.
        /// </summary>
        private sealed class GoogleLinkOption
        {
            private Text        linkedText;
            private GameObject  linkButtonObj;
            private GameObject  achievementsButtonObj;
            private Image       linkedImage;
            private Button      linkButton;

            public GoogleLinkOption(Transform optionTransform, AccountChoiceWindow accountChoiceWindow)
            {
                linkButtonObj  = optionTransform.FindChildObject("LinkButton*");
                linkedText     = linkButtonObj.transform.Find("Text*").GetComponent<Text>();
                linkedImage    = optionTransform.FindChildComponent<Image>("AccountLinkedImage*");

                linkButton     = optionTransform.FindChildComponent<Button>("LinkButton*");

                linkButton.onClick.AddListener(() =>
                                                    {
                                                        if (LoginManager.instance.GoogleLoggedIn())
                                                        {
                                                            LoginManager.instance.GoogleLogout();
                                                            UpdateView();
                                                            return;
                                                        }
                                                        LoginManager.instance.LinkGoogle(LinkType.Default);
                                                    });
            }

            /// <summary>
            /// The label and the linked icon both follow GoogleLoggedIn, so they always agree after
            /// this call.
            /// </summary>
            public void UpdateView()
            {
                if (LoginManager.instance.GoogleLoggedIn())
                {
                    linkedText.text    = LocalizationManager.instance.GetLocalizedValue("VkLogout");
                }
                else
                {
                    linkedText.text    = LocalizationManager.instance.GetLocalizedValue("VkLogin");
                }
                linkedImage.enabled    = LoginManager.instance.GoogleLoggedIn();
            }
        }

        /// <summary>
        /// Handles the VkApi account link and two group buttons. A polling state machine checks
        /// membership in both groups one after the other, and a spinner hides the buttons while a
        /// query or a join is pending.
        /// </summary>
        private sealed class VkOption
        {
            private GameObject buttons;

            private Text       linkedText;
            private Text       awardText;
            private GameObject linkButtonObj;
            private GameObject achievementsButtonObj;
            private Image      linkedImage;
            private Image      hardCurrencyIcon;

            private Button     linkButton;
            public  Button     inviteFriendsButton;

            public  GameObject loadingImageObject;
            /// <summary>
            /// Kept within [0, 360) by Update.
            /// </summary>
            public  float      loadingImageRotationAngle = 0.0f;

            /// <summary>
            /// Set by Update on errors or a successful join. The outer view shows it and then sets
            /// it back to null.
            /// </summary>
            public  String     message;

            private Boolean    groupJoinInProgress;
            private enum UpdateGroupState { Inactive, UpdateVkAppGroup, UpdateVkGamesGroup, Complete };
            /// <summary>
            /// Starts Inactive, so the first Update after login issues the membership query.
            /// </summary>
            private UpdateGroupState currentUpdateGroupState = UpdateGroupState.Inactive;
            bool                     isMemberVkAppGroup      = false;
            bool                     isMemberVkGamesGroup    = false;

            public VkOption(Transform optionTransform, UserInfoViewMobile view)
            {
                #region Определはッ
                Transform buttonsTransform  = optionTransform.Find("Buttons*");
                buttons                     = buttonsTransform.gameObject;
                loadingImageObject          = optionTransform.Find("LoadingImage*").gameObject;

                linkButtonObj               = buttonsTransform.FindChildObject("LinkButton*");
                linkedText                  = linkButtonObj.transform.Find("Text*").GetComponent<Text>();
                linkedImage                 = optionTransform.FindChildComponent<Image>("AccountLinkedImage*");

                inviteFriendsButton         = buttonsTransform.FindChildObject("InviteButton*").GetComponent<Button>();

                linkButton                  = buttonsTransform.FindChildComponent<Button>("LinkButton*");

                linkButton.onClick.AddListener(() =>
                                                    {
                                                        if (LoginManager.instance.VkLoggedIn())
                                                        {
                                                            LoginManager.instance.VkLogout();
                                                            UpdateView();
                                                            return;
                                                        }
                                                        LoginManager.instance.LinkVk(LinkType.Default);
                                                    });

                Button applicationGroupButton = buttonsTransform.FindChildComponent<Button>("ApplicationGroupButton*");
                // When not logged in, a click starts VkApi linking. When already a member, it
                // opens the group. Otherwise it sends a join request and marks it pending, so
                // Update polls the result and shows the spinner until it ends.
                applicationGroupButton.onClick.AddListener(delegate
                    {
                        if (! VkApi.IsLoggedIn())
                        {
                            LoginManager.instance.LinkVk(LinkType.Default);
                            return;
                        }

                        if (isMemberVkAppGroup)
                        {
                            VkApi.OpenGroup(ConfigStorage.vkAppGroupId);
                            return;
                        }

                        VkApi.GroupJoinRequest(ConfigStorage.vkAppGroupId);
                        groupJoinInProgress = true;
                    });

                Button vkGamesGroupButton     = buttonsTransform.FindChildComponent<Button>("VkGamesGroupButton*");
                // Same flow as the application group button, but for the group with the fixed id
                // used in both calls.
                vkGamesGroupButton.onClick.AddListener(delegate
                    {
                        if (! VkApi.IsLoggedIn())
                        {
                            LoginManager.instance.LinkVk(LinkType.Default);
                            return;
                        }

                        if (isMemberVkGamesGroup)
                        {
                            VkApi.OpenGroup(78616012);
                            return;
                        }

                        VkApi.GroupJoinRequest(78616012);
                        groupJoinInProgress = true;
                    });
                #endregion
            }

            /// <summary>
            /// The label and icon follow LoginManager's VkLoggedIn, while the invite button follows
            /// VkApi.IsLoggedIn; the two checks are separate calls.
            /// </summary>
            public void UpdateView()
            {
                if (LoginManager.instance.VkLoggedIn())
                {
                    linkedText.text    = LocalizationManager.instance.GetLocalizedValue("VkLogout");
                }
                else
                {
                    linkedText.text    = LocalizationManager.instance.GetLocalizedValue("VkLogin");
                }
                linkedImage.enabled            = LoginManager.instance.VkLoggedIn();
                inviteFriendsButton.interactable            = VkApi.IsLoggedIn();
            }

            /// <summary>
            /// Only a finished check is reset. A query still in progress is left alone, so calling
            /// this mid-query does not issue a second request.
            /// </summary>
            public void RefreshGroupMemberInfo()
            {
                if (currentUpdateGroupState == UpdateGroupState.Complete)
                    currentUpdateGroupState  = UpdateGroupState.Inactive;
            }

            public void Update()
            {
                // The spinner turns 360 degrees per second of unscaled time, so it keeps turning
                // while time scale is 0. For example, 350 degrees plus a 0.5 s frame gives 530,
                // and the modulo brings that to 170.
                if (currentUpdateGroupState != UpdateGroupState.Complete || groupJoinInProgress)
                {
                    loadingImageRotationAngle  += Time.unscaledDeltaTime * 360.0f;
                    loadingImageRotationAngle  %= 360.0f;
                    loadingImageObject.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, loadingImageRotationAngle);
                    buttons.SetActive(false);
                    loadingImageObject.SetActive(true);
                }
                else
                {
                    buttons.SetActive(true);
                    loadingImageObject.SetActive(false);
                    return;
                }

                // In the editor the method stops after showing the spinner, so no VkApi requests
                // are made there.
                if (Application.isEditor) return;

                // Without a login, the check is marked finished so the buttons come back. The
                // membership flags keep whatever values they had.
                if (! VkApi.IsLoggedIn())
                {
                    currentUpdateGroupState = UpdateGroupState.Complete;
                    buttons.SetActive(true);
                    loadingImageObject.SetActive(false);
                    return;
                }

                VkApi.RequestStatus status;
                switch (currentUpdateGroupState)
                {
                    // Both checks use the same GroupIsMember request type. The second query is
                    // therefore sent only after the first reports Complete, so their statuses
                    // never mix.
                    case UpdateGroupState.Inactive:
                        currentUpdateGroupState = UpdateGroupState.UpdateVkAppGroup;
                        VkApi.GroupIsMemberRequest(ConfigStorage.vkAppGroupId);
                        break;
                    case UpdateGroupState.UpdateVkAppGroup:
                        status = VkApi.GetRequestStatus(VkApi.RequestType.GroupIsMember);
                        switch (status)
                        {
                            case VkApi.RequestStatus.Complete:
                                isMemberVkAppGroup      = VkApi.GroupIsMember();
                                currentUpdateGroupState = UpdateGroupState.UpdateVkGamesGroup;
                                VkApi.GroupIsMemberRequest(78616012);
                                break;
                            case VkApi.RequestStatus.InProgress:
                                break;
                            default:
                                // The numeric status is formatted into the localized error. Both
                                // flags are cleared because the second query will not run.
                                message      = String.Format(LocalizationManager.instance.GetLocalizedValue("VkGeneralError"), (Int32)status);
                                isMemberVkAppGroup   = false;
                                isMemberVkGamesGroup = false;
                                currentUpdateGroupState      = UpdateGroupState.Complete;
                                break;
                        }
                        break;
                    case UpdateGroupState.UpdateVkGamesGroup:
                        status = VkApi.GetRequestStatus(VkApi.RequestType.GroupIsMember);
                        switch (status)
                        {
                            case VkApi.RequestStatus.Complete:
                                isMemberVkGamesGroup    = VkApi.GroupIsMember();
                                currentUpdateGroupState = UpdateGroupState.Complete;
                                break;
                            case VkApi.RequestStatus.InProgress:
                                break;
                            default:
                                message              = String.Format(LocalizationManager.instance.GetLocalizedValue("VkGeneralError"), (Int32)status);
                                isMemberVkGamesGroup = false;
                                currentUpdateGroupState      = UpdateGroupState.Complete;
                                break;
                        }
                        break;
                    // Reached once both checks are finished, and then only the pending join is
                    // polled. The pending flag is cleared on any result other than InProgress,
                    // before the result is handled.
                    default:
                        if (groupJoinInProgress)
                        {
                            status = VkApi.GetRequestStatus(VkApi.RequestType.GroupJoin);
                            if (status != VkApi.RequestStatus.InProgress)
                                groupJoinInProgress = false;

                            switch (status)
                            {
                                case VkApi.RequestStatus.Complete:
                                    message             = LocalizationManager.instance.GetLocalizedValue("VkJoinGroupSuccess");
                                    // A successful join resets the finished check, so membership
                                    // is queried again. After that query, the button opens the
                                    // group instead of joining it.
                                    RefreshGroupMemberInfo();
                                    break;
                                case VkApi.RequestStatus.InProgress:
                                    break;
                                default:
                                    message             = String.Format(LocalizationManager.instance.GetLocalizedValue("VkJoinGroupError"), (Int32)status);
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Окно выбора какие данные использовать, текущие или привязынные, при смене пользовательского аккаунта.
        /// </summary>
        private sealed class AccountChoiceWindow
        {
            private static String OPEN_ANIMATION_NAME  = "OpenChoiceWindow";
            private static String CLOSE_ANIMATION_NAME = "CloseChoiceWindow";

            private Animation animation;
            private Button    takeMineButton;
            private Button    takeTheirsButton;
            private Button    cancelButton;

            private Text      takeMineLabel;
            private Text      takeTheirsLabel;

            /// <summary>
            /// Clicking the window's own background button closes it. Cancel also logs out of VkApi
            /// when the pending link is a VkApi one, then closes.
            /// </summary>
            public AccountChoiceWindow(Transform transform)
            {
                animation           = transform.GetComponent<Animation>();
                takeMineButton      = transform.FindChildComponent<Button>("Window*/TakeMineButton*");
                takeTheirsButton    = transform.FindChildComponent<Button>("Window*/TakeTheirsButton*");
                cancelButton        = transform.FindChildComponent<Button>("Window*/CancelButton*");

                takeMineLabel       = transform.FindChildComponent<Text>("Window*/TakeMineButton*/Text*");
                takeTheirsLabel     = transform.FindChildComponent<Text>("Window*/TakeTheirsButton*/Text*");

                transform.GetComponent<Button>().onClick.AddListener(Close);

                cancelButton.onClick.AddListener(() =>
                                                  {
                                                      if (LoginManager.instance.LinkType == AuthorizationType.Vk)
                                                          VkApi.Logout();
                                                      Close();
                                                  });
            }

            /// <summary>
            /// The old listeners are removed before new ones are added, so repeated Show calls do
            /// not stack handlers that would link twice. levelNew fills the "UseCurrent" text and
            /// levelOld fills "UseOld".
            /// </summary>
            public void Show(Int32 levelNew, Int32 levelOld)
            {
                animation.PlayQueued(OPEN_ANIMATION_NAME, QueueMode.PlayNow);
                takeMineLabel.text         = String.Format(LocalizationManager.instance.GetLocalizedValue("UseCurrent"), levelNew);
                takeTheirsLabel.text       = String.Format(LocalizationManager.instance.GetLocalizedValue("UseOld"), levelOld);

                takeMineButton.onClick.RemoveAllListeners();
                takeMineButton.onClick.AddListener(() =>
                                                       {
                                                           LoginManager.instance.Link(LinkType.TakeMine);
                                                           Close();
                                                       });

                takeTheirsButton.onClick.RemoveAllListeners();
                takeTheirsButton.onClick.AddListener(() =>
                                                         {
                                                             LoginManager.instance.Link(LinkType.TakeTheirs);
                                                             Close();
                                                         });
            }

            /// <summary>
            /// Only plays the close clip; no link state is changed here.
            /// </summary>
            private void Close()
            {
                animation.PlayQueued(CLOSE_ANIMATION_NAME, QueueMode.PlayNow);
            }
        }

        /// <summary>
        /// Steps of the avatar polling in Update; Error is left only through Open.
        /// </summary>
        private enum AvatarLoadingState
        {
            Inactive,
            WaitingAvatarUrl,
            DownloadingImage,
            Complete,
            Error
        }

        /// <summary>
        /// Which sub-window is visible; UpdateWindows maps each value to one window and one tab
        /// button.
        /// </summary>
        public enum WindowType
        {
            Profile,
            LeaguesMap,
            Leaderboards
        }
        #endregion

        #region Fields
        /// <summary>
        /// Clip names played on awardAvailableAnim by SetAwardAvailableAnimation.
        /// </summary>
        private const  String      AWARD_AVAILABLE_ANIM_START_NAME = "LeagueAwardAvailableStart";
        private const  String      AWARD_AVAILABLE_ANIM_IDLE_NAME  = "LeagueAwardAvailableIdle";
        private const  String      AWARD_AVAILABLE_ANIM_STOP_NAME  = "LeagueAwardAvailableStop";

        #region Game objects
        /// <summary>
        /// Shared event object reused for every mediator send. The per-event flags on it are raised
        /// just before a send and lowered right after.
        /// </summary>
        private MainMenuInfo                info;
        // MAIN MENU CORE
        private Animator                                            mainMenuAnimator;
        private GoogleLinkOption                                    googleLinkOption;
        private VkOption                                            vkOption;
        private GameObject                                          messageWindowObject;
        private Text                                                messageWindowText;
        private AccountChoiceWindow                                 accountChoiceWindow;
        // PROFILE
        private GameObject                                          profileWindow;
        private Text                                                nickNameLabel;
        private Image                                               defaultAvatarImage;
        private RawImage                                            avatarImage;
        private Text                                                upgradePointsLabel;
        private Text                                                currentExperienceLabel;
        private Text                                                requiredExperienceLabel;
        private GameObject                                          changeNamePriceContainer;
        // LEAGUES MAP
        LeaguesMapView                                              leaguesMapWindow;
        /// <summary>
        /// League ids with an available award, kept unique and sorted ascending by
        /// ProcessLeagueAwardUpdated.
        /// </summary>
        List<UInt64>                                                availableLeagueAwards = new List<UInt64>();
        AuthorizationType                                           linkType;
        // LEADERBOARDS
        private GameObject                                          leaderboardsWindow;
        private LeaderboardsView                                   leaderboardsView;

        private Button                                              profileButton;
        private Button                                              leaguesMapButton;
        private Button                                              leaderboardsButton;
        private Button                                              closeButton;

        private Button                                              openProfileButton;
        private Button                                              openLeaderboardsButton;
        private Animation                                           awardAvailableAnim;
        #endregion

        /// <summary>
        /// Defaults to Profile, the first enum value, until Open or a tab button changes it.
        /// </summary>
        private WindowType currentWindow;

        /// <summary>
        /// Id of the user whose avatar was requested. It is set back to 0 when VkApi reports no
        /// login.
        /// </summary>
        private Int32 lastVkUserIdAvatar = 0;
        private AvatarLoadingState avatarLoadingState;
        /// <summary>
        /// Non-null only in the DownloadingImage state, and disposed on both the error path and the
        /// success path.
        /// </summary>
        private UnityWebRequest downloadingAvatarRequest;
        #endregion
    }
    #endregion
}
