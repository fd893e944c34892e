/*
 * One-shot handle that can overlap itself: every Play picks a random clip and starts it on a new
 * pooled 3D source, even while an earlier one is still sounding. Only the latest source is kept
 * and returned. Reset only clears IsPlaying and stops nothing.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace GameClient.Audio
{
    public class MultipleAudioHandle : AudioHandle
    {
        private AudioSourcePoolItem currentSrc;

        public MultipleAudioHandle(AudioClipHandle clip, AudioMixerGroup mixerGroup = null)
        {
            Clip = clip;
            MixerGroup = mixerGroup;
        }

        public override void Reset()
        {
            IsPlaying = false;
        }

        #region Properties
        public AudioClipHandle Clip { get; set; }
        public AudioMixerGroup MixerGroup { get; set; }
        public override bool IsPlaying { get; protected set; }
        #endregion

        public override AudioSourcePoolItem Play(bool randomPitch = true)
        {
            var curAudioClip = Clip.GetRandom();
            if (curAudioClip != null)
            {
                // The source is requested with the clip length plus ExtraLifetime, for example 2 +
                // 1 = 3 s for a 2 s clip.
                currentSrc = AudioSourcePool.GetAudio3DSource(curAudioClip.length + ExtraLifetime);
                AudioEvent.ProcessSoundSource(currentSrc);
                currentSrc.source.gameObject.name = curAudioClip.name;
                currentSrc.source.clip = curAudioClip;
                currentSrc.source.outputAudioMixerGroup = MixerGroup;

                if (randomPitch)
                {
                    currentSrc.source.pitch = 1 - PitchDeviation / 2 + Random.value * PitchDeviation;
                }
                else
                {
                    currentSrc.source.pitch = 1;
                }

                currentSrc.source.Play();
                // IsPlaying is set here but never checked in Play, so it does not block further
                // plays.
                IsPlaying = true;
            }
            else
            {
                return null;
            }

            return currentSrc;
        }

        public override float GetTotalDuration()
        {
            return Clip.Duration;
        }
    }
}
