/*
 * Plays short clips through a fixed set of pooled sources in round robin, so repeated plays can
 * overlap instead of cutting each other off. Init creates the sources as children of this object,
 * and one overload also fetches the clips. Play stores the loop flag and hands off to
 * PlayAudioClip. While looping, Update replays once the last clip's length has elapsed.
 */
namespace GameClient.Audio
{
    using System;
    using UnityEngine;
    using UnityEngine.Audio;

    public class AudioSourceItem : MonoBehaviour
    {
        public AudioMixerGroup mixerGroup;

        private AudioSourcePoolItem[] audioSourcePoolItems;
        private AudioClip[] audioClips;

        private int index;
        private bool isLooped;
        private float timer;

        private bool paused = true;

        /// <summary>
        /// Leaves audioClips unset, so the Play overload that takes clips must run before the
        /// parameterless Play can be used.
        /// </summary>
        public void Init(AudioMixerGroup mixerGroup, int poolCount, bool twoDimensional = false)
        {
            this.mixerGroup = mixerGroup;

            this.audioSourcePoolItems = new AudioSourcePoolItem[poolCount];

            for (var i = 0; i < poolCount; i++)
            {
                var sourcePoolItem = AudioSourcePool.Instance.CreateAudioSourceItem();

                sourcePoolItem.transform.SetParent(this.transform, false);
                sourcePoolItem.transform.localPosition = Vector3.zero;

                sourcePoolItem.source.outputAudioMixerGroup = mixerGroup;
                sourcePoolItem.source.spatialBlend = twoDimensional ? 0f : 1f;

                this.audioSourcePoolItems[i] = sourcePoolItem;
            }
        }

        public void Init(
            AudioMixerGroup mixerGroup,
            string clipName,
            GameClient.Resources.ResourceType type,
            int poolCount,
            int variationCount = 1,
            bool twoDimensional = false)
        {
            this.mixerGroup = mixerGroup;

            this.audioSourcePoolItems = new AudioSourcePoolItem[poolCount];
            this.audioClips = new AudioClip[variationCount];

            for (var i = 0; i < poolCount; i++)
            {
                var sourcePoolItem = AudioSourcePool.Instance.CreateAudioSourceItem();

                sourcePoolItem.transform.SetParent(this.transform, false);
                sourcePoolItem.transform.name = clipName;
                sourcePoolItem.transform.localPosition = Vector3.zero;

                sourcePoolItem.source.outputAudioMixerGroup = mixerGroup;
                sourcePoolItem.source.spatialBlend = twoDimensional ? 0f : 1f;

                this.audioSourcePoolItems[i] = sourcePoolItem;
            }

            // Clip names match AudioClipContainer: a single variation uses the bare name, and
            // several use clipName_0 upward.
            switch (variationCount)
            {
                case 1:

                    this.audioClips[0] = AudioSourcePool.Instance.GetAudioClip(clipName, type);

                    break;

                default:

                    for (var i = 0; i < variationCount; i++)
                    {
                        this.audioClips[i] = AudioSourcePool.Instance.GetAudioClip(clipName + "_" + i, type);
                    }

                    break;
            }
        }

        public void Play(float delay = 0f, bool loop = false)
        {
            this.isLooped = loop;

            this.PlayAudioClip(delay);
        }

        public void Play(AudioClip[] audioClips, float delay = 0f, bool loop = false)
        {
            this.audioClips = audioClips;
            this.isLooped = loop;

            this.PlayAudioClip(delay);
        }

        /// <summary>
        /// Only ends looping; sounds already started keep playing to their end.
        /// </summary>
        public void Stop()
        {
            this.isLooped = false;
        }

        public void Update()
        {
            if (!this.isLooped)
            {
                return;
            }

            // The timer counts down from the last clip's length with the start delay not added, so
            // a looped replay starts one clip length after the previous call.
            this.timer -= Time.deltaTime;

            if (this.timer <= 0)
            {
                this.Play(0, true);
            }
        }

        private void PlayAudioClip(float delay)
        {
            // With several clips, one is picked at random each play, and its length sets the loop
            // timer.
            var clipToPlay = 0;

            if (this.audioClips.Length > 1)
            {
                clipToPlay = UnityEngine.Random.Range(0, this.audioClips.Length);
                this.timer = this.audioClips[clipToPlay].length;
            }
            else
            {
                this.timer = this.audioClips[0].length;
            }

            this.audioSourcePoolItems[this.index].source.clip = this.audioClips[clipToPlay];

            this.audioSourcePoolItems[this.index].PlaySpreaded(delay);

            // Round robin: with poolCount 3, plays go to sources 0, 1, 2, 0, and so on, so a
            // source is reused only after the other two.
            this.index++;

            if (this.index >= this.audioSourcePoolItems.Length)
            {
                this.index = 0;
            }
        }
    }
}
