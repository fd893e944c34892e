/*
 * Data describing a weapon modification: its model, type, attachment slots, aim offsets and scope
 * extras. Each slot gives its kind, its male or female mode, its placement and its transform path.
 * ExtraTypes lists the nested and Unity types these classes use.
 */
using System;
using Common;
using GameClient.Inventory.Clothes;
using UnityEngine;

namespace GameClient.Inventory.Weapons
{
    public class WeaponModDescription
    {
        public static readonly Type[] ExtraTypes =
        {
            typeof(Vector3), typeof(WeaponModType), typeof(WeaponSlot),
            typeof(WeaponSlot.SlotMode), typeof(WeaponModifierSlot)
        };

        public string modelName = string.Empty;


        public WeaponModType weaponModType;
        /// <summary>
        /// Defaults to an empty array, so a mod with no slots set has zero slots rather than null.
        /// </summary>
        public WeaponSlot[] weaponSlots = new WeaponSlot[0];

        public Vector3 aimOffsetPos = Vector3.zero;
        public Vector3 aimOffsetRot = Vector3.zero;
        public string advancedModForScope;
        public string sightTexture;
    }

    public class WeaponSlot
    {
        public WeaponModifierSlot slotType;

        public SlotMode slotMode;

        public Vector3 position;

        public Quaternion rotation;


        public string transformPath;

        public enum SlotMode
        {
            Male = 0,
            Female = 1
        }
    }
}
