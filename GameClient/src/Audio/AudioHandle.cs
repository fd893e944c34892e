/*
 * Abstract handle for playing clips through pooled sources. Each subclass calls
 * AudioEvent.ProcessSoundSource in Play, so an event must be attached first.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using Random = System.Random;

namespace GameClient.Audio
{
    public abstract class AudioHandle
    {
        public AudioEvent AudioEvent;
        public static float ExtraLifetime = 1;
        /// <summary>
        /// Total pitch spread centred on 1: with 0.2, random pitches fall between 0.9 and 1.1.
        /// </summary>
        public static float PitchDeviation = 0.2f;

        #region Properites
        public bool Autoreset;
        #endregion

        public abstract bool IsPlaying { get; protected set; }

        public abstract void Reset();

        public abstract AudioSourcePoolItem Play(bool randomPitch = true);

        public abstract float GetTotalDuration();

        /// <summary>
        /// The default fade ignores the speed and stops at once through Reset.
        /// </summary>
        public virtual void Fade(float fadeSpeed)
        {
            Reset();
        }
    }
}
