/*
 * Exposes two inspector-editable arrays, clip types and animation clips, with no logic.
 */
using UnityEngine;

namespace GameClient
{
    public class CamAnimation : MonoBehaviour
    {
        public enum ClipType { Clip0 };
        public ClipType[]       animationTypes;
        public AnimationClip[]  animationClips;
    }
}
