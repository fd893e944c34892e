/*
 * Observer for league award changes; params lets callers pass zero or more rewards.
 */
namespace GameClient.UI.MainMenu.Views
{
	public interface ILeagueAwardViewObserver
	{
		void ProcessLeagueAwardUpdated (ulong league, LeagueAwardState state);
		void ProcessAwardReceived(string awardName, params RewardsScreen.RewardDescription[] receivedItems);
	}
}
