using System.Collections.Generic;
using Common;
using GameClient.Managers;
using GameClient.Network;
using GameClient.UI.MainMenu.Controllers;
using GameClient.UI.MainMenu.Models;
using GameClient.UI.MainMenu.Views;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Models {
    /// <summary>
    /// Exposes the level-up awards not yet shown, keyed by int, as held by AwardManager at
    /// construction time.
    /// </summary>
    public class RewardPanelModel {
        public RewardPanelModel() {

            // Replaced at once by the award manager's dictionary, so this empty instance is never
            // used.
            NotShownLevelUpAward = new Dictionary<int, List<ItemPossession>>();

            // All NotShow new level award
            NotShownLevelUpAward = AwardManager.Instance.NotShownLevelUpAward;
        }

        /// <summary>
        /// Gets the level up award.
        /// </summary>
        /// <value>The level up award.</value>
        public Dictionary<int, List<ItemPossession>> NotShownLevelUpAward { get; private set; }

    }
}
