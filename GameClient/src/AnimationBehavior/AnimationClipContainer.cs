using UnityEngine;

namespace GameClient.AnimationBehavior
{
    /// <summary>
    /// Carries a held item's animation clip and the bone its model hangs on, in the item's asset.
    /// </summary>
    public class AnimationClipContainer : MonoBehaviour
    {
        public AnimationClip animation;
        public string rootBoneName;
    }
}
