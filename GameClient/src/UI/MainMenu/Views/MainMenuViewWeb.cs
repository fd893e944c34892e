/*
 * A main-menu view variant that, after the base binding, takes its user info view from the top
 * panel's components.
 */
using System.Timers;
using Common;
using GameClient;
using GameClient.Audio;
using GameClient.Network;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views
{
	public sealed class MainMenuViewWeb : MainMenuView
	{
		protected override void BindGameObjects()
		{
			base.BindGameObjects();
			userInfoView = TopPanelView.GetComponent <UserInfoView>();
		}
	}
}
