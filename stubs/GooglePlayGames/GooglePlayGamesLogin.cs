// Stand-in for Google sign-in (Google Play Games) on the boot scene's GooglePlayGames object: Login signs in one
// local test account; each auth code asked for while signed in is a new random string.
using System;
using GameClient.Managers;
using UnityEngine;

namespace GooglePlayGames
{
    public class GooglePlayGamesLogin : MonoBehaviour, IGoogleLogin
    {
        public const string TestAccountId = "100000000000000000001";

        bool loggedIn;

        public string UserId => loggedIn ? TestAccountId : null;

        public void Login(Action<bool> callback)
        {
            loggedIn = true;
            callback(true);
        }

        public void Logout() => loggedIn = false;

        public bool IsLoggedIn() => loggedIn;

        public void GetAuthCode(Action<string> onSuccess, Action onError = null)
        {
            if (loggedIn) onSuccess(Guid.NewGuid().ToString("N"));
            else onError?.Invoke();
        }
    }
}
