/*
 * Holds inspector-assigned references to the main menu's panel views and a few loose objects in
 * one component; it has no logic of its own.
 */
using GameClient.UI.MainMenu.Views.MatchSearching;
using UnityEngine;

namespace GameClient.UI.MainMenu.Views
{
	public sealed class MainMenuPrefabsContainer : MonoBehaviour
	{
		public TopPanelView TopPanelView;
		public UserInfoView UserInfoView;
		public LockWindowView LockView;
		public MessagesPanelView MessagesPanelView;
		public ChestOpenAnimationController ChestOpenAnimationView;
		public PremiumPanelView PremiumPanelView;
		public AdsPanelView AdsView;
		public MatchResults.MatchResultsView MatchResultsView;
		public MatchSearchingScreen MatchSearchingView;
		public GameObject PlayerModelPreloader;
		public GameObject VersionPanel;
		public GameObject AdsPanelOpenButton;
		public GameObject arsenalNew;
	}
}
