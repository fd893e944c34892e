/*
 * Loads and caches sound clips by name and resource type. AudioClipStore keeps one AudioClipHandle
 * per full path, behind a static Instance that the constructor sets and every static method needs.
 * Depending on the static LoadFromLocalResources flag, a handle loads its variations either
 * synchronously from Unity Resources or through ResourceLoader callbacks. Arrivals go into clips
 * and misses into failedCount, and a load counts as settled when the two sum to
 * totalVariationsCount. LoadAsync polls that sum each frame, and GetRandom picks among the clips
 * that did load.
 */
namespace GameClient.Audio
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Common.Debug;
    using GameClient.Loaders;
    using GameClient.Resources;
    using UnityEngine;
    using UnityEngine.Events;
    using Debug = UnityEngine.Debug;

    public class AudioClipHandle
    {
        public string name;
        public ResourceType type;
        public int totalVariationsCount;
        /// <summary>
        /// Length of the longest loaded variation in seconds; Load does not reset it, so it only
        /// grows.
        /// </summary>
        public float Duration;
        /// <summary>
        /// Set as soon as any one variation arrives, and by LoadAsync once loading settles, even if
        /// every variation failed.
        /// </summary>
        public bool IsLoaded;

        public List<AudioClip> clips = new List<AudioClip>();

        private bool loadStarted;
        private int failedCount;

        public AudioClipHandle(string name, ResourceType type, int totalVariationsCountCount)
        {
            this.name = name;
            this.type = type;
            this.totalVariationsCount = totalVariationsCountCount;
        }

        /// <summary>
        /// Index -1 gives the bare name, and 0 or more appends "_index". AudioClipStore builds its
        /// keys with -1.
        /// </summary>
        public static string GetFullName(string name, ResourceType type, int index)
        {
            var resourceName = index >= 0 ? name + "_" + index : name;
            return ResourceUtility.GetPathForResource(resourceName, type, ResourceFormat.Sound);
        }

        public AudioClip GetRandom()
        {
            if (this.clips.Count == 0)
            {
                ClientMonitor.logger.Trace(LogTag.GameResources, "AudiClipHandle contains no clips: " + this.name);
                return null;
            }

            // A single-variation handle returns its only clip.
            if (this.totalVariationsCount == 1)
            {
                return this.clips[0];
            }

            // A uniform pick over the clips that did load, so failed variations are never chosen;
            // the int overload of Random.Range excludes the upper bound.
            var index = UnityEngine.Random.Range(0, this.clips.Count);
            return this.clips[index];
        }

        public void Load()
        {
            if (string.IsNullOrEmpty(this.name))
            {
                return;
            }

            if (this.clips.Count == this.totalVariationsCount)
            {
                return;
            }

            // Loads that are still outstanding are left to finish before any retry.
            if (this.loadStarted && this.clips.Count + this.failedCount < this.totalVariationsCount)
            {
                return;
            }

            // A settled attempt restarts from scratch. With 3 variations, 2 loaded and 1 failed,
            // the check 2 + 1 < 3 is false, so clips and failedCount are cleared and all three
            // load again.
            this.loadStarted = true;
            this.failedCount = 0;
            this.clips.Clear();

            if (this.totalVariationsCount == 1)
            {
                this.LoadClip(this.name, -1);
            }
            else
            {
                for (int i = 0; i < this.totalVariationsCount; i++)
                {
                    this.LoadClip(this.name, i);
                }
            }
        }

        public IEnumerator LoadAsync(Action onDone)
        {
            // With a null callback the coroutine ends at once and starts no load.
            if (onDone == null)
            {
                yield break;
            }

            // On the local path Load finishes synchronously, so the first check below already
            // passes without waiting a frame.
            this.Load();

            // Polls once per frame until every variation has either arrived or failed to load.
            while (true)
            {
                if (this.clips.Count + this.failedCount >= this.totalVariationsCount)
                {
                    ClientMonitor.logger.Trace(LogTag.GameResources, string.Format("Clip loaded async '{0}': {1} of {2}", this.name, this.clips.Count, this.totalVariationsCount));
                    this.IsLoaded = true;
                    onDone();
                    yield break;
                }

                ClientMonitor.logger.Trace(LogTag.GameResources, string.Format("... keep on loading Clip '{0}': {1} of {2} clips", this.name, this.clips.Count, this.totalVariationsCount));
                yield return new WaitForEndOfFrame();
            }
        }

        private void LoadClip(string clipName, int index)
        {
            if (AudioClipStore.LoadFromLocalResources)
            {
                // Local path: "content/<type>/<format>/<name>", plus "_index" for variations,
                // resolved by Resources.Load.
                string fileName = "content/" + ResourceUtility.ResourceTypeToString(type) + "/" + ResourceUtility.ResourceFormatToString(ResourceFormat.Sound) + "/" + clipName;
                if (index >= 0)
                {
                    fileName = fileName + "_" + index;
                }

                AudioClip clip = UnityEngine.Resources.Load<AudioClip>(fileName);

                if (clip != null)
                {
                    ClientMonitor.logger.Trace(LogTag.GameResources, string.Format("Adding sound from local Resources '{0}'...", fileName));
                    clip.LoadAudioData();

                    this.Duration = Mathf.Max(this.Duration, clip.length);

                    this.clips.Add(clip);
                    this.IsLoaded = true;
                }
                else
                {
                    string str = "Could not load audio Clip from local Resources! File: " + fileName;
                    ClientMonitor.logger.Error(LogTag.GameResources, str);
                    this.failedCount++;
                }
            }
            else
            {
                // Remote path: the callback later either adds the clip or counts a failure; until
                // it runs, the load stays outstanding and Load will not restart it.
                var name = GetFullName(clipName, type, index);
                ClientMonitor.logger.Trace(LogTag.GameResources, string.Format("Adding sound from url '{0}'...", name));

                ResourceLoader.LoadAsync(
                    name,
                    (asset) =>
                    {
                        AudioClip clip = asset as AudioClip;

                        if (clip != null)
                        {
                            ClientMonitor.logger.Trace(LogTag.GameResources, string.Format("...added sound from url '{0}'.", clipName));

                            this.Duration = Mathf.Max(this.Duration, clip.length);
                            this.IsLoaded = true;
                            this.clips.Add(clip);
                        }
                        else
                        {
                            string str = "Could not load audio Clip! File: " + clipName + ". Use Asset Exporter for building valid AssetBundle!";
                            ClientMonitor.logger.Error(LogTag.GameResources, str);
                            this.failedCount++;
                        }
                    }
                );
            }
        }
    }

    public class AudioClipStore
    {
        public static bool LoadFromLocalResources = true;

        private readonly Dictionary<string, AudioClipHandle> clipHandles = new Dictionary<string, AudioClipHandle>();
        public static AudioClipStore Instance;

        public AudioClipStore()
        {
            Instance = this;
        }

        /// <summary>
        /// Handles are keyed by name and type only, so a later Add for the same pair returns the
        /// first handle unchanged, whatever variationsCount it passes. With defferLoad set, nothing
        /// loads until Load, LoadAsync or Reload runs.
        /// </summary>
        public static AudioClipHandle Add(string name, ResourceType type, int variationsCount = 1, bool defferLoad = false)
        {
            AudioClipHandle handle;
            string fullName = AudioClipHandle.GetFullName(name, type, -1);

            if (Instance.clipHandles.TryGetValue(fullName, out handle))
            {
                return handle;
            }

            var newHandle = new AudioClipHandle(name, type, variationsCount);
            Instance.clipHandles.Add(fullName, newHandle);

            if (!defferLoad)
            {
                newHandle.Load();
            }

            return newHandle;
        }

        /// <summary>
        /// Expects the path from AudioClipHandle.GetFullName with index -1; an unknown key is
        /// logged and then thrown as an Exception.
        /// </summary>
        public static AudioClipHandle Get(string fullName)
        {
            if (Instance.clipHandles.ContainsKey(fullName))
            {
                return Instance.clipHandles[fullName];
            }

            string str = "AudioClipStore: Can't find Clip:" + fullName;
            ClientMonitor.logger.Error(LogTag.GameResources, str);
            throw new Exception("AudioClipStore: Can't find Clip:" + fullName);
        }

        /// <summary>
        /// Load's guards skip handles that are complete or still have loads outstanding, so only
        /// settled incomplete handles and never-started deferred ones load here.
        /// </summary>
        public static void Reload()
        {
            foreach (var data in Instance.clipHandles)
            {
                data.Value.Load();
            }
        }
    }
}
