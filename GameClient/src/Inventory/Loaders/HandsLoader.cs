/*
 * Loads a hands model asynchronously whenever the item name changes and merges its skinned meshes
 * onto this object's transform. One hands object is kept alive and destroyed with the component.
 */
using System;
using GameClient.Resources;
using GameClient.Loaders;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Common.Debug;

namespace GameClient.Inventory.Loaders
{
    public class HandsLoader : ItemLoader
    {
        private UnityEngine.GameObject handsInstance;
        /// <summary>
        /// Each request increments this counter; a callback applies its result only if no newer
        /// request was made. For example, after names A and B, A's callback carries 1 while the
        /// counter is 2, so A is ignored.
        /// </summary>
        private int loadVersion;

        protected override void OnDestroy()
        {
            if (handsInstance != null)
            {
                Object.Destroy(handsInstance);
                handsInstance = null;
            }
        }

        protected override void ItemNameChanged()
        {
            var requestVersion = ++loadVersion;
            ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(GetResourceName(), ResourceType.Hands, ResourceFormat.Model),
                (asset) =>
                {
                    if (requestVersion != loadVersion)
                    {
                        return;
                    }

                    // The previous hands are removed only when the current request's asset
                    // arrives.
                    if (handsInstance != null)
                    {
                        Object.Destroy(handsInstance);
                    }

                    handsInstance = Instantiate(asset, transform.position, transform.rotation) as UnityEngine.GameObject;
                    if (handsInstance == null)
                    {
                        var errorMessage = "Could not instantiate hands! File: \"" + GetResourceName()
                            + "\". Use \"Asset Exporter\" for building valid AssetBundle!";
                        ClientMonitor.logger.Fatal(LogTag.INSTANTIATE_CLIENT, errorMessage, 0UL);
                        return;
                    }

                    AttachHandsToSkin();
                });
        }

        private void AttachHandsToSkin()
        {
            var toDestroy = handsInstance;
            // The first merged mesh becomes the kept hands object and any others are parented
            // under it. An empty result throws, and otherwise the source instance is destroyed.
            var results = SkinnedMeshTools.AddSkinnedMeshTo(handsInstance, transform);
            if (results.Count > 0)
            {
                handsInstance = results[0];

                for (var i = 1; i < results.Count; i++)
                {
                    results[i].transform.parent = handsInstance.transform;
                }
            }
            else
            {
                throw new Exception("Invalid clothes!");
            }
            Object.Destroy(toDestroy);
        }
    }
}
