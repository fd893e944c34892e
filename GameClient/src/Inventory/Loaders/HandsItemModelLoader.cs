/*
 * Instantiates the hands item model named by the item, inactive and placed under ItemRoot, and
 * sets up its action sound. The previous instance is destroyed first, and the skeleton loader's
 * animation is reset before and after loading. With a skeleton loader, the sound goes through the
 * first-person shooting mixer group relative to the listener. Without one, it goes through the
 * third-person group attached to the item instance.
 */
using GameClient.Audio;
using GameClient.Resources;
using UnityEngine;
using Common.Debug;

namespace GameClient.Inventory.Loaders
{
    public class HandsItemModelLoader : ItemLoader
    {
        public HandsItemSkeletonLoader SkeletonLoader;
        public Transform ItemRoot;
        [SerializeField]
        private GameObject instance_ = null;
        public GameObject ItemInstance { get { return instance_; } private set { instance_ = value; } }
        public AudioEvent ActionAudioEvent;
        [SerializeField]
        protected AudioClipHandle ActionAudioClip;

        protected override void OnDestroy()
        {
            Clear();
        }

        protected override void ItemNameChanged()
        {
            Clear();

            if(SkeletonLoader != null)
            {
                SkeletonLoader.ResetAnimation();
            }

            var name = GetResourceName();
            // Loaded synchronously from Resources. On failure the method logs and returns, leaving
            // no instance and the previous audio event unchanged.
            var itemModel = UnityEngine.Resources.Load(ResourceUtility.GetPathForResource(name, ResourceType.HandsItem, ResourceFormat.Model));
            if (itemModel == null)
            {
                var message = "Could not instantiate knife! File: \"" + name;
                ClientMonitor.logger.Fatal(LogTag.Client, message);
                Debug.LogError(message);
                return;
            }
            // Spawned at this loader's position and rotation; AssignToRoot re-positions it if
            // ItemRoot is set.
            ItemInstance = Instantiate(itemModel, transform.position, transform.rotation) as GameObject;

            // The new instance stays inactive here.
            ItemInstance.SetActive(false);

            if (SkeletonLoader != null)
            {
                SkeletonLoader.ResetAnimation();
            }

            // The audio clip is registered under the item's resource name with the Fire audio id.
            ActionAudioClip = AudioClipStore.Add(name, ResourceType.HandsItem, (byte)AudioId.Fire, false);
            if (SkeletonLoader != null)
            {
                ActionAudioEvent = new AudioEvent3DListener(new MultipleAudioHandle(
                    ActionAudioClip,
                    MixerGroupManager.GetFirstPersonGroup(MixerGroupManager.Group.Shooting)));
            }
            else
            {
                ActionAudioEvent = new AudioEvent3DParent(new MultipleAudioHandle(
                    ActionAudioClip,
                    MixerGroupManager.GetThirdPersonGroup(MixerGroupManager.Group.Shooting)), ItemInstance);
            }

            AssignToRoot();
        }

        private void Clear()
        {
            if (ItemInstance != null)
            {
                Destroy(ItemInstance);
                ItemInstance = null;
            }
        }

        /// <summary>
        /// Parents the instance to ItemRoot with identity local position and rotation and unit
        /// scale. It does nothing while either is missing, so it can be called again once ItemRoot
        /// is assigned.
        /// </summary>
        public void AssignToRoot()
        {
            if (ItemRoot != null && ItemInstance != null)
            {
                ItemInstance.transform.parent = ItemRoot;
                ItemInstance.transform.localPosition = Vector3.zero;
                ItemInstance.transform.localRotation = Quaternion.identity;
                ItemInstance.transform.localScale = Vector3.one;
            }
        }
    }
}
