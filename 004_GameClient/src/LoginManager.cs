using Common.Debug;
using Common.Lobby.Protocol;
using GameClient.Network;
using GameClient.UI.MainMenu;
using GameClient.UI.MainMenu.Views;

namespace GameClient
{
	/// <summary>
	/// Signs the player in to the lobby and links outside accounts (VK) to the profile. Created with the
	/// network-dependent services; the sign-in itself is driven from the main menu. This build has no Google sign-in
	/// (nothing implements IGoogleLogin), so no Google account is ever signed in.
	/// </summary>
	public class LoginManager
	{
		public static LoginManager instance;

		public LoginManager()
		{
			instance = this;
			ClientMonitor.logger.Log(Common.Debug.LogTag.PROGRAM_FLOW, "Login manager created");
		}

		/// <summary>The kind of account the last link was asked for.</summary>
		public C2L.AuthorizationType LinkType { get; private set; }

		public bool GoogleLoggedIn()
		{
			return false;
		}

		public void GoogleLogout()
		{
		}

		public void LinkGoogle(C2L.LinkType linkType)
		{
			ClientMonitor.logger.Warning(LogTag.PROGRAM_FLOW, "There is no Google sign-in to link");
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
			if (!VkApi.IsLoggedIn()) {
				VkApi.Login();
				return;
			}
			Link(linkType);
		}

		/// <summary>
		/// Asks the lobby to link the account. When the account already has another profile, the lobby names it: a
		/// default link then lets the player choose between the two (shown with their levels), and taking theirs
		/// switches to that profile.
		/// </summary>
		public void Link(C2L.LinkType linkType)
		{
			var link = new C2L.Link { authorizationType = LinkType, linkType = linkType, id = VkApi.UserId.ToString(), key = VkApi.AccessToken };
			LobbyNet.instance.SendLinkData(link, result => {
				var profile = LobbyNet.instance.CurrentProfile;
				if (result.result != L2C.TransactionResult.Result.Success) {
					ClientMonitor.logger.Warning(LogTag.PROGRAM_FLOW, "Account link failed: " + result.result);
					return;
				}
				if (result.newUserId != 0 && result.newUserId != profile.UserId) {
					if (linkType == C2L.LinkType.Default) {
						LobbyNet.instance.SendLevelRequest(result.newUserId, other =>
							((UserInfoViewMobile)MainMenuApplication.Instance.View.UserInfoView).ShowAccountsToLink(profile.Level, other.level));
						return;
					}
					if (linkType == C2L.LinkType.TakeTheirs) {
						profile.UserId = result.newUserId;
					}
				}
				LobbyNet.instance.RequestProfile(() => MainMenuApplication.Instance.Controller.UserInfoController.RefreshUserInfo());
			});
		}
	}
}
