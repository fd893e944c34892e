/*
 * Shows the local avatar's weapon ammo as UI text, rewriting the string only when the count
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using GameClient.Managers;
using GameClient.Player;


namespace GameClient.UI.HUD.WeaponAmmo
{
    public class WeaponAmmoInClip : MonoBehaviour
    {
        Text text;
        AvatarDescription avatarDescription;
        uint weaponAmmo;


        void Awake()
        {
            text = GetComponent<UnityEngine.UI.Text>();
        }


        void Update()
        {
            // A zero ID means there is no local avatar yet, so nothing is read.
            if (GameMatch.instance.localAvatarID == 0)
                return;

            if (avatarDescription == null)
                avatarDescription = GameMatch.instance.GetAvatarManager().LocalAvatarDescription;

            if (weaponAmmo != avatarDescription.weaponAmmo)
            {
                weaponAmmo = avatarDescription.weaponAmmo;
                // The count indexes a prebuilt string table, so it must stay within that table's
                // range.
                text.text = GuiManager.cachedText[(int)weaponAmmo];
            }
        }
    }
}
