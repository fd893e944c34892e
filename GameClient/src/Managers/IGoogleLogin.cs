/*
 * Callback-based sign-in contract; GetAuthCode's error callback may be omitted and then defaults
 * to null.
 */
using System;

namespace GameClient.Managers
{
	public interface IGoogleLogin 
	{
		void Login(Action<bool> callback);

		void Logout();

		bool IsLoggedIn();

		string UserId { 
			get;
		}

		void GetAuthCode (Action<string> onSuccess, Action onError = null);
	}
}
