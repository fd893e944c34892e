/*
 * Caches the main menu view from the application singleton when InitReferences runs, so view stays
 * null until then.
 */
using GameClient.UI.MainMenu.Views;
using Common;
using GameClient.Network;
using GameClient.UI.MainMenu.Models;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Common;

namespace GameClient.UI.MainMenu.Controllers
{
	public class ToBattleButtonController : IReferencingObject
	{
		private MainMenuView view;

		public void InitReferences()
		{
			view = MainMenuApplication.Instance.View;
		}
	}
}
