/*
 * Mounts weapon attachments once the weapon and all mod loaders are ready, then removes itself.
 * Apply waits for the weapon and for every loader and its scope mod to report Loaded. It then maps
 * each female slot type to a transform and snaps each mod's first male slot onto the matching
 * female slot. Mods with no male slot or no matching female slot are left untouched.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace GameClient.Inventory.Loaders
{
    public class WeaponModApplier : MonoBehaviour
    {
        /// <summary>
        /// Set through SetWeaponLoader; if it is still null when Apply starts, the weapon wait ends
        /// at once.
        /// </summary>
        private WeaponLoader weaponLoader;

        /// <summary>
        /// When null, the loaders are re-read from this GameObject's components on each polling
        /// pass.
        /// </summary>
        public WeaponModLoader[] customWeaponModLoaders;

        void Start()
        {
            StartCoroutine(Apply());
        }

        void OnDestroy()
        {
            StopAllCoroutines();
        }

        public void SetWeaponLoader(WeaponLoader loader)
        {
            this.weaponLoader = loader;
        }

        IEnumerator Apply()
        {
            while (weaponLoader != null && weaponLoader.Weapon == null)
            {
                yield return new WaitForEndOfFrame();
            }

            bool allLoaded = false;
            WeaponModLoader[] loaders = customWeaponModLoaders;

            while (!allLoaded)
            {
                allLoaded = true;

                if (customWeaponModLoaders == null)
                {
                    loaders = GetComponents<WeaponModLoader>();
                }

                foreach (WeaponModLoader loader in loaders)
                {
                    // A loader counts as ready only if it and, when present, its scope mod are
                    // both loaded.
                    if (!loader.Loaded || (loader.AdvancedModForScope != null && !loader.AdvancedModForScope.Loaded))
                    {
                        allLoaded = false;
                        break;
                    }
                }

                if (!allLoaded)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            var attachmentsList = new List<WeaponModLoader>();
            attachmentsList.AddRange(loaders);
            // Scope mods not already among the loaders are appended, so their slots are also
            // mounted.
            attachmentsList.AddRange(loaders.Where(w => w.AdvancedModForScope != null && !loaders.Contains(w.AdvancedModForScope)).Select(w => w.AdvancedModForScope));

            var femaleSlots = new Dictionary<Common.WeaponModifierSlot, Transform>();
            foreach (WeaponModLoader attachment in attachmentsList)
            {
                foreach(WeaponModLoader.Slot femaleSlot in attachment.slots.FindAll(s => s.weaponSlot.slotMode == Inventory.Weapons.WeaponSlot.SlotMode.Female))
                {
                    //Replace the previous female slot
                    femaleSlots.Remove(femaleSlot.weaponSlot.slotType);

                    femaleSlots.Add(femaleSlot.weaponSlot.slotType, femaleSlot.gameObject.transform);
                }
            }

            foreach (WeaponModLoader weaponModLoader in attachmentsList)
            {
                // Only the first male slot of each mod is used for mounting.
                WeaponModLoader.Slot maleSlot = weaponModLoader.slots.FirstOrDefault(s => s.weaponSlot.slotMode == Inventory.Weapons.WeaponSlot.SlotMode.Male);
                if (maleSlot == null)
                    continue;

                Transform maleSlotTransform = maleSlot.gameObject.transform;

                Transform femaleSlotTransform;
                if (!femaleSlots.TryGetValue(maleSlot.weaponSlot.slotType, out femaleSlotTransform))
                    continue;

                Transform attachmentTransform = weaponModLoader.modInstance.transform;

                // Inverting the male slot's local pose places the mod so its male slot sits on the
                // female slot's origin. For example, a male slot at (0, 0.1, 0) with identity
                // rotation and mod scale (2, 2, 2) gives a local position of (0, -0.2, 0).
                Quaternion reversedRotation = Quaternion.Inverse(maleSlotTransform.localRotation);
                Vector3 localScale = attachmentTransform.localScale;
                Vector3 reversedPosition = reversedRotation * -maleSlotTransform.localPosition;
                attachmentTransform.localPosition = new Vector3(reversedPosition.x * localScale.x, reversedPosition.y * localScale.y, reversedPosition.z * localScale.z);
                attachmentTransform.localRotation = reversedRotation;

                // worldPositionStays is false, so the local pose computed above is kept relative
                // to the female slot.
                attachmentTransform.SetParent(femaleSlotTransform, false);

                weaponModLoader.modInstance.SetActive(true);

                Utility.SetLayerRecursively(weaponModLoader.modInstance, 8);
            }

            // Removes only this component once all mods are mounted, so the work runs once.
            Destroy(this);
        }
    }
}
