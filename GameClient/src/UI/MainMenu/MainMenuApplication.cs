using System.Collections.Generic;
using GameClient.UI.MainMenu.Views;
using UnityEngine;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// Root of the main-menu scene, reachable through Instance while that scene is open. It sits on the object that holds
	/// the menu's view, creates the models, controllers and common functions before the view builds its panels, and
	/// updates the panels that register with it each frame.
	/// </summary>
	public class MainMenuApplication : ObservableMonoBehaviour<IUpdatable>
	{
		public static MainMenuApplication Instance { get; private set; }

		public MainMenuView View { get; private set; }
		public MainMenuModel Model { get; private set; }
		public MainMenuController Controller { get; private set; }
		public CommonFunctions CommonFunctions { get; private set; }

		private void Awake()
		{
			Instance = this;
			Model = new MainMenuModel();
			Controller = new MainMenuController();
			CommonFunctions = new CommonFunctions();
			View = GetComponent<MainMenuView>();
		}

		/// <summary>Once every panel exists, the controllers and panels look up what they use and the user info is drawn.</summary>
		private void Start()
		{
			Controller.ArsenalController.InitReferences();
			Controller.ToBattleButtonController.InitReferences();
			foreach (var referencing in GetComponentsInChildren<IReferencingObject>(true))
			{
				referencing.InitReferences();
			}
			Controller.UserInfoController.RefreshUserInfo();
		}

		private void Update()
		{
			Notify();
		}

		/// <summary>Updates a copy of the list, since panels register and leave while they update.</summary>
		protected override void Notify()
		{
			foreach (var observer in new List<IUpdatable>(observers))
			{
				observer.Update();
			}
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}
}
