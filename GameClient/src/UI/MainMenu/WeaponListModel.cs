/*
 * Holds the data behind the main menu's weapon list: the user's possessed weapons, the catalogue
 * of buyable weapons and the cost of opening the next arsenal group. The constructor and
 * RefreshUserInfo rebuild the possessed list from the current profile, sorted so that
 * FindItemInPossessed can binary-search it by Id. AllWeapons caches every non-lease weapon item
 * and re-sorts it on each read. The requirement properties read a table keyed by arsenal group
 * number, built from the arsenal group bundles, and return the entry for the user's next group.
 */
using Common;
using Common.Debug;
using static Common.Lobby.Protocol.L2C;
using GameClient.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameClient.UI.MainMenu
{
    public class WeaponListModel
    {
        /// <summary>
        /// What opening one arsenal group costs: upgradePoints with priceId for the upgrade-points
        /// price, and currencyAmount with forciblyPurchaisePriceId for the hard-currency price.
        /// </summary>
        public class ArsenalGroupOpenRequirement
        {
            public int upgradePoints;
            public int currencyAmount;
            public ulong priceId;
            public ulong forciblyPurchaisePriceId;
        }

        public List<EquipItemPossession> PossessedWeapons = new List<EquipItemPossession>();
        private List<EquipItemInfo> allWeapons = new List<EquipItemInfo>();

        /// <summary>
        /// Keyed by the arsenal group a bundle opens. The first FillArsenalGroupRequirements call
        /// creates it, and later calls update it in place.
        /// </summary>
        private Dictionary<int, ArsenalGroupOpenRequirement> arsenalGroupsOpenRequirements;

        #region Public

        #region Construction / destruction

        public WeaponListModel()
        {
            UpdatePossessedWeapons();
        }

        #endregion

        #region Properties

        public EquipItemPossession EquippedWeapon
        {
            get { return LobbyNet.instance.CurrentProfile.CurrentLoadout.Content[EquipmentSlot.Weapon]; }
        }
        public List<EquipItemInfo> AllWeapons
        {
            get
            {
                // Filled from ItemsManager only while empty; if no weapon item is found, the list
                // stays empty and the scan repeats on the next read.
                if (allWeapons.Count == 0)
                {
                    foreach (EquipItemInfo item in ItemsManager.Instance.EquipItems)
                        if (item.Slot == EquipmentSlot.Weapon && !(item is LeaseEquipItemInfo))
                            allWeapons.Add(item);
                }

                // Sorted on every read because CompareItemsByCost depends on ownership, which
                // RefreshUserInfo can change.
                allWeapons.Sort(CompareItemsByCost);

                return allWeapons;
            }
        }
        public int GroupsMaxAmount
        {
            get
            {
                return ItemsManager.Instance.GetItemById(ItemsManager.Instance.ArsenalGroupId).possessionLimit;
            }
        }
        public int UsersArsenalGroup
        {
            get { return LobbyNet.instance.CurrentProfile.ArsenalGroup; }
        }
        public int UpgradePointsRequirement
        {
            get
            {
                if (arsenalGroupsOpenRequirements == null)
                    FillArsenalGroupRequirements();

                // Looks up the next group: a user in group 2 of 5 gets the entry with key 3, and
                // at the last group the result is 0. A missing key makes the dictionary indexer
                // throw KeyNotFoundException.
                if (UsersArsenalGroup < GroupsMaxAmount)
                    return arsenalGroupsOpenRequirements[UsersArsenalGroup + 1].upgradePoints;

                return 0;
            }
        }
        public ulong GroupOpenPriceId
        {
            get
            {
                if (arsenalGroupsOpenRequirements == null)
                    FillArsenalGroupRequirements();

                if (UsersArsenalGroup < GroupsMaxAmount)
                    return arsenalGroupsOpenRequirements[UsersArsenalGroup + 1].priceId;

                return 0;
            }
        }
        public int CurrencyRequirement
        {
            get
            {
                if (arsenalGroupsOpenRequirements == null)
                    FillArsenalGroupRequirements();

                if (UsersArsenalGroup < GroupsMaxAmount)
                    return arsenalGroupsOpenRequirements[UsersArsenalGroup + 1].currencyAmount;

                return 0;
            }
        }
        public ulong GroupBuyPriceId
        {
            get
            {
                if (arsenalGroupsOpenRequirements == null)
                    FillArsenalGroupRequirements();

                if (UsersArsenalGroup < GroupsMaxAmount)
                    return arsenalGroupsOpenRequirements[UsersArsenalGroup + 1].forciblyPurchaisePriceId;

                return 0;
            }
        }
        public Dictionary<int, ArsenalGroupOpenRequirement> GroupsRequirements
        {
            get 
            {
                if (arsenalGroupsOpenRequirements == null)
                    FillArsenalGroupRequirements();

                return arsenalGroupsOpenRequirements; 
            }
        }
        #endregion

        public void RefreshUserInfo()
        {
            UpdatePossessedWeapons();
        }

        #region ItemSearching

        private void UpdatePossessedWeapons()
        {
            // The requirements are filled again on each refresh, before the weapon list is
            // rebuilt.
            FillArsenalGroupRequirements();

            PossessedWeapons.Clear();
            foreach (EquipItemPossession possession in LobbyNet.instance.CurrentProfile.EquipItemPossessions)
            {
                if (possession.Slot == EquipmentSlot.Weapon) PossessedWeapons.Add(possession);
            }
            // FindItemInPossessed relies on this order being ascending by Id.
            PossessedWeapons.Sort();
        }
        /// <summary>
        /// Return null, if weapon is not in possessed list
        /// </summary>
        public EquipItemPossession FindItemInPossessed(ulong itemId)
        {
            int rightIndex = PossessedWeapons.Count - 1;
            int leftIndex = 0;
            int middleIndex = 0;

            if (PossessedWeapons.Count == 0) 
                return null;

            // Ids outside the first-to-last range can't be in the list, so the search is skipped.
            if (PossessedWeapons[0].Id > itemId) 
                return null;

            if (PossessedWeapons[PossessedWeapons.Count - 1].Id < itemId) 
                return null;

            while (leftIndex < rightIndex)
            {
                middleIndex = leftIndex + (rightIndex - leftIndex) / 2;

                if (itemId == PossessedWeapons[middleIndex].Id)
                    return PossessedWeapons[middleIndex];

                // rightIndex takes middleIndex rather than middleIndex - 1, so the loop ends with
                // leftIndex equal to rightIndex, and that last candidate is checked below. E.g.
                // with Ids 3, 7, 9 and itemId 8: middle 1 holds 7, leftIndex becomes 2, the loop
                // ends, and Id 9 fails the check, giving null.
                if (itemId < PossessedWeapons[middleIndex].Id)
                    rightIndex = middleIndex;
                else
                    leftIndex = middleIndex + 1;
            }

            if (PossessedWeapons[rightIndex].Id == itemId)
                return PossessedWeapons[rightIndex];

            return null;
        }

        #endregion

        public int GetWeaponDamageReduce()
        {
            int health = EquippedWeapon.Health;

            // Health from 80 up means no reduction, 60 to 79 gives the worn value and below 60 the
            // broken value; e.g. 65 returns WornDamageReduce.
            if (health >= 80)
                return 0;

            if (health >= 60)
                return EquipItemInfo.WornDamageReduce;

            return EquipItemInfo.BrokenDamageReduce;
        }

        #endregion


        #region Service functions

        private int CompareItemsByCost(EquipItemInfo item1, EquipItemInfo item2)
        {
            // Null items sort before any item.
            if (item1 == null)
                if (item2 == null) return 0; else return -1;
            if (item2 == null)
                return 1;

            // Possessed weapons come before unpossessed ones. Within each group, the cheaper craft
            // recipe in soft currency comes first, and equal costs fall back to name order. Each
            // comparison runs up to two binary searches in PossessedWeapons.
            if (FindItemInPossessed(item1.Id) == null)
            {
                if (FindItemInPossessed(item2.Id) == null)
                {
                    if (item1.CraftRecipe.SoftCurrency > item2.CraftRecipe.SoftCurrency)
                        return 1;
                    else if (item1.CraftRecipe.SoftCurrency < item2.CraftRecipe.SoftCurrency)
                        return -1;
                    else
                        return item1.Name.CompareTo(item2.Name);
                }
                else
                    return 1;
            }
            else
            {
                if (FindItemInPossessed(item2.Id) == null)
                    return -1;
                else
                {
                    if (item1.CraftRecipe.SoftCurrency > item2.CraftRecipe.SoftCurrency)
                        return 1;
                    else if (item1.CraftRecipe.SoftCurrency < item2.CraftRecipe.SoftCurrency)
                        return -1;
                    else
                        return item1.Name.CompareTo(item2.Name);
                }
            }
        }
        /// <summary>
        /// Builds the per-group requirement table from every bundle that contains the arsenal group
        /// item. The bundle's arsenal group requirement gives the key, and its upgrade-point
        /// requirement and prices fill the entry. E.g. a bundle requiring arsenal group amount 1
        /// and 50 upgrade points, priced at 200 hard currency, fills key 2 with 50 upgrade points
        /// and a currencyAmount of 200.
        /// </summary>
        private void FillArsenalGroupRequirements()
        {
            var priceBundles = ItemsManager.Instance.GetBundleContentByItemId(ItemsManager.Instance.ArsenalGroupId);

            foreach (var bundle in priceBundles)
            {
                var priceContent = ItemsManager.Instance.GetPriceContentByBundleId(bundle.bundle); // получить валюты и их цены для конкретного бандла

        		// Reset for each bundle; if a bundle has no arsenal group requirement, its data
        		// lands under key 0.
        		int actualArsenalGropuUpgradeAmount = 0;
        		int upgradePointsPrice = 0;
        		ulong priceID = 0;
                var bundleRequirements = ItemsManager.Instance.GetBundleRequirementsByBundle(bundle.bundle); // bundleRequirement requirements - требования для апгрейда. Качки - какая группа и сколько нужно для апгрейда
                foreach (var bundleReq in bundleRequirements)
                {
                    if (bundleReq.item == ItemsManager.Instance.ArsenalGroupId)
                        actualArsenalGropuUpgradeAmount = bundleReq.amount + 1; // при расчете из списка уже открытых арсенал групп получим следующую доступную (потому и +1)
                    else if (bundleReq.item == ItemsManager.Instance.UpgradePointsId) // если требуются очки прокачки, то дальнейшие расчеты для нахождения стоимости арсенал группы
                    {
                        upgradePointsPrice = bundleReq.amount;
						// 0 if no price in the lobby item list refers to this bundle.
						priceID = LobbyNet.instance.Items.price.First(price => price.bundle == bundle.bundle);
                    }
                }

                // Если еще ниодна арсенал группу не загружалась, то нужно ее инициализировать
                if (arsenalGroupsOpenRequirements == null)
                    arsenalGroupsOpenRequirements = new Dictionary<int, ArsenalGroupOpenRequirement>();

                // добавить арсенал группу или из БД, или из outdated данных, которые были обновлены выше
                if (!arsenalGroupsOpenRequirements.ContainsKey(actualArsenalGropuUpgradeAmount)) 
                    arsenalGroupsOpenRequirements.Add(actualArsenalGropuUpgradeAmount, new ArsenalGroupOpenRequirement());

        		// стоимость очков прокачки актуальна только при расчете цены апгрейда
                if (upgradePointsPrice != 0)
        		{
                    // Written only when the bundle requires upgrade points; otherwise an existing
                    // entry keeps its values.
                    arsenalGroupsOpenRequirements[actualArsenalGropuUpgradeAmount].upgradePoints = upgradePointsPrice;
                    arsenalGroupsOpenRequirements[actualArsenalGropuUpgradeAmount].priceId = priceID;
				}

                // Price content is applied after the requirements, so an upgrade-points price here
                // overwrites the upgradePoints and priceId set above.
                foreach (var content in priceContent)
                {
                    if (content.currency == ItemsManager.Instance.UpgradePointsId) // обновленная стоимость Очков Прокачки для данной арсенал группы 
                    {	
                        arsenalGroupsOpenRequirements[actualArsenalGropuUpgradeAmount].upgradePoints = content.amount;
                        arsenalGroupsOpenRequirements[actualArsenalGropuUpgradeAmount].priceId = content.price;
                    }
                    else if (content.currency == ItemsManager.Instance.HardCurrencyId) // обновленная стоимость Валюты для данной арсенал группы
                    {
                        arsenalGroupsOpenRequirements[actualArsenalGropuUpgradeAmount].currencyAmount = content.amount;
                        arsenalGroupsOpenRequirements[actualArsenalGropuUpgradeAmount].forciblyPurchaisePriceId = content.price;
                    }
                }
            }

            // Stays null only when no bundle was found on a fill that started without a table.
            // Once created, the table is never reset, so later calls can't reach this error.
            if (arsenalGroupsOpenRequirements == null)
            {
                ClientMonitor.instance.Log.Error(LogTag.GUI, "Arsenal group requirements wasn't filled, check bundles for arsenal group ugrade", 0);
                throw new Exception("Arsenal group requirements wasn't filled, check bundles for arsenal group ugrade");
            }
        }

        #endregion
    }
}
