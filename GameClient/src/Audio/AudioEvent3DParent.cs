/*
 * Attaches a pooled source to the given GameObject at its local origin, so the sound follows that
 * object. It then applies AudioEvent3D's 3D blend and low-pass check; parenting comes first, so
 * that check runs with the source already in place.
 */
namespace GameClient.Audio
{
    using UnityEngine;

    public class AudioEvent3DParent : AudioEvent3D
    {
        private GameObject parent;

        public static AudioEvent3DParent Create(AudioHandle handle, GameObject parentObj)
        {
            return new AudioEvent3DParent(handle, parentObj);
        }

        public AudioEvent3DParent(AudioHandle handle, GameObject parentObj)
            : base(handle)
        {
            this.parent = parentObj;
        }

        public override void ProcessSoundSource(AudioSourcePoolItem source)
        {
            source.gameObject.transform.SetParent(this.parent.transform, false);
            source.gameObject.transform.localPosition = Vector3.zero;

            base.ProcessSoundSource(source);
        }
    }
}
