using System;
using Common.Debug;
using Common.Lobby.Protocol;
using GameClient.Loaders;
using GameClient.Managers;
using GameClient.Network;
using GameClient.UI.MainMenu;
using GameClient.UI.MainMenu.Views;
using UnityEngine;

namespace GameClient
{
	/// <summary>
	/// Signs the player in to the lobby once LobbyNet exists, keeps the session through dropped connections and links
	/// outside accounts (Google, VK) to the profile. A guest signs up on the first start with this device's id and a key
	/// made for it, which PlayerPrefs keeps, and signs in with both afterwards; the catalogue and the profile follow, and
	/// only then may the main menu scene start. A dropped connection is restored with the session's key, a few tries
	/// behind the auto-reconnect message; when they run out, or the lobby refuses the session or kicks the player, the
	/// reconnect window's button signs in again.
	/// </summary>
	public class LoginManager : ILateInitializator, IUpdater
	{
		public static LoginManager instance;

		/// <summary>Tries at restoring a dropped connection before the reconnect window opens.</summary>
		public const int MaxRestoreTryCount = 3;

		private const string GuestKeyPrefsKey = "guestKey";

		private IGoogleLogin googleLogin;
		private Coroutine signIn;
		private bool vkLinkPending;
		private C2L.LinkType vkLinkType;

		public LoginManager()
		{
			instance = this;
			SingletonManager.AddLateInitializator(this);
			ClientMonitor.logger.Log(Common.Debug.LogTag.PROGRAM_FLOW, "Login manager created");
		}

		/// <summary>The kind of account the last link was asked for.</summary>
		public C2L.AuthorizationType LinkType { get; private set; }

		/// <summary>True once the profile of the last sign-in is in.</summary>
		public bool SignedIn { get; private set; }

		public void LateInitialize()
		{
			VkApi.Init();
			foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (behaviour is IGoogleLogin)
				{
					googleLogin = (IGoogleLogin)behaviour;
				}
			}
			SingletonManager.AddUpdater(this);
			SignIn();
		}

		/// <summary>
		/// A guest authorization (LobbyNet asks for the server time with it), then items and cards, maps, profile and
		/// current-match info, each asked for once the one before is in. A failed authorization is LobbyNet's to report.
		/// </summary>
		public void SignIn()
		{
			var lobbyNet = LobbyNet.instance;
			string key = PlayerPrefs.GetString(GuestKeyPrefsKey);
			var auth = new C2L.Authorization {
				authorizationType = key.Length == 0 ? C2L.AuthorizationType.GuestSignUp : C2L.AuthorizationType.GuestSignIn,
				id = SystemInfo.deviceUniqueIdentifier,
				key = key.Length == 0 ? Guid.NewGuid().ToString("N") : key
			};
			SignedIn = false;
			lobbyNet.showErrorWindow = false;
			// A sign-in still waiting for its connection would send a second authorization on the new one.
			if (signIn != null)
			{
				SingletonManager.Instance.StopCoroutine(signIn);
			}
			signIn = SingletonManager.Instance.StartCoroutine(lobbyNet.SendLoginData(auth, userId => {
				PlayerPrefs.SetString(GuestKeyPrefsKey, auth.key);
				PlayerPrefs.Save();
				lobbyNet.RequestItemsAndCards(() => lobbyNet.RequestMaps(() => {
					// The server time, asked for by LobbyNet on the authorization, came in before the items.
					ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, "Server time: "
						+ DateTime.Now.Subtract(lobbyNet.ClientServerTimeDiff).ToString("yyyy-MM-dd HH:mm:ss"), userId);
					ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, "Catalogue received: " + lobbyNet.Items.item.count + " items, "
						+ lobbyNet.Items.bundle.count + " bundles, " + lobbyNet.Cards.card.count + " cards, " + lobbyNet.Maps.map.count + " maps", userId);
					lobbyNet.RequestProfile(() => ProfileReceived(userId));
				}));
			}, () => signIn = null));
		}

		private void ProfileReceived(ulong userId)
		{
			var users = LobbyNet.instance.Users;
			ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, "Profile received: " + users.possession.count + " possessions, "
				+ users.loadout.count + " loadouts, " + users.equipped.count + " equipped", userId);
			LobbyNet.instance.SendCurrentMatchInfoRequest();
			SignedIn = true;
			SceneLoader.AllowSceneActivation();
		}

		/// <summary>
		/// Goes on with a VK link once VK has signed in, and watches the lobby connection: while a sign-in's connection
		/// has failed, or a session's tries at restoring it are spent or the lobby refused it, the reconnect window is
		/// open; while a session's connection is down, it is restored behind the auto-reconnect message.
		/// </summary>
		public void Update()
		{
			var lobbyNet = LobbyNet.instance;
			if (vkLinkPending && VkApi.IsLoggedIn())
			{
				vkLinkPending = false;
				Link(vkLinkType);
			}
			if (!SignedIn)
			{
				if (signIn != null && !lobbyNet.Connecting && !lobbyNet.Connected)
				{
					GuiManager.Instance.ShowReconnectMessage(SignIn);
				}
			}
			else if (lobbyNet.showErrorWindow || lobbyNet.ConnectionRestoreTryCount >= MaxRestoreTryCount)
			{
				GuiManager.Instance.ShowReconnectMessage(SignIn);
			}
			else if (lobbyNet.Connected)
			{
				GuiManager.Instance.HideAutoReconnectMessage();
			}
			else
			{
				if (!lobbyNet.ConnectionRestoreInProgress)
				{
					SingletonManager.Instance.StartCoroutine(lobbyNet.RestoreSession());
				}
				GuiManager.Instance.ShowAutoReconnectMessage();
				GuiManager.Instance.SetAutoReconnectMessage((int)lobbyNet.RestoreTime, (int)LobbyNet.MaxRestoreTime,
					lobbyNet.ConnectionRestoreTryCount + 1, MaxRestoreTryCount);
			}
		}

		public bool GoogleLoggedIn()
		{
			return googleLogin.IsLoggedIn();
		}

		public void GoogleLogout()
		{
			googleLogin.Logout();
		}

		/// <summary>Links the Google account to the profile; without a Google sign-in, signs in to Google first.</summary>
		public void LinkGoogle(C2L.LinkType linkType)
		{
			LinkType = C2L.AuthorizationType.Google;
			if (!googleLogin.IsLoggedIn())
			{
				googleLogin.Login(success => {
					if (success)
					{
						Link(linkType);
					}
				});
				return;
			}
			Link(linkType);
		}

		public bool VkLoggedIn()
		{
			return VkApi.IsLoggedIn();
		}

		public void VkLogout()
		{
			VkApi.Logout();
		}

		/// <summary>Links the VK account to the profile; without a VK sign-in, signs in to VK first.</summary>
		public void LinkVk(C2L.LinkType linkType)
		{
			LinkType = C2L.AuthorizationType.Vk;
			if (!VkApi.IsLoggedIn())
			{
				vkLinkPending = true;
				vkLinkType = linkType;
				VkApi.Login();
				return;
			}
			Link(linkType);
		}

		/// <summary>
		/// Asks the lobby to link the account: a Google account by its id and a new auth code, a VK account by its user
		/// id and access token. When the account already has another profile, the lobby names it: a default link then
		/// lets the player choose between the two (shown with their levels), and taking theirs switches to that profile.
		/// </summary>
		public void Link(C2L.LinkType linkType)
		{
			if (LinkType == C2L.AuthorizationType.Google)
			{
				googleLogin.GetAuthCode(code => SendLink(linkType, googleLogin.UserId, code),
					() => ClientMonitor.logger.Warning(LogTag.PROGRAM_FLOW, "No Google auth code for the account link"));
				return;
			}
			SendLink(linkType, VkApi.UserId.ToString(), VkApi.AccessToken);
		}

		private void SendLink(C2L.LinkType linkType, string id, string key)
		{
			var link = new C2L.Link { authorizationType = LinkType, linkType = linkType, id = id, key = key };
			LobbyNet.instance.SendLinkData(link, result => {
				var profile = LobbyNet.instance.CurrentProfile;
				if (result.result != L2C.TransactionResult.Result.Success)
				{
					ClientMonitor.logger.Warning(LogTag.PROGRAM_FLOW, "Account link failed: " + result.result);
					return;
				}
				if (result.newUserId != 0 && result.newUserId != profile.UserId)
				{
					if (linkType == C2L.LinkType.Default)
					{
						LobbyNet.instance.SendLevelRequest(result.newUserId, other =>
							((UserInfoViewMobile)MainMenuApplication.Instance.View.UserInfoView).ShowAccountsToLink(profile.Level, other.level));
						return;
					}
					if (linkType == C2L.LinkType.TakeTheirs)
					{
						profile.UserId = result.newUserId;
					}
				}
				LobbyNet.instance.RequestProfile(() => MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo());
			});
		}
	}
}
