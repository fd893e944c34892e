/*
 * Base class for item loaders that produce clothing objects. Subclasses fill Clothes and call
 * ClothesCreated or ClothesDestroyed to raise the matching event, passing themselves as the
 * argument.
 */
using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    public abstract class ClothesLoader : ItemLoader
    {
        public delegate void ClothesChange(ClothesLoader clothesLoader);

        public event ClothesChange OnClothesCreated;

        public event ClothesChange OnClothesDestroyed;

        public GameObject[] Clothes { get; protected set; }

        protected override void OnDestroy()
        {
            // Dropping every handler means this loader no longer invokes or references its
            // subscribers once it is destroyed.
            OnClothesCreated = null;
            OnClothesDestroyed = null;
        }

        protected void ClothesCreated()
        {
            if (OnClothesCreated != null)
            {
                OnClothesCreated(this);
            }
        }

        protected void ClothesDestroyed()
        {
            if (OnClothesDestroyed != null)
            {
                OnClothesDestroyed(this);
            }
        }
    }
}
