/*
 * Holds the possession currently chosen in the upgrades window.
 */
using Common;
namespace GameClient.UI.MainMenu.Models.ArsenalWindow
{
	public class UpgradesWindowModel
	{
		public EquipItemPossession CurrentItem;
	}
}
