/*
 * View shown from either an item info or a possession, then hidden.
 */
namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public interface IRecipeView
	{
		void Show(EquipItemInfo item);

		void Show(EquipItemPossession possession);

		void Hide();
	}
}
