/*
 * Turns each death record whose victim is a zombie into a corpse. The query joins death rows to
 * zombie rows through the death's victim id. For each match, any QTE fight the zombie is attacking
 * in is dropped, KillZombie strips the zombie's components, and a corpse row is written under the
 * same entity id with the death's damage type and a removal time.
 */
using Common;
using Common.Game;
using Common.Game.Physics;
using ES;
using Bepu = BEPUutilities;

namespace GameServer.NPC {
    public static class ZombieDeath {
        public static System.Action<GameState> MakeProcessDeath(QueryExecutor queryExecutor) {
            var query =
                new Query()
                .Join<GameStateTables>()
                .Components((GameStateTables ts) => ts.death)
                .Join((GameStateTables ts) => ts.death, (Death c) => c.victim)
                .Components((GameStateTables ts) => ts.zombie)
                .Prepare(queryExecutor);
            return processDeath;

            void processDeath(GameState gs) {
                var tables = gs.tables;
                query.Exec(tables, tables,
                    (ulong deathID, ref Death death, ulong zombieID, ref Zombie zombie) => {
                        // remove qte
                        ulong qteFightId =
                            tables.qteFight.First((QteFight x) => x.attacker == zombieID);
                        // The default id means First found no QTE fight with this zombie as
                        // attacker, so there is nothing to delete.
                        if (qteFightId != default) {
                            tables.qteFight.Delete(qteFightId);
                        }

                        // remove tables
                        KillZombie(gs, zombieID);

                        // The corpse reuses the zombie's entity id after its other components are
                        // gone. AddReplace overwrites an existing corpse instead of adding
                        // another. The destroy time is the current time plus 8 converted to ticks.
                        tables.corpse.AddReplace(zombieID, new Corpse {
                            destroyTime = gs.Time + ToTicksExtension.ToTicks(8),
                            dmgType = death.dmgType
                        });
                    });
            }
        }
        /// <summary>
        /// Deletes the components the spawn processor gives a zombie, plus characterSheet and the
        /// nav agent held in the separate nav tables. The death row itself is not touched here.
        /// </summary>
        static void KillZombie(GameState gs, ulong id) {
            var tables = gs.tables;
            tables.transformation.Delete(id);
            gs.navTables.navAgent.Delete(id);
            tables.movementController.Delete(id);
            tables.character.Delete(id);
            tables.health.Delete(id);
            tables.characterController.Delete(id);
            tables.characterControllerDesc.Delete(id);
            tables.jumpCooldown.Delete(id);
            tables.characterSheet.Delete(id);
            tables.characterState.Delete(id);
            tables.bodyVelocity.Delete(id);
            tables.zombie.Delete(id);
            tables.locator.Delete(id);
            tables.qte.Delete(id);
            tables.mannequin.Delete(id);
        }
    }
}
