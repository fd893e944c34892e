/*
 * Shows the rewards screen when a mediator message carries received award items, and reports
 * through the mediator when that screen becomes active and when it starts hiding. The constructor
 * builds and configures the rewards screen and registers itself for per-frame updates with
 * MainMenuApplication.Instance. Notify starts a show, and Update watches for its end.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GameClient.UI.MainMenu;
using GameClient.UI.MainMenu.Models;
using GameClient.UI.MainMenu.Views;
using RewardsScreen = GameClient.UI.RewardsScreen;

namespace GameClient.UI.MainMenu.Views {
    public class MainMenuAwardsManager : GameClient.UI.IUpdatable, GameClient.UI.MainMenu.IColleague<MainMenuInfo> {
        private GameClient.UI.MainMenu.IMediator<MainMenuInfo> mediator;

        private MainMenuInfo exchangeInfo;


        private RewardsScreen rewardsScreen;

        /// <summary>
        /// Set when a show starts, so Update sends NotActive only once per show.
        /// </summary>
        private bool showStarted;


        public MainMenuAwardsManager(GameClient.UI.MainMenu.IMediator<MainMenuInfo> mediator) {
            this.mediator = mediator;

            rewardsScreen = new RewardsScreen();
            rewardsScreen.SetUpdater(MainMenuApplication.Instance);
            rewardsScreen.SetParent(MainMenuApplication.Instance.transform);
            rewardsScreen.SetBackgroundAlpha(200);
            rewardsScreen.TitleShowSpeed = 2f;

            SetUpdater(MainMenuApplication.Instance);
        }

        public void Notify(MainMenuInfo info) {
            // Messages without received items are ignored, so other mediator traffic does not open
            // the screen.
            if(info.receivedAwardInfo.receivedItems == null || info.receivedAwardInfo.receivedItems.Length == 0) {
                return;
            }

            rewardsScreen.SetTitleText(info.receivedAwardInfo.awardNameHeader);
            rewardsScreen.Init(info.receivedAwardInfo.receivedItems);
            rewardsScreen.Show();
            SendActivityChanged(GameClient.UI.ActivityState.Active);
            showStarted = true;
        }

        public void Update() {
            if(showStarted && rewardsScreen.Hiding) {
                showStarted = false;
                SendActivityChanged(GameClient.UI.ActivityState.NotActive);
            }
        }

        public void SetUpdater(GameClient.UI.IObservable<GameClient.UI.IUpdatable> updater) {
            updater.AddObserver(this);
        }

        private void SendActivityChanged(GameClient.UI.ActivityState state) {
            if(mediator == null) {
                Debug.LogWarning("Mediator == null, so info can not be sent");
                return;
            }

            // stateChanged is raised only for this send and cleared afterwards, so later sends of
            // the same exchangeInfo do not report a change again.
            exchangeInfo.awardWindowInfo.activityInfo.stateChanged = true;
            exchangeInfo.awardWindowInfo.activityInfo.state = state;
            mediator.Send(exchangeInfo, this);
            exchangeInfo.awardWindowInfo.activityInfo.stateChanged = false;
        }
    }
}
