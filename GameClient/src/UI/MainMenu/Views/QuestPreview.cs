/*
 * Shows a clickable preview of the player's active achievement quests with their progress, or a
 * placeholder text when there are none. The panel is built on its first Show and its contents are
 * filled once in Init from the lobby's possession, quest and achievement tables. Its visibility
 * follows the same blocking counter as the other main menu panels. Each show or hide is sent to
 * the mediator as a quest-preview activity change. A click sends an open request and hides the
 * preview.
 */
using System;
using Common;
using GameClient.Audio;
using UnityEngine;
using UnityEngine.UI;
using GameClient.Analytics;
using GameClient.Network;
using GameClient.UI.MainMenu;
using Object = UnityEngine.Object;

namespace GameClient.UI.MainMenu.Views
{
    public sealed class QuestPreview : HierarchicalObject, IColleague<MainMenuInfo>
    {
        private IMediator<MainMenuInfo> mediator;
        private Transform prefab;
        private MainMenuInfo info;
        private int blockingObjectsAmount;
        
        private IObjectConcealer mainConcealer;
        
        public QuestPreview(IMediator<MainMenuInfo> mediator)
        {
            this.mediator = mediator;
            prefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/QuestPreview");
        }
        
        public void Show()
        {
            if (transform == null)
            {
                transform = Object.Instantiate(prefab);
                // Gives the instance the prefab's name instead of Unity's "(Clone)" suffix.
                transform.name = prefab.name;
                SetParent(MainMenuApplication.Instance.transform);
                Init();
            }
            if (mainConcealer.IsVisible)
            {
                return;
            }
            mainConcealer.Show();
            // Only a real change of visibility is announced, since both methods return early when
            // the state already matches.
            SendActivityChanged(ActivityState.Active);
        }
        
        public void Hide()
        {
            if (transform == null || !mainConcealer.IsVisible)
            {
                return;
            }
            mainConcealer.Hide();
            SendActivityChanged(ActivityState.NotActive);
        }

        public void Notify(MainMenuInfo info)
        {
            // Going to battle hides the preview; Hide also reports NotActive to the mediator.
            if (info.toBattleButtonClicked)
            {
                Hide();
                return;
            }
            ProcessActivityInfo(info.bankInfo.activityInfo);
            ProcessActivityInfo(info.arsenalInfo.activityInfo);
            ProcessActivityInfo(info.matchResultsInfo.activityInfo);
            ProcessActivityInfo(info.questsInfo.activityInfo);
            ProcessActivityInfo(info.activityInfo);
            ProcessTutorialInfo(info.tutorialInfo);
        }

        /// <summary>
        /// Same blocking counter as the chest panel. The counter is clamped at zero after an
        /// "not active" event.
        /// </summary>
        private void ProcessActivityInfo(ActivityInfo info)
        {
            if (!info.stateChanged)
            {
                return;
            }

            if (info.state == ActivityState.NotActive)
            {
                if (--blockingObjectsAmount <= 0)
                {
                    Show();
                    blockingObjectsAmount = 0;
                }
            }
            else
            {
                Hide();
                blockingObjectsAmount++;
            }
        }
        
        private void ProcessTutorialInfo(TutorialInfo info)
        {
            if (!info.activityInfo.stateChanged)
            {
                return;
            }
            if (info.activityInfo.state == ActivityState.NotActive)
            {
                // The tutorial's end shows the preview only when no other screen is blocking it.
                if (blockingObjectsAmount == 0)
                {
                    Show();
                }
            }
            else
            {
                Hide();
            }
        }
        
        private void Init()
        {
            // Counts the player's possessions with a non-zero amount that are achievement quests.
            // Zero means the player has no quest at all.
            int availableQuestAmount = 0;
            for (int i = 0; i < LobbyNet.instance.Users.possession.count; i++)
            {
                Possession possession = LobbyNet.instance.Users.possession.data[i];
                if (possession.account != LobbyNet.instance.CurrentProfile.UserId || possession.amount == 0)
                {
                    continue;
                }
                AchievementQuest quest = new AchievementQuest();
                if (LobbyNet.instance.Items.achievementQuest.TryGetCopy(possession.item, ref quest))
                {
                    availableQuestAmount++;    
                }
            }

            if (availableQuestAmount == 0)
            {
                // With no quests, a placeholder text asks the player to win to get one, and no
                // slots are built.
                var text = Object.Instantiate(UnityEngine.Resources.Load<Text>("Prefabs/UI/MainMenu/QuestPreviewEmpty"));
                text.text = LocalizationManager.instance.GetLocalizedValue("win_to_get_quest");
                text.transform.SetParent(transform, false);
            }
            else
            {
                bool isQuestActive = false;
                if (LobbyNet.instance.Users.accountAchievementQuest.count > 0)
                {
                    Transform slotPrefab = null;
                    // One slot is built for each quest row of the current account that has a known
                    // quest definition.
                    for (int i = 0; i < LobbyNet.instance.Users.accountAchievementQuest.count; ++i)
                    {
                        AccountAchievementQuest accountAchievementQuest = LobbyNet.instance.Users.accountAchievementQuest.data[i];
                        if (accountAchievementQuest.account != LobbyNet.instance.CurrentProfile.UserId)
                        {
                            continue;
                        }

                        AchievementQuest quest = new AchievementQuest();
                        if (!LobbyNet.instance.Items.achievementQuest.TryGetCopy(accountAchievementQuest.quest, ref quest))
                        {
                            continue;
                        }

                        isQuestActive = true;
                        Transform questSlot;
                        // The first slot is cloned from the loaded prefab, and slotPrefab is then
                        // pointed at that instance. Later slots are cloned from the first slot
                        // rather than from the asset.
                        if (slotPrefab == null)
                        {
                            slotPrefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/QuestPreviewSlot");
                            questSlot = Object.Instantiate(slotPrefab);
                            slotPrefab = questSlot;
                        }
                        else
                        {
                            questSlot = Object.Instantiate(slotPrefab);
                        }
                        questSlot.SetParent(transform, false);
                        var nameText = questSlot.Find("Quest").GetComponent<Text>();
                        nameText.text = LocalizationManager.instance.GetLocalizedValue(LobbyNet.instance.Items.item.GetCopy(accountAchievementQuest.quest).name);
                        // Rarities not listed keep the text color from the prefab.
                        switch (quest.rarity)
                        {
                            case AchievementQuest.Rarity.Common:
                                nameText.color = Color.grey;
                                break;
                            case AchievementQuest.Rarity.Uncommon:
                                nameText.color = new Color(0.5f, 1, 0.5f);
                                break;
                            case AchievementQuest.Rarity.Rare:
                                nameText.color = new Color(1, 0.2f, 1);
                                break;
                        }
                        
                        GrantedAchievement grantedAchievement = new GrantedAchievement();
                        int contributionAmount = 0;
                        if (LobbyNet.instance.Users.grantedAchievement.TryCopyFirst(a => a.account == accountAchievementQuest.account && a.achievement == quest.achievement, ref grantedAchievement))
                        {
                            // Progress counts only what was earned since the quest started. With a
                            // granted amount of 12 and a startCount of 7, the progress is 5;
                            // without a grant row it stays 0.
                            contributionAmount = grantedAchievement.amount - accountAchievementQuest.startCount;
                        }
                        
                        var progress = questSlot.Find("Progress").gameObject;
                        var checkMark = questSlot.Find("CheckMark").gameObject;
                        // With a count of 10, a progress of 5 shows "5/10", and 10 or more shows
                        // the check mark instead.
                        if (contributionAmount < quest.count)
                        {
                            progress.SetActive(true);
                            checkMark.SetActive(false);
                            progress.GetComponent<Text>().text = contributionAmount + "/" + quest.count;

                        }
                        else
                        {
                            progress.SetActive(false);
                            checkMark.SetActive(true);
                        }
                    }
                }
                // The player owns quests but none of them is active, so a different placeholder is
                // shown.
                if (!isQuestActive)
                {
                    var text = Object.Instantiate(UnityEngine.Resources.Load<Text>("Prefabs/UI/MainMenu/QuestPreviewEmpty"));
                    text.text = LocalizationManager.instance.GetLocalizedValue("you_have_inactive_quest");
                    text.transform.SetParent(transform, false);                    
                }
            }
            // A click plays the button sound, asks the mediator to open quests and then hides the
            // preview, which sends its own NotActive.
            transform.GetComponent<Button>().onClick.AddListener(() =>
            {
                AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                SendButtonClicked();
                Hide();
            });
            
            var concealer = new AlphaRotateConcealer(transform.gameObject);
            concealer.SpawnDirection = MovementDirection.Right;
            concealer.SetUpdater(MainMenuApplication.Instance);
            // Once hidden, the instance is destroyed, so the next Show builds it again and Init
            // reloads the quest list.
            concealer.OnHiddenDown.AddListener(() =>
            {
                Destroy();
            });
            mainConcealer = concealer;
            mainConcealer.Hide();
        }
        
        private void SendButtonClicked()
        {
            if (mediator == null)
            {
                return;
            }
            ClientAnalytics.instance.SendEvent(new GameEvent("questPreviewClicked"));
            // The same info field is reused for every send, so the flags of the last message are
            // cleared first. A click would otherwise also repeat a stale activity change.
            ResetExchangeInfo();
            info.questsInfo.openButtonClicked = true;
            mediator.Send(info, this);
        }

        private void SendActivityChanged(ActivityState state)
        {
            if (mediator == null)
            {
                Debug.LogWarning("Mediator == null, can not send the info!");
                return;
            }
            ResetExchangeInfo();
            // Other panels read previewActivityInfo to count this preview as a screen that blocks
            // them.
            info.questsInfo.previewActivityInfo.stateChanged = true;
            info.questsInfo.previewActivityInfo.state = state;
            mediator.Send(info, this);
        }

        private void ResetExchangeInfo()
        {
            info.questsInfo.previewActivityInfo.stateChanged = false;
            info.questsInfo.openButtonClicked = false;
        }
    }
}
