/*
 * Holds the clips for one sound name, fetched from AudioSourcePool when Load is called. One
 * variation is fetched by the bare name; with 3 variations of "step", the names are "step_0",
 * "step_1" and "step_2".
 */
namespace GameClient.Audio
{
    using UnityEngine;

    public class AudioClipContainer
    {
        public AudioClip[] audioClips;

        private string clipName;
        private GameClient.Resources.ResourceType resourceType;
        private int variationCount;

        public AudioClipContainer(string clipName, GameClient.Resources.ResourceType type, int variationCount = 1)
        {
            this.clipName = clipName;
            this.resourceType = type;
            this.variationCount = variationCount;
        }

        public void Load()
        {
            // Each call allocates a new array, dropping the clips from an earlier Load.
            this.audioClips = new AudioClip[this.variationCount];

            if (this.variationCount == 1)
            {
                this.audioClips[0] = AudioSourcePool.Instance.GetAudioClip(this.clipName, this.resourceType);
                return;
            }

            for (var i = 0; i < this.variationCount; i++)
            {
                this.audioClips[i] = AudioSourcePool.Instance.GetAudioClip(this.clipName + "_" + i, this.resourceType);
            }
        }
    }
}
