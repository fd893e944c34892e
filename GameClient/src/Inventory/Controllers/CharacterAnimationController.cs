using GameClient.Inventory.Items;
using GameClient.Inventory.Loaders;
using GameClient.Player;
using UnityEngine;

namespace GameClient.Inventory.Controllers
{
    /// <summary>
    /// Animates another player's character from its avatar state; the character animation manager
    /// calls UpdateCharacter every other frame. It hands the skin's animator the avatar's movement,
    /// crouch, aim and life.
    /// </summary>
    public class CharacterAnimationController : MonoBehaviour
    {
        private static readonly int MoveHash = Animator.StringToHash("Move");
        private static readonly int CrouchHash = Animator.StringToHash("Crouch");
        private static readonly int AimHash = Animator.StringToHash("Aim");
        private static readonly int DeadHash = Animator.StringToHash("Dead");

        public void UpdateCharacter()
        {
            var avatar = GetComponent<AvatarDescription>();
            var skin = GetComponent<SkinAnimationLoader>();
            if (avatar == null || skin == null || skin.Animator == null)
            {
                return;
            }
            var state = avatar.characterState;
            skin.Animator.SetInteger(MoveHash, (int)state.move);
            skin.Animator.SetBool(CrouchHash, state.body == Common.CharacterState.Body.Crouch);
            skin.Animator.SetBool(AimHash, state.aim == Common.CharacterState.Aim.Aim);
            skin.Animator.SetBool(DeadHash, !avatar.isAlive);
        }
    }

    /// <summary>
    /// Plays the local player's knife and grenade in the first-person hands: when the knife strike
    /// or the grenade swing starts, its clip and model are put on the skeleton and played.
    /// </summary>
    public class FirstPersonHandsItemAnimationController : MonoBehaviour
    {
        private static readonly int ActionHash = Animator.StringToHash("Action");

        private HandsItemSkeletonLoader skeletonLoader;
        private bool knifeActive;
        private bool grenadeActive;

        public void SetSkeletonLoader(HandsItemSkeletonLoader loader)
        {
            skeletonLoader = loader;
        }

        private void Update()
        {
            var avatar = GameMatch.instance == null ? null : GameMatch.instance.GetAvatarManager().LocalAvatarDescription;
            if (avatar == null || skeletonLoader == null || !skeletonLoader.AnimationsLoaded)
            {
                return;
            }

            bool knife = avatar.knifeState == Common.Game.KnifeState.State.Active;
            bool grenade = avatar.grenadeState == Common.Game.GrenadeState.State.Swing;
            if (knife && !knifeActive)
            {
                Play(ItemAnimationClipType.Knife);
            }
            else if (grenade && !grenadeActive)
            {
                Play(ItemAnimationClipType.Grenade);
            }
            knifeActive = knife;
            grenadeActive = grenade;
        }

        private void Play(ItemAnimationClipType type)
        {
            skeletonLoader.SetAnimationClip(type);
            skeletonLoader.Animator.Play(ActionHash, 0);
        }
    }
}
