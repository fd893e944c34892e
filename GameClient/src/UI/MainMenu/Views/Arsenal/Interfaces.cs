/*
 * Callbacks an observer receives when an arsenal item or category is selected.
 */
namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public interface IArsenalItemObjectObserver
	{
		void SelectItem(EquipItemInfo item);
	}

	public interface ICategoryFilterObserver
	{
		void SelectCategory(ItemCategory category);
	}
}
