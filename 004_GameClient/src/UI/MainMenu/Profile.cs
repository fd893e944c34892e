using GameClient.Network;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// The signed-in player. Level and experience are the amounts of the level and experience items the account
	/// owns in LobbyNet's user tables.
	/// </summary>
	public class Profile
	{
		public ulong UserId { get; set; }

		public int Level { get { return OwnedAmount(ItemsManager.Instance.LevelId); } }

		public int Experience { get { return OwnedAmount(ItemsManager.Instance.ExperienceId); } }

		private int OwnedAmount(ulong item)
		{
			var possession = LobbyNet.instance.Users.possession;
			int amount = 0;
			for (int i = 0; i < possession.count; i++) {
				if (possession.data[i].account == UserId && possession.data[i].item == item) {
					amount += possession.data[i].amount;
				}
			}
			return amount;
		}
	}
}
