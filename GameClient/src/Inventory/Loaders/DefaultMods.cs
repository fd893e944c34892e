/*
 * Static table mapping a weapon resource name to the mods it carries by default; each of the four
 * entries lists one sight mod in the Sight slot. The static constructor fills it once, and it
 * remains a public, mutable dictionary.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    internal static class DefaultMods
    {
        public struct Mod
        {
            public string name;
            public WeaponModifierSlot slot;
        }

        public static Dictionary<string, Mod[]> defaultMods = new Dictionary<string, Mod[]>();

        static DefaultMods()
        {
            defaultMods.Add("dragunov", new Mod[] { new Mod() { name = "sight_dragunov", slot = WeaponModifierSlot.Sight }, });
            defaultMods.Add("m24", new Mod[] { new Mod() { name = "sight_m24", slot = WeaponModifierSlot.Sight }, });
            defaultMods.Add("famas", new Mod[] { new Mod() { name = "sight_famas", slot = WeaponModifierSlot.Sight }, });
            defaultMods.Add("m90", new Mod[] { new Mod() { name = "sight_m90", slot = WeaponModifierSlot.Sight }, });
        }
        
    }
}
