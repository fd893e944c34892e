/*
 * Preloads a weapon's shot particle and sound resources once its sibling WeaponLoader has produced
 * a weapon. The coroutine waits for the weapon, starts one asynchronous load for each non-empty
 * resource name in the description, and then polls once per frame until every flag in loading is
 * false. IsDone becomes true only after that and is never reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameClient.Inventory.Weapons;
using GameClient.Loaders;
using GameClient.Resources;
using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    public class WeaponEffectsLoader : MonoBehaviour
    {

        /// <summary>
        /// Each flag is set true before its load starts and cleared by the load callback, so the
        /// wait below holds for pending loads.
        /// </summary>
        private bool[] loading = new bool[6];

        /// <summary>
        /// Stays false until all started loads have called back; a load whose callback never runs
        /// keeps it false.
        /// </summary>
        public bool IsDone { get; private set; }

        private void Awake()
        {
            StartCoroutine(LoadEffects());
        }

        /// <summary>
        /// Expects a WeaponLoader on the same GameObject and reads its Description only after the
        /// weapon exists.
        /// </summary>
        private IEnumerator LoadEffects()
        {
            WeaponLoader weaponLoader = GetComponent<WeaponLoader>();

            while (weaponLoader.Weapon == null)
            {
                yield return new WaitForEndOfFrame();
            }

            string baseUrl = Launcher.ConfigStorage.resourceUrl;

            // Empty or null names are skipped, so their flags stay false and do not hold up the
            // wait.
            if (!string.IsNullOrEmpty(weaponLoader.Description.firstPersonShotEffect.resourceName))
            {
                loading[0] = true;
                ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(weaponLoader.Description.firstPersonShotEffect.resourceName, ResourceType.Weapon, ResourceFormat.ParticlesEffect),
                    (asset) => { loading[0] = false; });
            }

            if (!string.IsNullOrEmpty(weaponLoader.Description.firstPersonShotEffect2.resourceName))
            {
                loading[0] = true;
                ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(weaponLoader.Description.firstPersonShotEffect2.resourceName, ResourceType.Weapon, ResourceFormat.ParticlesEffect),
                    (asset) => { loading[0] = false; });
            }

	        if (!string.IsNullOrEmpty(weaponLoader.Description.firstPersonInAimShotEffect))
	        {
		        loading[1] = true;
		        ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(weaponLoader.Description.firstPersonInAimShotEffect, ResourceType.Weapon, ResourceFormat.ParticlesEffect),
			        (asset) => { loading[1] = false; });
	        }

            if (!string.IsNullOrEmpty(weaponLoader.Description.thirdPersonShotEffect.resourceName))
            {
                loading[2] = true;
                ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(weaponLoader.Description.thirdPersonShotEffect.resourceName, ResourceType.Weapon, ResourceFormat.ParticlesEffect),
                    (asset) => { loading[2] = false; });
            }

            if (!string.IsNullOrEmpty(weaponLoader.Description.thirdPersonShotEffect2.resourceName))
            {
                loading[2] = true;
                ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(weaponLoader.Description.thirdPersonShotEffect2.resourceName, ResourceType.Weapon, ResourceFormat.ParticlesEffect),
                    (asset) => { loading[2] = false; });
            }

            if (!string.IsNullOrEmpty(weaponLoader.Description.weaponHideSoundEffect))
            {
                loading[3] = true;
                ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(weaponLoader.Description.weaponHideSoundEffect, ResourceType.Weapon, ResourceFormat.Sound),
                    (asset) =>
                    {
                        loading[3] = false;
                    });
            }

            if (!string.IsNullOrEmpty(weaponLoader.Description.weaponShowSoundEffect))
            {
                loading[5] = true;
                ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(weaponLoader.Description.weaponShowSoundEffect, ResourceType.Weapon, ResourceFormat.Sound),
                    (asset) => { loading[5] = false; });
            }

            // Waits until every flag reads false, for example until both callbacks have run when
            // two loads are pending; a callback that runs synchronously clears its flag before
            // this check.
            while (!Array.TrueForAll(loading, l => { return l == false; }))
            {
                yield return new WaitForEndOfFrame();
            }

            IsDone = true;
        }
    }
}
