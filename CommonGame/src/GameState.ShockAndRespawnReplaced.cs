/*
 * Builds per-tick processors that read and rewrite the game-state tables. Each maker prepares its
 * queries once against a QueryExecutor and returns a closure that runs them on whichever GameState
 * it is given, so the query objects are shared by every call. The shock processors follow each
 * DamageShock row's avatar field to that avatar's rows and raise shock flags there. The respawn
 * processor consumes RespawnAvatar requests and moves the avatar to a spawn point of the team zone
 * it stands in. The auto and command processors gather avatar ids whose AllowRespawn times have
 * passed and hand them to idSetHelp.SetCommandAvatarIsReadyForRespawn.
 */
using System.Linq;
using Net;
using Commands;
using Reflection;
using ES;
using Vector3 = BEPUutilities.Vector3;

namespace Common.Game
{
    // Older makers that a System of the other pieces replaces (InitShock, UpdateShock, respawn);
    // kept out of the build.
    public partial class GameState
    {
        /// <summary>
        /// Consumes shocks: each DamageShock row is deleted in the same pass that sets its avatar's
        /// CharacterSheetParams.shock, so every shock row is applied once. Nothing here sets the
        /// flag back to false.
        /// </summary>
        [ProcessorMaker(ProcessorName.InitShock)]
        public static System.Action<GameState> MakeProcessorInitShock(QueryExecutor queryExecutor)
        {
            // The second Join keys the following components by damageShock.avatar, so the
            // callback's sender is the shocked avatar's id rather than the shock row id.
            var queryShock =
                new Query().
                Join<GameStateTables>().
                Components<DamageShock>(ts => ts.damageShock).
                Join<GameStateTables>(ts => ts.damageShock, c => c.avatar).
                Components<CharacterSheetParams>(ts => ts.characterSheetParams).
                Prepare(queryExecutor);

            return gs =>
            {
                queryShock.Exec(
                    gs.tables,
                    (ulong taskID, ref DamageShock damage, ulong sender, ref CharacterSheetParams charSheetParams) =>
                    {
                        gs.tables.damageShock.Delete(taskID);
                        charSheetParams.shock = true;
                    });
            };
        }
        /// <summary>
        /// Recomputes isShocked from scratch on each run. It first clears the flag on every
        /// controller, then sets it for each avatar that still has a DamageShock row. Swapping the
        /// two queries would leave every flag false. Rows are not deleted here, so an avatar counts
        /// as shocked for as long as its row exists.
        /// </summary>
        [ProcessorMaker(ProcessorName.UpdateShock)]
        public static System.Action<GameState> MakeProcessorUpdateShock(QueryExecutor queryExecutor)
        {
            
            var queryResetShock =
                new Query().
                Join<GameStateTables>().
                Components<CharacterController>(ts => ts.characterController).
                Prepare(queryExecutor);
                
            var queryCalcShock =
                new Query().
                Join<GameStateTables>().
                Components<DamageShock>(ts => ts.damageShock).
                Join<GameStateTables>(ts => ts.damageShock, c => c.avatar).
                Components(ts => ts.characterController, ts => ts.characterSheetParams).
                Prepare(queryExecutor);

            return gs =>
            {
                queryResetShock.Exec(
                    gs.tables,
                    (ulong playerID, ref CharacterController charController) =>
                    {
                        charController.isShocked = false;
                    });
                queryCalcShock.Exec(
                    gs.tables,
                    (ulong damageID, ref DamageShock damage, ulong player, ref CharacterController charController, ref CharacterSheetParams charSheetParams) =>
                    {
                        charController.isShocked = true;
                    });
            };
        }

        /// <summary>
        /// Returns false when any avatar other than ignoreAvatarID stands within distance 1 of the
        /// spawn point. Comparing the squared length with 1f avoids a square root because 1 squared
        /// is 1. For example, an avatar offset by (0.6, 0, 0.6) gives 0.36 + 0.36 = 0.72 &lt;= 1,
        /// so the spot is taken.
        /// </summary>
        static System.Func<GameState, SpawnZone, ulong, bool> MakeProcessorIsSpawnAvailable(QueryExecutor queryExecutor)
        {
            var avatarQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.avatar, ts => ts.transformation).
                Prepare(queryExecutor);

            return (gs, currentSpawn, ignoreAvatarID)=>
            {
                // Starts as true, so an empty avatar table reports the spot as free. The scan has
                // no early exit and visits every avatar.
                bool result = true;
                avatarQuery.Exec(
                    gs.tables,
                    (ulong avatarID, ref Avatar avatar, ref Transformation transformation) =>
                    {
                        if (avatarID != ignoreAvatarID && (transformation.position - currentSpawn.point).LengthSquared() <= 1f)
                        {
                            result = false;
                        }
                    });
                return result;
            };
        }
        /// <summary>
        /// Moves each requested avatar to a spawn point of the zone it currently stands in, if that
        /// zone belongs to the avatar's team.
        /// </summary>
        [ProcessorMaker(ProcessorName.RespawnAvatars)]
        public static System.Action<GameState> MakeProcessorRespawnAvatars(QueryExecutor queryExecutor)
        {
            var query =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.respawnAvatar, ts => ts.client).
                Prepare(queryExecutor);

            var avatarQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.transformation, ts => ts.avatar).
                Prepare(queryExecutor);

            var transformQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.transformation).
                Prepare(queryExecutor);

            var spawnZoneQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.spawnZone).
                Prepare(queryExecutor);

            var spawnPointQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.spawnPoint).
                Join<GameStateTables>(ts => ts.spawnPoint, a => a.spawnZone).
                Components(ts => ts.spawnZone).
                Prepare(queryExecutor);
            
            var IsSpawnAvailable = MakeProcessorIsSpawnAvailable(queryExecutor);

            
            return
                gs =>
                {
                    query.Exec(gs.tables, (ulong id, ref RespawnAvatar reply, ref Client client) =>
                    {
                        // The request is deleted before any check. This means a request dropped by
                        // a later return is still consumed and is not retried on the next run.
                        gs.tables.respawnAvatar.Delete(id);

                        if (reply.avatarID == 0)
                        {
                            return;
                        }

                        Avatar avatar = default(Avatar);
                        if (!gs.tables.avatar.TryGetCopy(reply.avatarID, out avatar))
                        {
                            return;
                        }

                        // If the avatar has no transformation row and GetCopyOrNew throws
                        // KeyNotFoundException, the request is dropped silently.
                        Transformation transform;
                        try
                        {
                            transform = gs.tables.transformation.GetCopyOrNew(reply.avatarID);
                        }
                        catch (System.Collections.Generic.KeyNotFoundException)
                        {
                            return;
                        }

                        // Finds the first zone whose inclusive box holds the avatar's current
                        // position and whose team equals avatar.team. A result of 0 means no zone
                        // matched. For example, a position of (5, 0, 5) with X 0..10, Y -1..1, Z
                        // 0..10 and the same team matches. A team mismatch inside the same box
                        // does not match.
                        var spawns =
                            spawnZoneQuery.First(gs.tables,
                                (ulong e, ref SpawnZone spawnZone) =>
                                {
                                    var shouldSwitch =
                                        transform.position.X >= spawnZone.pointX1 &&
                                            transform.position.X <= spawnZone.pointX2 &&

                                        transform.position.Y >= spawnZone.pointY1 &&
                                            transform.position.Y <= spawnZone.pointY2 &&

                                        transform.position.Z >= spawnZone.pointZ1 &&
                                            transform.position.Z <= spawnZone.pointZ2;
                                    return shouldSwitch && spawnZone.team == avatar.team;
                                });
                        if (spawns == 0)
                            return;

                        // The first lambda keeps spawn points joined to zone id spawns, and the
                        // second projects the point's position. As a side effect it copies the
                        // point's rotation into the captured transform before the position is
                        // assigned.
                        transform.position =
                            spawnPointQuery
                                .FirstAssign(
                                    gs.tables,
                                    (ulong e, ref SpawnPoint spawnPoint, ulong sz1, ref SpawnZone spawnZone1) =>
                                        sz1 == spawns,
                                    (ulong spId, ref SpawnPoint p, ulong z, ref SpawnZone spawnZone) =>
                                    {
                                        transform.rotation = p.rotation;
                                        return p.point;
                                    });
                        
                        // transform is a copy, so without writing it back both the new position
                        // and the new rotation would be lost.
                        gs.tables.transformation.AddReplace(reply.avatarID, transform);
                    });
                };
        }


        /// <summary>
        /// Each run collects every AllowRespawn id with autoRespawnTime &lt;= the query's time and
        /// passes that set on.
        /// </summary>
        [ProcessorMaker(ProcessorName.AutoRespawnAvatars)]
        public static System.Action<GameState> MakeProcessorAutoRespawnAvatars(QueryExecutor queryExecutor)
        {
            var query =
                new Query().
                Join<GameStateTables>().
                Components<AllowRespawn>((ts, t) => ts.allowRespawn, (c, t) => c.autoRespawnTime <= t).
                Prepare(queryExecutor);
            var idTables = new IdTables();
            return
                gs =>
                {
                    // A fresh IdTables on each run keeps ids from earlier runs out of the set.
                    var readyTables = new IdTables();
                    query.Exec(
                        gs.tables,
                        closure =>
                            (readyTables.ids.AssignSet(closure.id)),
                        readyTables
                    );
                    idSetHelp.SetCommandAvatarIsReadyForRespawn(gs, readyTables.ids);
                };
        }
        /// <summary>
        /// Handles a respawn command carrying an array of avatar ids. The IdTables join limits the
        /// query to those requested ids, and the AllowRespawn filter keeps only avatars whose
        /// afterTime &lt;= the query's time.
        /// </summary>
        public static System.Action<GameState, Command> MakeProcessorRespawnCommands(QueryExecutor queryExecutor)
        {
            var query =
                new Query().
                Join<IdTables>().
                Components<EmptyIdComponent>(ts => ts.ids).
                Join<GameStateTables>().
                Components<AllowRespawn>((ts, t) => ts.allowRespawn, (c, t) => c.afterTime <= t).
                Prepare(queryExecutor);
            // There is one IdTables per made processor, and it is reused by every call.
            var tmpIdList = new IdTables();
            return (gs, rcCmd)=>
                {
                    var requestedAvatarIDs = rcCmd.ReadArray<ulong>();
                    // Clearing first is needed because tmpIdList outlives each call. Without it,
                    // ids requested by earlier commands would be considered again.
                    tmpIdList.ids.Clear();
                    foreach (var id in requestedAvatarIDs)
                    {
                        tmpIdList.ids.Add(id);
                    }
                    query.Exec(
                        gs.tables,
                        closure =>
                            (tmpIdList.ids.AssignSet(closure.id)),
                        tmpIdList
                    );
                    idSetHelp.SetCommandAvatarIsReadyForRespawn(gs, tmpIdList.ids);
                    // The ids are read and applied before the command goes back to the pool, so
                    // rcCmd must not be touched after this line.
                    rcCmd.ReturnToPool();
                };
        }
    }
}
