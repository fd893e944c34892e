/*
 * Loads the hands item's animation clip asynchronously whenever the item name changes, then
 * publishes the clip and its root bone name and asks the skeleton loader to reset its animation. A
 * missing or invalid asset is logged as fatal, and the clip stays null.
 */
using GameClient.AnimationBehavior;
using GameClient.Inventory.Items;
using GameClient.Loaders;
using GameClient.Resources;
using UnityEngine;
using Common.Debug;

namespace GameClient.Inventory.Loaders
{
    public class HandsItemAnimationClipLoader : ItemLoader
    {
        public UnityEngine.AnimationClip ItemAnimationClip { get; protected set; }
        public ItemAnimationClipType Type { set; get; }
        public string RootBoneName { set; get; }
        public HandsItemSkeletonLoader HandsItemSkeletonLoader { set; get; }

        protected override void ItemNameChanged()
        {
            // Stops running coroutines and clears the clip before the new request, so callers see
            // no clip until the new one arrives.
            StopAllCoroutines();
            ItemAnimationClip = null;
            HandsItemSkeletonLoader.ResetAnimation();
            ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(GetResourceName(), ResourceType.HandsItem, ResourceFormat.AnimationClip), asset =>
                {
                    var go = asset as GameObject;
                    if (go != null)
                    {
                        // Assumes the loaded GameObject carries an AnimationClipContainer.
                        var container = go.GetComponent<AnimationClipContainer>();
                        ItemAnimationClip = container.animation;
                        RootBoneName = container.rootBoneName;
                        // Resets a second time now that ItemAnimationClip holds the loaded clip.
                        HandsItemSkeletonLoader.ResetAnimation();
                    }
                    if(ItemAnimationClip == null)
                    {
                        var message = "Could not load item animation clip! File: \"" + GetResourceName() + "\". Use \"Asset Exporter\" for building valid AssetBundle!";
                        ClientMonitor.logger.Fatal(LogTag.Client, message);
                        Debug.LogError(message);
                    }
                });
        }

        /// <summary>
        /// Stops coroutines and drops the clip; this is also called on destroy.
        /// </summary>
        protected void Clear()
        {
            StopAllCoroutines();
            ItemAnimationClip = null;
        }

        protected override void OnDestroy()
        {
            Clear();
        }
    }
}
