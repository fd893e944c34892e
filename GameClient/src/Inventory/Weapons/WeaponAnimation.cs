/*
 * Unity component holding arrays of weapon animation types and animation clips, with no behaviour
 * of its own.
 */
using UnityEngine;

namespace GameClient.Inventory.Weapons
{
    public class WeaponAnimation : MonoBehaviour
    {

        public WeaponAnimationClipType[] animationTypes;
        public AnimationClip[] animationClips;


        
    }
}
