/*
 * Separates a weapon entry (zero) from a mod entry (one).
 */
namespace GameClient.Inventory.Weapons
{
	public enum WeaponModType
	{
		Weapon = 0,
		Mod
	}
}
