using System;

namespace Common.Lobby
{
	/// <summary>
	/// Profile changes that the lobby makes, repeated on a local copy of the profile once the
	/// lobby has confirmed them (or made locally for a match without a lobby).
	/// </summary>
	public static class Functions
	{
		/// <summary>Puts a possession into a slot of a loadout, replacing what the slot held.</summary>
		public static void EquipPossession(UserTables users, ulong equippedId, ulong loadout, ulong possession, EquipmentSlot slot)
		{
			users.equipped.RemoveAll(e => e.loadout == loadout && e.slot == slot);
			users.equipped.AddReplace(equippedId, new Equipped { loadout = loadout, possession = possession, slot = slot });
		}

		public static void UnequipPossession(UserTables users, ulong loadout, EquipmentSlot slot)
		{
			users.equipped.RemoveAll(e => e.loadout == loadout && e.slot == slot);
		}

		/// <summary>Fits a modifier to a weapon; a modifier is fitted to one weapon per loadout.</summary>
		public static void EquipWeaponModifier(UserTables users, ulong equippedId, ulong loadout, ulong weaponPossession, ulong modifierPossession)
		{
			users.fittedWeaponModifier.RemoveAll(f => f.loadout == loadout && f.modifierPossession == modifierPossession);
			users.fittedWeaponModifier.AddReplace(equippedId, new FittedWeaponModifier
			{
				loadout = loadout,
				weaponPossession = weaponPossession,
				modifierPossession = modifierPossession,
			});
		}

		public static void UnequipWeaponModifier(UserTables users, ulong loadout, ulong weaponPossession, ulong modifierPossession)
		{
			users.fittedWeaponModifier.RemoveAll(f => f.loadout == loadout && f.weaponPossession == weaponPossession
				&& f.modifierPossession == modifierPossession);
		}

		/// <summary>
		/// The last part of a chest's opening time that is free: one minute per player level, the
		/// level being the amount of the level item the account owns.
		/// </summary>
		public static TimeSpan GetExtractFreeTime(UserTables users, ulong account, ulong levelItem)
		{
			int level = 0;
			for (int i = 0; i < users.possession.count; ++i)
			{
				if (users.possession.data[i].account == account && users.possession.data[i].item == levelItem)
					level += users.possession.data[i].amount;
			}
			return TimeSpan.FromMinutes(level);
		}
	}
}
