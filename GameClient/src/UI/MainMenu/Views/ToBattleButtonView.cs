/*
 * Controls the main menu's battle button as a plain object: the prefab is loaded at construction
 * and instantiated under MainMenuApplication on the first Show, with an AlphaRotateConcealer
 * animating it in and out. Every MainMenuInfo the mediator delivers is scanned for activity
 * changes of the bank, arsenal, match results, quests, the menu itself and the tutorial. These
 * hide the button while panels are open and show it again when they close. A click checks item
 * leases and weapon damage, may ask for confirmation, and then marks the info as a battle request
 * and sends it back to the mediator.
 */
using UnityEngine;
using UnityEngine.UI;

using GameClient.Network;
using GameClient.Audio;
using GameClient.Analytics;

namespace GameClient.UI.MainMenu.Views
{
    public sealed class ToBattleButtonView : HierarchicalObject, IColleague<MainMenuInfo>
    {
        private IMediator<MainMenuInfo> mediator;
        private Transform prefab;
        private MainMenuInfo info;
        /// <summary>
        /// Number of sections currently reported Active; see ProcessActivityInfo.
        /// </summary>
        private int blockingObjectsAmount;
        private IObjectConcealer mainConcealer;
        private Animation anim;
        /// <summary>
        /// Set once a tutorial step completes and never cleared, so a button instantiated later
        /// starts the tutorial animation as soon as it is created.
        /// </summary>
        private bool animActive = false;

        public ToBattleButtonView(IMediator<MainMenuInfo> mediator)
        {
            this.mediator = mediator;
            // Loaded once here and instantiated only on the first Show.
            prefab = UnityEngine.Resources.Load<Transform>("Prefabs/UI/MainMenu/ToBattleButton");
        }

        /// <summary>
        /// True once the button has been instantiated, whether or not the concealer is currently
        /// showing it.
        /// </summary>
        public bool IsVisible { get { return transform != null; } }

        public void Show()
        {
            // The first Show instantiates the prefab, replays the tutorial animation if a step has
            // already completed, parents the button under MainMenuApplication, and wires the click
            // handler and concealer in Init. Init leaves the concealer hidden, so the check below
            // then shows it.
            if (transform == null)
            {
                transform = Object.Instantiate(prefab);
                anim = transform.GetComponent<Animation>();
                if (animActive)
                {
                    anim.PlayQueued("ToBattleButtonForTutor", QueueMode.PlayNow);
                }
                SetParent(MainMenuApplication.Instance.transform);
                Init();
            }

            if (mainConcealer.IsVisible)
                return;
            mainConcealer.Show();
        }

        public void Hide()
        {
            // Does nothing before the button exists or when it is already hidden.
            if (transform == null || !mainConcealer.IsVisible)
                return;
            mainConcealer.Hide();
        }

        public void Notify(MainMenuInfo info)
        {
			// Each section's activity is counted in turn and the tutorial's is handled last, so
			// when the tutorial changes in the same message its Show or Hide is the final call.
			ProcessActivityInfo(info.bankInfo.activityInfo);
			ProcessActivityInfo(info.arsenalInfo.activityInfo);
			ProcessActivityInfo(info.matchResultsInfo.activityInfo);
			ProcessActivityInfo(info.questsInfo.activityInfo);
			ProcessActivityInfo(info.activityInfo);
            ProcessTutorialInfo(info.tutorialInfo);
        }

        /// <summary>
        /// Active hides the button and increments the count. NotActive decrements it. At zero or
        /// below the button shows and the count resets to 0, so an extra NotActive cannot push it
        /// negative. Example: two panels go Active (2), one closes (1, still hidden), the other
        /// closes (0, shown).
        /// </summary>
        private void ProcessActivityInfo(ActivityInfo info)
        {
			if (info.stateChanged)
			{
				if (info.state == ActivityState.Active)
				{
                    Hide();
					blockingObjectsAmount++;
				}
				else
				{
					if (--blockingObjectsAmount <= 0)
					{
						Show();
						blockingObjectsAmount = 0;
					}
				}
			}
		}

        private void ProcessTutorialInfo(TutorialInfo info)
        {
            // A completed step plays the tutorial animation now if the button exists, and marks it
            // for any later instantiation.
            if (info.stepCompleted)
            {
                animActive = true;
                if (transform != null)
                {
                    anim.PlayQueued("ToBattleButtonForTutor", QueueMode.PlayNow);
                }
            }

            if (!info.activityInfo.stateChanged)
                return;
            // The tutorial going NotActive shows the button. This bypasses
            // blockingObjectsAmount.
            if (info.activityInfo.state == ActivityState.NotActive)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void Init()
        {
            // The lease check runs before the damage check, so when leased items no longer allow
            // battle only the lease message appears. A nonzero weapon damage reduction asks for
            // confirmation; otherwise the click is sent and the button hides.
            transform.GetComponent<Button>().onClick.AddListener(()=>
                {
                    AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
                    int damageReduce = MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel.GetWeaponDamageReduce();
                    if (!MainMenuApplication.Instance.Model.ArsenalPanelModel.LeaseItemsListModel.GetIsItAllowedToGoIntoBattle())
                    {
                        MainMenuApplication.Instance.CommonFunctions.ShowMessageAboutLeaseOver();
                        return;
                    }

                    if (damageReduce != 0)
                    {
                        ShowMessageAboutBrokenWeapon(damageReduce);
                    }
                    else
                    {
                        SendButtonClicked();
                        Hide();
                    }
                }
            );
            // The concealer spawns from the right, takes MainMenuApplication as its updater, and
            // calls Destroy when hiding finishes.
            var concealer = new AlphaRotateConcealer(transform.gameObject);
            concealer.SpawnDirection = MovementDirection.Right;
            concealer.SetUpdater(MainMenuApplication.Instance);
            concealer.OnHiddenDown.AddListener(() => { Destroy(); });
            mainConcealer = concealer;
            // Starts hidden; Show decides when the button appears.
            mainConcealer.Hide();
        }

        private void ShowMessageAboutBrokenWeapon(int damageReduce)
        {
            // Back only closes the message, while Continue does what a click with undamaged
            // weapons does and then closes the message.
            MessagesPanelView.ButtonParams backButton = new MessagesPanelView.ButtonParams
            {
                text = LocalizationManager.instance.GetLocalizedValue("Back"),
                action = () => MainMenuApplication.Instance.View.MessagesPanelView.HideMessage()
            };

            MessagesPanelView.ButtonParams continueButton = new MessagesPanelView.ButtonParams
            {
                text = ToLowerBesidesFirst(LocalizationManager.instance.GetLocalizedValue("Continue")),
                action = () =>
                {
                    SendButtonClicked();
                    Hide();
                    MainMenuApplication.Instance.View.MessagesPanelView.HideMessage();
                }
            };

            string messageHeader = LocalizationManager.instance.GetLocalizedValue("WarningAboutBrokenWeaponHeader");
            // damageReduce fills the first format slot of the localized warning text.
            string messageText = string.Format(LocalizationManager.instance.GetLocalizedValue("WarningAboutBrokenWeaponText"), damageReduce);
            MainMenuApplication.Instance.View.MessagesPanelView.ShowMessage(messageHeader, messageText, backButton, continueButton);
        }

        /// <summary>
        /// Uppercases the first character and lowercases the rest; for example, "CONTINUE" becomes
        /// "Continue".
        /// </summary>
        private string ToLowerBesidesFirst(string str)
        {
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(str);
            strBuilder[0] = char.ToUpper(strBuilder[0]);
            for (int i = 1; i < strBuilder.Length; ++i)
            {
                strBuilder[i] = char.ToLower(strBuilder[i]);
            }
            return strBuilder.ToString();
        }
        private void SendButtonClicked()
        {
            // Without a mediator nothing is sent, not even the analytics event.
            if (mediator == null)
                return;
            ClientAnalytics.instance.SendEvent(new GameEvent("toBattleClicked"));
            // The flag is set on the stored info and sent with this button as the sender, which
            // MainMenuView.Send routes only to the tutorial.
            info.toBattleButtonClicked = true;
            mediator.Send(info, this);
        }
    }
}
