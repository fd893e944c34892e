/*
 * Plays several SingleAudioHandles as one sound, each on its own pooled 3D source with its own
 * start delay. AddClip and AppendClip build the list and keep totalDuration as the chain's end
 * time. Play starts every item at once with PlayDelayed, taking each source with a lifetime of
 * totalDuration plus ExtraLifetime. Reset and Fade end early by returning still-held sources to
 * the pool themselves, using SourcesReleased to tell whether that lifetime has already run out.
 */
namespace GameClient.Audio
{
    using System.Collections.Generic;
    using UnityEngine;

    public class ChainAudioHandle : AudioHandle
    {
        public float totalDuration;

        private bool isPlaying;
        public float startPlayTime = -1f;

        private List<ChainItem> chainItems = new List<ChainItem>();

        public override bool IsPlaying
        {
            // With Autoreset, the state comes from time: true strictly between startPlayTime and
            // startPlayTime + totalDuration, so the chain can play again once it ends, and the
            // setter is ignored. Without Autoreset, only Play, Reset and Fade change it.
            get
            {
                if (this.Autoreset)
                {
                    if (this.startPlayTime < 0f)
                    {
                        return false;
                    }

                    this.isPlaying = Time.time > this.startPlayTime && Time.time < this.startPlayTime + this.totalDuration;

                    return this.isPlaying;
                }
                else
                {
                    return this.isPlaying;
                }
            }

            protected set
            {
                if (!this.Autoreset)
                {
                    this.isPlaying = value;
                }
            }
        }

        public override void Fade(float fadeSpeed)
        {
            SingletonManager.Instance.StartCoroutine(this.StopWithFade(fadeSpeed));
        }

        private System.Collections.IEnumerator StopWithFade(float fadeSpeed)
        {
            var originalVolume = new float[this.chainItems.Count];
            for (var i = 0; i < this.chainItems.Count; i++)
            {
                if (this.chainItems[i].playingItem != null)
                {
                    originalVolume[i] = this.chainItems[i].playingItem.source.volume;
                }
            }

            while (true)
            {
                // Once the lifetime has run out, the pool already holds the sources, so the fade
                // stops touching them.
                if (this.SourcesReleased())
                {
                    break;
                }

                var finished = true;
                foreach (var chainItem in this.chainItems)
                {
                    if (chainItem.playingItem != null)
                    {
                        // Each source drops by fadeSpeed per second; with fadeSpeed 2, a source at
                        // volume 1 stays above 0.01 for about half a second.
                        chainItem.playingItem.source.volume = Mathf.MoveTowards(chainItem.playingItem.source.volume, 0, Time.deltaTime * fadeSpeed);

                        if (chainItem.playingItem.source.volume > 0.01f)
                        {
                            finished = false;
                        }
                    }
                }

                if (finished)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }

            var released = this.SourcesReleased();
            this.startPlayTime = -1;

            for (var i = 0; i < this.chainItems.Count; i++)
            {
                var chainItem = this.chainItems[i];
                if (chainItem.playingItem != null)
                {
                    if (!released)
                    {
                        chainItem.playingItem.source.volume = originalVolume[i];
                        // Cancelling the scheduled ReturnToPool keeps a source returned early from
                        // being returned a second time.
                        chainItem.playingItem.CancelInvoke("ReturnToPool");
                        chainItem.playingItem.ReturnToPool();
                        chainItem.playingItem.source.volume = 1f;
                    }

                    chainItem.playingItem = null;
                }
            }

            this.IsPlaying = false;
        }

        public override void Reset()
        {
            // Same cleanup as the end of a fade, minus the fade: held sources go back to the pool
            // now unless their lifetime has run out, and references are dropped either way.
            var released = this.SourcesReleased();
            this.startPlayTime = -1;

            var count = this.chainItems.Count;
            for (var i = 0; i < count; i++)
            {
                if (this.chainItems[i].playingItem != null)
                {
                    if (!released)
                    {
                        this.chainItems[i].playingItem.CancelInvoke("ReturnToPool");
                        this.chainItems[i].playingItem.ReturnToPool();
                    }

                    this.chainItems[i].playingItem = null;
                }
            }

            this.IsPlaying = false;
        }

        // Sources go back to the pool on their own once the chain length plus ExtraLifetime has
        // passed since the start.
        private bool SourcesReleased()
        {
            return Time.time >= this.startPlayTime + this.totalDuration + ExtraLifetime;
        }

        public override AudioSourcePoolItem Play(bool randomPitch = true)
        {
            // A chain that is still playing ignores further calls. The return value is always
            // null, since no single source stands for the whole chain.
            if (!this.IsPlaying)
            {
                this.IsPlaying = true;

                this.startPlayTime = Time.time;

                var count = this.chainItems.Count;
                for (var i = 0; i < count; i++)
                {
                    // Items whose handle has no loaded clip are skipped; the others still play at
                    // their delays.
                    var clip = this.chainItems[i].handle.Clip.GetRandom();
                    if (clip == null)
                    {
                        continue;
                    }

                    // Every source gets the whole chain's lifetime, not just its own item's.
                    var audioItem = AudioSourcePool.GetAudio3DSource(this.totalDuration + ExtraLifetime);
                    this.chainItems[i].playingItem = audioItem;

                    this.AudioEvent.ProcessSoundSource(audioItem);

                    audioItem.source.clip = clip;
                    audioItem.source.gameObject.name = clip.name;
                    audioItem.source.outputAudioMixerGroup = this.chainItems[i].handle.MixerGroup;

                    if (randomPitch)
                    {
                        // Pitch is uniform in [1 - d/2, 1 + d/2] with d = PitchDeviation; for d =
                        // 0.2 that is 0.9 to 1.1.
                        audioItem.source.pitch = 1f - (PitchDeviation / 2f) + (Random.value * PitchDeviation);
                    }
                    else
                    {
                        audioItem.source.pitch = 1.0f;
                    }

                    audioItem.source.PlayDelayed(this.chainItems[i].delay);
                }
            }

            return null;
        }

        /// <summary>
        /// Places a clip at an absolute delay from the chain start, and totalDuration becomes the
        /// later of its old value and this clip's end. In an empty chain, a 2 s clip at 0 gives 2,
        /// and a 1 s clip added at 0.5 keeps 2. A handle without a clip is logged and not added.
        /// </summary>
        public void AddClip(SingleAudioHandle handle, float delay)
        {
            var newItem = new ChainItem();
            newItem.handle = handle;
            newItem.delay = delay;

            if (newItem.handle.Clip != null)
            {
                this.totalDuration = Mathf.Max(this.totalDuration, newItem.handle.Clip.Duration + delay);
                newItem.totalLifetime = newItem.handle.Clip.Duration + delay;
                this.chainItems.Add(newItem);
            }
            else
            {
                string str = "newItem.handle.Clip == null";
                ClientMonitor.logger.Error(Common.Debug.LogTag.GameResources, str);
            }
        }

        /// <summary>
        /// Places a clip after the current end, shifted by delay and clamped to start no earlier
        /// than 0, and sets totalDuration to this clip's end rather than a maximum. From 2, a 1.5 s
        /// clip with delay 0.5 starts at 2.5 and gives 4.
        /// </summary>
        public void AppendClip(SingleAudioHandle handle, float delay)
        {
            var newItem = new ChainItem();
            newItem.handle = handle;
            newItem.delay = Mathf.Max(0, this.totalDuration + delay);
            if (newItem.handle.Clip != null)
            {
                this.totalDuration = newItem.handle.Clip.Duration + newItem.delay;
                newItem.totalLifetime = this.totalDuration;
                this.chainItems.Add(newItem);
            }
            else
            {
                string str = "newItem.handle.Clip == null";
                ClientMonitor.logger.Error(Common.Debug.LogTag.GameResources, str);
            }
        }

        public override float GetTotalDuration()
        {
            return this.totalDuration;
        }

        private class ChainItem
        {
            public SingleAudioHandle handle;
            public float delay;
            public float totalLifetime;
            public AudioSourcePoolItem playingItem;
        }
    }
}
