/*
 * Sets a pooled source up for non-positional playback: spatialBlend 0 makes it fully 2D, and it is
 * moved under the SingletonManager object, keeping its local transform.
 */
namespace GameClient.Audio
{
    using UnityEngine;

    public class AudioEvent2D : AudioEvent
    {
        public AudioEvent2D(AudioHandle handle)
            : base(handle)
        {
        }

        public override void ProcessSoundSource(AudioSourcePoolItem source)
        {
            source.source.spatialBlend = 0f;
            source.source.gameObject.transform.SetParent(SingletonManager.Instance.transform, false);
        }
    }
}
