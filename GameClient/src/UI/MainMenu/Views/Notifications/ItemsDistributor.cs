/*
 * Sorts a batch of item ids into three groups: equipment the current profile owns, achievement
 * quest ids, and ids that match a premium bank product's alternative currency. Init clears and
 * refills the groups, and the Take methods return array copies of them, so the Take calls show
 * nothing until Init has run. The constructor builds the premium bank id cache once.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using GameClient.UI.MainMenu.Models;
namespace GameClient.UI.MainMenu.Views.Notifications
{
    public class ItemsDistributor
    {
        /// <summary>
        /// Cached alternative currency ids of the premium bank products; null until
        /// GetPremiumBankItemsIds first builds it.
        /// </summary>
        private ulong[] bankItemsIds = null;
        private List<EquipItemPossession> equipItemPossessions = new List<EquipItemPossession>();
        private List<ulong> questPossession = new List<ulong>();
        private List<ulong> premiumPossessions = new List<ulong>();

        public ItemsDistributor()
        {
            GetPremiumBankItemsIds();
        }

        public virtual void Init(ulong[] itemIds)
        {
            equipItemPossessions.Clear();
            questPossession.Clear();
            premiumPossessions.Clear();
            // The groups are cleared before this check, so a null input leaves all three empty
            // rather than holding the previous batch.
            if (itemIds == null)
            {
                Debug.LogWarning("Array == null, ItemDistributor has been not inited");
                return; 
            }
            List<EquipItemPossession> items = new List<EquipItemPossession>();
            items.AddRange(Network.LobbyNet.instance.CurrentProfile.EquipItemPossessions.ToArray());
            for (int i = 0; i < itemIds.Length; ++i)
            {
                // The checks run in order, so an id that is both owned equipment and a quest lands
                // only in equipment; an id that matches none is dropped.
                EquipItemPossession equipPossesion = ItemsManager.Instance.SearchItemInCollection<EquipItemPossession>(itemIds[i], items);
                if (equipPossesion != null) 
                {
                    equipItemPossessions.Add(equipPossesion);
                    continue;
                }
                else if (Network.LobbyNet.instance.Items.achievementQuest.Exists(itemIds[i]))
                {
                    questPossession.Add(itemIds[i]);
                    continue;
                }
                // Searches the model's current price list, not the cached bankItemsIds.
                PremiumProductPriceInfo premiumProductPriceInfo = MainMenuApplication.Instance.Model.BankPanelModel.PremiumProductPriceInfo.Find(item => item.AlternativeCurrencyId == itemIds[i]);
                if (premiumProductPriceInfo != null)
                {
                    premiumPossessions.Add(premiumProductPriceInfo.AlternativeCurrencyId);
                }
            }
        }

        public virtual EquipItemPossession[] TakeEquipItems()
        {
            return equipItemPossessions.ToArray();
        }

        public virtual ulong[] TakeQuestItems()
        {
            return questPossession.ToArray();
        }

        public virtual ulong[] TakePremiumItems()
        {
            return premiumPossessions.ToArray();
        }

        public ulong[] GetPremiumBankItemsIds()
        {
            // The cache is filled once and never refreshed, and callers get the cached array
            // itself.
            if (bankItemsIds == null)
            {
                List<PremiumProductPriceInfo> premiumProductPriceInfo = MainMenuApplication.Instance.Model.BankPanelModel.PremiumProductPriceInfo;
                bankItemsIds = new ulong[premiumProductPriceInfo.Count];
                for (int i = 0; i < premiumProductPriceInfo.Count; i++)
                {
                    bankItemsIds[i] = premiumProductPriceInfo[i].AlternativeCurrencyId;
                }
            }
            return bankItemsIds;
        }
    }
}
