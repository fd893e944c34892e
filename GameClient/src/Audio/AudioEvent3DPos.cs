/*
 * Moves a pooled source to a fixed world position, then applies AudioEvent3D's 3D blend and
 * low-pass check; the source's parent is left as it is.
 */
namespace GameClient.Audio
{
    using UnityEngine;

    public class AudioEvent3DPos : AudioEvent3D
    {
        private Vector3 position;

        public static AudioEvent3DPos Create(AudioHandle handle, Vector3 pos)
        {
            return new AudioEvent3DPos(handle, pos);
        }

        public AudioEvent3DPos(AudioHandle handle, Vector3 pos)
            : base(handle)
        {
            this.position = pos;
        }

        public override void ProcessSoundSource(AudioSourcePoolItem source)
        {
            source.gameObject.transform.position = this.position;

            base.ProcessSoundSource(source);
        }
    }
}
