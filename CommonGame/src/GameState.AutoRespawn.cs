/*
 * Builds the per-tick processors that queue avatar respawns into the respawnAvatar table. One
 * respawns every client whose automatic respawn time has come. The other respawns only the client
 * whose current-tick command presses Respawn, once that client's afterTime allows it.
 */
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUutilities;
using static Common.Game.Commands;
using Common.Game.Input;
using BEPUphysics.Entities;

namespace Common.Game {
public partial class GameState {
	public delegate void CardFieldProcessorDelegate (ref CharacterSheetParams charSheetParams, float value);

	public delegate void CardModificatorDelegate (ref CharacterSheetParams charSheetParams);

	public enum WeaponState {
		BrandNew = 0,
		Worn = 1,
		Broken = 2,
	}

	#region game progress

	[ProcessorMaker(ProcessorName.AutoRespawnAvatars)]
	public static System.Action<GameState> MakeProcessorAutoRespawnAvatars (ES.QueryExecutor queryExecutor)
	{
		var all = new RespawnAllQuery ();
		// The filter receives gs.Time from Exec. With autoRespawnTime 90, the client matches at
		// tick 90 and on every later tick while its allowRespawn row exists.
		all.query = new ES.Query ().Join<GameStateTables> ().Components (ts => ts.allowRespawn, (c, t) => c.autoRespawnTime <= t).Prepare (queryExecutor);
		return all.Run;
	}

	/// <summary>Respawns the commanding client when it presses respawn and is allowed to.</summary>
	public static System.Action<GameState, Command> MakeProcessorRespawnCommands (ES.QueryExecutor queryExecutor)
	{
		var one = new RespawnOneQuery ();
		one.query = new ES.Query ().Join<ES.IdTables> ().Components (ts => ts.ids)
			.Join<GameStateTables> ().Components (ts => ts.allowRespawn, (c, t) => c.afterTime <= t).Prepare (queryExecutor);
		one.tmpIdList = new ES.IdTables ();
		return one.Run;
	}

	private sealed class RespawnAllQuery {
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1t<AllowRespawn>.Prepared query;

		public void Run (GameState gs)
		{
			query.Exec (gs.tables, gs.Time, delegate(ulong clientID, ref AllowRespawn allow) {
				// AddReplace keeps one queued respawn per client even when the query matches on
				// several ticks.
				gs.tables.respawnAvatar.AddReplace (clientID);
			});
		}
	}

	// Player is pushing the respawn button, respawn him.

	private sealed class RespawnOneQuery {
		public ES.Query.Entity1JoinTo0By0<ES.IdTables>.E1Components1c<ES.EmptyIdComponent>.Entity2JoinTo1ByID<GameStateTables>.E2Components1t<AllowRespawn>.Prepared
			query;
		public ES.IdTables tmpIdList;

		public void Run (GameState gs, Command command)
		{
			// Commands stamped with a different tick are ignored. For example, client 7 pressing
			// Respawn at tick 100 with afterTime 90 is queued, but with afterTime 120 it is not.
			if (command.time == gs.Time && (command.buttons & Buttons.Respawn) != 0) {
				// The scratch table is shared between calls, so it is cleared first. Otherwise
				// earlier clients would join again and be respawned too.
				tmpIdList.ids.Clear ();
				tmpIdList.ids.Add (command.client);
				// The join by ID restricts the query to the single commanding client, and only if
				// it has an allowRespawn row.
				query.Exec (tmpIdList, gs.tables, gs.Time, delegate(ulong tmpId, ref ES.EmptyIdComponent tmp, ulong clientID, ref AllowRespawn allow) {
					gs.tables.respawnAvatar.AddReplace (clientID);
				});
			}
		}
	}
	#endregion
}
}
