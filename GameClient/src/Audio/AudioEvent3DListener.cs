/*
 * Attaches a pooled source to AudioManager's listener object at zero local offset and plays it as
 * 2D with the low-pass filter off, so the sound follows the listener.
 */
namespace GameClient.Audio
{
    using UnityEngine;

    public class AudioEvent3DListener : AudioEvent
    {
        public static AudioEvent3DListener Create(AudioHandle handle)
        {
            return new AudioEvent3DListener(handle);
        }

        public AudioEvent3DListener(AudioHandle handle)
            : base(handle)
        {
        }

        public override void ProcessSoundSource(AudioSourcePoolItem source)
        {
            var parent = AudioManager.Instance.listenerObj;

            source.gameObject.transform.SetParent(parent.transform, false);
            source.gameObject.transform.localPosition = Vector3.zero;

            source.source.spatialBlend = 0;
            source.lowPass.enabled = false;
        }
    }
}
