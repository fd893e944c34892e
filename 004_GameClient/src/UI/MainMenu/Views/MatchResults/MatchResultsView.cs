using GameClient.Network;
using UnityEngine;

namespace GameClient.UI.MainMenu.Views.MatchResults
{
	/// <summary>
	/// The main menu's match results panel, a colleague of the main menu.
	/// </summary>
	public class MatchResultsView : MonoBehaviour, IColleague<MainMenuInfo>
	{
		/// <summary>
		/// The player's rating (league and score) when the lobby last confirmed a match; the results are shown
		/// against it.
		/// </summary>
		public static Common.Rating LastFixedRating { get; private set; }

		public static void UpdateLastFixedRating()
		{
			var rating = LobbyNet.instance.Users.rating;
			if (rating.count > 0)
			{
				LastFixedRating = rating.data[0];
			}
		}

		public void SetMediator(IMediator<MainMenuInfo> mediator)
		{
		}

		public void Notify(MainMenuInfo info)
		{
		}
	}
}
