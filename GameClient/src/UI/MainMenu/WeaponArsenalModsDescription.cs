/*
 * Describes where mod icons are placed and which weapon modifier slot each one belongs to.
 * ExtraTypes lists the nested types, in the same way as WeaponModelDescription.ExtraTypes, which
 * is passed to DeserializeCustomObject.
 */
using System;
using Common;

namespace GameClient.UI.MainMenu
{
    public class WeaponArsenalModsDescription
    {
        public static readonly Type[] ExtraTypes = new[] { typeof(ModIcon), typeof(WeaponModifierSlot) };

        public struct ModIcon
        {
            public float posX;
            public float posY;
            public WeaponModifierSlot slot;
        }

        public ModIcon[] modIcons;
    }
}
