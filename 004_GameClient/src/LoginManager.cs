namespace GameClient
{
	/// <summary>
	/// Signs the player in to the lobby. Created with the network-dependent services; the sign-in itself is driven
	/// from the main menu.
	/// </summary>
	public class LoginManager
	{
		public static LoginManager instance;

		public LoginManager()
		{
			instance = this;
			ClientMonitor.logger.Log(Common.Debug.LogTag.PROGRAM_FLOW, "Login manager created");
		}
	}
}
