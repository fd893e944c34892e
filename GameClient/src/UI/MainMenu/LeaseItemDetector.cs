/*
 * Looks up a lease item by id in the arsenal lease list. Only when that info is found does it also
 * look up the matching possessed entry; otherwise possession is cleared, so both properties
 * reflect the latest Detect call.
 */
using UnityEngine;

namespace GameClient.UI.MainMenu
{
    public class LeaseItemDetector
    {
		public LeaseEquipItemPossession ItemPossession { get; private set; }
		public LeaseEquipItemInfo ItemInfo { get; private set; }

        public void Detect(ulong itemId)
        {
            ItemInfo = MainMenuApplication.Instance.Model.ArsenalPanelModel.LeaseItemsListModel.TryFindItem(itemId);

            if (ItemInfo != null)
                ItemPossession = MainMenuApplication.Instance.Model.ArsenalPanelModel.LeaseItemsListModel.FindItemInPossessed(itemId);
            else
                ItemPossession = null;
        }
    }
}
