/*
 * Drives the first-person weapon Animator from the local avatar's state each frame and keeps
 * weapon and camera sway settings in step with it. Update builds a State snapshot of the avatar's
 * weapon, movement, aim, reload and weapon-change states. UpdateAnimator then plays show/hide or
 * reload clips and fades the reload layer, and UpdateWeaponSway reconfigures sway. Clip playback
 * rates are stretched through the animator's "SpeedMultiplier" float so that a clip ends when the
 * game state's timer runs out. The previous frame's snapshot is kept so sway settings are pushed
 * only when movement, aim or weapon change.
 */
using System.Linq;
using Common;
using Common.Debug;
using Common.Game;
using GameClient.Player;
using UnityEngine;

namespace GameClient.Inventory.Controllers
{
    #region Classes

    public class FirstPersonWeaponAnimationController : WeaponAnimationController
    {
        #region Fields

        /// <summary>
        /// Crossfade time, in seconds, for the movement clips in PlayMoveAnimation.
        /// </summary>
        private const float TransitionDuration = 0.25f;
        /// <summary>
        /// Crossfade time for show/hide clips. It is also the remaining-clip-time threshold below
        /// which CalculateAndSetAnimationSpeed stops rescaling and resets the multiplier to 1.
        /// </summary>
        private const float FastTransitionDuration = 0.05f;
        /// <summary>
        /// Snapshot from the previous Update, which UpdateWeaponSway uses to detect changes in
        /// move, aim or weapon.
        /// </summary>
        private State oldState;
        /// <summary>
        /// When set, the next UpdateWeaponSway pushes sway settings even if nothing changed; the
        /// flag is cleared once the settings are applied.
        /// </summary>
        public bool forceUpdateSwaySettings = false;
        #endregion

        /// <summary>
        /// Filled lazily on the first Update that passes the loader checks, from the match's local
        /// avatar, and kept afterwards.
        /// </summary>
        private AvatarDescription avatarDescription = null;

        #region Public methods

        public override void SetWeaponLoader(Loaders.WeaponLoader loader)
        {
            // Re-assigning the same loader keeps the previous snapshot, so sway settings are not
            // re-pushed.
            if (weaponLoader == loader)
            {
                return;
            }
            base.SetWeaponLoader(loader);
            // A fresh State holds default values, so the first sway check after a loader change
            // compares against those defaults.
            oldState = new State();
        }
        #endregion

        #region Unity methods
        private void Update()
        {
            // Skips the frame until the weapon object exists and is active and the animator has an
            // initialized controller, since every later step reads the animator.
            if (weaponLoader.Weapon == null 
                || weaponLoader.Animator == null
                || weaponLoader.Animator.runtimeAnimatorController == null
                || weaponLoader.Animator.isInitialized == false
                || !weaponLoader.Weapon.activeSelf)
            {
                return;
            }
			if (avatarDescription == null)
			{
				avatarDescription = GameMatch.instance.GetAvatarManager().LocalAvatarDescription;
			}

            var currentState = new State()
            {
                weaponId = avatarDescription.currentWeapon,
                move = avatarDescription.characterState.move,
                aim = avatarDescription.characterState.aim,
                ground = avatarDescription.characterState.ground,
                reloading = avatarDescription.reloadingState,
                changingWeapon = avatarDescription.changingWeaponState,
            };

            // During a QTE fight or its result, the weapon is treated as hiding with no reload, so
            // the Hide clip plays and the reload layer fades out.
            if (avatarDescription.qteFight || avatarDescription.qteResult) 
            {
                currentState.reloading = Common.Game.Reloading.State.None;
                currentState.changingWeapon = ChangingWeapon.State.Hiding;
            }

            if (currentState != null)
            {
                // UpdateWeaponSway must run before oldState is replaced, because it compares the
                // new snapshot with the previous one.
                UpdateAnimator(currentState);
                UpdateWeaponSway(currentState);

                oldState = currentState;
            }
        }
        #endregion

        #region Private methods

        private void UpdateAnimator(State currentState)
        {
            // Resets overall playback speed every frame; clip timing is controlled only through
            // the SpeedMultiplier parameter.
            weaponLoader.Animator.speed = 1;

            // Any weapon-change state other than Finished takes priority over reloading. Both
            // table entries are looked up by the current weapon id.
            if (currentState.changingWeapon != ChangingWeapon.State.Finished)
            {
                PlayShowAndHideAnimation(GameMatch.instance.gamestate.tables.changingWeapon.GetCopy(currentState.weaponId));
            }
            else
            {
                PlayReloadingAnimation(GameMatch.instance.gamestate.tables.reloading.GetCopy(currentState.weaponId));
            }

            // Runs in both branches so the reload layer weight keeps fading in or out.
            UpdateReloadLayerWeightAndSound(currentState);
        }

        /// <summary>
        /// Rescales the current SpeedMultiplier by the ratio of remaining clip time to the time the
        /// game allows. For a 1 s clip at normalized time 0.5, with multiplier 1 and 0.25 s left,
        /// the new multiplier is 0.5 * 1 / 0.25 = 2. With no time left, or with 0.05 s or less of
        /// clip remaining, it resets to 1.
        /// </summary>
        private void CalculateAndSetAnimationSpeed(AnimatorStateInfo stateInfo, float timeLeft)
        {
            float normalizedTime = stateInfo.normalizedTime;
            float timeRemain = stateInfo.length * (1 - normalizedTime);
            // A normalized time above 1 gives a negative remainder; clamping it to zero makes the
            // multiplier reset to 1.
            if (timeRemain < 0)
            {
                timeRemain = 0;
            }
            if (timeLeft > 0 && timeRemain > FastTransitionDuration)
            {
                float speedMult = weaponLoader.Animator.GetFloat("SpeedMultiplier");
                weaponLoader.Animator.SetFloat("SpeedMultiplier", timeRemain * speedMult / timeLeft);
            }
            else
            {
                weaponLoader.Animator.SetFloat("SpeedMultiplier", 1);
            }
        }

        private void PlayShowAndHideAnimation(Common.Game.ChangingWeapon changingWeapon)
        {
            // Showing plays Show; every other unfinished state, including the QTE override, plays
            // Hide.
            int animHash = changingWeapon.state == ChangingWeapon.State.Showing ? AnimatorHashes.Show : AnimatorHashes.Hide;
            
            Utility.CrossFadeAnimationOnce(weaponLoader.Animator, animHash, FastTransitionDuration, weaponLoader.BaseLayerIndex);

            AnimatorStateInfo stateInfo = weaponLoader.Animator.GetCurrentAnimatorStateInfo(weaponLoader.BaseLayerIndex);

            // The multiplier is reset only when the base layer is in neither Show nor Hide and the
            // change state is neither Showing nor Hiding. Otherwise the clip is timed to end when
            // the weapon change ends.
            if (stateInfo.shortNameHash != AnimatorHashes.Show && changingWeapon.state != ChangingWeapon.State.Showing
                    && stateInfo.shortNameHash != AnimatorHashes.Hide && changingWeapon.state != ChangingWeapon.State.Hiding)
            {
                weaponLoader.Animator.SetFloat("SpeedMultiplier", 1);
                return;
            }
            // endTime and the match time are in ticks, and multiplying by 1/30 turns them into
            // seconds, so 15 ticks left gives 0.5 s.
            float timeLeft = (changingWeapon.endTime - GameMatch.instance.gamestate.Time) * (1f / 30);
            CalculateAndSetAnimationSpeed(stateInfo, timeLeft);
        }

        #region Move Animation

        /// <summary>
        /// Chooses a base-layer clip from movement and aim. Aiming swaps walk and idle for their
        /// aim variants, running always uses Run, and moving forward off the ground falls back to
        /// idle. Move values without a case leave the current clip playing.
        /// </summary>
        private void PlayMoveAnimation(State currentState)
        {
            var animator = weaponLoader.Animator;
            bool isAiming = currentState.aim == CharacterState.Aim.Up;
            var walkHash = isAiming ? AnimatorHashes.WalkInAim : AnimatorHashes.Walk;
            var idleHash = isAiming ? AnimatorHashes.IdleInAim : AnimatorHashes.Idle;

            switch (currentState.move)
            {
                case CharacterState.Move.Forward:
                    if (currentState.ground != CharacterState.Ground.Ground)
                    {
                        Utility.CrossFadeAnimationOnce(animator, idleHash, TransitionDuration, weaponLoader.BaseLayerIndex);
                        return;
                    }
                    Utility.CrossFadeAnimationOnce(animator, walkHash, TransitionDuration, weaponLoader.BaseLayerIndex);
                    break;
                case CharacterState.Move.Run:
                    Utility.CrossFadeAnimationOnce(animator, AnimatorHashes.Run, TransitionDuration, weaponLoader.BaseLayerIndex);
                    break;
                case CharacterState.Move.None:
                    Utility.CrossFadeAnimationOnce(animator, idleHash, TransitionDuration, weaponLoader.BaseLayerIndex);
                    break;
            }
        }
        #endregion

        #region Reload Animation
        
        /// <summary>
        /// Times the reload layer so that targetState completes cycle loops when timeLeft seconds
        /// run out. It rescales SpeedMultiplier the same way CalculateAndSetAnimationSpeed does,
        /// with a 0.01 s threshold.
        /// </summary>
        private void UpdateAnimation(string targetState, float timeLeft, float cycle = 1)
        {
            // While the layer is transitioning, the state being entered is measured, not the one
            // being left.
            AnimatorStateInfo stateInfo = weaponLoader.Animator.IsInTransition(weaponLoader.ReloadLayerIndex) ? 
                weaponLoader.Animator.GetNextAnimatorStateInfo(weaponLoader.ReloadLayerIndex) : 
                weaponLoader.Animator.GetCurrentAnimatorStateInfo(weaponLoader.ReloadLayerIndex);

            float normalizedTime = stateInfo.normalizedTime;
            float length = stateInfo.length;
            float timeRemain;
            if (!stateInfo.IsName(targetState))
            {
                // Fraction of the current loop still to play, less a small margin. At normalized
                // time 0.3 it is 1 - 0.3 - 0.01 = 0.69. At 0.05 it is 0 - 0.05 - 0.01, so within
                // the first tenth of a loop the layer crossfades to the target at once.
                float interpolationLength = Mathf.Floor(normalizedTime + 0.9f) - normalizedTime - 0.01f;
                if(interpolationLength <= 0)
                {
                    weaponLoader.Animator.CrossFade(targetState, 0.01f, weaponLoader.ReloadLayerIndex);
                    interpolationLength = 0;
                }
                // Reads the target clip's length by name from the override controller, so the
                // runtime controller must be an AnimatorOverrideController. With a 1 s current
                // clip at 0.3, a 2 s target and cycle 1, timeRemain is 0.69 + 2 = 2.69 s.
                float nextLength = (weaponLoader.Animator.runtimeAnimatorController as AnimatorOverrideController)[targetState].length;
                timeRemain = length * interpolationLength + nextLength * cycle;
            }
            else
            {
                // Already in the target state: for a one-by-one reload with cycle 3, normalized
                // time 1.2 and a 0.5 s clip, 0.9 s of clip remain.
                timeRemain = length * (cycle - normalizedTime);
            }

            if (timeLeft > 0 && timeRemain > 0.01f)
            {
                float speedMult = weaponLoader.Animator.GetFloat("SpeedMultiplier");
                weaponLoader.Animator.SetFloat("SpeedMultiplier", timeRemain * speedMult / timeLeft);
            }
            else
            {
                weaponLoader.Animator.SetFloat("SpeedMultiplier", 1);
            }
        }

        /// <summary>
        /// Maps each reload phase to its clip on the reload layer, converting remainTicks at 1/30 s
        /// per tick. States without a case, such as None, change nothing.
        /// </summary>
        private void PlayReloadingAnimation(Common.Game.Reloading reloading)
        {
            const float DeltaTime = 1f / 30;
            float timeLeft = reloading.remainTicks * DeltaTime;
            switch (reloading.state)
            {
                default: return;
                case Common.Game.Reloading.State.Ingame:
                    UpdateAnimation("Reload", timeLeft);
                    // Cleared here and set in the ReloadOneByOne case, so the bool always matches
                    // which of the two reload modes last ran.
                    weaponLoader.Animator.SetBool("ReloadOneByOne", false);
                    return;
                case Common.Game.Reloading.State.ReloadFull:
                    UpdateAnimation("ReloadFull", timeLeft);
                    return;
                case Common.Game.Reloading.State.ReloadBegin:
                    UpdateAnimation("ReloadBegin", timeLeft);
                    return;
                case Common.Game.Reloading.State.ReloadOneByOne:
                    UpdateAnimation("Reload", timeLeft, reloading.cycle);
                    weaponLoader.Animator.SetBool("ReloadOneByOne", true);
                    return;
                case Common.Game.Reloading.State.ReloadEnd:
                    UpdateAnimation("ReloadEnd", timeLeft);
                    return;
            }
        }

        #endregion

        /// <summary>
        /// While a reload clip plays, the reload layer weight fades in at 4 per second. It fades
        /// out at 4 per second when the reload state is below Ingame, or at 1 per second while the
        /// layer sits in EmptyReload. From weight 1, a reset fade takes 0.25 s.
        /// </summary>
        private void UpdateReloadLayerWeightAndSound(State currentState)
        {
            var animator = weaponLoader.Animator;
            AnimatorStateInfo currentStateInfo = animator.GetCurrentAnimatorStateInfo(weaponLoader.ReloadLayerIndex);
            float currentWeight = animator.GetLayerWeight(weaponLoader.ReloadLayerIndex);
            // Relies on the declaration order of Reloading.State: every value declared before
            // Ingame counts as not reloading.
            bool needToReset = currentState.reloading < Common.Game.Reloading.State.Ingame;
            if (currentStateInfo.shortNameHash == AnimatorHashes.EmptyReload || needToReset)
            {
                float fromStateSpeed = needToReset ? 4 : 1;
                currentWeight = Mathf.Max(currentWeight - Time.deltaTime * fromStateSpeed, 0);
                if (needToReset && currentWeight.Equals(0))
                {
                    // Once the layer is fully faded, it is parked in EmptyReload, where the weight
                    // keeps fading until a reload state returns.
                    animator.Play(AnimatorHashes.EmptyReload, weaponLoader.ReloadLayerIndex);
                }
            }
            else
            {
                currentWeight = Mathf.Min(currentWeight + Time.deltaTime * 4, 1);
            }
            animator.SetLayerWeight(weaponLoader.ReloadLayerIndex, currentWeight);
        }

        public override void PlayShotAnimation()
        {
            // A shot is shown as recoil on the local camera's weapon sway rather than as an
            // animator clip.
            GameMatch.instance.GetAvatarManager().LocalAvatarCameraWithWeaponCamera.WeaponSway.ApplyRecoil();
        }

        #region Sway
        /// <summary>
        /// Pushes sway presets only when move, aim or weapon id differ from the previous snapshot,
        /// or when forceUpdateSwaySettings is set.
        /// </summary>
        private void UpdateWeaponSway(State state)
        {
            if (!forceUpdateSwaySettings)
            {
                if (oldState.move == state.move &&
                oldState.aim == state.aim &&
                oldState.weaponId == state.weaponId)
                {
                    return;
                }
            }

            var cameraWithSway = GameMatch.instance.GetAvatarManager().LocalAvatarCameraWithWeaponCamera;
            var weaponSway = cameraWithSway.WeaponSway;
            var cameraSway = cameraWithSway.CameraSway;
            if (state.aim == CharacterState.Aim.Up)
            {
                // Looks for the WeaponDescription on this GameObject that belongs to the current
                // loader. If there is none, the method returns before clearing
                // forceUpdateSwaySettings, so a forced update stays pending.
                var weaponDescription = GetComponents<WeaponDescription>().FirstOrDefault(w => w.weaponLoader == weaponLoader);
                if (weaponDescription == null)
                {
                    return;
                }
                // The first applied sight mod supplies aim position and rotation offsets; without
                // one the offsets stay zero.
                var sight = weaponDescription.weaponModLoaders == null ? null : weaponDescription.weaponModLoaders.FirstOrDefault(w => w.isSight && w.Applied);
                Vector3 aimPosOffset = new Vector3();
                Vector3 aimRotOffset = new Vector3();
                if (sight != null)
                {
                    aimPosOffset = sight.description.aimOffsetPos;
                    aimRotOffset = sight.description.aimOffsetRot;
                }
                if (state.aim == CharacterState.Aim.Up)
                    weaponSway.SetSwaySettings(weaponLoader.Description.aimSway, aimPosOffset, aimRotOffset);
                else
                    weaponSway.SetSwaySettings(weaponLoader.Description.walkSway, Vector3.zero, Vector3.zero);
                
                cameraSway.SetWalkSettings();
            }
            else
            {
                // Idle and forward movement use walk sway with walk camera settings. Every other
                // move value, such as Run, uses strafe sway with strafe camera settings.
                switch (state.move)
                {
                    case CharacterState.Move.None:
                    case CharacterState.Move.Forward:
                        weaponSway.SetSwaySettings(weaponLoader.Description.walkSway, Vector3.zero, Vector3.zero);
                        cameraSway.SetWalkSettings();
                        break;
                    default:
                        weaponSway.SetSwaySettings(weaponLoader.Description.strafeSway, Vector3.zero, Vector3.zero);
                        cameraSway.SetStrafeSettings();
                        break;
                }
            }
            forceUpdateSwaySettings = false;
        }
        #endregion

        #endregion

        #region Helper classes
        /// <summary>
        /// Per-frame snapshot of the avatar fields the controller reacts to; UpdateWeaponSway
        /// compares two snapshots field by field.
        /// </summary>
        class State
        {
            public ulong weaponId;
            public CharacterState.Move move;
            public CharacterState.Aim aim;
            public CharacterState.Ground ground;
            public Common.Game.Reloading.State reloading;
            public ChangingWeapon.State changingWeapon;
        }
        #endregion
    }

    #endregion
}
