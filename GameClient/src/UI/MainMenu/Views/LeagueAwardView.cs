/*
 * Presents the award for one league: an icon, soft and hard currency amounts, and a claim button
 * whose look follows the state reported by ItemsManager. Init picks the award by league and sets
 * the icon, labels and click handler, then Update applies the current state and reports it to
 * observers. Clicking the button locks the main menu view and sends a purchase request for the
 * award's price. On success, observers receive a title and the reward list, the state is read
 * again and user info is refreshed; on failure, the lock is released and an error logged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GameClient.Network;
using RewardsScreen = GameClient.UI.RewardsScreen;

namespace GameClient.UI.MainMenu.Views {
    public class LeagueAwardView : Observable<ILeagueAwardViewObserver>, IMultiStateObject {
        /// <summary>
        /// Loaded once in the static constructor and shared by all instances; applied to the icon
        /// only in the received state.
        /// </summary>
        private static Material grayscaleMaterial;

        private int state;
        /// <summary>
        /// Number of values in LeagueAwardState, returned by StatesAmount.
        /// </summary>
        private int statesAmount;

        private LeagueIncreaseAward award;

        private Button button;
        private DownloadableIcon icon;
        private Text softCurrencyLabel;
        private Text hardCurrencyLabel;

        private IObjectConcealer mainConcealer;
        private IObjectConcealer buttonConcealer;
        private IObjectConcealer receivedLabelConcealer;

        static LeagueAwardView() {
            grayscaleMaterial = UnityEngine.Resources.Load<Material>("Materials/Grayscale");
        }

        public LeagueAwardView(Transform transform) {
            statesAmount = Enum.GetValues(typeof(LeagueAwardState)).Length;
            BindGameObjects(transform);
        }

        public Button Button {
            get {
                return button;
            }
            // Replacing the button also replaces its concealer; assigning null keeps the previous
            // concealer.
            set {
                button = value;

                if(value == null) {
                    return;
                }

                buttonConcealer = new AlphaScaleConcealer(value.gameObject);
            }
        }

        public void Init(ulong league) {
            // Leagues outside the award table leave the view without an award; Update reads
            // award.league, which only a successful Init sets.
            if(league >= ((ulong)ItemsManager.Instance.LeagueIncreaseAwardInfo.Length) || league < 0) {
                return;
            }

            award = ItemsManager.Instance.LeagueIncreaseAwardInfo[league];
            SetConstParams();
            Update();
        }

        public void Hide() {
            mainConcealer.Hide();
        }

        public void Show() {
            mainConcealer.Show();
        }

        /// <summary>
        /// Reads the state from ItemsManager on every call, so calling it after a claim refreshes
        /// the visuals.
        /// </summary>
        public void Update() {
            SetState((int)ItemsManager.Instance.GetLeagueAwardState(award.league));

            NotifyObservers();
        }

        public int StatesAmount() {
            return statesAmount;
        }

        public int GetCurrentState() {
            return state;
        }

        /// <summary>
        /// An unknown value logs a warning and returns before the stored state changes.
        /// </summary>
        public void SetState(int state) {
            switch(state) {
                case (int)LeagueAwardState.NotAvailable:
                    SetNotAvailableState();
                    break;
                case (int)LeagueAwardState.Available:
                    SetAvailableState();
                    break;
                case (int)LeagueAwardState.Received:
                    SetReceivedState();
                    break;
                default:
                    Debug.LogWarning("LeagueAwardView does not has state " + state);
                    return;
            }

            this.state = state;
        }

        private void NotifyObservers() {
            // Null observers are removed during the walk; the i-- keeps the index on the element
            // that moved into the removed slot.
            for(int i = 0; i < observers.Count; i++) {
                if(observers[i] == null) {
                    observers.RemoveAt(i--);
                    continue;
                }

                observers[i].ProcessLeagueAwardUpdated(award.league, (LeagueAwardState)state);
            }
        }

        /// <summary>
        /// The three states differ only in the button, its raycast target, the received label and
        /// the icon material: only Available lets the button receive clicks, and only Received
        /// shows the label and the grayscale icon.
        /// </summary>
        private void SetNotAvailableState() {
            buttonConcealer.Hide();
            button.targetGraphic.raycastTarget = false;
            receivedLabelConcealer.Hide();
            icon.Material = null;
        }

        private void SetAvailableState() {
            buttonConcealer.Show();
            button.targetGraphic.raycastTarget = true;
            receivedLabelConcealer.Hide();
            icon.Material = null;
        }

        private void SetReceivedState() {
            buttonConcealer.Hide();
            button.targetGraphic.raycastTarget = false;
            receivedLabelConcealer.Show();
            icon.Material = grayscaleMaterial;
        }

        /// <summary>
        /// Both alpha-scale concealers are driven by MainMenuApplication.Instance as their updater,
        /// while the root uses a SimpleObjectConcealer for Show and Hide.
        /// </summary>
        private void BindGameObjects(Transform transform) {
            button = transform.FindChildComponent<Button>("Button");
            icon = transform.FindChildComponent<DownloadableIcon>("AwardImageFillZone/Icon");
            softCurrencyLabel = transform.FindChildComponent<Text>("Currency/Soft/Text");
            hardCurrencyLabel = transform.FindChildComponent<Text>("Currency/Hard/Text");
            AlphaScaleConcealer concealer;

            concealer = new AlphaScaleConcealer(transform.Find("ReceivedText").gameObject);
            concealer.SetUpdater(MainMenuApplication.Instance);
            receivedLabelConcealer = concealer;

            concealer = new AlphaScaleConcealer(button.gameObject);
            concealer.SetUpdater(MainMenuApplication.Instance);
            buttonConcealer = concealer;

            mainConcealer = new SimpleObjectConcealer(transform.gameObject);
        }

        private void SetConstParams() {
            icon.DownloadIcon(award.item);

            hardCurrencyLabel.text = award.hardCurrencyAmount.ToString();
            softCurrencyLabel.text = award.softCurrencyAmount.ToString();

            // The view stays locked with the wait message while the purchase request is pending;
            // both callbacks release the lock.
            button.onClick.AddListener(() => {
                MainMenuApplication.Instance.View.LockView.Enable(LocalizationManager.instance.GetLocalizedValue("WaitMessageGeneral"), 0.5f);
                LobbyNet.instance.RequestPurchase(award.priceId, (result) => {
                    string title = string.Format(LocalizationManager.instance.GetLocalizedValue("LeagueXAward"), LocalizationManager.instance.GetLocalizedValue("Rank_" + award.league));

                    System.Collections.Generic.List<RewardsScreen.RewardDescription> rewDesc = new System.Collections.Generic.List<RewardsScreen.RewardDescription>();

                    // Rewards are listed as soft currency, the item, then hard currency; currency
                    // entries appear only when their amount is above zero, while the item is
                    // always listed with amount 1.
                    if(award.softCurrencyAmount > 0) {
                        rewDesc.Add(new RewardsScreen.RewardDescription {
                            name = "soft_currency",
                            type = Resources.ResourceType.General,
                            amount = award.softCurrencyAmount,
                            color = Color.white
                        });
                    }

                    rewDesc.Add(new RewardsScreen.RewardDescription {
                        name = award.item.Name,
                        type = award.item.ResourceType,
                        amount = 1,
                        color = Color.white
                    });

                    if(award.hardCurrencyAmount > 0) {
                        rewDesc.Add(new RewardsScreen.RewardDescription {
                            name = "hard_currency",
                            type = Resources.ResourceType.General,
                            amount = award.hardCurrencyAmount,
                            color = Color.white
                        });
                    }

                    // Null observers are skipped here rather than removed.
                    foreach(ILeagueAwardViewObserver observer in observers) {
                        if(observer == null) {
                            continue;
                        }

                        observer.ProcessAwardReceived(title, rewDesc.ToArray());
                    }

                    MainMenuApplication.Instance.View.LockView.Disable();
                    Update();
                    MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo();
                    MainMenuApplication.Instance.View.ArsenalNewView.RefreshUserInfo(award.item);
                }, () => {
                    MainMenuApplication.Instance.View.LockView.Disable();
                    Debug.LogError("Get award error!");
                }, 1);
            });
        }
    }
}
