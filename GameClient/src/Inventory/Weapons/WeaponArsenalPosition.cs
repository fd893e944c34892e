/*
 * Position and rotation pair, with ExtraTypes naming the Unity structs it contains.
 */
using System;
using UnityEngine;

namespace GameClient.Inventory.Weapons
{
    public class WeaponArsenalPosition
    {
        public static readonly Type[] ExtraTypes = {typeof(Vector3), typeof(Quaternion)};

        public Vector3 position;
        public Quaternion rotation;
    }
}
