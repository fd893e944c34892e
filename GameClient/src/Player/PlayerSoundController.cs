/*
 * Plays landing, damage and death sounds for an avatar through one AudioSourceItem that it adds to
 * its own game object. Awake reads the AvatarDescription and then calls the virtual InitSound,
 * which loads the clip containers and picks a first- or third-person mixer group from
 * isLocalAvatar. Update polls the avatar every frame. A change in hp goes to the virtual
 * HealthChanged with the previous value, and a move from jumping or falling to running plays a
 * landing clip.
 */
using Common;
using Common.Game;
using GameClient.Audio;
using GameClient.Resources;
using UnityEngine;

namespace GameClient.Player
{
    /// <summary>
    /// Base player sound controller for local and non-local players
    /// </summary>
    public class PlayerSoundController : MonoBehaviour
    {

        #region Class variables

        protected AvatarDescription avatarDescription;
        protected CharacterState prevCharState;
        protected AudioClipContainer landingSounds;
        protected AudioClipContainer receiveDamageSounds;
        protected AudioClipContainer deathSounds;
        protected AudioSourceItem audioSourceItem;

        #endregion

        #region MonoBehaviour events

        protected virtual void Awake()
        {
            avatarDescription = GetComponent<AvatarDescription>();
            // Must come after GetComponent, because InitSound reads
            // avatarDescription.isLocalAvatar.
            InitSound();
        }

        protected virtual void Update()
        {
            // -1 means no hp has been seen yet. The first frame only records hp, so the starting
            // value is never reported as a change.
            if (lastHp == -1)
            {
                lastHp = avatarDescription.health.hp;
                return;
            }

            if (avatarDescription.health.hp != lastHp)
            {
                // For example, lastHp 100 and hp 80 call HealthChanged(health, 100) before lastHp
                // becomes 80.
                HealthChanged(avatarDescription.health, lastHp);
                lastHp = avatarDescription.health.hp;
            }

            // Landing is detected across frames, so prevCharState must hold last frame's state.
            // The assignment at the end of Update keeps it current.
            if (prevCharState.ground == CharacterState.Ground.Jumping || prevCharState.ground == CharacterState.Ground.Falling)
            {
                if (avatarDescription.characterState.ground == CharacterState.Ground.Running)
                {
                    audioSourceItem.Play(landingSounds.audioClips, 0);
                }
            }

            prevCharState = avatarDescription.characterState;
        }
        #endregion
        private int lastHp = -1;

        #region Public methods and operators

        protected virtual void InitSound()
        {
            landingSounds = new AudioClipContainer("landing", ResourceType.General, 1);
            landingSounds.Load();
            receiveDamageSounds = new AudioClipContainer("receive_damage", ResourceType.General, 1);
            receiveDamageSounds.Load();
            deathSounds = new AudioClipContainer("player_death", ResourceType.General, 3);
            deathSounds.Load();

            audioSourceItem = gameObject.AddComponent<AudioSourceItem>();

            if (avatarDescription.isLocalAvatar)
                audioSourceItem.Init(MixerGroupManager.GetFirstPersonGroup(MixerGroupManager.Group.PlayerDeath), 3);
            else
                audioSourceItem.Init(MixerGroupManager.GetThirdPersonGroup(MixerGroupManager.Group.PlayerDeath), 3, false);
        }

        #endregion

        #region Events via delegate

        protected virtual void HealthChanged(Health health, int oldHp)
        {
            // Only a drop in hp on the match's local avatar plays the damage clip. Heals and other
            // avatars stay silent.
            if (oldHp > health.hp && avatarDescription.id == GameMatch.instance.localAvatarID)
                audioSourceItem.Play(receiveDamageSounds.audioClips, 0);
        }

        public virtual void PlayDeathSound()
        {
            audioSourceItem.Play(deathSounds.audioClips, 0);
        }

        #endregion
    }

}
