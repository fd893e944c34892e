// Stand-in for the devtodev analytics library: it keeps the app id and the user it is given, and prints its
// initialisation and each custom event with its parameters to the console.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevToDev
{
    public static class Analytics
    {
        static string appId;

        public static string UserId { get; set; }

        public static void Initialize(string appId, string secretKey)
        {
            Analytics.appId = appId;
            Console.WriteLine("devtodev " + appId + " initialised with a secret key of " + secretKey.Length + " characters");
        }

        public static void CustomEvent(string eventName, IDictionary<string, object> parameters)
        {
            string list = string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine("devtodev " + appId + " user " + UserId + ": " + eventName + (list.Length > 0 ? " (" + list + ")" : ""));
        }
    }
}
