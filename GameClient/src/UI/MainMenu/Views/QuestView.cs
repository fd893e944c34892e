/*
 * Builds and runs the main-menu quest window. It lists the current account's owned quests that are
 * not yet active, fills up to three active-quest slots with progress and rewards, and talks to the
 * rest of the menu through a mediator. Show builds the prefab when needed and calls Init, which
 * reads possessions, item tables and granted achievements from LobbyNet and rebuilds both lists.
 * Button handlers call LobbyNet to activate, deactivate or claim a quest, then request a fresh
 * profile and rerun Init, so the window shows the server's state. Outgoing events reuse the single
 * info field, which ClearExchangeInfo resets before each Send. Notify hides this window when
 * another view becomes active or the battle button is pressed, and shows it when the quests button
 * is pressed.
 */
namespace GameClient.UI.MainMenu.Views
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using GameClient.Resources;
    using GameClient.Network;
    using Common;
    using static Common.Lobby.Protocol.L2C;

    /// <summary>
    /// Colleague in the main-menu mediator. It receives MainMenuInfo through Notify and publishes
    /// its own events through mediator.Send.
    /// </summary>
    public class QuestView : HierarchicalObject, IColleague<MainMenuInfo>
    {
        private IMediator<MainMenuInfo> mediator;
        /// <summary>
        /// Outgoing message reused for every Send. Its event fields are reset by ClearExchangeInfo
        /// first, so flags from an earlier event are not resent.
        /// </summary>
        private MainMenuInfo info;
        private Transform prefab;
        /// <summary>
        /// Quest list element whose Info panel is currently expanded. Selecting another element
        /// collapses it, and so does the next Init.
        /// </summary>
        private Transform selectedElement;

        /// <summary>
        /// Show/hide animator for the whole window. It stays null until Init runs, which is why
        /// ProcessActivityInfo checks it before use.
        /// </summary>
        private IObjectConcealer mainConcealer;

        public QuestView(IMediator<MainMenuInfo> mediator)
        {
            this.mediator = mediator;
            // The prefab is loaded once here and instantiated later by Show whenever the window
            // has no transform.
            prefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/QuestView");
        }

        public void Show()
        {
            // A null transform means the window is not built yet. It is instantiated, initialised
            // and hidden at once, so the visibility check below plays the show transition.
            if (transform == null)
            {
                transform = Object.Instantiate(prefab);
                transform.name = prefab.name;
                SetParent(MainMenuApplication.Instance.transform);
                Init();
                mainConcealer.Hide();
            }

            // Only a hidden window is shown and announced, so repeated Show calls do not resend
            // the Active event.
            if (mainConcealer.IsVisible == false)
            {
                mainConcealer.Show();
                SendActivityChanged(ActivityState.Active);
            }
        }

        public void Hide()
        {
            // There is nothing to hide when the window was never built or is already hidden. This
            // also prevents duplicate NotActive events.
            if (transform == null || mainConcealer.IsVisible == false)
                return;
            mainConcealer.Hide();
            SendActivityChanged(ActivityState.NotActive);
        }

        /// <summary>
        /// Sets only the activity flag and state on the shared info before sending. Without a
        /// mediator, nothing is sent and nothing is changed.
        /// </summary>
        private void SendActivityChanged(ActivityState state)
        {
            if (mediator == null)
                return;
            ClearExchangeInfo();
            info.questsInfo.activityInfo.stateChanged = true;
            info.questsInfo.activityInfo.state = state;
            mediator.Send(info, this);
        }

        /// <summary>
        /// Activity changes from the bank, match-results and general views are checked first. A
        /// Hide they cause therefore happens before the open-button check, which can show the
        /// window again in the same call.
        /// </summary>
        public void Notify(MainMenuInfo info)
        {
            ProcessActivityInfo(info.bankInfo.activityInfo);
            ProcessActivityInfo(info.matchResultsInfo.activityInfo);
            ProcessActivityInfo(info.activityInfo);
            if (info.toBattleButtonClicked)
                Hide();
            if (info.questsInfo.openButtonClicked)
                Show();
        }

        public void Init()
        {
            // On a rebuild after a quest action, the Info panel of the previously expanded element
            // is collapsed. selectedElement itself keeps its value.
            if (selectedElement)
                selectedElement.Find("Info").gameObject.SetActive(false);

            Button closeButton = transform.FindChildComponent<Button>("CloseButton");
            // Init runs again after each server action, so listeners are cleared before Hide and
            // the audio listener are added again. Without this, Hide handlers would stack up.
            closeButton.onClick.RemoveAllListeners();
            closeButton.GetComponent<ButtonAudioPlayer>().AddListener();
            closeButton.onClick.AddListener(Hide);

            Transform questList = transform.Find("QuestList/ContentWithMessage");
            Transform questContainer = questList.Find("Content");
            Transform slotContainer = transform.Find("SlotList");

            // slotMask collects the slot bits (1, 2, 4) of active quests so ClearSlots can empty
            // the rest. inactiveQuestCount is both the next list index and, after the loop, the
            // number of list entries.
            int slotMask = 0;
            int inactiveQuestCount = 0;
            Transform sample = null;
            for (int i = 0; i < LobbyNet.instance.Users.possession.count; ++i)
            {
                Possession possession = LobbyNet.instance.Users.possession.data[i];
                // Only possessions of the current profile with a non-zero amount count. Owned
                // items that are not achievement quests are skipped next.
                if (possession.account != LobbyNet.instance.CurrentProfile.UserId ||
                    possession.amount == 0)
                    continue;
                AchievementQuest achievementQuest;
                if (LobbyNet.instance.Items.achievementQuest.TryGetCopy(possession.item, out achievementQuest) == false)
                    continue;
                AccountAchievementQuest accountAchievementQuest = default(AccountAchievementQuest);
                ulong accountAchievementQuestId = 0;
                // Linear search for this account's activation record of the quest. Its id stays 0
                // when no record is found, which marks the quest as inactive.
                for (int j = 0; j < LobbyNet.instance.Users.accountAchievementQuest.count; ++j)
                {
                    accountAchievementQuest = LobbyNet.instance.Users.accountAchievementQuest.data[j];
                    if (accountAchievementQuest.account != LobbyNet.instance.CurrentProfile.UserId ||
                        accountAchievementQuest.quest != possession.item)
                        continue;
                    accountAchievementQuestId = LobbyNet.instance.Users.accountAchievementQuest.ids[j];
                    break;
                }
                // Example: two owned quests, the second activated in slot 2. The first goes to
                // list index 0; the second fills slot child 1 and makes slotMask 2.
                if (accountAchievementQuestId == 0)
                {
                    FillQuestElement(possession.item, achievementQuest, questContainer, inactiveQuestCount++, ref sample);
                }
                else
                {
                    FillQuestSlot(accountAchievementQuestId, accountAchievementQuest, slotContainer);
                    slotMask |= accountAchievementQuest.slot;
                }
            }

            // The helper text is shown only while at most five inactive quests are listed.
            questList.Find("Text").gameObject.SetActive(inactiveQuestCount <= 5);

            // Must run after the loop, because it uses the final slotMask and count to empty
            // unused slots and remove list elements left over from an earlier build.
            ClearSlots(slotContainer, slotMask, questContainer, inactiveQuestCount);

            // A new concealer is created on every Init. When its hide animation finishes, it calls
            // Destroy(0f) on the window.
            AlphaScaleConcealer concealer = new AlphaScaleConcealer(transform.gameObject);
            concealer.SetUpdater(MainMenuApplication.Instance);
            concealer.OnHiddenDown.AddListener(() => { Destroy(0f); });
            mainConcealer = concealer;
        }

        /// <summary>
        /// Picks the noun form by count. A count of 1 uses "time"; counts whose last two digits are
        /// 11 to 19 use "times_1"; otherwise a last digit of 2 to 4 uses "times_2", and every other
        /// count, including 0, uses "times_1". Examples: 12 gives times_1, 22 gives times_2, 21
        /// gives times_1.
        /// </summary>
        private static string GetLocalizedDescription(string achievment, int count)
        {
            string str;
            if (count == 1)
                str = LocalizationManager.instance.GetLocalizedValue("time");
            else
            {
                int nm = count % 100;
                if (nm > 10 && nm < 20)
                    str = LocalizationManager.instance.GetLocalizedValue("times_1");
                else
                {
                    int n = count % 10;
                    if (n > 1 && n < 5)
                        str = LocalizationManager.instance.GetLocalizedValue("times_2");
                    else
                        str = LocalizationManager.instance.GetLocalizedValue("times_1");
                }
            }
            return LocalizationManager.instance.GetLocalizedValue(achievment) + " " + count + " " + str;
        }

        /// <summary>
        /// If the bundle contains soft or hard currency, that currency's name and amount are shown
        /// with an item icon. Otherwise the bundle's own description key and box preview are used.
        /// An unknown bundle id leaves the text and icon as they were, and a null icon means only
        /// the text is set.
        /// </summary>
        private void SetReward(ulong reward, Text text, DownloadableIcon icon)
        {
            Bundle rewardBundle;
            if (LobbyNet.instance.Items.bundle.TryGetCopy(reward, out rewardBundle) == false)
                return;
            string specialRewardName = null;
            int specialRewardAmount = 0;
            // The first currency entry found for this bundle wins. Example: a bundle holding 50
            // soft currency shows the localised soft_currency name followed by x50.
            for (int i = 0; i < LobbyNet.instance.Items.bundleContent.count; ++i)
            {
                BundleContent content = LobbyNet.instance.Items.bundleContent.data[i];
                if (content.bundle != reward)
                    continue;
                if (content.item == ItemsManager.Instance.SoftCurrencyId)
                {
                    specialRewardName = "soft_currency";
                    specialRewardAmount = content.amount;
                    break;
                }
                if (content.item == ItemsManager.Instance.HardCurrencyId)
                {
                    specialRewardName = "hard_currency";
                    specialRewardAmount = content.amount;
                    break;
                }
            }
            if (specialRewardName == null)
            {
                if (icon)
                    icon.DownloadIcon(rewardBundle.name, ResourceType.BoxPreview);
                text.text = LocalizationManager.instance.GetLocalizedValue(rewardBundle.name + "_description");
                return;
            }
            if (icon)
                icon.DownloadIcon(specialRewardName, ResourceType.ItemIcon);
            text.text = LocalizationManager.instance.GetLocalizedValue(specialRewardName) + " x" + specialRewardAmount;
        }

        /// <summary>
        /// Reuses the child at index inactiveQuestCount when one exists, otherwise clones sample.
        /// sample becomes the first reused child, or the prefab when the container started empty.
        /// Example: with 2 children and 4 quests, children 0 and 1 are reused and child 0 is cloned
        /// twice.
        /// </summary>
        private void FillQuestElement(ulong questId, AchievementQuest quest, Transform questContainer, int inactiveQuestCount, ref Transform sample)
        {
            Transform question;
            if (inactiveQuestCount < questContainer.childCount)
            {
                question = questContainer.GetChild(inactiveQuestCount);
                if (!sample)
                    sample = question;
            }
            else
            {
                if (!sample)
                    sample = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/QuestElement");
                question = Object.Instantiate(sample);
                question.SetParent(questContainer, false);
                // Only newly created entries are renamed to the quest id; reused children keep
                // their earlier name.
                question.name = questId.ToString();
            }

            Text text = question.Find("Quest/View/Text").GetComponent<Text>();
            Image image = question.Find("Quest/View/Image").GetComponent<Image>();
            // Rarity sets the text colour, and other rarity values keep the current colour. The
            // image copies that colour at half alpha, which is the unselected look the click
            // handler restores.
            switch (quest.rarity)
            {
                case AchievementQuest.Rarity.Stardart:
                    text.color = Color.grey;
                    break;
                case AchievementQuest.Rarity.Improved:
                    text.color = new Color(0.5f, 1, 0.5f);
                    break;
                case AchievementQuest.Rarity.Expert:
                    text.color = new Color(1, 0.2f, 1);
                    break;
            }
            image.color = new Color(text.color.r, text.color.g, text.color.b, 0.5f);

            // The element title is the localised name of the quest's item record.
            text.text = LocalizationManager.instance.GetLocalizedValue(LobbyNet.instance.Items.item.GetCopy(questId).name);

            Button button = question.Find("Quest/Button").GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            ButtonAudioPlayer audioPlayer = button.GetComponent<ButtonAudioPlayer>();
            audioPlayer.AddListener();
            // Selecting an element hides the helper text, dims and collapses the previous
            // selection, highlights this one at full alpha and fills its Info panel.
            button.onClick.AddListener(() =>
            {
                transform.Find("QuestList/ContentWithMessage/Text").gameObject.SetActive(false);
                if (selectedElement)
                {
                    Image selectedImage = selectedElement.Find("Quest/View/Image").GetComponent<Image>();
                    selectedImage.color = new Color(selectedImage.color.r, selectedImage.color.g, selectedImage.color.b, 0.5f);
                    selectedElement.Find("Info").gameObject.SetActive(false);
                }
                image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
                selectedElement = question;

                Transform info = selectedElement.Find("Info");
                info.gameObject.SetActive(true);
                Achievement achievement = LobbyNet.instance.Items.achievement.GetCopy(quest.achievement);
                info.Find("Description").GetComponent<Text>().text = GetLocalizedDescription(achievement.name, quest.count);
                Text rewardText = info.Find("Reward").GetComponent<Text>();
                SetReward(quest.reward, rewardText, null);
                Button confirmButton = info.Find("Button").GetComponent<Button>();
                confirmButton.onClick.RemoveAllListeners();
                audioPlayer = confirmButton.GetComponent<ButtonAudioPlayer>();
                audioPlayer.AddListener();
                // Confirm activates the quest while the lock view blocks input. On success, a
                // fresh profile is fetched before Init rebuilds the window, since Init reads the
                // profile tables; on failure, only the lock is removed.
                confirmButton.onClick.AddListener(() =>
                {
                    MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnUserInfoRefresh"), 0.5f);
                    LobbyNet.instance.ActivateQuest(questId,
                        (bool success) =>
                        {
                            if (success)
                                LobbyNet.instance.RequestProfile(
                                    () =>
                                    {
                                        Init();
                                        MainMenuApplication.Instance.View.LockView.Disable();
                                    });
                            else
                                MainMenuApplication.Instance.View.LockView.Disable();
                        });
                });
                // Sent immediately on selection, whether or not the quest is later activated.
                SendQuestSelected(questId);
            });
        }

        private void SendQuestSelected(ulong id)
        {
            if (mediator == null)
                return;
            ClearExchangeInfo();
            info.questsInfo.questSelected = id;
            mediator.Send(info, this);
        }

        /// <summary>
        /// Slot value 1 maps to child 0, 2 to child 1, and any other value to child 2. This matches
        /// the bits ClearSlots tests.
        /// </summary>
        private void FillQuestSlot(ulong accountAchievementQuestId, AccountAchievementQuest accountAchievementQuest, Transform slotContainer)
        {
            Transform slot = slotContainer.GetChild(accountAchievementQuest.slot == 1 ? 0 :
                                                    accountAchievementQuest.slot == 2 ? 1 : 2);
            slot.name = accountAchievementQuest.quest.ToString();
            slot.Find("Empty").gameObject.SetActive(false);
            Transform content = slot.Find("Content");
            content.gameObject.SetActive(true);

            Text name = content.Find("Name").GetComponent<Text>();
            ulong item = accountAchievementQuest.quest;
            AchievementQuest quest = LobbyNet.instance.Items.achievementQuest.GetCopy(item);
            name.text = LocalizationManager.instance.GetLocalizedValue(LobbyNet.instance.Items.item.GetCopy(item).name);

            Text description = content.Find("Description").GetComponent<Text>();
            Achievement achievement = LobbyNet.instance.Items.achievement.GetCopy(quest.achievement);
            description.text = GetLocalizedDescription(achievement.name, quest.count);

            // Progress counts only the achievement amount earned since activation: the granted
            // amount minus startCount, or 0 when there is no granted record. Example: startCount
            // 10, amount 17 and count 10 give 7/10.
            int progress = 0;
            GrantedAchievement temp;
            temp = default(GrantedAchievement);
            if (LobbyNet.instance.Users.grantedAchievement.TryCopyFirst(a => { return a.account == LobbyNet.instance.CurrentProfile.UserId && a.achievement == quest.achievement; }, out temp))
                progress = temp.amount - accountAchievementQuest.startCount;

            Text rarity = content.Find("Rarity").GetComponent<Text>();
            // The rarity label uses the lower-cased enum name as its localisation key.
            rarity.text = LocalizationManager.instance.GetLocalizedValue(quest.rarity.ToString().ToLower());
            switch (quest.rarity)
            {
                case AchievementQuest.Rarity.Stardart:
                    rarity.color = Color.grey;
                    break;
                case AchievementQuest.Rarity.Improved:
                    rarity.color = new Color(0.5f, 1, 0.5f);
                    break;
                case AchievementQuest.Rarity.Expert:
                    rarity.color = new Color(1, 0.2f, 1);
                    break;
            }

            Transform rewardTransform = content.Find("Reward");
            GameObject glow = rewardTransform.Find("Glow").gameObject;
            DownloadableIcon rewardIcon = rewardTransform.Find("Image").GetComponent<DownloadableIcon>();
            Text rewardText = content.Find("RewardTitle").GetComponent<Text>();
            SetReward(quest.reward, rewardText, rewardIcon);

            GameObject progressText = content.Find("Progress").gameObject;
            GameObject deactivateButton = content.Find("DeactivateButton").gameObject;
            GameObject confirmButton = content.Find("CompleteButton").gameObject;

            // An incomplete quest shows progress and a deactivate button. A quest with progress at
            // or above count shows the glow and a complete button instead.
            if (progress < quest.count)
            {
                glow.SetActive(false);
                progressText.SetActive(true);
                progressText.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("progress") +
                                                         ": " + progress + "/" + quest.count;
                deactivateButton.SetActive(true);
                confirmButton.SetActive(false);
                Button button = deactivateButton.GetComponent<Button>();
                button.onClick.RemoveAllListeners();
                button.GetComponent<ButtonAudioPlayer>().AddListener();
                button.onClick.AddListener(
                    () =>
                    {
                        // Deactivation goes through a confirmation dialog; only Continue calls the
                        // server, and Back just closes the message.
                        MessagesPanelView.ButtonParams backButtonParams =
                            new MessagesPanelView.ButtonParams()
                            {
                                text = LocalizationManager.instance.GetLocalizedValue("Back"),
                                action = () => { MainMenuApplication.Instance.View.MessagesPanelView.HideMessage(); }
                            };
                        MessagesPanelView.ButtonParams continueButtonParams =
                            new MessagesPanelView.ButtonParams()
                            {
                                text = LocalizationManager.instance.GetLocalizedValue("Continue"),
                                action = () =>
                                {
                                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                                    MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnUserInfoRefresh"), 0.5f);
                                    LobbyNet.instance.DeactivateQuest(accountAchievementQuestId, (bool success) =>
                                    {
                                        if (success)
                                            LobbyNet.instance.RequestProfile(
                                                () =>
                                                {
                                                    Init();
                                                    MainMenuApplication.Instance.View.LockView.Disable();
                                                });
                                        else
                                            MainMenuApplication.Instance.View.LockView.Disable();
                                    });
                                }
                            };
                        string messageHeader = LocalizationManager.instance.GetLocalizedValue("WarningAboutDeletingQuestHeader");
                        string messageText = LocalizationManager.instance.GetLocalizedValue("WarningAboutDeletingQuestText");
                        MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(messageHeader, messageText,
                            new MessagesPanelView.ButtonParams[] { backButtonParams, continueButtonParams });
                    });
            }
            else
            {
                glow.SetActive(true);
                progressText.SetActive(false);
                deactivateButton.SetActive(false);
                confirmButton.SetActive(true);
                Button button = confirmButton.GetComponent<Button>();
                button.onClick.RemoveAllListeners();
                button.GetComponent<ButtonAudioPlayer>().AddListener();
                // Claim handler. For a non-empty reward list, the profile is refreshed, the window
                // rebuilt, the user info refreshed and the received items sent to the mediator. An
                // empty result only removes the lock.
                button.onClick.AddListener(() =>
                {
                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                    MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageOnUserInfoRefresh"), 0.5f);
                    LobbyNet.instance.GetQuestReward(accountAchievementQuestId,
                        (ItemAmountType[] result) =>
                        {
                            if (result.Length != 0)
                                LobbyNet.instance.RequestProfile(
                                    () =>
                                    {
                                        Init();
                                        MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                                        MainMenuApplication.Instance.View.LockView.Disable();

                                        // A second Send on the shared info, this time carrying the
                                        // server's result in receivedAwardInfo.
                                        ClearExchangeInfo();
                                        info.receivedAwardInfo.SetConent(result);
                                        mediator.Send(info, this);
                                    });
                            else
                                MainMenuApplication.Instance.View.LockView.Disable();
                        });
                    // Sent right after the reward request is issued, before the server's reply
                    // arrives.
                    SendAwardReceived(accountAchievementQuest.quest);
                });
            }
        }

        /// <summary>
        /// Unlike the other senders, this one logs a warning when there is no mediator.
        /// </summary>
        private void SendAwardReceived(ulong questId)
        {
            if (mediator == null)
            {
                Debug.LogWarning("Mediator == null, so the info can not be sent");
                return;
            }
            ClearExchangeInfo();
            info.questsInfo.questAwardReceived = questId;
            mediator.Send(info, this);
        }

        /// <summary>
        /// Resets every event field this view sends, leaving the activity and preview states
        /// themselves unchanged, so each Send carries one event.
        /// </summary>
        private void ClearExchangeInfo()
        {
            info.receivedAwardInfo.receivedItems = null;
            info.questsInfo.activityInfo.stateChanged = false;
            info.questsInfo.openButtonClicked = false;
            info.questsInfo.previewActivityInfo.stateChanged = false;
            info.questsInfo.questAwardReceived = 0;
            info.questsInfo.questSelected = 0;
        }

        /// <summary>
        /// Empties each slot whose bit is missing from slotMask. It then destroys list children
        /// from the end down to inactiveQuestCount, keeping the entries just filled. Example: 5
        /// children and 3 quests destroy children 4 and 3.
        /// </summary>
        private void ClearSlots(Transform slotContainer, int slotMask, Transform questContainer, int inactiveQuestCount)
        {
            if ((slotMask & 1) == 0)
            {
                Transform slot = slotContainer.GetChild(0);
                slot.Find("Content").gameObject.SetActive(false);
                slot.Find("Empty").gameObject.SetActive(true);
            }
            if ((slotMask & 2) == 0)
            {
                Transform slot = slotContainer.GetChild(1);
                slot.Find("Content").gameObject.SetActive(false);
                slot.Find("Empty").gameObject.SetActive(true);
            }
            if ((slotMask & 4) == 0)
            {
                Transform slot = slotContainer.GetChild(2);
                slot.Find("Content").gameObject.SetActive(false);
                slot.Find("Empty").gameObject.SetActive(true);
            }

            for (int i = questContainer.childCount - 1; i >= inactiveQuestCount; --i)
                UnityEngine.Object.Destroy(questContainer.GetChild(i).gameObject);
        }

        /// <summary>
        /// Hides this window when another view reports it became active while this one is visible.
        /// NotActive states and unchanged flags are ignored.
        /// </summary>
        private void ProcessActivityInfo(ActivityInfo info)
        {
            if (info.stateChanged == false || info.state == ActivityState.NotActive ||
                mainConcealer == null || mainConcealer.IsVisible == false)
                return;
            Hide();
        }
    }
}
