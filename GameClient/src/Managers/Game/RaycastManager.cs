/*
 * Casts from the local avatar's camera each frame and publishes the results in public fields,
 * which are reset to "nobody hit" first. For every avatar it stores how squarely the camera faces
 * the avatar's head (or its root when it has no head bone), and marks the avatar visible when it
 * is in front with no obstacle in between. One ray of up to 1000 units then sets the hit distance,
 * the character kind, the ids and the hit box.
 */
using Common.Game.Physics;
using GameClient.Player;
using UnityEngine;

namespace GameClient.Managers.Game
{
    /// <summary>
    /// Casts the local player's aim ray each frame (as the last manager): what is under the
    /// crosshair, how far, and which avatar or zombie and hit box the next shot claims
    /// (hitMannequinID 0 means nobody). It also tells every avatar whether the camera faces and sees it.
    /// </summary>
    public class RaycastManager : Manager
    {
        public enum CharacterType
        {
            None,
            Ally,
            Enemy,
            Zombie
        }

        private const float MaxDistance = 1000f;
        // Default, animated characters and ragdolls, as for shot hit effects.
        private const int TargetMask = 12289;
        /// <summary>
        /// Only layer 0 hides an avatar, so characters and ragdolls never block each other's
        /// visibility.
        /// </summary>
        private const int ObstacleMask = 1;

        public CharacterType characterType;
        public float hitDist;
        public HitBoxType hitBoxType;
        public ulong hitMannequinID;
        public ulong hitAvatarId;

        public RaycastManager(GameMatch gameMatch)
            : base(gameMatch)
        {
            name = "RaycastManager";
        }

        public override void FrameUpdate()
        {
            characterType = CharacterType.None;
            hitDist = 0;
            hitBoxType = HitBoxType.Body;
            hitMannequinID = 0;
            hitAvatarId = 0;

            var avatarManager = gameMatch.GetAvatarManager();
            var camera = avatarManager.LocalAvatarCamera;
            if (camera == null)
            {
                return;
            }

            var origin = camera.transform.position;
            var forward = camera.transform.forward;
            var avatars = avatarManager.handles.avatarTable;
            for (int i = 0; i < avatars.count; i++)
            {
                var avatar = avatars.data[i].avatarDescription;
                var target = (avatar.HeadBone != null ? avatar.HeadBone.position : avatar.transform.position) - origin;
                RaycastHit blocker;
                // raycastDot is the cosine of the angle off the view direction: 1 dead ahead, 0 at
                // the side, negative behind.
                avatar.raycastDot = Vector3.Dot(forward, target.normalized);
                // The obstacle ray stops at the avatar's distance, so walls beyond it don't count.
                avatar.isVisible = avatar.raycastDot > 0 && !Physics.Raycast(new Ray(origin, target), out blocker, target.magnitude, ObstacleMask);
            }

            RaycastHit hit;
            if (!Physics.Raycast(new Ray(origin, forward), out hit, MaxDistance, TargetMask) || hit.collider == null)
            {
                return;
            }

            hitDist = Vector3.Distance(origin, hit.point);
            var condition = hit.collider.GetComponentInParent<TeamEffectCondition>();
            var zombie = hit.collider.GetComponentInParent<Character>();
            // A hit on the local avatar's own collider falls through to the zombie check instead
            // of counting as an avatar.
            if (condition != null && condition.avatarDescription != null && condition.avatarDescription.id != gameMatch.localAvatarID)
            {
                characterType = condition.avatarDescription.isEnemy ? CharacterType.Enemy : CharacterType.Ally;
                hitAvatarId = hitMannequinID = condition.avatarDescription.id;
            }
            else if (zombie != null)
            {
                characterType = CharacterType.Zombie;
                hitMannequinID = zombie.id;
            }
            else
            {
                // Scenery keeps hitDist but leaves characterType None and both ids 0.
                return;
            }

            hitBoxType = GetHitBoxType(hit.collider.name);
        }

        /// <summary>
        /// The hit box of a skeleton collider, by its bone name.
        /// </summary>
        private static HitBoxType GetHitBoxType(string boneName)
        {
            // Checks run in this order and the first match wins: a name with both "Neck" and "Arm"
            // gives Head, and one with none of the parts gives Body.
            if (boneName.Contains("Head") || boneName.Contains("Neck"))
            {
                return HitBoxType.Head;
            }
            if (boneName.Contains("Arm") || boneName.Contains("Hand"))
            {
                return HitBoxType.Arm;
            }
            if (boneName.Contains("Thigh") || boneName.Contains("Calf") || boneName.Contains("Foot") || boneName.Contains("Leg"))
            {
                return HitBoxType.Leg;
            }
            return HitBoxType.Body;
        }
    }
}
