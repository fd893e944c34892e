/*
 * Acts as the single Unity-side entry point for loading asset bundles, textures, raw bytes and
 * scenes by URL, and keeps a disk cache whose file names are content hashes. At startup it
 * downloads a hash list, deletes cached files that the list no longer names, and then marks the
 * cache ready. Each request either goes straight to an already stored resource, joins a loader
 * already running for that URL, or creates a new ResourceLoader. Cache reads and writes run
 * asynchronously and are finished by polling in Update. Initialization coroutines queued by
 * priority run one at a time inside a single long-running coroutine.
 */
using System;
using System.IO;
using Common.Debug;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System.Linq;
using GameClient.Managers.Game;
using UnityEngine.SceneManagement;

namespace GameClient.Resources
{
	public class ResourceManager : MonoBehaviour
	{
		private const string cacheFolder = "/cache/";
		/// <summary>
		/// Maps a full resource URL (resourceUrl plus the key from md5.json) to the hash that names
		/// its file in the cache folder; it is filled once by InitializeCache.
		/// </summary>
		Dictionary<string, string> resourceHashes = new Dictionary<string, string> ();
		/// <summary>
		/// Pending async cache reads and writes; each result's AsyncState is its ResourceLoader,
		/// which owns the open resourceFile until UpdateCaching or OnDestroy closes it.
		/// </summary>
		List<IAsyncResult> readResults = new List<IAsyncResult> ();
		List<IAsyncResult> writeResults = new List<IAsyncResult> ();

		public bool CacheIsReady {get;private set;}

		void InitializeCache()
		{
			ClientMonitor.logger.Trace (LogTag.Info, "Cache directory: " + Application.persistentDataPath);
			// Runs through the normal loader path, so instance must already be set; Awake assigns
			// it just before calling this.
			LoadBytes (GameConfig.ConfigStorage.resourceUrl + "md5.json", ResourceLoader.Flags.DontSaveAndDontCache, 
				delegate(string s, byte[] data) {
					// Every group of four single quotes forms one pair: text between quotes 1 and
					// 2 is the key, text between quotes 3 and 4 is the value. Each byte overwrites
					// indexes[index], so each slot ends holding its quote's position; for 'x':'y'
					// the quotes sit at 0,2,4,6, giving key length 2-0-1=1.
					int[] indexes = new int[4];

					int index = 0;
					for (int i = 0; i < data.Length; i++) {
						var currentByte = data [i];
						indexes [index] = i;
						if (currentByte == (byte)'\'') {
							index++;
							if (index == 4) {
								index = 0;
								var key = Encoding.UTF8.GetString(data, indexes[0] + 1, indexes[1] - indexes[0] - 1);
								var value = Encoding.UTF8.GetString(data, indexes[2] + 1, indexes[3] - indexes[2] - 1);
								// Add throws if md5.json repeats a key.
								resourceHashes.Add(GameConfig.ConfigStorage.resourceUrl + key, value);
							}
						}
					}

					ClientMonitor.logger.Trace (LogTag.Info, "resource list loaded");

					string cacheFullPath = Application.persistentDataPath + cacheFolder;
					if (System.IO.Directory.Exists (cacheFullPath)) {
						string[] resources = Directory.GetFiles(cacheFullPath);
						foreach(var resourcePath in resources)
						{
							int fromPos = resourcePath.LastIndexOf('/') + 1;
							string fileName = resourcePath.Substring(fromPos);
							// Any cached file whose name is not a hash in the new list is deleted,
							// so stale versions do not build up on disk.
							if(resourceHashes.ContainsValue(fileName) == false)
							{
								File.Delete(resourcePath);
								ClientMonitor.logger.Trace(LogTag.Info, "depricated file deleted: " + resourcePath);
							}
						}
					}
					// Only set after the list is parsed and the cleanup is done; before that,
					// LoadFromCache finds no hashes and every request downloads.
					CacheIsReady = true;
				}, 0);
		}

		public void LoadFromCache(ResourceLoader loader)
		{
			// A failed TryGetValue still writes null into loader.fileHash because it is an out
			// argument.
			if (resourceHashes.TryGetValue (loader.url, out loader.fileHash)) {
				string cachedFilePath = Application.persistentDataPath + cacheFolder + loader.fileHash;
				if (File.Exists (cachedFilePath)) {
					loader.resourceFile = System.IO.File.Open (cachedFilePath, System.IO.FileMode.Open, 
						System.IO.FileAccess.Read, System.IO.FileShare.Read);
					loader.bytes = new byte[loader.resourceFile.Length];
					ClientMonitor.logger.Trace (LogTag.Info | LogTag.TimerStart, loader.LoadingFromCacheMessage);
					// The whole file is read into a buffer sized to the file length; the read is
					// finished later by UpdateCaching, which then calls CreateResource.
					var readResult = loader.resourceFile.BeginRead (loader.bytes, 0, loader.bytes.Length, null, loader);
					readResults.Add (readResult);

					return;
				}
			}
			// Reached when the URL is not in the hash list or its hashed file is not on disk.
			loader.Download ();
		}

		public void SaveToCache(ResourceLoader loader)
		{
			if (resourceHashes.TryGetValue (loader.url, out loader.fileHash)) {
				string cacheFolderFullPath = Application.persistentDataPath + cacheFolder;

				if (Directory.Exists (cacheFolderFullPath) == false) {
					Directory.CreateDirectory (cacheFolderFullPath);
				}
				ClientMonitor.logger.Trace (LogTag.Info, "cache resource " + loader.url);
				string cacheFilePath = cacheFolderFullPath + loader.fileHash;
				// Only URLs named in the hash list are cached, and an existing file with the same
				// hash is never rewritten.
				if (File.Exists (cacheFilePath) == false) {
					loader.resourceFile = File.Open (cacheFilePath, System.IO.FileMode.Create, 
						System.IO.FileAccess.Write, System.IO.FileShare.None);
					var writeResult = loader.resourceFile.BeginWrite (loader.bytes, 0, loader.bytes.Length, null, loader);
					writeResults.Add (writeResult);
				}
			}
		}

		/// <summary>
		/// Polled each frame from Update; RemoveAll drops completed results and keeps pending ones
		/// for the next frame.
		/// </summary>
		void UpdateCaching()
		{
			readResults.RemoveAll (r => {
				var loader = r.AsyncState as ResourceLoader;
				if(r.IsCompleted)
				{
					ClientMonitor.logger.Trace (LogTag.Info | LogTag.TimerStop, loader.LoadingFromCacheMessage);
					// The file is ended, closed and detached from the loader before CreateResource
					// runs, so the loader never holds an open handle while it builds the resource.
					loader.resourceFile.EndRead(r);
					loader.resourceFile.Close();
					loader.resourceFile = null;
					loader.CreateResource();
					return true;
				}
				return false;
			}
			);
			writeResults.RemoveAll (r => {
				if(r.IsCompleted)
				{
					var loader = r.AsyncState as ResourceLoader;
					loader.resourceFile.EndWrite(r);
					loader.resourceFile.Close();
					loader.resourceFile = null;
					ClientMonitor.logger.Trace (LogTag.Info, "finished caching " + loader.url);
					return true;
				}
				return false;
			}
			);

		}

		void OnDestroy()
		{
			// Unlike UpdateCaching, EndRead and EndWrite here wait for pending operations instead
			// of skipping them.
			foreach(var r in readResults)
			{
				var loader = r.AsyncState as ResourceLoader;
				ClientMonitor.logger.Trace (LogTag.Info | LogTag.TimerStop, loader.LoadingFromCacheMessage);
				loader.resourceFile.EndRead(r);
				loader.resourceFile.Close();
			}
			foreach(var r in writeResults)
			{
				var loader = r.AsyncState as ResourceLoader;
				loader.resourceFile.EndWrite(r);
				loader.resourceFile.Close();
				string cacheFilePath = Application.persistentDataPath + cacheFolder + loader.fileHash;
				// Every write still listed has its cache file deleted, even if it finished since
				// the last Update poll.
				File.Delete(cacheFilePath);
			}
		}
		/// <summary>
		/// Kept sorted by ascending priority; InitializeResources takes entries from the end, so
		/// the highest priority runs first.
		/// </summary>
		List<KeyValuePair<int, IEnumerator>> initializers = new List<KeyValuePair<int, IEnumerator>>();
		/// <summary>
		/// Loaders still in progress, keyed by URL; scene loaders are keyed by their full scene
		/// URL.
		/// </summary>
		Dictionary<string, ResourceLoader> loaders = new Dictionary<string, ResourceLoader>();
		/// <summary>
		/// Finished resources keyed by URL, served directly by CheckResourse.
		/// </summary>
		Dictionary<string, object> resources = new Dictionary<string, object>();

		/// <summary>
		/// Set by the first Awake; static members dereference it, so they throw if called before
		/// any instance has awoken.
		/// </summary>
		public static ResourceManager instance {get; private set;}

		public static ResourceLoader SceneLoader
		{
			get
			{
				return instance.sceneLoader;
			}
		}

		bool allowSceneLoading = true;

		public static bool AllowSceneLoading
		{
			get
			{
				return instance.allowSceneLoading;
			}
			set
			{
				instance.allowSceneLoading = value;
			}
		}
		
		public static Dictionary<string, Sprite> hudSprites;


		public static void SaveResource(string url, object resource)
		{
			// Add throws if the URL has already been stored.
			instance.resources.Add (url, resource);
			instance.loaders.Remove (url);
		}

		public static void RemoveLoader(string url)
		{
			instance.loaders.Remove(url);
		}

		public static void RemoveSceneLoader()
		{
			instance.loaders.Remove(instance.sceneLoader.url);
			instance.sceneLoader = null;
		}
		float deathTime = 0;
		/// <summary>
		/// Outside a match, this always allows. In a match, it refuses once the local avatar ID and
		/// description are both set. Until then it allows only after 0.7 seconds of unscaled time
		/// have built up, and the timer restarts whenever one of the first two branches runs.
		/// </summary>
		bool AllowInitResource()
		{
			if (GameMatch.instance == null) {
				deathTime = 0;
				return true;
			}
			bool initializingResources = GameMatch.instance.localAvatarID == 0 || GameMatch.instance.GetManager<AvatarManager>().LocalAvatarDescription == null;

			if (!initializingResources) {
				deathTime = 0;
				return false;
			}

			deathTime += Time.unscaledDeltaTime;
			return deathTime >= 0.7f;
		}
		void Awake()
		{
			// The sprite table is static and loaded once, even if more ResourceManager components
			// awake.
			if(hudSprites == null)
			{
				hudSprites = new Dictionary<string, Sprite>();
				var sprites = UnityEngine.Resources.LoadAll<Sprite>("Sprites/UI/HUD/HUD");
				foreach(var sprite in sprites)
				{
					hudSprites.Add(sprite.name, sprite);
				}
			}
			// Later instances stop here and leave the first one as the shared instance.
			if (ResourceManager.instance != null) {
				return;
			}
			instance = this;

			BestHTTP.HTTPManager.MaxConnectionPerServer = 4;

			InitializeCache ();
			
			StartCoroutine (InitializeResources ());
		}

		void Update()
		{
			UpdateCaching ();
			foreach (var l in loaders) {
				l.Value.UpdateLoadingTime(Time.deltaTime);
			}
		}

		void OnApplicationQuit()
		{
			StopAllCoroutines ();
			if (currentLoadingAssetBundle != null) {
				currentLoadingAssetBundle.Unload (true);
			}
		}

		/// <summary>
		/// Inserts before the first entry with a greater key, so ties go after existing equals and
		/// run before them. For example, keys [0,2,5] plus a new 2 gives [0,2,new 2,5], which runs
		/// 5, new 2, old 2, 0.
		/// </summary>
		public static void EnqueueInitializing(IEnumerator initializer, int priority)
		{
			for (int i = 0; i < instance.initializers.Count; i++) {
				if (instance.initializers[i].Key > priority) {
					instance.initializers.Insert (i, new KeyValuePair<int, IEnumerator> (priority, initializer));
					return;
				}
			}
			instance.initializers.Add (new KeyValuePair<int,IEnumerator> (priority, initializer));
		}

		IEnumerator sceneInitizlizer;
		public static void EnqueueSceneInitializing(IEnumerator initializer, int priority)
		{
			// Only one scene initializer is tracked; a new call replaces the reference, but the
			// earlier one stays in the queue.
			instance.sceneInitizlizer = initializer;
			EnqueueInitializing (initializer, priority);
		}

		void ResetInitializer()
		{
			ClientMonitor.logger.Log (LogTag.Info, "Reset resource initizlizer");
			// Stops the queue coroutine and any initializer running inside it; the running
			// initializer was already removed from the list, so it is dropped, while the queued
			// ones are kept.
			StopAllCoroutines ();
			if (currentLoadingAssetBundle) {
				currentLoadingAssetBundle.Unload (true);
				currentLoadingAssetBundle = null;
			}
			StartCoroutine (InitializeResources ());
		}

		//Initialize this manager to allow Instantiate Resource => Apply Instantiated YieldInstructions
		//Another way to use Instantiate Resource => Apply Instantiated YieldInstructions is StartCoroutine, 
		//but this method will broke initializing order of instantiating objects
		IEnumerator InitializeResources()
		{
			while(true)
			{
				if(initializers.Count > 0)
				{
					int lastElementIndex = initializers.Count - 1;
					var initializer = initializers[lastElementIndex].Value;
					// Only the top entry is checked, so while it waits every lower-priority entry
					// waits too.
					if( (initializer == sceneInitizlizer && AllowSceneLoading) || 
					   (initializer != sceneInitizlizer && AllowInitResource()) )
					{
						initializers.RemoveAt(lastElementIndex);
						// Yielding an IEnumerator makes Unity run it to completion before this
						// loop continues, which keeps initializers strictly one at a time in queue
						// order.
						yield return initializer;
					}
					else
					{
						yield return new WaitForEndOfFrame();
					}
				}else
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}

		public static void DropAllLoaders()
		{
			foreach (var l in instance.loaders) {
				l.Value.DropLoading();
			}
		}

		public static Subscription LoadAssets(string url, ResourceLoader.Flags flags,
		                                      Action<string, UnityEngine.Object[]> callback = null, int priority = 0)
		{
			return instance.Load (url, ResourceLoader.Type.AssetBundle, flags, callback, priority);
		}

		public static Subscription LoadTexture(string url, ResourceLoader.Flags flags,
		                                       Action<string, Texture2D> callback = null, int priority = 0)
		{
			return instance.Load (url, ResourceLoader.Type.Texture, flags, callback, priority);
		}

		public static Subscription LoadBytes(string url, ResourceLoader.Flags flags,
		                                     Action<string, byte[]> callback = null, int priority = 0)
		{
			return instance.Load (url, ResourceLoader.Type.Bytes, flags, callback, priority);
		}

		public static void LoadScene(string sceneName, Action<string, string> callback = null, int priority = 0)
		{
			instance.Load (sceneName, ResourceLoader.Type.Scene, 
			               ResourceLoader.Flags.DontDropOnSceneChange | ResourceLoader.Flags.LoadWithoutSubscriptions,
			               callback, priority);
		}

		ResourceLoader sceneLoader;
		public AssetBundle currentLoadingAssetBundle;

		Subscription Load(string url, ResourceLoader.Type resourceType, ResourceLoader.Flags flags, object callback, int priority)
		{
			if (resourceType == ResourceLoader.Type.Scene) {
				// A name like "arena" becomes resourceUrl + "scenes/arena/arena.scene".
				string sceneUrl = GameConfig.ConfigStorage.resourceUrl + "scenes/" + url + "/" + url + ".scene";
				if(sceneLoader != null)
				{
					if(sceneUrl != sceneLoader.url)
					{
						// If the previous scene is mid-initialization or instantiation, its work
						// may be running inside the queue coroutine, so the whole queue is
						// restarted; otherwise its queued initializer is just removed.
						if(sceneLoader.state == ResourceLoader.State.Initialization || sceneLoader.state == ResourceLoader.State.Instantiation)
						{
							ResetInitializer();
						}
						else if(sceneInitizlizer != null)
						{
							initializers.RemoveAll(i => i.Value == sceneInitizlizer);
							sceneInitizlizer = null;
						}
						sceneLoader.Clear();
						RemoveSceneLoader();
					}
					else
					{
						// For a repeat request for the same scene, the flags are merged, the
						// higher priority is kept, and the callback is added to the existing
						// loader.
						sceneLoader.AddFlag(flags);
						sceneLoader.priority = Mathf.Max(sceneLoader.priority, priority);
						return sceneLoader.AddSubscription(callback);
					}
				}
				Subscription subscription;
				sceneLoader = new ResourceLoader(sceneUrl, ResourceLoader.Type.Scene,
				                                 flags, priority, callback, out subscription);
				// A loader that finishes inside its constructor is never registered, and the
				// caller gets a null subscription.
				if(sceneLoader.state == ResourceLoader.State.Finished)
					return null;
				loaders.Add(sceneUrl, sceneLoader);
				return subscription;
			} else {
				// If the resource is already stored, the callback gets it at once and the call
				// returns null.
				if(CheckResourse(callback, url, resourceType))
					return null;
				if(loaders.TryGetValue(url, out var loader))
				{
					loader.priority = Mathf.Max(loader.priority, priority);
					loader.AddFlag(flags);
					return loader.AddSubscription(callback);
				}
				else
				{
					Subscription subscription;
					loader = new ResourceLoader(url, resourceType, flags, priority, callback, out subscription);
					if(loader.state == ResourceLoader.State.Finished)
						return null;
					loaders.Add(url, loader);
					return subscription;
				}
			}
		}

		/// <summary>
		/// The callback must be an Action matching resourceType. Stored resources of other types
		/// still return true without calling it.
		/// </summary>
		bool CheckResourse(object callback, string url, ResourceLoader.Type resourceType)
		{
			if (resources.TryGetValue (url, out var resource)) {
				if (callback != null) {
					switch (resourceType) {
					case ResourceLoader.Type.AssetBundle:
						(callback as Action<string, UnityEngine.Object[]>) (url, resource as UnityEngine.Object[]);
						break;
					case ResourceLoader.Type.Texture:
						(callback as Action<string, Texture2D>) (url, resource as Texture2D);
						break;
					case ResourceLoader.Type.Bytes:
						(callback as Action<string, byte[]>) (url, resource as byte[]);
						break;
					}
				}
				return true;
			}
			return false;
		}

	}
}
