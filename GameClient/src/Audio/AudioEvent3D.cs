/*
 * Makes a pooled source fully 3D and enables its low-pass filter only when
 * AudioManager.CheckRayCast returns true; the distance it outputs is ignored.
 */
namespace GameClient.Audio
{
    using UnityEngine;

    public class AudioEvent3D : AudioEvent
    {
        public AudioEvent3D(AudioHandle handle)
            : base(handle)
        {
        }

        public override void ProcessSoundSource(AudioSourcePoolItem source)
        {
            source.source.spatialBlend = 1f;
            float distance;
            source.lowPass.enabled = AudioManager.CheckRayCast(source.source, out distance);
        }
    }
}
