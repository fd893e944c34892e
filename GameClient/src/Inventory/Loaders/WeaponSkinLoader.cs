/*
 * Swaps the material of a weapon's skin-receiving SkinnedMeshRenderer for an asynchronously loaded
 * skin, and restores the original material on destroy. Awake starts a coroutine that waits, frame
 * by frame, for the weapon and its WeaponSkinReceiver, then records the renderer and its original
 * material. Load requests a material, and Update applies it once both the material and the
 * renderer are available.
 */
using System.Collections;
using GameClient.Loaders;
using GameClient.Managers.Game;
using GameClient.Resources;
using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    public class WeaponSkinLoader : MonoBehaviour
    {
        #region Fields
        private Material oldMaterial = null;
        private SkinnedMeshRenderer skinnedMeshRenderer = null;
        /// <summary>
        /// Incremented by each Load. A callback whose captured version is stale is dropped, so only
        /// the latest requested skin is applied.
        /// </summary>
        private int version;
        private Material newMaterial = null;

        #endregion

        #region Unity methods
        private void Awake()
        {
            StartCoroutine(SkinnedMeshRendererWaiter());
        }

        private IEnumerator SkinnedMeshRendererWaiter()
        {
            WeaponLoader weaponLoader = GetComponent<WeaponLoader>();
            GameObject rootObject;
            // Without a WeaponLoader on this object, the receiver is searched under this
            // GameObject instead.
            if (weaponLoader != null)
            {
                while (weaponLoader.Weapon == null) yield return new WaitForEndOfFrame();
                rootObject = weaponLoader.Weapon;
            }
            else
            {
                rootObject = gameObject;
            }

            WeaponSkinReceiver skinReceiver;
            while ((skinReceiver = rootObject.GetComponentInChildren<WeaponSkinReceiver>()) == null)
            {
                yield return new WaitForEndOfFrame();
            }

            skinnedMeshRenderer = skinReceiver.GetComponent<SkinnedMeshRenderer>();
            oldMaterial = skinnedMeshRenderer.material;
        }
        #endregion

        public void Load(string skinName)
        {
            var localVersion = ++version;
            ResourceLoader.LoadAsync(
                ResourceUtility.GetPathForResource(skinName, ResourceType.WeaponMod, ResourceFormat.Material),
                material =>
                {
                    if (localVersion != version)
                    {
                        return;
                    }
                    // An asset that is not a Material yields null, which Update ignores.
                    newMaterial = material as Material;
                });
        }

        private void Update()
        {
            // A material loaded before the renderer is found waits here until the coroutine has
            // finished.
            if(newMaterial != null && skinnedMeshRenderer != null)
            {
                skinnedMeshRenderer.material = newMaterial;
                newMaterial = null;
            }
        }

        private void OnDestroy()
        {
            if (oldMaterial != null)
            {
                skinnedMeshRenderer.material = oldMaterial;
            }
        }
    }
}
