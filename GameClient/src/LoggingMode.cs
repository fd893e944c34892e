namespace GameClient
{
	/// <summary>
	/// Numeric values may be stored in settings, so keep Disabled at 0 and LogAll at 1 when adding
	/// modes.
	/// </summary>
	public enum LoggingMode
	{
		/// <summary>
		/// Logging is disabled
		/// </summary>
		Disabled = 0,

		/// <summary>
		/// All logging are logged
		/// </summary>
		LogAll = 1,

		/// <summary>
		/// Only logging with IDs included in IDs list are logged
		/// </summary>
		LogByIdList,
	};
}
