// Stand-in for the Java VK SDK wrapper the client reaches through AndroidJavaClass: Login signs in one local test
// user; IsLoggedIn, GetUserId, GetAccessToken and Logout answer from that state; every other call is inert.
using System;

namespace VK
{
    public static class VkWrapper
    {
        /// <summary>The Java class's name without its package.</summary>
        public const string ClassName = "VK";
        public const int TestUserId = 100001;

        static bool loggedIn;
        static string accessToken;

        public static object CallStatic(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "Login":
                    loggedIn = true;
                    accessToken = Guid.NewGuid().ToString("N");
                    return null;
                case "Logout":
                    loggedIn = false;
                    accessToken = null;
                    return null;
                case "IsLoggedIn": return loggedIn;
                case "GetUserId": return loggedIn ? TestUserId : 0;
                case "GetAccessToken": return accessToken;
                default: return null;
            }
        }
    }
}
