/*
 * Singleton that owns the one AudioListener and fronts surface and one-shot sounds. The
 * constructor registers with SingletonManager. Initialize then creates the listener object once.
 * PostInitialize builds the SurfaceAudioManager, preloads the explosion clip and loads surface
 * sounds, so the surface methods need PostInitialize to have run. The listener can be attached to
 * a game object, reset back under the SingletonManager, or locked so that attach requests are
 * ignored until it is unlocked.
 */
using GameClient.Loaders;
using GameClient.Resources;
using GameClient.UI;
using UnityEngine;

namespace GameClient.Audio
{
    public class AudioManager : IInitializator, IPostInitializator
    {
        public static AudioManager Instance;
        /// <summary>
        /// One-slot hit buffer shared by every CheckRayCast call; only whether any hit was found is
        /// read.
        /// </summary>
        private static RaycastHit[] tempHits = new RaycastHit[1];

        public GameObject listenerObj;
        public AudioListener listener;

        private SurfaceAudioManager surfaceAudioManager;
        /// <summary>
        /// While true, AttachAudioListener returns without moving the listener; set by
        /// LockAudioListener.
        /// </summary>
        private bool isLocked;

        public AudioManager()
        {
            Instance = this;
            SingletonManager.AddInitializator(this);
            SingletonManager.AddPostInitializator(this);
        }

        public void Initialize()
        {
            // Creates the listener only once. ResetAudioListener then parents it under the
            // SingletonManager, which needs the listener fields already set.
            if (Instance.listenerObj == null)
            {
                Instance.listenerObj = new GameObject("Player Ear");
                Instance.listener = Instance.listenerObj.AddComponent<AudioListener>();
                AudioManager.ResetAudioListener();
            }

            MainCanvas.AddProgress(0.01f);
        }

        public void PostInitialize()
        {
            surfaceAudioManager = new SurfaceAudioManager();

            // Preloads the explosion clip with the same name, type and count that
            // PlayGrenadeExplosion requests later.
            AudioClipStore.Add("grenade_explosion", ResourceType.General, 3);

            AudioManager.Load();
        }

        public static void PlayUISound(string soundName)
        {
            // Each call builds a fresh handle and 2D event. The event constructor attaches itself
            // to the handle, which Play needs, and UI sounds play at pitch 1.
            var handle = new SingleAudioHandle(AudioClipStore.Add(soundName, ResourceType.General, 1),
                MixerGroupManager.GetGroup(MixerGroupManager.Group.UI));
            new AudioEvent2D(handle);
            handle.Play(false);
        }

        public void SceneWasLoaded(SceneLoader.SceneType sceneType)
        {
            // Removes the AudioListener from the first camera found, leaving the manager's own
            // listener as the one in use.
            var gameCamera = Object.FindObjectOfType<Camera>();
            if (gameCamera != null)
            {
                Object.Destroy(gameCamera.gameObject.GetComponent<AudioListener>());
            }
        }

        public AudioClip GetSurfaceStepAudioClip(string physicMaterialName, bool left)
        {
            // Null or empty material names give no clip instead of reaching the surface manager.
            if (string.IsNullOrEmpty(physicMaterialName))
            {
                return null;
            }

            return Instance.surfaceAudioManager.GetSurfaceStepAudioClip(physicMaterialName, left);
        }

        public static void PlaySurfaceHitSound(Vector3 position, string materialName, bool useRicochete)
        {
            Instance.surfaceAudioManager.PlaySurfaceHitSound(position, materialName, useRicochete);
        }

        public static void PlayGrenadeExplosion(Vector3 pos)
        {
            var handle = new SingleAudioHandle(AudioClipStore.Add("grenade_explosion", ResourceType.General, 3),
                MixerGroupManager.GetGroup(MixerGroupManager.Group.GrenadeExplosion));
            new AudioEvent3DPos(handle, pos);
            handle.Play();
        }

        public static void Load()
        {
            Instance.surfaceAudioManager.Load();
        }


        public static void AttachAudioListener(GameObject obj)
        {
            if (Instance.isLocked)
            {
                return;
            }

            // Passing false keeps the listener's local position (zeroed by ResetAudioListener)
            // rather than its world position, so it sits on the target's origin.
            Instance.listenerObj.transform.SetParent(obj.transform, false);
            Instance.listener.enabled = true;
        }

        public static void LockAudioListener(bool @lock)
        {
            // Locking first sends the listener home so it stays there while locked; unlocking
            // leaves it where it is.
            if (@lock)
            {
                ResetAudioListener();
            }

            Instance.isLocked = @lock;
        }

        public static void ResetAudioListener()
        {
            Instance.listenerObj.transform.SetParent(SingletonManager.Instance.transform, false);
            Instance.listenerObj.transform.localPosition = Vector3.zero;
            Instance.listener.enabled = true;
        }

        /// <summary>
        ///     check Collder object and return distance between this object - and AudioListener;
        /// </summary>
        /// <param name="dist"></param>
        /// <returns>true - if there is collider between source and listener, else - false</returns>
        public static bool CheckRayCast(AudioSource src, out float dist)
        {
            // The direction runs from the listener to the source, and its length is reported
            // through dist.
            var dir = src.gameObject.transform.position - Instance.listenerObj.transform.position;
            dist = dir.magnitude;
            // The cast stops 0.1 units short of the source and uses layer mask 1, so only layer 0
            // is tested. For example, a source 10 units away is checked over 9.9 units.
            return Physics.RaycastNonAlloc(new Ray(Instance.listenerObj.transform.position, dir), tempHits, dist - 0.1f,
                       1) != 0;
        }
    }
}
