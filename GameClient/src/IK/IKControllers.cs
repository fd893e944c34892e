using GameClient.Inventory.Loaders;
using UnityEngine;

namespace GameClient.IK
{
    /// <summary>
    /// Hand IK targets of a character and whether the IK is on; nothing here solves the IK.
    /// </summary>
    public class HandsIKController : MonoBehaviour
    {
        public Transform leftHand;
        public Transform rightHand;
        public bool isIkActive;
        /// <summary>Seconds the IK takes to blend in.</summary>
        public float ikTimer;
    }

    /// <summary>
    /// Links a character's hand IK to the weapon it holds.
    /// </summary>
    public class WeaponIKController : MonoBehaviour
    {
        public WeaponLoader weaponLoader;
        public HandsIKController handsIkController;
    }
}
