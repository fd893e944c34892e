/*
 * Fetches one resource by url and turns it into raw bytes, a texture, an array of asset-bundle
 * assets or a loaded scene, then hands the result to every subscription that is still active.
 * Construction runs Load, which tries the client's shipped Resources first, then ResourceManager's
 * cache, then a streamed HTTP download whose fragments fill a buffer sized by the first progress
 * report. Finished bytes go through CreateResource: bytes and textures finish at once, while
 * bundles and scenes become coroutines queued on ResourceManager and share its
 * currentLoadingAssetBundle slot. The state field drives both the weighted progress figures and
 * the per-phase timers that UpdateLoadingTime accumulates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using BestHTTP;
using Common;
using Common.Debug;
using UnityEngine;
using UnityEngine.SceneManagement;
using AssetBundle = UnityEngine.AssetBundle;
using Object = UnityEngine.Object;

namespace GameClient.Resources {
    public class ResourceLoader {
        /// <summary>
        /// Phase weights per byte of the resource: a download counts 0.7 and a cache read 0.3.
        /// AbsoluteProgress adds the initialization and instantiation shares on top of the download
        /// share, so initialization reaches 0.7 + 0.2 = 0.9 and instantiation reaches 0.9 + 0.1 =
        /// 1.0.
        /// </summary>
        private const float downloadingWeight         = 0.7f;
        private const float loadingfromCacheWeight    = 0.3f;
        private const float initializingWeight        = 0.2f;
        private const float instantiationWeight       = 0.1f;
        /// <summary>
        /// A bit set of loader options; the composite members are only ORs of the single bits.
        /// AddFlag can add bits but not remove them, while Clear resets the set to None.
        /// </summary>
        [Flags]
        public enum Flags {
            None                                      = 0,
            /// <summary>
            /// Makes DropLoading do nothing for this loader.
            /// </summary>
            DontDropOnSceneChange                     = 1 << 0,
            /// <summary>
            /// Keeps a download running in Streaming after every subscription has gone.
            /// </summary>
            LoadWithoutSubscriptions                  = 1 << 1,
            /// <summary>
            /// FinishLoading then calls ResourceManager.RemoveLoader instead of SaveResource.
            /// </summary>
            DontSave                                  = 1 << 2,
            DontDropOnSceneChangeAndDontSave          = DontDropOnSceneChange                    | DontSave,
            /// <summary>
            /// Skips both reading from and saving to ResourceManager's cache.
            /// </summary>
            DontCache                                 = 1 << 3,
            DontSaveAndDontCache                      = DontSave                                 | DontCache,
            DontDropOnSceneChangeDontCacheAndDontSave = DontDropOnSceneChange                    | DontCache | DontSave,
        }

        private Flags flags;

        /// <summary>
        /// Bytes received so far. It is also the offset where Streaming copies the next fragment
        /// and the start of the range header.
        /// </summary>
        public int bytesLoaded;
        /// <summary>
        /// Set from the download length that OnProgress reports; the later states scale their
        /// progress by it.
        /// </summary>
        public int totalSize;

        /// <summary>
        /// Total progress units for the whole load, fixed on the first OnProgress call: 0.7 per
        /// byte, plus 0.3 per byte for AssetBundle and Scene. It is 0 until then, which makes
        /// Progress return 0.
        /// </summary>
        private float absoluteWeight;
        /// <summary>
        /// Failed responses so far. It is compared with maxDownloadingTryCount and shown as attempt
        /// + 1 in DownloadingMessage.
        /// </summary>
        private int currentDownloadingAttempt;

        /// <summary>
        /// The bundle, asset or scene operation of the current coroutine step; AbsoluteProgress
        /// reads its progress in the Initialization and Instantiation states.
        /// </summary>
        private AsyncOperation asyncOp;
        /// <summary>
        /// Raw resource data. Load and Streaming fill it, and the bundle and scene coroutines set
        /// it to null once the bundle has been created from it.
        /// </summary>
        public byte[] bytes;

        public FileStream resourceFile;
        public string fileHash;

        /// <summary>
        /// Current phase, read by AbsoluteProgress and UpdateLoadingTime. This class moves it
        /// through Downloading, QueuedForInitizlization, Initialization and Instantiation, ending
        /// at Finished or Failed.
        /// </summary>
        public State state;

        public enum State {
            Idle = 0,
            Downloading,
            LoadingFromCache,
            QueuedForInitizlization,
            Initialization,
            Instantiation,
            Finished,
            Failed
        }

        public readonly string url;

        /// <summary>
        /// Passed on to the HTTP request and to ResourceManager's initialization queues.
        /// </summary>
        public int priority;

        private Type resourceType;
        public enum Type : byte {
            Bytes   = 0,
            AssetBundle,
            Texture,
            Scene
        }

        /// <summary>
        /// Every requester of this url. Entries stay after Unsubscribe until Streaming prunes those
        /// that are no longer Loading, or Clear empties the list.
        /// </summary>
        private List<Subscription> subscriptions = new List<Subscription>();

        /// <summary>
        /// Seconds spent in each state. UpdateLoadingTime adds to them, and they are only written
        /// to the log when FinishLoading runs.
        /// </summary>
        private float waitingInDownloadingQueueTime;
        private float downloadingTime;
        private float loadingfromCacheTime;
        private float waitingInInitizlizationQueueTime;
        private float assetBundleLoadingTime;
        private float loadingFromAssetBundleTime;

        public string DownloadingMessage {
            get {
                // currentDownloadingAttempt counts failures, so after one failed response the
                // retry is reported as attempt=2.
                if (currentDownloadingAttempt > 0) {
                    return "Downloading " + url + " type=" + resourceType + " attempt=" + (currentDownloadingAttempt + 1);
                } else {
                    return "Downloading " + url + " type=" + resourceType;
                }
            }
        }

        public string LoadingAssetbundleMessage {
            get { return "Loading assetbundle " + url; }
        }

        public string LoadingAssetFromAssetbundleMessage {
            get { return "Loading asset from assetbundle " + url; }
        }

        public string LoadingFromCacheMessage {
            get { return "Loading from cache " + url + " type=" + resourceType; }
        }

        public string LoadingTextureMessage {
            get { return "Loading texture " + url; }
        }

        /// <summary>
        /// True unless Download has run; AbsoluteProgress uses it to choose between the cache
        /// weight and the download weights.
        /// </summary>
        private bool wasCached = true;

        /// <summary>
        /// The first subscription is added before Load because a hit in the shipped Resources
        /// finishes synchronously and calls the callbacks while still inside this constructor.
        /// </summary>
        public ResourceLoader(string url, Type resourceType, Flags flags, int priority, object callback, out Subscription subscription) {
            this.priority = priority;
            this.flags = flags;
            this.url = url;
            this.resourceType = resourceType;

            subscription = new Subscription(this, callback);
            subscriptions.Add(subscription);

            Load();
        }

        /// <summary>
        /// The instance Launcher creates with the other services holds no url; loads go through LoadAsync and
        /// ResourceManager.
        /// </summary>
        public ResourceLoader() {
        }

        /// <summary>
        /// Loads an asset shipped with the client by its resource path and hands it to the callback (null when there
        /// is none).
        /// </summary>
        public static void LoadAsync(string path, Action<Object> callback = null) {
            var asset = UnityEngine.Resources.Load(path);
            if (callback != null) {
                callback(asset);
            }
        }

        /// <summary>
        /// A shipped texture finishes directly. For the other types, a shipped TextAsset supplies
        /// the bytes and goes through CreateResource. Anything not shipped is read from
        /// ResourceManager's cache when the cache is ready and DontCache is not set; otherwise it
        /// is downloaded.
        /// </summary>
        private void Load() {
            switch (resourceType) {
                case Type.Bytes:
                case Type.AssetBundle:
                case Type.Scene:
                    var textAsset = UnityEngine.Resources.Load<TextAsset>(GetResourcePath(url));
                    ClientMonitor.logger.Trace(Tags.Resources, "Try load from resources: " + GetResourcePath(url));
                    if (textAsset) {
                        ClientMonitor.logger.Trace(Tags.Resources, "Loaded from resources: " + url);
                        bytes = textAsset.bytes;
                        CreateResource();
                        return;
                    }
                    break;
                case Type.Texture:
                    var texture2D = UnityEngine.Resources.Load<Texture2D>(GetResourcePath(url));
                    if (texture2D) {
                        ClientMonitor.logger.Trace(Tags.Resources, "Loaded from resources: " + url);
                        FinishLoading(texture2D);
                        return;
                    }
                    break;
            }

            if (ResourceManager.instance.CacheIsReady && !flags.HasFlag(Flags.DontCache)) {
                ResourceManager.instance.LoadFromCache(this);
            }
            else { 
                Download();
            }
        }

        /// <summary>
        /// Setting wasCached to false switches AbsoluteProgress to the download weights for the
        /// rest of this load.
        /// </summary>
        public void Download() {
            wasCached = false;
            ClientMonitor.logger.Trace(Tags.Resources, "create http request " + url);
            SendRequest();
        }

        /// <summary>
        /// Returns progress in the same units as absoluteWeight. For a downloaded 1000-byte bundle:
        /// with 400 bytes in it gives 280; queued gives 700; initialization at asyncOp.progress 0.5
        /// gives (0.7 + 0.1) * 1000 = 800; instantiation at 0.5 gives 950; finished returns
        /// absoluteWeight, 1000. When wasCached is true, the initialization and instantiation cases
        /// return a flat 0.3 * totalSize, because the conditional is evaluated before the
        /// multiplication.
        /// </summary>
        public float AbsoluteProgress() {
            switch (state) {
                case State.Downloading:
                    return bytesLoaded * downloadingWeight;
                case State.LoadingFromCache:
                    return bytesLoaded * loadingfromCacheWeight;
                case State.QueuedForInitizlization:
                    return (wasCached ? loadingfromCacheWeight : downloadingWeight) * totalSize;
                case State.Initialization:
                    return ((wasCached ? loadingfromCacheWeight: downloadingWeight + asyncOp.progress * initializingWeight) ) * totalSize;
                case State.Instantiation:
                    return ((wasCached ? loadingfromCacheWeight: 0.9f + asyncOp.progress * instantiationWeight)) * totalSize;
                case State.Finished:
                    return absoluteWeight;

            }
            return 0;
        }

        public float AbsoluteWeight() {
            return absoluteWeight;
        }

        /// <summary>
        /// Gives the fraction of absoluteWeight reached. For 1000 raw bytes, absoluteWeight is 700,
        /// so 400 bytes downloaded gives 280 / 700 = 0.4, and Finished gives 700 / 700 = 1.
        /// </summary>
        public float Progress() {
            if (absoluteWeight > 0) {
                return AbsoluteProgress() / absoluteWeight;
            }
            return 0;
        }

        /// <summary>
        /// Lets another requester share this loader. The returned subscription receives the same
        /// result when CallCallbacks runs, provided it is still Loading at that time.
        /// </summary>
        public Subscription AddSubscription(object callback) {
            var subscription = new Subscription(this, callback);
            subscriptions.Add(subscription);
            return subscription;
        }

        public void AddFlag(Flags flags) {
            this.flags |= flags;
        }

        /// <summary>
        /// Unsubscribes every requester but leaves the list in place. A running download then finds
        /// no Loading subscriptions on its next Streaming call and aborts, unless
        /// LoadWithoutSubscriptions is set.
        /// </summary>
        public void DropLoading() {
            if ((flags & Flags.DontDropOnSceneChange) != 0) return;
            foreach (var subscription in subscriptions) {
                subscription.Unsubscribe();
            }
        }

        /// <summary>
        /// Maps a remote url onto a Resources path: the configured resourceUrl prefix becomes
        /// content_android/ and every .xml or .png is removed. For example, resourceUrl +
        /// "ui/icon.png" becomes "content_android/ui/icon".
        /// </summary>
        private static string GetResourcePath(string url) {
            var tmp = url.Replace(GameConfig.ConfigStorage.resourceUrl, "content_android/");
            return Regex.Replace(tmp, @"\.xml|\.png", "");
        }

        /// <summary>
        /// Also resets flags to None, so a later Streaming call no longer honours
        /// LoadWithoutSubscriptions and aborts the request.
        /// </summary>
        public void Clear() {
            foreach (var subscription in subscriptions) {
                subscription.Unsubscribe();
            }
            subscriptions.Clear();
            flags = Flags.None;
        }

        /// <summary>
        /// Streams the response in 256 KB fragments to Streaming and reports sizes to OnProgress.
        /// The range header starts at bytesLoaded, which is 0 for a fresh loader.
        /// </summary>
        private void SendRequest() {
            var request = new HTTPRequest(new Uri(url), Streaming) {
                OnStartLoading = () => {
                    ClientMonitor.logger.Trace(Tags.ResourceLoader, DownloadingMessage);
                },
                OnProgress = OnProgress,
                UseStreaming = true,
                StreamFragmentSize = 1024 * 256,
                Priority = priority,
            };
            request.SetRangeHeader(bytesLoaded);
            request.Send();
        }

        /// <summary>
        /// Called by BestHTTP as fragments arrive and when the request ends. The order matters:
        /// subscriptions are pruned first so the no-listener check sees only live ones, aborted
        /// requests stop before any status check, and failed statuses are retried before any
        /// fragments are read.
        /// </summary>
        private void Streaming(HTTPRequest request, HTTPResponse response) {
            subscriptions.RemoveAll(s => !s.Loading);

            if (request.State == HTTPRequestStates.Aborted) {
                return;
            }

            if (subscriptions.Count == 0 && !flags.HasFlag(Flags.LoadWithoutSubscriptions)) {
                if (request.State == HTTPRequestStates.Processing) {
                    request.Abort();
                }
                request.Dispose();
                return;
            }

            // Any status other than 200, 304 or 206, or no response at all, counts as a failed
            // attempt, and the same request is sent again. With maxDownloadingTryCount 3, the
            // loader retries twice and gives up on the third failure; Clear then drops every
            // subscription without calling any callback.
            if (response == null || (response.StatusCode != 200 && response.StatusCode != 304 && response.StatusCode != 206)) {
                currentDownloadingAttempt++;
                if (currentDownloadingAttempt < GameConfig.ConfigStorage.maxDownloadingTryCount) {
                    ClientMonitor.logger.Trace(Tags.ResourceLoaderVerbose, string.Format("Downloading failed. url: {0}, status: {1}", url, response != null ? response.StatusCode : 0));
                    request.Send();
                    return;
                }
                ClientMonitor.logger.Error(Tags.Resources, string.Format("Downloading faield. url: {0}, status: {1}", url, response != null ? response.StatusCode : 0));
                if (request.State == HTTPRequestStates.Processing) {
                    request.Abort();
                }
                request.Dispose();
                Clear();
                return;
            }

            // Each fragment is appended at bytesLoaded into the buffer that OnProgress allocated
            // with the reported length, so this relies on OnProgress having run before the first
            // fragment arrives.
            var fragments = response.GetStreamedFragments();
            if (fragments != null) {
                foreach (var fragment in fragments) {
                    Array.Copy(fragment, 0, bytes, bytesLoaded, fragment.Length);
                    bytesLoaded += fragment.Length;
                }
            }

            // Once the stream is complete, the data is saved to the cache when the cache is ready
            // and DontCache is not set, and then turned into the resource.
            if (response.IsStreamingFinished) {
                ClientMonitor.logger.Trace(Tags.ResourceLoaderVerbose, DownloadingMessage);

                if (request.State == HTTPRequestStates.Processing) {
                    request.Abort();
                }
                request.Dispose();
                if (ResourceManager.instance.CacheIsReady && !flags.HasFlag(Flags.DontCache)) {
                    ResourceManager.instance.SaveToCache(this);
                }
                CreateResource();
            }
        }

        #region progress
        /// <summary>
        /// The first call, while bytes is still null, switches to Downloading, allocates the whole
        /// buffer and fixes absoluteWeight; later calls only refresh totalSize. A 2000-byte scene
        /// gets 2000 * 0.7 + 2000 * 0.3 = 2000, and a 2000-byte texture gets 1400.
        /// </summary>
        private void OnProgress(HTTPRequest originalRequest, int downloaded, int downloadLength) {
            totalSize = downloadLength;
            try {              
                if (bytes == null) {
                    ClientMonitor.logger.Trace(Tags.Resources, "first chunk downloaded " + url);
                    state = State.Downloading;
                    bytes = new byte[downloadLength];
                    absoluteWeight = downloadLength * downloadingWeight;
                    if (resourceType == Type.AssetBundle || resourceType == Type.Scene) {
                        absoluteWeight += loadingfromCacheWeight * downloadLength;
                    }
                }
            } catch {
                var msg = string.Format("Not enough memory for \"{0}\" (size: {1})", url, downloadLength);
                ClientMonitor.logger.Error(Tags.Resources, msg);
                Debug.LogError(msg);
                Clear();
            }
        }
        #endregion

        #region resource creation
        /// <summary>
        /// Bundles and scenes are queued as coroutines on ResourceManager by priority and wait
        /// there in QueuedForInitizlization; textures and raw bytes finish on the spot.
        /// </summary>
        public void CreateResource() {
            switch (resourceType) {
                case Type.AssetBundle:
                    state = State.QueuedForInitizlization;
                    ResourceManager.EnqueueInitializing(LoadAssetBundle(), priority);
                    break;
                case Type.Texture:
                    LoadTexture();
                    break;
                case Type.Bytes:
                    FinishLoading(bytes);
                    break;
                case Type.Scene:
                    state = State.QueuedForInitizlization;
                    ResourceManager.EnqueueSceneInitializing(LoadScene(), priority);
                    break;
            }
        }

        /// <summary>
        /// LoadImage resizes the 0x0 texture to the decoded image, which is then named after the
        /// url. When decoding fails, only a fatal log is written; state and subscriptions are left
        /// as they are.
        /// </summary>
        private void LoadTexture() {
            var texture2D = new Texture2D(0, 0);
            if (texture2D.LoadImage(bytes)) {
                texture2D.name = url;
                FinishLoading(texture2D);
            } else {
                ClientMonitor.logger.Fatal(Tags.Resources, "Could not load texture! Unknown texture format!");
            }
        }

        /// <summary>
        /// Asks ResourceManager to drop all loaders first, then loads the bundle from bytes into
        /// the shared currentLoadingAssetBundle and loads the scene by name. The name is the part
        /// of the url between the last '/' and the last '.', so ".../maps/arena.bundle" gives
        /// "arena"; the url therefore needs a '.' after its last '/'.
        /// </summary>
        IEnumerator LoadScene() {
            ResourceManager.DropAllLoaders();

            state = State.Initialization;

            ClientMonitor.logger.Trace(Tags.ResourceLoader, LoadingAssetbundleMessage);

            var asyncOp = AssetBundle.LoadFromMemoryAsync(bytes);
            this.asyncOp = asyncOp;
            yield return asyncOp;

            ResourceManager.instance.currentLoadingAssetBundle = asyncOp.assetBundle;
            ClientMonitor.logger.Trace(Tags.ResourceLoaderVerbose, LoadingAssetbundleMessage);
            bytes = null;

            var sceneNameBegin = url.LastIndexOf('/') + 1;
            var sceneNameEnd = url.LastIndexOf('.');
            var sceneName = url.Substring(sceneNameBegin, sceneNameEnd - sceneNameBegin);

            state = State.Instantiation;
            ClientMonitor.logger.Trace(Tags.ResourceLoader, LoadingAssetFromAssetbundleMessage);

            var sceneAsyncOp = SceneManager.LoadSceneAsync(sceneName);
            this.asyncOp = sceneAsyncOp;

            // A null operation means no scene with that name was found. The bundle is unloaded
            // together with its objects, state becomes Failed and no callback runs.
            if (sceneAsyncOp == null) {
                var message = "Could not load scene: Scene with name: " + sceneName + " could not be found in AssetBundle!";
                ClientMonitor.logger.Fatal(Tags.MultiplayerFPS, message);
                Debug.LogError(message);
                state = State.Failed;
                ClientMonitor.logger.Trace(Tags.ResourceLoaderVerbose, LoadingAssetFromAssetbundleMessage);
                ResourceManager.instance.currentLoadingAssetBundle.Unload(true);
                ResourceManager.instance.currentLoadingAssetBundle = null;
                yield break;
            } else {
                yield return sceneAsyncOp;
            }

            ClientMonitor.logger.Trace(Tags.ResourceLoaderVerbose, LoadingAssetFromAssetbundleMessage);
            // Unload(false) releases the bundle but keeps the scene already loaded from it; the
            // shared slot is then cleared for the next bundle.
            ResourceManager.instance.currentLoadingAssetBundle.Unload(false);
            ResourceManager.instance.currentLoadingAssetBundle = null;

            state = State.Finished;
            ClientMonitor.logger.Trace(Tags.Resources, "calling scene loading callbacks");
            // Callbacks receive the scene name rather than an object, and this path skips
            // FinishLoading, so nothing is stored through SaveResource.
            CallCallbacks(sceneName);
            ResourceManager.RemoveSceneLoader();
        }

        /// <summary>
        /// Builds the bundle from bytes, reads its ContentName text asset as one asset name per
        /// line, and loads each named asset in order. The callbacks then get an Object[] in that
        /// same order. Any failure unloads the bundle with its objects, sets Failed and calls no
        /// callback.
        /// </summary>
        IEnumerator LoadAssetBundle() {
            state = State.Initialization;
            ClientMonitor.logger.Trace(Tags.ResourceLoader, LoadingAssetbundleMessage);

            var asyncOp = AssetBundle.LoadFromMemoryAsync(bytes);
            this.asyncOp = asyncOp;
            yield return asyncOp;

            ClientMonitor.logger.Trace(Tags.ResourceLoaderVerbose, LoadingAssetbundleMessage);
            bytes = null;

            ResourceManager.instance.currentLoadingAssetBundle = asyncOp.assetBundle;

            if (ResourceManager.instance.currentLoadingAssetBundle == null) {
                var msg = string.Format("Could not load AssetBundle \"{0}\"! Use \"Asset Exporter\" for building valid AssetBundle!", url);
                ClientMonitor.logger.Fatal(Tags.Resources, msg);
                Debug.LogError(msg);
                bytes = null;
                state = State.Failed;
            } else {
                var textAssetLoadAsyncOp = ResourceManager.instance.currentLoadingAssetBundle.LoadAssetAsync<TextAsset>("ContentName");
                yield return textAssetLoadAsyncOp;
                var textAsset = textAssetLoadAsyncOp.asset as TextAsset;

                if (textAsset == null) {
                    ClientMonitor.logger.Fatal(Tags.Resources, "Could not load asset \"ContentName\" from AssetBundle! Use \"Asset Exporter\" for building valid AssetBundle!");
                    Debug.LogError("Could not load asset \"ContentName\" from AssetBundle! Use \"Asset Exporter\" for building valid AssetBundle!");
                    ResourceManager.instance.currentLoadingAssetBundle.Unload(true);
                    ResourceManager.instance.currentLoadingAssetBundle = null;
                    bytes = null;
                    state = State.Failed;
                } else {
                    var sr = new StringReader(textAsset.text);
                    var loadingResources = new List<string>();
                    string line;
                    // ReadLine returns each line without its line break, so an empty line between
                    // names becomes an empty name and fails the load below.
                    while ((line = sr.ReadLine()) != null) {
                        loadingResources.Add(line);
                    }

                    var loadedResources = new List<Object>();
                    state = State.Instantiation;
                    foreach (var r in loadingResources) {
                        var fileName = r;
                        if (!string.IsNullOrEmpty(fileName)) {
                            ClientMonitor.logger.Trace(Tags.ResourceLoader, LoadingAssetFromAssetbundleMessage);
                            var prefabLoadAsyncOp = ResourceManager.instance.currentLoadingAssetBundle.LoadAssetAsync(fileName);
                            this.asyncOp = prefabLoadAsyncOp;
                            yield return prefabLoadAsyncOp;
                            ClientMonitor.logger.Trace(Tags.ResourceLoaderVerbose, LoadingAssetFromAssetbundleMessage);

                            if (prefabLoadAsyncOp.asset == null) {
                                var message = "Could not load asset \"" + fileName + "\" from AssetBundle! Use \"Asset Exporter\" for building valid AssetBundle!";
                                ClientMonitor.logger.Fatal(Tags.Resources, message);
                                Debug.LogError(message);
                                ResourceManager.instance.currentLoadingAssetBundle.Unload(true);
                                ResourceManager.instance.currentLoadingAssetBundle = null;
                                bytes = null;
                                state = State.Failed;
                                yield break;
                            }
                            loadedResources.Add(prefabLoadAsyncOp.asset);
                        } else {
                            ClientMonitor.logger.Fatal(Tags.Resources, "Could not load asset name from AssetBundle! Use \"Asset Exporter\" for building valid AssetBundle!");
                            Debug.LogError("Could not load asset name from AssetBundle! Use \"Asset Exporter\" for building valid AssetBundle!");
                            ResourceManager.instance.currentLoadingAssetBundle.Unload(true);
                            ResourceManager.instance.currentLoadingAssetBundle = null;
                            bytes = null;
                            state = State.Failed;
                            yield break;
                        }
                    }

                    // Unload(false) keeps the loaded assets alive after the bundle is released.
                    ResourceManager.instance.currentLoadingAssetBundle.Unload(false);
                    ResourceManager.instance.currentLoadingAssetBundle = null;

                    var resources = loadedResources.ToArray();
                    state = State.Finished;
                    FinishLoading(resources);
                }
            }
        }
        #endregion

        /// <summary>
        /// Only subscriptions still Loading are called. Each CallCallback clears its own Loading
        /// flag, so a later call skips those already served.
        /// </summary>
        private void CallCallbacks<T>(T resource) {
            foreach (var subscription in subscriptions) {
                if (subscription.Loading) {
                    subscription.CallCallback(url, resource);
                }
            }
        }

        /// <summary>
        /// DontSave removes this loader from ResourceManager instead of storing the resource. In
        /// both cases the timing summary is logged, and the callbacks run last.
        /// </summary>
        private void FinishLoading<T>(T resource) {
            state = State.Finished;
            if (flags.HasFlag(Flags.DontSave)) {
                ResourceManager.RemoveLoader(url);
            } else {
                ResourceManager.SaveResource(url, resource);
            }
            ClientMonitor.logger.Trace(Tags.Resources, string.Format("Finished loading {0}, idleTime: {1}, downloadingTime: {2}, loadingFromCacheTime: {3}, queued for initialization time: {4}, asset bundle loading time: {5}, loading from asset bundle time: {6}", url, waitingInDownloadingQueueTime, downloadingTime, loadingfromCacheTime, waitingInInitizlizationQueueTime, assetBundleLoadingTime, loadingFromAssetBundleTime));
            CallCallbacks(resource);
        }

        /// <summary>
        /// Adds deltaTime to the timer of the current state. Finished and Failed add nothing, so
        /// the timers stop once loading ends.
        /// </summary>
        public void UpdateLoadingTime(float deltaTime) {
            switch (state) {
                case State.Idle:
                    waitingInDownloadingQueueTime += deltaTime;
                    break;
                case State.Downloading:
                    downloadingTime += deltaTime;
                    break;
                case State.LoadingFromCache:
                    loadingfromCacheTime += deltaTime;
                    break;
                case State.QueuedForInitizlization:
                    waitingInInitizlizationQueueTime += deltaTime;
                    break;
                case State.Initialization:
                    assetBundleLoadingTime += deltaTime;
                    break;
                case State.Instantiation:
                    loadingFromAssetBundleTime += deltaTime;
                    break;
            }
        }
    }
}
