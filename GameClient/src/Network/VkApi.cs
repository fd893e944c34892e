/*
 * Static bridge from C# to an Android Java wrapper around the VK SDK, called through Unity's JNI
 * helpers. Init must run first: it resolves the current Unity activity and the wrapper class and
 * passes the configured app id, and repeat calls do nothing. Requests go out through the *Request
 * methods, and their results land in static Java fields. Callers poll those fields with
 * GetRequestStatus and then read them with the getters. In the editor, Init, Login and IsLoggedIn
 * return early.
 */
using UnityEngine;

namespace GameClient.Network
{
	public static class VkApi
	{
		public enum RequestType
		{
			RefreshFriendsList,
			GroupJoin,
			GroupIsMember,
			GetAvatarUrl
		}

		/// <summary>
		/// Values are cast straight from ints held on the Java side, so this numbering (-1 to 3)
		/// must match it.
		/// </summary>
		public enum RequestStatus
		{
			Inactive = -1,
			InProgress,
			Complete,
			Error,
			AttemptFailed
		}

		/// <summary>
		/// Set before the editor check, so even in the editor Init runs its body only once.
		/// </summary>
		private static bool init;

		private static AndroidJavaObject unityActivity;
		private static AndroidJavaClass vkWrapper;

		public static int UserId { get; private set; }
		public static string AccessToken { get; private set; }
		public static string AvatarUrl   { get { return vkWrapper.GetStatic<string>("AvatarUrl"); } }

		public static void Init()
		{
			if (init)
				return;

			init = true;

			if (Application.isEditor)
				return;

			var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

			vkWrapper = new AndroidJavaClass("com.dalrevik.vkwrapper.VK");
			vkWrapper.CallStatic("Init", unityActivity, Launcher.ConfigStorage.vkAppId);
		}

		public static void Login()
		{
			if (Application.isEditor)
				return;

			vkWrapper.CallStatic("Login", unityActivity);
		}

		public static bool IsLoggedIn()
		{
			if (Application.isEditor)
				return false;

			bool isLoggedIn = vkWrapper.CallStatic<bool>("IsLoggedIn");

			// User id and token are refreshed only on a logged-in result; otherwise the earlier
			// values stay.
			if (isLoggedIn)
			{
				UserId = vkWrapper.CallStatic<int>("GetUserId");
				AccessToken = vkWrapper.CallStatic<string>("GetAccessToken");
			}

			return isLoggedIn;
		}

		public static void Logout()
		{
			vkWrapper.CallStatic("Logout");
		}

		public static void GroupJoinRequest(int id)
		{
			vkWrapper.CallStatic("GroupJoin", id);
		}

		public static void GroupIsMemberRequest(int id)
		{
			vkWrapper.CallStatic("GroupIsMember", id);
		}

		public static bool GroupIsMember()
		{
			// The Java side stores membership as an int, and only 1 counts as a member.
			return vkWrapper.GetStatic<int>("GroupIsMemberResult") == 1;
		}

		public static void InviteFriendRequest(int id)
		{
			vkWrapper.CallStatic("FriendInvite", id);
		}

		public static void RefreshFriendsListRequest(int offset, int count)
		{
			vkWrapper.CallStatic("GetFriendsList", offset, count);
		}

		public static void GetFriendsList(out int count, out string[] names, out string[] avatars)
		{
			count = vkWrapper.GetStatic<int>("FriendsAvailable");
			names = vkWrapper.GetStatic<string[]>("FriendsNames");
			avatars = vkWrapper.GetStatic<string[]>("FriendsAvatars");
		}

		public static int[] GetFriendsIds()
		{
			return vkWrapper.GetStatic<int[]>("FriendsIds");
		}

		public static RequestStatus GetRequestStatus(RequestType requestType)
		{
			string state;

			switch (requestType)
			{
				case RequestType.RefreshFriendsList:
					state = "GetFriendsListRequestState";
					break;
				case RequestType.GroupJoin:
					state = "GroupJoinRequestState";
					break;
				case RequestType.GroupIsMember:
					state = "GroupIsMemberRequestState";
					break;
				case RequestType.GetAvatarUrl:
					state = "GetAvatarUrlRequestState";
					break;
				default:
					// Each request type maps to its own Java state field; any other value throws.
					throw new System.ArgumentOutOfRangeException("requestType");
			}

			return (RequestStatus)vkWrapper.GetStatic<int>(state);
		}

		public static void GetAvatarUrlRequest()
		{
			vkWrapper.CallStatic("GetAvatarUrl");
		}

		public static void OpenGroup(int id)
		{
			// The id is appended to the group page address, which the wrapper opens through the
			// activity.
			vkWrapper.CallStatic("OpenUrl", unityActivity, "http://vk.com/club" + id);
		}
	}
}
