/*
 * One-shot handle that plays a random clip on a pooled 3D source. While IsPlaying is set, it
 * returns the existing source instead of starting another. Nothing here clears IsPlaying when the
 * clip ends; only Reset does, so Reset must be called before the handle can play again. Duration
 * comes from the clip handle.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace GameClient.Audio
{
    public class SingleAudioHandle : AudioHandle
    {
        private AudioSourcePoolItem currentSrc;

        public SingleAudioHandle(AudioClipHandle clip, AudioMixerGroup mixerGroup = null)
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
            // A call made while flagged as playing skips straight to returning the earlier source.
            if (!IsPlaying)
            {
                var curAudioClip = Clip.GetRandom();
                if (curAudioClip != null)
                {
                    // The lifetime is the clip length plus ExtraLifetime, for example 1.5 + 1 =
                    // 2.5 s.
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

                    IsPlaying = true;
                }
                else
                {
                    // No clip is available, so it returns null and leaves IsPlaying and the
                    // previous source untouched.
                    return null;
                }
            }

            return currentSrc;
        }

        public override float GetTotalDuration()
        {
            return Clip.Duration;
        }
    }
}
