/*
 * Byte-backed names of weapon animation clips; Idle is the zero value.
 */
namespace GameClient.Inventory.Weapons
{
	public enum WeaponAnimationClipType : byte
	{
		Idle,

		Show,

		Reload,
		ReloadFull,

		Hide,

		ReloadBegin,
		ReloadEnd,
	}
}
