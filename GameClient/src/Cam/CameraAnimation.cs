using UnityEngine;

namespace GameClient.Cam
{
    /// <summary>
    /// Carries a camera animation clip in its asset (the asset's first object).
    /// </summary>
    public class CameraAnimation : MonoBehaviour
    {
        public AnimationClip animationClip;
    }
}
