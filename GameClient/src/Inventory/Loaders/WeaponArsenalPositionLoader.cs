/*
 * Moves this object to a per-weapon position and rotation read from a description resource. Each
 * frame, Update checks the sibling WeaponLoader, and when that reference changes it hooks the
 * loader's OnWeaponCreated event. That handler requests the weapon's arsenal-position file and
 * applies the deserialized transform when it arrives. The pending resource subscription is
 * cancelled when the loader changes or this object is destroyed.
 */
using GameClient.Inventory.Weapons;
using GameClient.Resources;
using UnityEngine;
using ResourceType = GameClient.Resources.ResourceType;

namespace GameClient.Inventory.Loaders
{
    public class WeaponArsenalPositionLoader : MonoBehaviour
    {
        /// <summary>
        /// Passed to ResourceManager.LoadBytes as the request priority.
        /// </summary>
        public int priority;

        private WeaponLoader weaponLoader;
        private Subscription subscription;

        private void OnDestroy()
        {
            if (subscription != null)
            {
                subscription.Unsubscribe();
            }
        }

        private void Update()
        {
            var currentLoader = GetComponent<WeaponLoader>();
            // GetComponent runs every frame, but the event is hooked only when the component
            // reference differs from the stored one, including the first change from null.
            if (currentLoader == weaponLoader)
            {
                return;
            }

            if (subscription != null)
            {
                subscription.Unsubscribe();
            }

            weaponLoader = currentLoader;

            weaponLoader.OnWeaponCreated += delegate(WeaponLoader loader)
            {
                // Keeps the latest request so that a loader switch or OnDestroy can cancel it.
                subscription = ResourceManager.LoadBytes(
                    ResourceUtility.GetAbsolutePathForResource(GameConfig.ConfigStorage.resourceUrl,
                        WeaponUtility.GetWeaponArsenalPositionFileNameExtension(loader.ItemName),
                        ResourceType.Weapon, ResourceFormat.Description),
                    ResourceLoader.Flags.None,
                    (url, array) =>
                    {
                        var positionInfo = Common.Utility.DeserializeCustomObject<WeaponArsenalPosition>(
                            array, WeaponArsenalPosition.ExtraTypes);

                        // Applied in world space, replacing whatever position the object had
                        // before the file loaded.
                        transform.position = positionInfo.position;
                        transform.rotation = positionInfo.rotation;
                    }, priority);
            };
        }
    }
}
