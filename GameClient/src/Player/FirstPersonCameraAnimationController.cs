/*
 * Drives the first-person camera animators for the local avatar. Init builds a static query that
 * selects the local avatar's weapon with its reloading component and joins on the weapon's owner
 * to get that character's state, velocity and hands. Update runs the query each frame: it records
 * the change in body velocity since the last frame and passes the movement state to
 * UpdateAnimation. Awake gives each of the two camera animators its own override controller, so
 * clips can be swapped per state. Helpers load a clip from the resource server and crossfade to
 * it, and the stun test blends layer 2 by input.
 */
using Common;
using Common.Game;
using UnityEngine;
using ES;
using GameClient.Cam;
using GameClient.Resources;

namespace GameClient.Player
{
    public class FirstPersonCameraAnimationController : MonoBehaviour
    {
        private FirstPersonCameraWithWeaponCamera fpsCam;
        private AnimatorOverrideController cameraAnimatorOverrideController;
        private AnimatorOverrideController cameraWithWeaponAnimatorOverrideController;

        private Vector3 lastLinearVelocity = Vector3.zero;
        private Vector3 linearVelocityDelta = Vector3.zero;

        /// <summary>
        /// Shared by all instances and null until Init runs, so Init must precede the first Update
        /// or the Invoke throws.
        /// </summary>
        private static System.Action<FirstPersonCameraAnimationController> UpdateCharacterState;

        public static void Init(QueryExecutor queryExecutor)
        {
            UpdateCharacterState = MakeProcessorUpdateCharacterState(queryExecutor);
        }

        private static System.Action<FirstPersonCameraAnimationController> MakeProcessorUpdateCharacterState(
            QueryExecutor queryExecutor)
        {
            // Filters weapons to those owned by the local avatar, then uses each weapon's owner ID
            // as the key of the second join to reach the character's components.
            var query = new ES.Query()
                .Join<Common.Game.GameStateTables>()
                .Components(
                    ts => ts.weapon,
                    c => c.owner == GameMatch.instance.localAvatarID,
                    ts => ts.reloading)
                .Join<Common.Game.GameStateTables>(
                    ts => ts.weapon,
                    (Common.Game.Weapon c) => c.owner)
                .Components(
                    ts => ts.characterState,
                    ts => ts.bodyVelocity,
                    ts => ts.hands)
                .Prepare(queryExecutor);

            return (self) =>
            {
                var ts = GameMatch.instance.gamestate.tables;
                var localAvatarID = GameMatch.instance.localAvatarID;
                query.Exec(ts, ts, (ulong weaponId, ref Common.Game.Weapon weapon, ref Common.Game.Reloading reloading, ulong characterId,
                    ref CharacterState characterState, ref BodyVelocity bodyVelocity, ref Hands hands) =>
                {
                    var linearVelocity = Geom.ToUnity(bodyVelocity.linearVelocity);

                    // GetKeyDown is true only on the frame L is pressed, so vertical velocity
                    // becomes 30 for that single frame.
                    if (Input.GetKeyDown(KeyCode.L))
                    {
                        linearVelocity.y = 30;
                    }

                    // Example: last (0,0,0) and now (0,30,0) gives a delta of (0,30,0); if the
                    // next frame is (0,0,0) again, the delta is (0,-30,0).
                    self.linearVelocityDelta = linearVelocity - self.lastLinearVelocity;
                    self.lastLinearVelocity = linearVelocity;

                    var move = characterState.move;
                    self.UpdateAnimation(move);
                });
            };
        }

        #region Unity

        private void Awake()
        {
            // Requires FirstPersonCameraWithWeaponCamera on the same object, because the
            // controller setup below dereferences it.
            fpsCam = GetComponent<FirstPersonCameraWithWeaponCamera>();
            CreateAnimatorOverrideControllers();
        }

        private void Update()
        {
            UpdateCharacterState.Invoke(this);
        }

        private void OnDestroy()
        {
        }

        private void CreateAnimatorOverrideControllers()
        {
            // Both animators wrap the same base controller but get separate overrides, so a clip
            // swapped into one does not change the other.
            cameraAnimatorOverrideController = new AnimatorOverrideController
            {
                runtimeAnimatorController = UnityEngine.Resources.Load<RuntimeAnimatorController>("Animators/Camera")
            };
            fpsCam.CameraAnimator.runtimeAnimatorController = cameraAnimatorOverrideController;

            cameraWithWeaponAnimatorOverrideController = new AnimatorOverrideController
            {
                runtimeAnimatorController = UnityEngine.Resources.Load<RuntimeAnimatorController>("Animators/Camera")
            };
            fpsCam.CameraWithWeaponAnimator.runtimeAnimatorController = cameraWithWeaponAnimatorOverrideController;
        }

        #endregion

        #region Main Animation Utilities

        /// <summary>
        /// The clip is assigned inside the callback, so the result is non-null only if LoadAssets
        /// invokes it before returning; the first asset must be a GameObject carrying
        /// CameraAnimation.
        /// </summary>
        private static AnimationClip TryGetAnimationClip(string clipName, ResourceType resourceType)
        {
            var path = ResourceUtility.GetAbsolutePathForResource(GameConfig.ConfigStorage.resourceUrl, clipName,
                resourceType, ResourceFormat.Animation);
            AnimationClip clip = null;
            ResourceManager.LoadAssets(path, ResourceLoader.Flags.None,
                (string s, UnityEngine.Object[] assets) =>
                {
                    clip = ((GameObject) assets[0]).GetComponent<CameraAnimation>().animationClip;
                }, 0);
            return clip;
        }

        private static void LoadAndCrossfadeAnimationOnce(Animator animator, AnimatorOverrideController controller, string stateName, string clipName,
            int shortNameHash,
            ResourceType resourceType, int layer, bool reset = false)
        {
            var clip = TryGetAnimationClip(clipName, resourceType);
            // Reassigns the override only when the clip differs from the one already mapped to the
            // state.
            if (clip != controller[stateName])
            {
                controller[stateName] = clip;
            }

            // With reset, CrossFade restarts the transition on every call; otherwise
            // Utility.CrossFadeAnimationOnce is used. Both use a 0.25 normalized transition and a
            // time offset of 0 on the given layer.
            if (reset)
            {
                animator.CrossFade(shortNameHash, 0.25f, layer, 0f);
            }
            else
            {
                Utility.CrossFadeAnimationOnce(animator, shortNameHash, 0.25f, layer, 0f);
            }            
        }

        private void UpdateAnimation(CharacterState.Move move)
        {
        }

        #endregion

        #region Test Animations


        private void UpdateTestGrenadeStun()
        {
            var grenadeStun = Input.GetKey(KeyCode.P);

            // Loads and crossfades the Stun state on layer 2 on every call, whether or not P is
            // held; the layer weight alone controls how visible it is.
            LoadAndCrossfadeAnimationOnce(fpsCam.CameraAnimator, cameraAnimatorOverrideController, "Stun", "grenade_stun", AnimatorHashes.Stun, ResourceType.Camera, 2);

            var stunWeight = fpsCam.CameraAnimator.GetLayerWeight(2);
            // Holding P raises the weight by 3 per second and releasing lowers it by 0.5 per
            // second. Example: from 0 it reaches 1 after about 0.33 s held, and from 1 it falls
            // back to 0 in 2 s.
            stunWeight += (grenadeStun ? 3f : -0.5f) * Time.deltaTime;
            stunWeight = UnityEngine.Mathf.Clamp01(stunWeight);
            fpsCam.CameraAnimator.SetLayerWeight(2, stunWeight);
        }

        #endregion
    }
}
