/*
 * Contract for a match worker that exposes match state to callers. It gives access to the game
 * state, local input, identities, timing and timeout values, packet-loss and ping flags, and debug
 * traffic counters. Its operations are Start, ProcessMatch and GetRespawnTime.
 */
namespace Common.Game
{
	using ES;
	using BEPUutilities;

	public interface IGameMatchWorker
	{
		IdTables helperIdList { get; }
		GameState gamestate { get; }
		/// <summary>
		/// The only settable value among the identity and input members.
		/// </summary>
		GameMatchBase.LocalInput localInput { get; set; }

		/// <summary>
		/// Exposed as a plain object so callers can share one instance to lock on.
		/// </summary>
		object LockObject { get; }
		bool forceStop { get; set; }
		bool hideLoadingScreen { get; set; }
		float cameraYOffset { get; set; }
		float fallSpeed { get; set; }
		int deathTime { get; set; }
		bool gsTimeout { get; }
		bool matchResultRecieved { get; set; }

		ulong matchId { get; }
		ulong localUserID { get; }
		ulong localClientID { get; }
		ulong localAvatarID { get; }
		bool replayMode { get; }
		int localTime { get; }
		int lastReceivedTime { get; }
		int respawnCount { get; }

		long GSCurrentTimeout { get; }
		long DataCurrentTimeout { get; }
		bool isPacketLoss { get; }
		bool isHighPing { get; }

		int podkrutka { get; }
		int netLerpTime { get; }
		int netServerTime { get; }
		int idleTickCount { get; }
		int extrapolatedTickCount { get; }
		int serverCommandLoss { get; }

		// debug
		bool applyTimeout { get; }
		int applyLagMin { get; }
		int applyLagMax { get; }
		int debugShowLead { get; }
		int debugShowTicksPerFrame { get; }
		int debugShowRawTicksPerFrame { get; }
		float packetsSentLost { get; }
		float packetsRecvLost { get; }
		int totalIncomingBytesPerSecGamestate { get; }
		int totalIncomingBytesPerSecMatchstate { get; }
		int totalIncomingBytesPerSecAchievements { get; }
		int totalOutgoingBytesPerSecCmd { get; }
		int totalOutgoingCountCommand { get; }
		int totalOutgoingCountCommandSelf { get; }
		int totalCommandSize { get; }
		ES.Table<PossessionHealth> possessionHealthUpdate { get; }

		/// <summary>
		/// These three methods are the interface's only operations; every other member is a
		/// property.
		/// </summary>
		void Start();
		void ProcessMatch();
		int GetRespawnTime();
	}
}
