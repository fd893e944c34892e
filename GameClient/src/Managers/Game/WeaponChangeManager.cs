/*
 * On each FrameUpdate, walks every avatar in the avatar manager's table and decides which of its
 * weapon models are shown and which have IK active. A weapon is hidden during a QTE fight or
 * result, a knife or grenade throw, or, for the local avatar only, while the tutorial reports the
 * weapon as not ready.
 */
using UnityEngine;
using GameClient.Player;
namespace GameClient.Managers.Game
{
    public class WeaponChangeManager : Manager
    {
        private readonly AvatarManager avatarManager;

        public WeaponChangeManager(GameMatch gameMatch) : base(gameMatch)
        {
            name = "WeaponChangeManager";
            avatarManager = gameMatch.GetAvatarManager();
        }

        #region Events handle

        public override void FrameUpdate()
        {
            for (var i = 0; i < avatarManager.handles.avatarTable.count; i++)
            {
                var avatar = avatarManager.handles.avatarTable.data[i].avatarDescription;
                var hideWeapon = 
                    avatar.qteFight || 
                    avatar.qteResult ||
                    avatar.knifeState == Common.Game.KnifeState.State.Throwing ||
                    avatar.grenadeState == Common.Game.GrenadeState.State.Throwing ||
                    (!Tutorial.TutorialController.WeaponReady && avatar.id == GameMatch.instance.localAvatarID);
                // IK stays on only while weapon change, reload and grenade states are all idle.
                var changeWeaponIk = avatar.changingWeaponState == Common.Game.ChangingWeapon.State.Idle &&
                                     avatar.reloadingState == Common.Game.Reloading.State.Idle &&
                                     avatar.grenadeState == Common.Game.GrenadeState.State.Idle;
                // Default avatars drive just their first weapon description, without checking
                // currentWeaponItemId.
                if (avatar.isDefault)
                {
                    avatar.weaponDescriptions[0].WeaponEnabled = !hideWeapon;
                    avatar.weaponDescriptions[0].weaponLoader.IkActive = changeWeaponIk;
                } else
                {
                    foreach (var weapon in avatar.weaponDescriptions)
                    {
                        // Only the weapon whose id equals currentWeaponItemId can be shown or get
                        // IK; every other weapon is turned off.
                        var active = weapon.id == avatar.currentWeaponItemId;
                        weapon.WeaponEnabled = active && !hideWeapon;
                        weapon.weaponLoader.IkActive = active && changeWeaponIk;
                        if (active)
                        {
                            avatar.weaponType = weapon.weaponLoader.WeaponType;
                        }
                    }

                    // Non-default local avatars report their current weapon and hidden flag to the
                    // avatar manager.
                    if (avatar.isLocalAvatar)
                    {
                        avatarManager.SetLocalAvatarCurrentWeapon(avatar.currentWeaponItemId, hideWeapon);
                    }
                }
            }
        }
        #endregion
    }
}
