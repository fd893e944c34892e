/*
 * Base for weapon animation controllers: it stores the loader passed to SetWeaponLoader, and its
 * PlayShotAnimation does nothing unless overridden.
 */
using GameClient.Inventory.Loaders;
using UnityEngine;

namespace GameClient.Inventory.Controllers
{
    public abstract class WeaponAnimationController : MonoBehaviour
    {
        protected WeaponLoader weaponLoader;
        #region Public methods

        public virtual void SetWeaponLoader(WeaponLoader loader)
        {
            weaponLoader = loader;
        }

        public virtual void PlayShotAnimation()
        {
        }
        #endregion
    }
}
