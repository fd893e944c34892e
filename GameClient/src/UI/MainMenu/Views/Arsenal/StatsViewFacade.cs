/*
 * Routes stats to the weapon panel or the clothes panel by the item's slot and hides the other
 * one. The primary weapon uses the weapon panel, any slot whose bits all fall within the clothes
 * slot mask uses the clothes panel, and any other slot hides both.
 */
using Common;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
	public sealed class StatsViewFacade
	{
		private WeaponStatsView weaponStatsView;
		private ClothesStatsView clothesStatsView;

		public StatsViewFacade(WeaponStatsView weaponStatsView, ClothesStatsView clothesStatsView)
		{
			this.weaponStatsView = weaponStatsView;
			this.clothesStatsView = clothesStatsView;
		}

		public void Show(EquipItemStats stats, EquipItemInfo item)
		{
			if (item.Slot == EquipmentSlot.PrimaryWeapon)
			{
				clothesStatsView.Hide();
				weaponStatsView.Show(item, stats);
			}
			else if ((item.Slot & ItemsManager.Instance.clothesSlots) == item.Slot)
			{
				weaponStatsView.Hide();
				clothesStatsView.Show(stats, item.Slot);
			}
			else
			{
				weaponStatsView.Hide();
				clothesStatsView.Hide();
			}
		}

		public void Hide()
		{
			weaponStatsView.Hide();
			clothesStatsView.Hide();
		}
	}
}
