using System.Collections;
using System.Collections.Generic;
using Common;
using Common.Debug;
using GameClient.Inventory.Weapons;
using GameClient.Resources;
using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    /// <summary>
    /// Loads a weapon mod (or, with LoadByCurrentWeapon, takes the weapon itself) together with its
    /// description, and marks the slots of its model; WeaponModApplier then joins male slots to
    /// female ones.
    /// </summary>
    public class WeaponModLoader : MonoBehaviour
    {
        public class Slot
        {
            public WeaponSlot weaponSlot;
            public GameObject gameObject;
        }

        public readonly List<Slot> slots = new List<Slot>();
        public WeaponModSlotList customWeaponModSlotList;
        public WeaponModDescription description;
        public GameObject modInstance;
        public WeaponModLoader AdvancedModForScope;
        public bool Loaded { get; private set; }
        /// <summary>The name of the mod loaded (the weapon's name when the weapon itself carries the slots).</summary>
        public string ModName { get; private set; }
        private bool ownsInstance;

        public bool isSight
        {
            get { return slots.Exists(s => s.weaponSlot.slotMode == WeaponSlot.SlotMode.Male && s.weaponSlot.slotType == WeaponModifierSlot.Sight); }
        }

        /// <summary>
        /// A mod is applied once its model has been joined to the weapon and shown.
        /// </summary>
        public bool Applied
        {
            get { return modInstance != null && modInstance.activeSelf; }
        }

        public void Load(string modName)
        {
            ModName = modName;
            description = LoadDescription(modName);
            if (description == null)
            {
                return;
            }

            var model = UnityEngine.Resources.Load<GameObject>(ResourceUtility.GetPathForResource(description.modelName, ResourceType.WeaponMod, ResourceFormat.Model));
            if (model == null)
            {
                ClientMonitor.logger.Fatal(LogTag.RESOURCE, "Could not instantiate weapon mod! File: \"" + description.modelName, 0);
                return;
            }

            modInstance = Instantiate(model);
            modInstance.SetActive(false);
            ownsInstance = true;
            CreateSlots(false);

            if (!string.IsNullOrEmpty(description.advancedModForScope))
            {
                AdvancedModForScope = gameObject.AddComponent<WeaponModLoader>();
                AdvancedModForScope.Load(description.advancedModForScope);
            }
            Loaded = true;
        }

        /// <summary>
        /// Uses the weapon's own model, once it is built, as the carrier of the female slots named in
        /// customWeaponModSlotList.
        /// </summary>
        public void LoadByCurrentWeapon(WeaponLoader weaponLoader)
        {
            StartCoroutine(LoadWeapon(weaponLoader));
        }

        /// <summary>Uses a weapon model already built, such as the arsenal's, as the carrier of the slots.</summary>
        public void LoadByCurrentWeapon(GameObject weapon, string weaponName)
        {
            description = LoadDescription(weaponName);
            if (description == null)
            {
                return;
            }

            ModName = weaponName;
            modInstance = weapon;
            CreateSlots(true);
            Loaded = true;
        }

        private IEnumerator LoadWeapon(WeaponLoader weaponLoader)
        {
            while (weaponLoader.Weapon == null)
            {
                yield return new WaitForEndOfFrame();
            }

            LoadByCurrentWeapon(weaponLoader.Weapon, weaponLoader.ItemName);
        }

        private WeaponModDescription LoadDescription(string name)
        {
            var asset = UnityEngine.Resources.Load<TextAsset>(ResourceUtility.GetPathForResource(name, ResourceType.WeaponMod, ResourceFormat.Description));
            var result = asset == null ? null : Common.Utility.DeserializeCustomObject<WeaponModDescription>(asset.bytes, WeaponModDescription.ExtraTypes);
            if (result == null)
            {
                ClientMonitor.logger.Fatal(LogTag.CONTENT, "failed to load description " + name, 0);
            }
            return result;
        }

        private void CreateSlots(bool onlyCustomSlots)
        {
            foreach (var weaponSlot in description.weaponSlots)
            {
                if (onlyCustomSlots && customWeaponModSlotList != null && !customWeaponModSlotList.Contains(weaponSlot.slotType))
                {
                    continue;
                }

                var parent = string.IsNullOrEmpty(weaponSlot.transformPath) ? null : modInstance.transform.Find(weaponSlot.transformPath);
                var slotObject = new GameObject(weaponSlot.slotType + " " + weaponSlot.slotMode);
                slotObject.transform.SetParent(parent != null ? parent : modInstance.transform, false);
                slotObject.transform.localPosition = weaponSlot.position;
                slotObject.transform.localRotation = weaponSlot.rotation;
                slots.Add(new Slot { weaponSlot = weaponSlot, gameObject = slotObject });
            }
        }

        private void OnDestroy()
        {
            if (ownsInstance && modInstance != null)
            {
                Destroy(modInstance);
            }
            foreach (var slot in slots)
            {
                if (slot.gameObject != null)
                {
                    Destroy(slot.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// The mod slots of a weapon that carry a mod.
    /// </summary>
    public class WeaponModSlotList : MonoBehaviour
    {
        private readonly List<WeaponModifierSlot> slots = new List<WeaponModifierSlot>();

        public void Add(WeaponModifierSlot slot)
        {
            if (!slots.Contains(slot))
            {
                slots.Add(slot);
            }
        }

        public bool Contains(WeaponModifierSlot slot)
        {
            return slots.Contains(slot);
        }
    }

    /// <summary>
    /// Marks the renderer of a weapon model that takes a weapon skin.
    /// </summary>
    public class WeaponSkinReceiver : MonoBehaviour
    {
    }
}
