/*
 * Shows a description and a button for captured-weapon items, linking the item to its league
 * award, and asks the mediator to open the leagues screen for that league when the button is
 * clicked. Init finds the award whose item id matches the item. It fills the localized description
 * with the league's rank name and picks the bright or normal button image from that league's award
 * state. Show hides everything when the award has already been received; otherwise it fades in the
 * button and text, plus any extra concealers registered through AddActivityObjects. Both Show and
 * the button read award and awardState, which are set by Init.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
    public class CapturedItemInfoView : IColleague<ArsenalInfo>
    {
        private ArsenalInfo info;
        private IMediator<ArsenalInfo> mediator;
        private Text description;
        private IObjectConcealer buttonConcealer;
        private IObjectConcealer normalButtonImageConcealer;
        private IObjectConcealer brightButtonImageConcealer;
        private IObjectConcealer textConcealer;
        private IObjectConcealer currentImageConcealer;

        /// <summary>
        /// These two fields are set only when Init runs on a captured weapon. Calling Init with any
        /// other item keeps the previous values.
        /// </summary>
        private LeagueIncreaseAward award;
        private LeagueAwardState awardState;

        /// <summary>
        /// Concealers supplied by other code, shown and hidden together with this view.
        /// </summary>
        private List<IObjectConcealer> activityObjects = new List<IObjectConcealer>();

        public CapturedItemInfoView(Transform transform)
        {
            BindGameObjects(transform);
            // Ends hidden, even though BindGameObjects already ran Show and Hide once.
            Hide();
        }

        public void Show()
        {
            if (awardState == LeagueAwardState.Received)
            {
                Hide();
                return;
            }

            buttonConcealer.Show();
            textConcealer.Show();
            EnableActivityObjects();
        }

        public void Hide()
        {
            buttonConcealer.Hide();
            textConcealer.Hide();
            DisableActivityObjects();
        }

        public void Init(EquipItemInfo item)
        {
            // Category is a flag set, so this checks that all CapturedWeapon bits are present.
            // Other items return with nothing changed.
            if ((item.Category & ItemCategory.CapturedWeapon) != ItemCategory.CapturedWeapon)
                return;

            // If several awards match the item id, the last one in the sequence wins.
            foreach (var loopItem in ItemsManager.Instance.LeagueIncreaseAwardInfo)
                if (loopItem.item != null && loopItem.item.Id == item.Id)
                    award = loopItem;

            // The rank name comes from the key "Rank_" followed by the league value; league 3
            // gives the key "Rank_3".
            description.text = string.Format(LocalizationManager.instance.GetLocalizedValue("CapturedWeaponDescription"), LocalizationManager.instance.GetLocalizedValue("Rank_" + award.league));
            awardState = ItemsManager.Instance.GetLeagueAwardState(award.league);
            // Only the Available state uses the bright image; every other state uses the normal
            // one.
            if (awardState == LeagueAwardState.Available)
            {
                brightButtonImageConcealer.Show();
                normalButtonImageConcealer.Hide();
            }
            else
            {
                brightButtonImageConcealer.Hide();
                normalButtonImageConcealer.Show();
            }
        }

        public void Notify(ArsenalInfo info)
        {
        }

        public void SetMediator(IMediator<ArsenalInfo> mediator)
        {
            this.mediator = mediator;
        }

        /// <summary>
        /// Entries are appended as given, so a concealer passed twice is shown and hidden twice.
        /// </summary>
        public void AddActivityObjects(params IObjectConcealer[] obj)
        {
            for (int i = 0; i < obj.Length; i++)
            {
                activityObjects.Add(obj[i]);
            }
        }

        private void EnableActivityObjects()
        {
            for (int i = 0; i < activityObjects.Count; i++)
            {
                activityObjects[i].Show();
            }
        }

        private void DisableActivityObjects()
        {
            for (int i = 0; i < activityObjects.Count; i++)
            {
                activityObjects[i].Hide();
            }
        }

        private void SendToLeaguesClicked(ulong leagueToSelect)
        {
            if (mediator == null)
            {
                Debug.LogWarning("Mediator == null!");
                return;
            }

            // The same info instance is reused for each click, with these fields overwritten.
            info.toLeaguesClicked = true;
            info.leagueToSelect = leagueToSelect;
            mediator.Send(info, this);
        }

        private void BindGameObjects(Transform transform)
        {
            description = transform.FindChildComponent<Text>("Text");
            normalButtonImageConcealer = new SimpleObjectConcealer(transform.Find("Button/NormalImage").gameObject);
            brightButtonImageConcealer = new SimpleObjectConcealer(transform.Find("Button/BrightImage").gameObject);
            textConcealer = new AlphaScaleConcealer(description.gameObject);
            (textConcealer as AlphaScaleConcealer).SetUpdater(MainMenuApplication.Instance);
            var button = transform.FindChildComponent<Button>("Button");
            buttonConcealer = new AlphaScaleConcealer(button.gameObject);
            (buttonConcealer as AlphaScaleConcealer).SetUpdater(MainMenuApplication.Instance);            

            // Running Show and then Hide once puts every concealer into the hidden state before
            // the view is used.
            Show();
            Hide();

            button.onClick.AddListener(() =>
            {
                // award is read at click time, so the button targets whatever league the latest
                // Init picked.
                SendToLeaguesClicked(award.league);
            });
        }
    }
}
