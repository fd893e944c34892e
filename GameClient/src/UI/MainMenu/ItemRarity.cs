/*
 * Rarity grades in declaration order; none is the zero default.
 */
namespace GameClient.UI.MainMenu
{
	public enum ItemRarity
	{
		none,
		normal,
		good,
		rare,
		epic,
		legendary
	}
}
