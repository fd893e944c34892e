/*
 * Keeps a reusable queue of GameObjects, each carrying an AudioSource with low-pass and high-pass
 * filters, so sounds can play without creating an object every time. The constructor stores the
 * instance in the static Instance and registers it with SingletonManager. Initialize then loads
 * the prefabs and fills the queue with 64 items. PlayOneShot takes an item, places and configures
 * it, and plays it with random pitch and volume and distance-based filtering; Update counts down
 * its managedTimer and puts it back in the queue. GetAudio3DSource gives out items that come back
 * through ReturnToPool or ReleaseAudioSource, and GetAudioClip caches loaded clips by resource
 * path.
 */
using UnityEngine;
using Common.Debug;
using UnityEngine.Audio;
using System.Collections.Generic;
using GameClient.Resources;
using GameClient.UI;

namespace GameClient.Audio
{
    /* Class: AudioSourcePoolItem
     * An item for AudioSourcePool.
     * 
     * Variable: source
     *      AudioSource of pool item.
     *      
     * Variable: pool
     *      Pool to return item to when playing stops.
     *      
     * Variable: managedTimer
     *      Do not use unless you know what you're doing.
     */
    public class AudioSourcePoolItem : MonoBehaviour
    {
        /// <summary>
        /// Awake fills in these three; pool is set by AudioSourcePool when it hands the item out.
        /// </summary>
        public AudioHighPassFilter highPass;
        public AudioLowPassFilter lowPass;
        public AudioSource source;
        public AudioSourcePool pool;

        /*  
         * Internal stuff
         *  
         */

        public float managedTimer;
		
		/// <summary>
		/// PlaySpreaded picks pitch in this range and volume between minVolume and 1 on every play,
		/// so repeats of one clip sound slightly different.
		/// </summary>
		private const float minPitch = 0.92f;
		private const float maxPitch = 1.05f;

		private const float minVolume = 0.82f;
		private const float maxVolume = 1f;

        void Awake()
        {
            // The prefab must carry an AudioSource and both filter components, or the enabled
            // assignments below fail on a null reference; both filters start disabled.
            source = gameObject.GetComponent<AudioSource>();
            lowPass = gameObject.GetComponent<AudioLowPassFilter>();
            lowPass.enabled = false;
            highPass = gameObject.GetComponent<AudioHighPassFilter>();
            highPass.enabled = false;
        }

        /// <summary>
        /// Delay is in seconds; the filter setup below runs before playback starts, whatever the
        /// delay.
        /// </summary>
        public void PlaySpreaded(float delay = 0)
        {
			source.pitch = Random.Range(minPitch, maxPitch);
			source.volume = Random.Range(minVolume, 1f);

			float distance;
			bool visibility = AudioManager.CheckRayCast(source, out distance);

			// Filtering only grows past 10 units and needs some 3D blend; e.g. distance 30 gives
			// offset 20, low-pass cutoff 7000 - 20*110 = 4800 Hz, and high-pass cutoff 360 Hz if
			// visible or 180 Hz if not.
			if (distance > 10) {
				lowPass.enabled = (source.spatialBlend > 0);
                highPass.enabled = (source.spatialBlend > 0);

				float distanceOffset = Mathf.Max(0, distance - 10);
				lowPass.cutoffFrequency = 7000 - distanceOffset * 110;
				highPass.cutoffFrequency = (visibility ? 18 : 9) * distanceOffset;
			} else {
				// Within 10 units a visible source keeps lowPass.enabled as the last play left it
				// and only sets the cutoff to 6820; a hidden one turns low-pass off.
				if (visibility) {
					lowPass.cutoffFrequency = 6820;
				} else {
					lowPass.enabled = false;
				}

				highPass.enabled = false;
			}

			if (delay == 0)
				source.Play();
			else
				source.PlayDelayed(delay);
        }

        // Return to pool
        public void ReturnToPool()
        {
            // GetAudio3DSource calls this by name through Invoke, so renaming it breaks
            // auto-release. Pitch is reset here, but volume and filter state are not.
            source.Stop();
			source.pitch = 1;
            AudioSourcePool.ReleaseAudioSource(this);
        }
    }

    /* Class: AudioSourcePool
     * Pool for AudioSource components
     */
    public class AudioSourcePool : IInitializator, IUpdater
    {
		/// <summary>
		/// Set by the constructor; if more than one pool is built, the last one wins, and every
		/// static method uses it.
		/// </summary>
		public static AudioSourcePool Instance;

        /// <summary>
        /// Holds idle items; an item playing through PlayOneShot is in managedPoolItems instead
        /// until Update returns it.
        /// </summary>
        private Queue<AudioSourcePoolItem> pool = new Queue<AudioSourcePoolItem>();
        public GameObject prefab3D;
        public GameObject prefab2D;


        /*  
         * Internal stuff
         *  
         */

        private List<AudioSourcePoolItem> managedPoolItems = new List<AudioSourcePoolItem>();
        private Queue<AudioSource> sourcePool = new Queue<AudioSource>();
        /// <summary>
        /// Keyed by the resolved resource path, not by the clip name passed in.
        /// </summary>
        private Dictionary<string, AudioClip> audioClipPool = new Dictionary<string, AudioClip>();
                
        public AudioSourcePool() 
        {
            Instance = this;
            SingletonManager.AddInitializator(this);
            SingletonManager.AddUpdater(this);
        }

        public void Initialize()
        {
            LoadPrefab();

            // Builds 64 items up front; SetParent with false keeps the local transform, so the
            // world position is then zeroed explicitly.
            for (int i = 0; i < 64; ++i)
            {
                GameObject go = GameObject.Instantiate(Instance.prefab3D) as GameObject;
                AudioSourcePoolItem item = go.AddComponent<AudioSourcePoolItem>();

                go.transform.SetParent(SingletonManager.Instance.transform, false);
                go.transform.position = Vector3.zero;
                item.pool = Instance;

                item.source.playOnAwake = false;
                item.source.spatialBlend = 1;
                item.source.loop = false;
                item.source.Stop();

                pool.Enqueue(item);
            }
			MainCanvas.AddProgress(0.01f);
        }

        /// <summary>
        /// A positive autoReleaseAfter schedules ReturnToPool after that many seconds; zero or less
        /// leaves the return to the caller. These items are not in managedPoolItems, so Update
        /// never recycles them.
        /// </summary>
        public static AudioSourcePoolItem GetAudio3DSource(float autoReleaseAfter)
        {
            AudioSourcePoolItem item;

            // When the queue is empty, a new item is created, so the pool grows to match peak
            // demand.
            if (Instance.pool.Count == 0)
            {
                GameObject go = GameObject.Instantiate(Instance.prefab3D) as GameObject;
                item = go.AddComponent<AudioSourcePoolItem>();

                go.transform.SetParent(SingletonManager.Instance.transform, false);
                go.transform.position = Vector3.zero;
            }
            else
            {
                item = Instance.pool.Dequeue();
            }

            item.pool = Instance;
            item.source.playOnAwake = false;
            item.source.spatialBlend = 1;
            item.source.loop = false;
            item.source.Stop();

            if (autoReleaseAfter > 0)
            {
                item.Invoke("ReturnToPool", autoReleaseAfter);
            }

            return item;
        }

        public AudioSourcePoolItem PlayOneShot(Vector3 position, AudioClip clip, AudioMixerGroup mixerGroup, float delay = 0)
        {
            AudioSourcePoolItem item;

            // A new item is not moved to the origin here, because its position is set below
            // anyway.
            if (Instance.pool.Count == 0)
            {
                GameObject go = GameObject.Instantiate(Instance.prefab3D) as GameObject;
                item = go.AddComponent<AudioSourcePoolItem>();

                go.transform.SetParent(SingletonManager.Instance.transform, false);

            }
            else
            {
                item = Instance.pool.Dequeue();
            }

			if (Application.isEditor) {
				item.gameObject.name = clip.name;
			}

            item.transform.position = position;
            item.source.outputAudioMixerGroup = mixerGroup;
            item.source.clip = clip;
            item.source.playOnAwake = false;
            item.source.spatialBlend = 1;
            item.source.loop = false;
            // E.g. a 2.5 s clip with 0.3 s delay stays checked out for 2.8 s of frame time.
            item.managedTimer = clip.length + delay;

            item.PlaySpreaded(delay);

            managedPoolItems.Add(item);
            

            return item;
        }

        public void Update()
        {
            // i only advances when nothing is removed, because RemoveAt shifts the next item into
            // slot i.
            for (int i = 0; i < managedPoolItems.Count; )
            {
                var managedItem = managedPoolItems[i];
                managedItem.managedTimer -= Time.deltaTime;

                if (managedItem.managedTimer <= 0f)
                {
                    // Only stops and re-queues; the item keeps its position, parent, clip and
                    // randomized pitch until it is used again.
                    managedItem.source.Stop();
                    pool.Enqueue(managedItem);
                    managedPoolItems.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

        }

        /// <summary>
        /// Re-parents and zeroes the item before queuing; releasing the same item twice puts it in
        /// the queue twice.
        /// </summary>
        public static void ReleaseAudioSource(AudioSourcePoolItem item)
        {
            item.gameObject.transform.SetParent(SingletonManager.Instance.transform, false);
            item.gameObject.transform.position = Vector3.zero;
            item.source.Stop();
            Instance.pool.Enqueue(item);
        }

        /// <summary>
        /// Loads only prefabs that are still unset, so ones already assigned are kept.
        /// </summary>
        public void LoadPrefab()
        {
            if (prefab3D == null)
                prefab3D = UnityEngine.Resources.Load<GameObject>("Prefabs/Sound/AudioSource3D");

            if (prefab2D == null)
                prefab2D = UnityEngine.Resources.Load<GameObject>("Prefabs/Sound/AudioSource2D");
        }

        public AudioClip GetAudioClip(string clipName, ResourceType type)
        {
            string path = ResourceUtility.GetPathForResource(clipName, type, ResourceFormat.Sound);

            AudioClip clip;
			if (audioClipPool.TryGetValue(path, out clip)) {
				return clip;
			}

            // A failed load caches null too, so later calls for that path return null without
            // trying again.
            clip = UnityEngine.Resources.Load<AudioClip>(path);
            audioClipPool[path] = clip;

            return clip;
        }

        /// <summary>
        /// The item is not given a pool, a parent or a spatialBlend, and it is not queued.
        /// </summary>
        public AudioSourcePoolItem CreateAudioSourceItem()
        {
            GameObject go = GameObject.Instantiate(Instance.prefab3D) as GameObject;

            AudioSourcePoolItem item = go.AddComponent<AudioSourcePoolItem>();

            item.source.playOnAwake = false;
            item.source.loop = false;
            item.source.Stop();

            return item;
        }
    }
}
