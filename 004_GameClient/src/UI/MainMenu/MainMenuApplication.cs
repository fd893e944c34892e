using UnityEngine;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// Root of the main-menu scene, reachable through Instance while that scene is open. View, Model and Controller
	/// hold the panels that the lobby's replies update; the panels put themselves there when the main menu builds them.
	/// </summary>
	public class MainMenuApplication : MonoBehaviour
	{
		/// <summary>A panel that shows the profile and redraws it from LobbyNet's tables.</summary>
		public interface IUserInfoPanel
		{
			void RefreshUserInfo();
		}

		/// <summary>The match-searching screen, told when the lobby refuses the match.</summary>
		public interface IMatchSearchingPanel
		{
			void ShowSceneConfirmingError();
		}

		public class ViewPanels
		{
			public IMatchSearchingPanel MatchSearchingView;
			public IUserInfoPanel ArsenalNewView;
			public IUserInfoPanel EquipmentPreviewView;
		}

		public class ArsenalPanelModels
		{
			public IUserInfoPanel WeaponsListModel;
		}

		public class ModelPanels
		{
			public readonly ArsenalPanelModels ArsenalPanelModel = new ArsenalPanelModels();
		}

		public class ArsenalControllers
		{
			public IUserInfoPanel ConsumableItemsController;
		}

		public class ControllerPanels
		{
			public readonly ArsenalControllers ArsenalController = new ArsenalControllers();
		}

		public static MainMenuApplication Instance { get; private set; }

		public readonly ViewPanels View = new ViewPanels();
		public readonly ModelPanels Model = new ModelPanels();
		public readonly ControllerPanels Controller = new ControllerPanels();

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this) {
				Instance = null;
			}
		}
	}
}
