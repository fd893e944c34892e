/*
 * Names the two item animation clips, each stored as a byte.
 */
namespace GameClient.Inventory.Items
{
	public enum ItemAnimationClipType : byte
	{
		Knife,
		Grenade
	}
}
