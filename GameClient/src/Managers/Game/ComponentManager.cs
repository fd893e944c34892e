/*
 * Each frame, FrameUpdate pulls avatar data from the gamestate component tables into the view
 * table owned by AvatarManager, one section per component. Each section walks one gamestate table
 * and finds, by linear id search, the view row with the same id. Matched rows get the listed
 * fields written, and gamestate rows with no view row are skipped. The sections must keep their
 * order, because the reloading search and the equipped-item lookup both use the currentWeapon
 * value written earlier in the same pass. The final block sets per-avatar QTE flags and the item
 * id for every view row, then ammo for the local avatar only.
 */
using ES;
using UnityEngine;

using Tables = Common.Game.GameStateTables;
using Table = ES.Table<GameClient.Managers.Game.AvatarManager.AvatarDescriptionHandle>;
using GameClient.Inventory.Controllers;

namespace GameClient.Managers.Game
{
    /// <summary>
    /// Copies gamestate tables into the avatar view table each frame; view rows whose ids match no
    /// gamestate row keep their old values.
    /// </summary>
    public class ComponentManager : Manager
    {
        //---- GameMatch-like variables ----
        AvatarManager avatarManager;

        public ComponentManager(GameMatch gameMatch)
            : base(gameMatch)
        {
            name = "ComponentManager";
            // The avatar manager is looked up once and cached; FrameUpdate reaches both the view
            // table and the local avatar description through this reference.
            avatarManager = gameMatch.GetAvatarManager();
        }

        /// <summary>
        /// Writes only view-side fields and reads the gamestate without changing it, so calling it
        /// twice in a frame yields the same view values.
        /// </summary>
        public override void FrameUpdate()
        {
            // Suppose that our gamestate is correct. Our only mission is to copy the gamestate to the view
            Tables tables = gameMatch.gamestate.tables;
            Table viewTable = avatarManager.handles.avatarTable;
            // Read once per frame and used only by the burning check in the characterState
            // section.
            int time = gameMatch.gamestate.Time;

            //transformation
            {
                // i indexes the gamestate table rows, and viewTableIndex indexes the view table
                // rows.
                int i = 0;

                int viewTableIndex = 0;
                // For each gamestate row, linear search of the view table by id, so cost is rows
                // times views.
                while (i < tables.transformation.count)
                {
                    // The reset here overrides the increment at the end of the loop, so each
                    // search starts at view row 0.
                    viewTableIndex = 0;
                    // Stops at the first view row whose id matches, so with duplicate view ids
                    // only the first is updated. Example: view ids [7, 3, 9] and gamestate id 9
                    // give index 2, while id 5 runs to index 3, which equals count.
                    while (viewTableIndex < viewTable.count && viewTable.ids[viewTableIndex] != tables.transformation.ids[i])
                    {
                        viewTableIndex++;
                    }

                    // An index equal to count means the search found no view row with this id, so
                    // nothing is written for this gamestate row.
                    if (viewTableIndex < viewTable.count)
                    {
                        // Copies component by component from the gamestate vector (uppercase X, Y,
                        // Z) into the view vector (lowercase x, y, z).
                        viewTable.data[viewTableIndex].avatarDescription.gsPosition.x = tables.transformation.data[i].position.X;
                        viewTable.data[viewTableIndex].avatarDescription.gsPosition.y = tables.transformation.data[i].position.Y;
                        viewTable.data[viewTableIndex].avatarDescription.gsPosition.z = tables.transformation.data[i].position.Z;

                        // Rotation copies all four components including w, while position copies
                        // three.
                        viewTable.data[viewTableIndex].avatarDescription.gsRotation.x = tables.transformation.data[i].rotation.X;
                        viewTable.data[viewTableIndex].avatarDescription.gsRotation.y = tables.transformation.data[i].rotation.Y;
                        viewTable.data[viewTableIndex].avatarDescription.gsRotation.z = tables.transformation.data[i].rotation.Z;
                        viewTable.data[viewTableIndex].avatarDescription.gsRotation.w = tables.transformation.data[i].rotation.W;
                    }

                    i++;
                    viewTableIndex++;
                }
            }

            //look
            {
                int i = 0;

                int viewTableIndex = 0;
                // Same search-and-copy pattern as the transformation section, keyed by the look
                // table's ids.
                while (i < tables.look.count)
                {
                    viewTableIndex = 0;
                    while (viewTableIndex < viewTable.count && viewTable.ids[viewTableIndex] != tables.look.ids[i])
                    {
                        viewTableIndex++;
                    }

                    if (viewTableIndex < viewTable.count)
                    {
                        // The look direction is stored with four components, like rotation.
                        viewTable.data[viewTableIndex].avatarDescription.look.x = tables.look.data[i].dir.X;
                        viewTable.data[viewTableIndex].avatarDescription.look.y = tables.look.data[i].dir.Y;
                        viewTable.data[viewTableIndex].avatarDescription.look.z = tables.look.data[i].dir.Z;
                        viewTable.data[viewTableIndex].avatarDescription.look.w = tables.look.data[i].dir.W;
                    }

                    i++;
                    viewTableIndex++;
                }
            }

            //Body velocity
            {
                int i = 0;

                int viewTableIndex = 0;
                // Same pattern, keyed by bodyVelocity ids.
                while (i < tables.bodyVelocity.count)
                {
                    viewTableIndex = 0;
                    while (viewTableIndex < viewTable.count && viewTable.ids[viewTableIndex] != tables.bodyVelocity.ids[i])
                    {
                        viewTableIndex++;
                    }

                    if (viewTableIndex < viewTable.count)
                    {
                        // Only the linear velocity reaches the view; nothing else from the
                        // bodyVelocity row is copied.
                        viewTable.data[viewTableIndex].avatarDescription.velocity.x = tables.bodyVelocity.data[i].linearVelocity.X;
                        viewTable.data[viewTableIndex].avatarDescription.velocity.y = tables.bodyVelocity.data[i].linearVelocity.Y;
                        viewTable.data[viewTableIndex].avatarDescription.velocity.z = tables.bodyVelocity.data[i].linearVelocity.Z;
                    }

                    i++;
                    viewTableIndex++;
                }
            }

            //currentWeapon
            {
                int i = 0;

                int viewTableIndex = 0;
                // Same pattern, keyed by currentWeapon ids.
                while (i < tables.currentWeapon.count)
                {
                    viewTableIndex = 0;
                    while (viewTableIndex < viewTable.count && viewTable.ids[viewTableIndex] != tables.currentWeapon.ids[i])
                    {
                        viewTableIndex++;
                    }

                    if (viewTableIndex < viewTable.count)
                    {
                        // This weapon id is the key that the reloading search and the equippedItem
                        // lookup use later in this pass.
                        viewTable.data[viewTableIndex].avatarDescription.currentWeapon = tables.currentWeapon.data[i].weapon;
                        // Reads weaponShotEffect at the currentWeapon row index, assuming both
                        // tables share the same row order.
                        viewTable.data[viewTableIndex].avatarDescription.lastShotTime = tables.weaponShotEffect.data[i].shotTime;
                    }

                    i++;
                    viewTableIndex++;
                }
            }

            //health
            {
                int i = 0;

                int viewTableIndex = 0;
                // Same pattern, keyed by health ids.
                while (i < tables.health.count)
                {
                    viewTableIndex = 0;
                    while (viewTableIndex < viewTable.count && viewTable.ids[viewTableIndex] != tables.health.ids[i])
                    {
                        viewTableIndex++;
                    }

                    if (viewTableIndex < viewTable.count)
                    {
                        // The whole health row is assigned to the view in one step rather than
                        // field by field.
                        viewTable.data[viewTableIndex].avatarDescription.health = tables.health.data[i];
                    }

                    i++;
                    viewTableIndex++;
                }
            }

            //characterState
            {
                int i = 0;

                int viewTableIndex = 0;
                // Same pattern, keyed by characterState ids; burningState is read at the same row
                // index.
                while (i < tables.characterState.count)
                {
                    viewTableIndex = 0;
                    while (viewTableIndex < viewTable.count && viewTable.ids[viewTableIndex] != tables.characterState.ids[i])
                    {
                        viewTableIndex++;
                    }

                    if (viewTableIndex < viewTable.count)
                    {
                        // The whole characterState row is assigned as is.
                        viewTable.data[viewTableIndex].avatarDescription.characterState = tables.characterState.data[i];
                        // Burning means the burn end time is still ahead of the current gamestate
                        // time.
                        viewTable.data[viewTableIndex].avatarDescription.burningState = tables.burningState.data[i].endTime > time;
                    }

                    i++;
                    viewTableIndex++;
                }
            }

            //knifeState
            {
                int i = 0;

                int viewTableIndex = 0;
                // Same pattern, keyed by knifeState ids.
                while (i < tables.knifeState.count)
                {
                    viewTableIndex = 0;
                    while (viewTableIndex < viewTable.count && viewTable.ids[viewTableIndex] != tables.knifeState.ids[i])
                    {
                        viewTableIndex++;
                    }

                    if (viewTableIndex < viewTable.count)
                    {
                        // Only the state field of the knife row is copied.
                        viewTable.data[viewTableIndex].avatarDescription.knifeState = tables.knifeState.data[i].state;
                        // grenadeState is read at the knifeState row index, assuming the same row
                        // order.
                        viewTable.data[viewTableIndex].avatarDescription.grenadeState = tables.grenadeState.data[i].state;
                    }

                    i++;
                    viewTableIndex++;
                }
            }

            //reloading
            for (int i = 0; i < tables.changingWeapon.count; i++)
            {
                int viewTableIndex = 0;
                // Matches the view row's currentWeapon against changingWeapon ids, not avatar ids.
                // Only the first avatar holding that weapon is updated, and a weapon nobody
                // currently holds finds no row.
                while (viewTableIndex < viewTable.count && viewTable.data[viewTableIndex].avatarDescription.currentWeapon != tables.changingWeapon.ids[i])
                {
                    viewTableIndex++;
                }

                // Index equal to count means no avatar holds this weapon, so the reloading fields
                // stay unchanged.
                if (viewTableIndex < viewTable.count)
                {
                    // weapon and reloading are read at the changingWeapon row index, assuming
                    // aligned rows.
                    viewTable.data[viewTableIndex].avatarDescription.isContinuous = tables.weapon.data[i].isContinuous;
                    // The changing-weapon and reloading states are copied as raw values; the view
                    // decides how to display them.
                    viewTable.data[viewTableIndex].avatarDescription.changingWeaponState = tables.changingWeapon.data[i].state;
                    viewTable.data[viewTableIndex].avatarDescription.reloadingState = tables.reloading.data[i].state;
                    // The end time is passed on as is; the view compares it with the time itself.
                    viewTable.data[viewTableIndex].avatarDescription.reloadingEndTime = tables.reloading.data[i].endTime;
                }
            }

            //My weapon ammo
            {
                // This loop covers every view row, whether or not any gamestate section above
                // matched it.
                for (int i = 0; i < viewTable.count; i++)
                {
                    // A flag is true when the avatar's id has a row in qteFight, and likewise for
                    // qteResult on the next line.
                    viewTable.data[i].avatarDescription.qteFight = tables.qteFight.Exists(viewTable.ids[i]);
                    viewTable.data[i].avatarDescription.qteResult = tables.qteResult.Exists(viewTable.ids[i]);
                    // Uses the currentWeapon id written earlier in this pass as the equippedItem
                    // key, so it reflects this frame's weapon.
                    viewTable.data[i].avatarDescription.currentWeaponItemId = tables.equippedItem.GetCopy(viewTable.data[i].avatarDescription.currentWeapon).item;
                }

                // Only the local avatar gets ammo values, read from the first two weaponAmmo rows.
                if (avatarManager.LocalAvatarDescription != null)
                {
                    // Row 0 is used when it belongs to the current weapon; otherwise row 1 is
                    // assumed to, and both rows must exist.
                    if (avatarManager.LocalAvatarDescription.currentWeapon == tables.weaponAmmo.ids[0])
                    {
                        // isContinuous was set by the reloading section, so a weapon with no
                        // changingWeapon row keeps the flag from an earlier frame.
                        if (!avatarManager.LocalAvatarDescription.isContinuous)
                        {
                            avatarManager.LocalAvatarDescription.weaponAmmoInInventory = tables.weaponAmmo.data[0].ammoInInventory;
                        }
                        else
                        {
                            // Continuous weapons report remaining ammo time in the inventory
                            // field, cast to uint.
                            avatarManager.LocalAvatarDescription.weaponAmmoInInventory = ((uint)tables.weaponAmmo.data[0].ammoTime);
                        }
                        // The clip count comes from the same row, whichever inventory field was
                        // used above.
                        avatarManager.LocalAvatarDescription.weaponAmmo = tables.weaponAmmo.data[0].ammoInClip;
                    }
                    else
                    {
                        // Mirrors the row 0 branch, reading row 1 instead.
                        if (!avatarManager.LocalAvatarDescription.isContinuous)
                        {
                            avatarManager.LocalAvatarDescription.weaponAmmoInInventory = tables.weaponAmmo.data[1].ammoInInventory;
                        }
                        else
                        {
                            // Uses the same cast to uint as the row 0 branch, now applied to row
                            // 1.
                            avatarManager.LocalAvatarDescription.weaponAmmoInInventory = ((uint)tables.weaponAmmo.data[1].ammoTime);
                        }
                        // The clip ammo is taken from row 1 in both the continuous and the
                        // non-continuous case.
                        avatarManager.LocalAvatarDescription.weaponAmmo = tables.weaponAmmo.data[1].ammoInClip;
                    }       
                }
            }
        }
    }
}
