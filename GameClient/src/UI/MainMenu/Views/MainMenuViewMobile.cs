/*
 * Mobile main menu that adds the user info panel, an ads panel and that panel's open button to the
 * base binding, and extends the base routing so messages from the ads panel also reach the
 * equipment preview and the battle button.
 */
using GameClient.UI.MainMenu.Views.MatchResults;
using GameClient.UI.MainMenu.Views.Arsenal;
using GameClient.UI.MainMenu.Views.MatchSearching;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views
{
    public sealed class MainMenuViewMobile : MainMenuView
    {
        private AdsPanelView adsView;

        public AdsPanelView AdsView { get { return adsView; } }

        protected override void BindGameObjects()
        {
            base.BindGameObjects();
            AddObject<UserInfoView>(PrefabsContainer.UserInfoView, out userInfoView);
            // The open button is moved to sibling index 1, near the start of the menu's children,
            // so siblings after it draw over it.
            AddObject(PrefabsContainer.AdsPanelOpenButton).transform.SetSiblingIndex(1);
            AddObject<AdsPanelView>(PrefabsContainer.AdsView, out adsView);
            // Both panels get an index below the top panel's, so the top panel, later in sibling
            // order, draws over them.
            userInfoView.transform.SetSiblingIndex(TopPanelView.transform.GetSiblingIndex() - 1);
            AdsView.transform.SetSiblingIndex(TopPanelView.transform.GetSiblingIndex() - 1);
            userInfoView.SetMediator(this);
            adsView.SetMediator(this);
        }

        public override void Send(MainMenuInfo info, IColleague<MainMenuInfo> colleague)
        {
            // Base routing runs first for every sender; messages from the ads panel then also
            // reach the preview and the battle button.
            base.Send(info, colleague);
            if (colleague == adsView)
            {
                equipmentPreviewView.Notify(info);
                toBattleButtonView.Notify(info);
            }
        }
    }
}
