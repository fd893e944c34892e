/*
 * List selection modes and arsenal item states, declared Locked through Equipped.
 */
namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public enum ItemsListMode
	{
		SelectFirst,
		SelectEquipped,
		SelectCustom,
	}

	public enum ArsenalItemStates
	{
		Locked,

		Unlocked,

		Bought,

		Equipped
	}
}
