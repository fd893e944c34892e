/*
 * Plain data holder for level selection: a searching flag, an auto-search time and a list of
 * search target strings, with no logic.
 */
using System.Collections.Generic;
using GameClient.Network;
using GameClient.UI.MainMenu.Models;
using GameClient.UI.MainMenu.Views;
using UnityEngine;
using Common;

namespace GameClient.UI.MainMenu {
    /// <summary>
    /// Select level panel model.
    /// </summary>
    public class SelectLevelPanelModel {

        public bool isSearching = false;
        public readonly int TimeForAutoSearch;

        public List<string> SearchTarget = new List<string>();
    }
}
