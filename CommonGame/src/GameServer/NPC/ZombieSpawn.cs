/*
 * Two processors drive zombie spawning through the table store. The spawn-logic processor acts as
 * the throttle. It reads the commander state and description, counts live zombies, and marks spawn
 * points occupied when any positioned entity stands close. It then picks a free point: the one
 * farthest from players, or a random one when there are no players. After that it pushes the next
 * allowed spawn time forward, makes sure shared descriptor rows with id 1 exist, and queues a
 * SpawnZombie request. The spawn processor turns each queued request into a full zombie entity
 * keyed by the request's id and then removes the request.
 */
using System;
using Bepu = BEPUutilities;
using ES;
using Common;
using Common.Game;
using Common.Game.Physics;
using CharacterControllerDesc = Common.Game.CharacterControllerDesc;

namespace GameServer.NPC {
    public static class ZombieSpawn {
        /// <summary>
        /// The queries are prepared once here and captured by the returned local function, so every
        /// call of the returned action reuses them.
        /// </summary>
        public static Action<GameState> MakeProcessorSpawnLogic(QueryExecutor queryExecutor) {
            var zcsQuery = new Query()
                .Join<GameStateTables>()
                .Components((GameStateTables ts) => ts.zombieCommanderState)
                .Prepare(queryExecutor);
            var zcdQuery = new Query()
                .Join<GameStateTables>()
                .Components((GameStateTables ts) => ts.zombieCommanderDesc)
                .Prepare(queryExecutor);
            var zombieQuery = new Query()
                .Join<GameStateTables>()
                .Components((GameStateTables ts) => ts.zombie)
                .Prepare(queryExecutor);
            var spawnPointQuery = new Query()
                .Join<GameStateTables>()
                .Components((GameStateTables ts) => ts.zombieSpawnPoint)
                .Prepare(queryExecutor);
            // This query sees only points whose occupied flag is false. It therefore depends on
            // the flags written by the pass over all spawn points earlier in the same call.
            var freeSpawnPointQuery = new Query()
                .Join<GameStateTables>()
                .Components((GameStateTables ts) => ts.zombieSpawnPoint, (ZombieSpawnPoint c) => !c.occupied)
                .Prepare(queryExecutor);
            var avatarQuery = new Query()
                .Join<GameStateTables>()
                .Components(
                    (GameStateTables ts) => ts.transformation,
                    (GameStateTables ts) => ts.avatar)
                .Prepare(queryExecutor);
            var transformQuery = new Query()
                .Join<GameStateTables>()
                .Components(
                    (GameStateTables ts) => ts.transformation)
                .Prepare(queryExecutor);
            return processSpawnLogic;

            void processSpawnLogic(GameState gs) {
                // The commander state and description are copied out of their tables, and if
                // several rows exist, the last one visited wins. With no description row,
                // maxZombieAmount keeps its default of zero, so the cap check below returns at
                // once.
                ulong zcsId = default;
                ZombieComanderState zcs = default;
                ZombieCommanderDesc zcd = default;
                int zombieCount = default;
                zcsQuery.Exec(gs.tables,
                    (ulong id, ref ZombieComanderState cs) => {
                        zcsId = id;
                        zcs = cs;
                    });
                zcdQuery.Exec(gs.tables,
                    (ulong id, ref ZombieCommanderDesc cd) => {
                        zcd = cd;
                    });
                zombieQuery.Exec(gs.tables,
                    (ulong zombieId, ref Zombie zombie) => {
                        zombieCount++;
                    });

                // Nothing spawns before the commander's next spawn time or while the live zombie
                // count is at the cap. For example, with maxZombieAmount 10 and 10 zombie rows,
                // the call returns here.
                if (zcs.spawnTime > gs.Time || zombieCount >= zcd.maxZombieAmount) {
                    return;
                }

                // find most suitable position to spawn
                ZombieSpawnPoint sp = default;
                float sqdist = default;
                int freeSpawnPointCount = default;

                // Every spawn point is re-evaluated on each call. A point counts as occupied when
                // any entity with a transformation, zombies included, lies within squared distance
                // 3 (about 1.73 units). The flag is written through the ref so that
                // freeSpawnPointQuery filters on it.
                spawnPointQuery.Exec(gs.tables,
                    (ulong spawnId, ref ZombieSpawnPoint spawn) => {
                        var tmpPos = spawn.position;
                        bool occupied = false;
                        transformQuery.Exec(gs.tables,
                            (ulong trId, ref Transformation tr) => {
                                occupied |= Bepu.Vector3.DistanceSquared(tmpPos, tr.position) < 3f;
                            });
                        spawn.occupied = occupied;
                        if (!occupied) {
                            freeSpawnPointCount++;
                        }
                    });

                if (freeSpawnPointCount == 0) {
                    return;
                }

                // With players present, the chosen free point is the one whose nearest avatar is
                // farthest away. Each point keeps its minimum squared distance over all avatars,
                // and the largest minimum wins. For example, free points whose nearest avatars are
                // at squared distances 25 and 100 give the second point.
                if (!gs.tables.avatar.Empty()) {
                    freeSpawnPointQuery.Exec(gs.tables,
                        (ulong spawnId, ref ZombieSpawnPoint spawn) => {
                            float minDist = float.MaxValue;
                            var tmpPos = spawn.position;
                            avatarQuery.Exec(gs.tables,
                                (ulong avatarId, ref Transformation tr, ref Avatar avatar) => {
                                    float dist = Bepu.Vector3.DistanceSquared(tr.position, tmpPos);
                                    minDist = Math.Min(dist, minDist);
                                });
                            // sqdist starts at zero, and a free point has no transformation within
                            // squared distance 3, so its minimum is at least 3. The first free
                            // point therefore always replaces the default sp, and ties keep the
                            // earlier point.
                            if (minDist > sqdist) {
                                sqdist = minDist;
                                sp = spawn;
                            }
                        });
                } else {
                    if (freeSpawnPointCount == 0) {
                        return;
                    }

                    // With no players, the free points are counted down in visiting order and the
                    // one reaching zero is taken. With 3 free points and a draw of 1, the check
                    // sees 1 at the first point and 0 at the second, so the second point is
                    // picked.
                    int randomPoint = gs.NextRandomInt(freeSpawnPointCount);
                    freeSpawnPointQuery.Exec(gs.tables,
                        (ulong spawnId, ref ZombieSpawnPoint spawn) => {
                            if (randomPoint-- == 0) {
                                sp = spawn;
                            }
                        });
                }

                // update spawnTime
                zcs.spawnTime =
                    gs.Time + zcd.minSpawTimeout.ToTicks();
                // Base, not Network (do not want)
                gs.tables.zombieCommanderState.AddReplace(zcsId, zcs);

                // make zombies
                if(!gs.tables.zombieDesc.Exists(1)) {
                    // Descriptor rows with id 1 are created on first need and then shared by every
                    // spawned zombie. An existing row is left as it is, so these literal values
                    // apply only while no row with id 1 exists yet.
                    var d = new ZombieDesc {
                        height        = 1.8f,
                        walkSpeed     = 0.7f,
                        chargeSpeed   = 5f,
                        maxHp         = 100,
                        waypointRadius = 20f, // changing it is dangerous

                        idleTime      = 3f,
                        spawnTime     = 7f,
                        eatTime       = 7f,
                        maxFollowPath = 40f,
                    };
                    gs.tables.zombieDesc.Add(1, d);
                }
                {
                    // The same create-if-missing step repeats for the movement, locator and QTE
                    // descriptors; the nested blocks only scope each local d.
                    if (!gs.tables.movementControllerDesc.Exists(1)) {
                        var d = new MovementControllerDesc {
                            bigAngle = 45f,
                            rotationalSpeed = 135f,
                        };
                        gs.tables.movementControllerDesc.Add(1, d);
                    }
                    {
                        if (!gs.tables.locatorDesc.Exists(1)) {
                            var d = new LocatorDesc {
                                scanRange = 45,
                                followRange = 30,
                                visibleRange = 18,
                                visibleAngle = 150,
                                visibleHeightDiff = 2.5f,
                                followInterval = 0.4f,
                                scanInterval = 1.0f,
                            };
                            gs.tables.locatorDesc.Add(1, d);
                        }
                        {
                            if (!gs.tables.qteDesc.Exists(1)) {
                                var d = new QteDesc {
                                    qteTime = 2f,
                                    qteDistance = 0.838f,
                                    attackAngle = 75f,
                                    attackRange = 1.5f,
                                    attackHeightDiff = 0.8f,
                                };
                                gs.tables.qteDesc.Add(1, d);
                            }
                            // The request gets a fresh entity id from gameEntity and points at the
                            // id-1 descriptors. Its facing comes from the chosen point's rotation
                            // forward vector. This id later becomes the zombie's entity id.
                            gs.tables.spawnZombie.Add(gs.tables.gameEntity.Next(),
                                new SpawnZombie() {
                                    position = sp.position,
                                    direction = sp.rotation.Forward(),
                                    spawnType = sp.type,
                                    desc = 1,
                                    movDesc = 1,
                                    locatorDesc = 1,
                                    qteDesc = 1,
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the processor that turns queued SpawnZombie requests into zombie entities. Each
        /// request is joined with the ZombieDesc row named by its desc field, which supplies speeds
        /// and health.
        /// </summary>
        public static Action<GameState> MakeProcessorSpawnZombie(QueryExecutor queryExecutor) {
            var query =
                new Query()
                .Join<GameStateTables>()
                .Components((GameStateTables ts) => ts.spawnZombie)
                .Join((GameStateTables ts) => ts.spawnZombie, (SpawnZombie c) => c.desc)
                .Components((GameStateTables ts) => ts.zombieDesc)
                .Prepare(queryExecutor);
            return processSpawnZombie;

            void processSpawnZombie(GameState gs) {
                var tables = gs.tables;
                // Requests are removed through a deferred deleter taken before the query, rather
                // than deleted directly while spawnZombie is being iterated.
                var deleter = tables.GetDeferredDeleter(tables.spawnZombie);
                query.Exec(tables, tables,
                    (ulong spawnId, ref SpawnZombie spawn,
                     ulong descId,  ref ZombieDesc desc) => {
                        // The first navigation destination lies 3 units ahead along the spawn
                        // direction. For example, position (10,0,5) facing (0,0,1) gives (10,0,8).
                        var dest = spawn.position + spawn.direction * 3f;
                        // make entity
                        gs.tables.transformation.Add(spawnId,
                            new Transformation {
                                position = spawn.position,
                                rotation = Bepu.Quaternion.Identity
                            });
                        gs.navTables.navAgent.Add(spawnId,
                            new NavAgent {
                                position = spawn.position,
                                destination = dest,
                                maxSpeed = desc.walkSpeed,
                            });
                        // One rotation built from the spawn direction serves as the movement
                        // controller's from and to rotations and as the character controller's
                        // look rotation. The transformation itself starts at identity.
                        var rot =
                            Bepu.Quaternion.LookRotationZeroY(
                                spawn.direction);
                        // From and to rotations are equal, so no turn is pending when the zombie
                        // appears, and the controller starts with suspend set.
                        gs.tables.movementController.Add(spawnId,
                            new MovementController {
                                desc = spawn.movDesc,
                                suspend = true,
                                rotationFrom = rot,
                                rotationTo = rot,
                            });
                        gs.tables.character.Add(spawnId,
                            default(Character));
                        gs.tables.health.Add(spawnId,
                            new Health {
                                hp = desc.maxHp,
                                maxHp = desc.maxHp
                            });
                        // Every zombie gets the first character-controller description from the
                        // physics descriptor tables.
                        var charControllerDesc =
                            gs.phyDescTables.characterController.First();
                        gs.tables.characterController.Add(spawnId,
                            new CharacterController {
                                lookRotation = rot,
                                speedLimitForward = desc.walkSpeed,
                                fixedSpeed = true,
                            });
                        gs.tables.characterControllerDesc.Add(spawnId,
                            new CharacterControllerDesc {
                                controller = charControllerDesc
                            });
                        gs.tables.bodyVelocity.Add(spawnId,
                            new BodyVelocity {
                                linearVelocity = Bepu.Vector3.Zero
                            });
                        gs.tables.characterState.Add(spawnId,
                            new CharacterState {
                                body = CharacterState.Body.Stand,
                                move = CharacterState.Move.Idle,
                                aim =  CharacterState.Aim.Passive,
                                ground = CharacterState.Ground.Ground,
                                whyInAir = CharacterState.AirReason.None,
                            });
                        gs.tables.jumpCooldown.Add(spawnId,
                            new JumpCooldown {
                                power = 1.0f
                            });
                        // The mannequin takes the first physics mannequin description whose type
                        // is HumanoidStand.
                        tables.mannequin.Add(spawnId,
                            new Mannequin {
                                mannequinDesc = gs.phyDescTables.mannequinDesc.First(
                                    (MannequinDesc a) => a.type == MannequinType.HumanoidStand)
                            });
                        // The zombie starts in the Spawn state, timed from now. The desc id stored
                        // here comes from the join, so it equals the request's desc field.
                        gs.tables.zombie.Add(spawnId,
                            new Zombie {
                                desc = descId,
                                state = Zombie.State.Spawn,
                                time = gs.Time,
                                spawnType = spawn.spawnType,
                            });
                        gs.tables.locator.Add(spawnId,
                            new Locator {
                                desc = spawn.locatorDesc,
                                mode = Locator.Mode.Scan,
                            });
                        gs.tables.qte.Add(spawnId,
                            new Qte {
                                desc = spawn.qteDesc
                            });

                        // Each built request is queued for removal so it is consumed. The
                        // components added above under spawnId are the ones KillZombie deletes
                        // when the zombie dies.
                        deleter.Delete(spawnId);
                    });
            }
        }
    }
}
