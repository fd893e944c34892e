/*
 * SearchTarget is per instance, but the confirmed scene and its callback are static and shared by
 * every instance. Setting ConfirmedScene stores the value and then invokes OnSceneConfirmed, even
 * when the value is unchanged.
 */
namespace GameClient.UI.MainMenu
{
    using System;
    using System.Collections.Generic;

    public class MatchSearchingModel
    {
        public readonly int TimeForAutoSearch;

        private static string confirmedScene;

        public List<string> SearchTarget = new List<string>();

        public static Action<string> OnSceneConfirmed { get; set; }

        public static string ConfirmedScene
        {
            get { return confirmedScene; }
            set
            {
                confirmedScene = value;
                if (OnSceneConfirmed != null)
                    OnSceneConfirmed(value);
            }
        }
    }
}
