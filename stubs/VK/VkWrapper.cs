// Stand-in for the Java VK SDK wrapper the client reaches through AndroidJavaClass: Login signs in one local test
// user; IsLoggedIn, GetUserId, GetAccessToken and Logout answer from that state; the group requests (join, is member)
// finish at once on the groups the user has joined, their state and result read as static fields; every other call is inert.
using System;
using System.Collections.Generic;

namespace VK
{
    public static class VkWrapper
    {
        /// <summary>The Java class's name without its package.</summary>
        public const string ClassName = "VK";
        public const int TestUserId = 100001;

        static bool loggedIn;
        static string accessToken;
        static readonly HashSet<int> groups = new HashSet<int>();
        // The request states as the wrapper's fields hold them: -1 none yet, 1 complete, 2 error.
        static int groupJoinState = -1, groupIsMemberState = -1, groupIsMemberResult;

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
                case "GroupJoin":
                    if (loggedIn) groups.Add((int)args[0]);
                    groupJoinState = loggedIn ? 1 : 2;
                    return null;
                case "GroupIsMember":
                    groupIsMemberResult = groups.Contains((int)args[0]) ? 1 : 0;
                    groupIsMemberState = loggedIn ? 1 : 2;
                    return null;
                default: return null;
            }
        }

        public static object GetStatic(string fieldName)
        {
            switch (fieldName)
            {
                case "GroupJoinRequestState": return groupJoinState;
                case "GroupIsMemberRequestState": return groupIsMemberState;
                case "GroupIsMemberResult": return groupIsMemberResult;
                default: return null;
            }
        }
    }
}
