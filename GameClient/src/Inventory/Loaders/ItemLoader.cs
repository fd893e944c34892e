using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    /// <summary>
    /// Base of the loaders that build an item's objects from its name: setting a new ItemName loads it.
    /// </summary>
    public abstract class ItemLoader : MonoBehaviour
    {
        private string itemName;

        public string ItemName
        {
            get { return itemName; }
            set
            {
                if (itemName == value)
                {
                    return;
                }

                itemName = value;
                ItemNameChanged();
            }
        }

        protected abstract void ItemNameChanged();

        /// <summary>
        /// The name of the item's resources; the item name unless a loader maps it.
        /// </summary>
        protected virtual string GetResourceName()
        {
            return itemName;
        }

        protected virtual void OnDestroy()
        {
        }
    }

    /// <summary>
    /// Sound slots of an item.
    /// </summary>
    public enum AudioId : byte
    {
        Fire = 1
    }
}
