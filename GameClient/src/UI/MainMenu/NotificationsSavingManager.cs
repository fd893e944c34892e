/*
 * Saves notification state as JSON in the NotificationsData player preference and reads it back,
 * replacing absent arrays with empty ones so callers can iterate them without null checks.
 */
namespace GameClient.UI.MainMenu
{
    using UnityEngine;
    using Storage;

    public class NotificationsSavingManager
    {
        string filePath = Application.persistentDataPath + "/NotificationsInfo.txt";

        public void Save(NotificationsInfo info)
        {
            PlayerPreferences.NotificationsData = JsonUtility.ToJson(info);
            Debug.Log("NotificationInfo saved.");
        }
        
        public NotificationsInfo Load()
        {
            Debug.Log("Notification info loading...");

            NotificationsInfo info = JsonUtility.FromJson<NotificationsInfo>(PlayerPreferences.NotificationsData);

            // Each array field left null is replaced with an empty array.
            if (info.newPossessions == null)
            {
                info.newPossessions = new ulong[0];
            }

            // One zero-length array is shared by the four DurabilityInfo fields; because it is
            // empty, it holds no elements for them to share.
            var emptyArr = new NotificationsInfo.DurabilityInfo[0];
            if(info.purchaseAvailable == null)
            {
                info.purchaseAvailable = emptyArr;
            }
            if(info.upgradeAvailable == null)
            {
                info.upgradeAvailable = emptyArr;
            }
            if(info.premiumAvailable == null)
            {
                info.premiumAvailable = emptyArr;
            }
            if(info.completedQuests == null)
            {
                info.completedQuests = emptyArr;
            }

            return info;
        }
    }
}
