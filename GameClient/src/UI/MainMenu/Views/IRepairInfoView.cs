/*
 * View contract that shows repair info for one possession and hides it.
 */
namespace GameClient.UI.MainMenu.Views
{
	public interface IRepairInfoView
	{
		void Show (EquipItemPossession item);
		void Hide ();
	}
}
