/*
 * Plays one randomly chosen clip on loop through a pooled 3D source until stopped. While a loop is
 * running, Play starts nothing new and returns the same source. Reset or FinishLoop turns looping
 * off and lets the current pass end before the source goes back to the pool. The reported duration
 * is always 0.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace GameClient.Audio
{
    public class LoopAudioHandle : AudioHandle
    {
        private AudioSourcePoolItem loopedSound;

        public LoopAudioHandle(AudioClipHandle clip, AudioMixerGroup mixerGroup = null)
        {
            Clip = clip;
            MixerGroup = mixerGroup;
        }

        public override void Reset()
        {
            FinishLoop();
        }

        #region Properties
        public AudioClipHandle Clip { get; set; }
        public AudioMixerGroup MixerGroup { get; set; }
        public override bool IsPlaying { get; protected set; }
        #endregion

        public override AudioSourcePoolItem Play(bool randomPitch = true)
        {
            if (!IsPlaying)
            {
                var curAudioClip = Clip.GetRandom();
                if (curAudioClip != null)
                {
                    // Unlike the one-shot handles, no clip-length lifetime is passed here;
                    // FinishLoop schedules the source's return instead.
                    loopedSound = AudioSourcePool.GetAudio3DSource(0);
                    // The attached event adjusts the source before clip, loop and pitch are set;
                    // with no event attached this call throws.
                    AudioEvent.ProcessSoundSource(loopedSound);
                    loopedSound.source.gameObject.name = curAudioClip.name;
                    loopedSound.source.clip = curAudioClip;
                    loopedSound.source.loop = true;

                    if (randomPitch)
                    {
                        loopedSound.source.pitch = 1 - PitchDeviation / 2 + Random.value * PitchDeviation;
                    }
                    else
                    {
                        loopedSound.source.pitch = 1;
                    }

                    loopedSound.source.outputAudioMixerGroup = MixerGroup;
                    loopedSound.source.Play();

                    IsPlaying = true;
                }
                else
                {
                    // No clip is available, so nothing plays and IsPlaying stays false.
                    return null;
                }
            }

            return loopedSound;
        }

        public void FinishLoop()
        {
            // Cleared first so that a later Play starts a new loop even when no source was held.
            IsPlaying = false;

            if (loopedSound == null)
            {
                return;
            }

            loopedSound.source.loop = false;
            // With loop off, the current pass finishes and the source returns after the remaining
            // clip time plus ExtraLifetime. For example, a 3 s clip at 1.2 s gives 1.8 + 1 = 2.8
            // s.
            loopedSound.Invoke("ReturnToPool",
                (loopedSound.source.clip.length - loopedSound.source.time) + ExtraLifetime);
            // Dropping the reference keeps later calls from touching a source already scheduled
            // for return.
            loopedSound = null;
        }

        public override float GetTotalDuration()
        {
            return 0;
        }
    }
}
