/*
 * Turns the server's item-amount list into reward descriptions for the rewards screen, one per
 * entry and in the same order, coloring entries by achievement quest rarity.
 */
using System;
using GameClient.Network;
using RewardsScreen = GameClient.UI.RewardsScreen;
using GameClient.Resources;
using UnityEngine;

namespace GameClient.UI.MainMenu.Views {
    public struct ReceivedAwardInfo {
        public string awardNameHeader;
        public RewardsScreen.RewardDescription[] receivedItems;

        public void SetConent(Common.Lobby.Protocol.L2C.ItemAmountType[] content) {
            receivedItems = new RewardsScreen.RewardDescription[content.Length];

            for(int i = 0; i < content.Length; i++) {
                // The display name comes from the item catalog with spaces replaced by
                // underscores; the type is cast through byte.
                receivedItems[i].name = LobbyNet.instance.Items.item.GetCopy(content[i].item).name.Replace(' ', '_');
                receivedItems[i].type = (GameClient.Resources.ResourceType)((byte)content[i].type);
                receivedItems[i].amount = content[i].amount;
                // White is the default; items that are also achievement quests get green for Rare
                // and magenta for SuperRare, and other rarities keep white.
                receivedItems[i].color = Color.white;

                Common.AchievementQuest achQuest = new Common.AchievementQuest();
                if(LobbyNet.instance.Items.achievementQuest.TryGetCopy(content[i].item, out achQuest)) {
                    if(achQuest.rarity == Common.AchievementQuest.Rarity.Rare) {
                        receivedItems[i].color = new Color(0.5f, 1f, 0.5f);
                    } else if(achQuest.rarity == Common.AchievementQuest.Rarity.SuperRare) {
                        receivedItems[i].color = new Color(1f, 0.2f, 1f);
                    }
                }
            }
        }
    }
}
