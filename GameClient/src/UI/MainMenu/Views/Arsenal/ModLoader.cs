/*
 * Shows a weapon and its modifiers on the detailed view's item model by adding Unity components to
 * it. WeaponChanged rebuilds the state from the user's tables: it finds the weapon's possession,
 * attaches the mods fitted to it in the first loadout, and then fills the remaining slots with the
 * weapon's defaults. AttachMod sends skins to the single skin loader and other slots to per-slot
 * loaders recorded in mods. DetachMod destroys a slot's component and then restores the fitted or
 * default mod. DetachMod reads weaponName and weaponPossession, which only WeaponChanged sets, so
 * WeaponChanged must run first.
 */
using Common;
using GameClient.Inventory.Loaders;
using GameClient.Network;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
    /// <summary>
    /// Keeps at most one mod loader per non-skin slot and a single skin loader, all as components
    /// on the detailed view's item model.
    /// </summary>
    public class ModLoader
    {
        private readonly DetailedItemView detailedItemView;

        private WeaponSkinLoader weaponSkinLoader;
        private WeaponModLoader weaponModLoader;

        /// <summary>
        /// Maps each non-skin slot to its loader component, which is how a slot is found again for
        /// replacement or detaching. Skins never become keys here.
        /// </summary>
        private readonly Dictionary<WeaponModifierSlot, WeaponModLoader> mods = new Dictionary<WeaponModifierSlot, WeaponModLoader>();

        /// <summary>
        /// Set by WeaponChanged so that DetachMod can later look up this weapon's defaults.
        /// </summary>
        private string weaponName;
        /// <summary>
        /// The user's possession id for the current weapon, or zero when it is not owned. DetachMod
        /// matches fitted modifiers against it.
        /// </summary>
        private ulong weaponPossession;

        public ModLoader(DetailedItemView detailedItemView)
        {
            this.detailedItemView = detailedItemView;
        }

        public string GetModNameBySlot(WeaponModifierSlot slot)
        {
            WeaponModLoader mod;
            if (mods.TryGetValue(slot, out mod))
            {
                return mod.ModName;
            }
            // Returns an empty string when the slot has no loaded mod, and always for Skin, since
            // skins are never stored in mods.
            return "";
        }

        public void WeaponChanged(EquipItemInfo info)
        {
            weaponName = info.Name;
            mods.Clear();
            weaponModLoader = detailedItemView.ItemModel.AddComponent<WeaponModLoader>();
            weaponModLoader.LoadByCurrentWeapon(detailedItemView.ItemModel, info.Name);
            mods.Clear();
            // Reset so that the first skin attached for this weapon adds a new skin loader
            // component.
            weaponSkinLoader = null;

            UserTables user = LobbyNet.instance.Users;
            weaponPossession = user.possession.First(p => p.item == info.Id);
            // A zero possession means the weapon is not owned, so only the base weapon is shown.
            if (weaponPossession == 0) return; 
            ulong loadoutId = user.loadout.First();
            // Walks the fitted-modifier table by index up to count, keeping only entries for the
            // first loadout and this weapon. Each entry's modifier possession is turned into an
            // item id, and that item id into its slot.
            for (int i = 0; i < user.fittedWeaponModifier.count; i++)
            {
                FittedWeaponModifier fittedWeaponModifier = user.fittedWeaponModifier.data[i];
                if (fittedWeaponModifier.loadout == loadoutId && fittedWeaponModifier.weaponPossession == weaponPossession)
                {
                    ulong modId = user.possession.GetCopy(fittedWeaponModifier.modifierPossession).item;
                    WeaponModifierSlot slot =LobbyNet.instance.Items.weaponModifier.GetCopy(modId).slot;
                    AttachMod(modId, slot);
                }
            }
            DefaultMods.Mod[] defaultmods;
            // Defaults only fill slots that are still empty, so a slot with a fitted mod keeps
            // that mod and its default is skipped.
            if (DefaultMods.defaultMods.TryGetValue(info.Name, out defaultmods))
            {
                foreach (var defaultMod in defaultmods)
                {
                    // Skin never becomes a key in mods, so a fitted skin is detected through the skin loader.
                    if (!mods.ContainsKey(defaultMod.slot) && !(defaultMod.slot == WeaponModifierSlot.Skin && weaponSkinLoader != null))
                    {
                        AttachMod(defaultMod.name, defaultMod.slot);
                    }
                }
            }
            
        }

        public void AttachMod(ulong id, WeaponModifierSlot slot)
        {
            // The item id is turned into a name because the loaders load by name.
            string name = LobbyNet.instance.Items.item.GetCopy(id).name; 
            AttachMod(name,slot);
        }

        private void AttachMod(string name , WeaponModifierSlot slot)
        {
            if (slot == WeaponModifierSlot.Skin)
            {
                // An existing skin loader is reused and reloaded with the new name, so at most one
                // skin component exists.
                if (weaponSkinLoader != null)
                {
                    weaponSkinLoader.Load(name);
                    return;
                }
                weaponSkinLoader = detailedItemView.ItemModel.AddComponent<WeaponSkinLoader>();
                weaponSkinLoader.Load(name);
            }
            else
            {

                WeaponModLoader oldMod;
                if (mods.TryGetValue(slot, out oldMod))
                {
                    // Re-attaching the same mod is a no-op, so the existing component is kept.
                    if (oldMod.ModName == name)
                    {
                        return;
                    }
                    // The old component is destroyed before the new one is added, so each slot
                    // keeps a single loader.
                    Object.Destroy(oldMod);
                }
                WeaponModLoader weaponModLoader = detailedItemView.ItemModel.AddComponent<WeaponModLoader>();
                weaponModLoader.Load(name);
                mods[slot] = weaponModLoader;
                detailedItemView.ItemModel.AddComponent<WeaponModApplier>();
            }
        }

        /// <summary>
        /// Detaching does not leave the slot empty. It reverts to the mod fitted in the first
        /// loadout, or else to the weapon's default for that slot.
        /// </summary>
        public void DetachMod(WeaponModifierSlot slot)
        {
            if (slot == WeaponModifierSlot.Skin)
            {
                if (weaponSkinLoader != null)
                {
                    Object.Destroy(weaponSkinLoader);
                    weaponSkinLoader = null;
                }
            }
            else
            {
                WeaponModLoader mod;
                if (mods.TryGetValue(slot, out mod))
                {
                    Object.Destroy(mod);
                    mods.Remove(slot);
                }
            }

            
            UserTables user = LobbyNet.instance.Users;
            // Uses the same first-loadout lookup as WeaponChanged. The first fitted mod in the
            // detached slot is attached and ends the method, so defaults are checked only when no
            // mod is fitted there.
            ulong loadoutId = user.loadout.First();
            for (int i = 0; i < user.fittedWeaponModifier.count; i++)
            {
                FittedWeaponModifier fittedWeaponModifier = user.fittedWeaponModifier.data[i];
                if (fittedWeaponModifier.loadout == loadoutId && fittedWeaponModifier.weaponPossession == weaponPossession)
                {
                    ulong modId = user.possession.GetCopy(fittedWeaponModifier.modifierPossession).item;
                    WeaponModifierSlot modSlot = LobbyNet.instance.Items.weaponModifier.GetCopy(modId).slot;
                    if (modSlot == slot)
                    {
                        AttachMod(modId, modSlot);
                        return;
                    }
                }
            }
            DefaultMods.Mod[] defaultosMods;
            // When the weapon has no defaults entry, the slot stays empty after detaching.
            if (DefaultMods.defaultMods.TryGetValue(weaponName, out defaultosMods))
            {
                DefaultMods.Mod defaultPair = defaultosMods.FirstOrDefault(p => p.slot == slot);
                // A null name means the weapon has no default for this slot, so the slot stays
                // empty.
                if (defaultPair.name == null)
                    return;
                AttachMod(defaultPair.name , defaultPair.slot);
            }
        }
    }
}
