/*
 * Loads a skin model for the item name synchronously and merges its skinned meshes onto this
 * object's child named "Skin", such as the rig SkinAnimationLoader creates. The merged objects are
 * kept, and Ready reports whether a merge has succeeded.
 */
using System;
using System.Collections.Generic;
using GameClient.Resources;
using GameClient.Loaders;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Common.Debug;
using UnityEngine;
using GameClient.Inventory.Items;

namespace GameClient.Inventory.Loaders
{
    public class SkinModelLoader : ItemLoader
    {
        [SerializeField]
        private GameObject instance;

        [SerializeField]
        private List<GameObject> skinObjects;

        public bool Ready
        {
            get
            {
                // Becomes true after the first successful AttachSkin and is not cleared by later
                // reloads.
                return skinObjects != null;
            }
        }

        [SerializeField]
        private Transform rootTransform;

        protected override void OnDestroy()
        {
            if (instance != null)
            {
                Object.Destroy(instance);
                instance = null;
            }
        }

        protected override void ItemNameChanged()
        {
            var skinObject = UnityEngine.Resources.Load(ResourceUtility.GetPathForResource(GetResourceName(), ResourceType.Skin, ResourceFormat.Model));
            // The previous merged skin is destroyed even if the new model fails to load.
            if (instance != null)
            {
                Object.Destroy(instance);
            }

            if (skinObject == null)
            {
                var errorMessage = "Could not instantiate skin model! File: \"" + GetResourceName();
                ClientMonitor.logger.Fatal(LogTag.INSTANTIATE_CLIENT, errorMessage, 0UL);
                Debug.LogError(errorMessage);
                return;
            }

            instance = Instantiate(skinObject, transform.position, transform.rotation) as GameObject;
            AttachSkin();
        }

        private void AttachSkin()
        {
            // The instance is hidden while the "Skin" root is looked up; if there is no such
            // child, it stays inactive and nothing is merged.
            instance.SetActive(false);
            rootTransform = transform.Find("Skin");
            if(rootTransform == null)
            {
                Debug.LogError("Could no load skin model");
                return;
            }
            instance.SetActive(true);
            var toDestroy = instance;
            // The first merged mesh becomes the kept instance and any others are parented under
            // it. An empty result throws; otherwise the loaded source is destroyed after the list
            // is stored.
            var results = SkinnedMeshTools.AddSkinnedMeshTo(instance, rootTransform);
            if (results.Count > 0)
            {
                instance = results[0];

                for (var i = 1; i < results.Count; i++)
                {
                    results[i].transform.parent = instance.transform;
                }
            }
            else
            {
                throw new Exception("Invalid skin model!");
            }

            skinObjects = results;
            Object.Destroy(toDestroy);
        }
    }
}
