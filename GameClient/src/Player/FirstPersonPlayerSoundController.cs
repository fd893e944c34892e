/*
 * Adds first-person breathing to the base player sounds. Each health change first runs the base
 * handling. It then starts a breathing clip when health falls to 10% of maximum or below, plays a
 * breath-out clip when health rises back above that, and stops the audio source at full health.
 */
using Common;
using Common.Game;
using GameClient.Audio;
using GameClient.Resources;
using UnityEngine;


namespace GameClient.Player
{
    /// <summary>
    /// Player sound controller for the first-person player
    /// </summary>
    public class FirstPersonPlayerSoundController : PlayerSoundController
    {

        #region Class variables

        protected AudioClipContainer breathSounds;
        protected AudioClipContainer breathOutSounds;

        #endregion

        #region Events and delegates

        protected override void HealthChanged(Health health, int oldHp)
        {
            base.HealthChanged(health, oldHp);
            // With maxHp 100 the threshold is 10. A drop from 15 to 8 starts the breathing clip,
            // and a rise from 8 to 12 plays the breath-out clip. Full health is tested first, so
            // reaching maxHp only stops the source.
            float breatheHp = health.maxHp * 0.1f;

            if (health.hp == health.maxHp)
                audioSourceItem.Stop();
            else
                if (oldHp > breatheHp && health.hp <= breatheHp)
                    audioSourceItem.Play(breathSounds.audioClips, 0, true);
                else
                    if (oldHp <= breatheHp && health.hp > breatheHp)
                        audioSourceItem.Play(breathOutSounds.audioClips, 0, false);
        }
		
        private void OnDestroy() {
            audioSourceItem.Stop();
        }

        #endregion

        #region Public methods and operators

        protected override void InitSound()
        {
            base.InitSound();
            // Loaded after base.InitSound, so the shared audioSourceItem already exists when these
            // clips are added.
            breathSounds = new AudioClipContainer("player_breathe", ResourceType.General, 1);
            breathSounds.Load();
            breathOutSounds = new AudioClipContainer("player_breathe_out", ResourceType.General, 1);
            breathOutSounds.Load();

        }

        public override void PlayDeathSound()
        {
            audioSourceItem.Play(deathSounds.audioClips, 0);
        }

        #endregion

    }

}
