/*
 * Builds the per-tick game processors for sniper breathing sway, suicide, grenades, mines, kick
 * warnings and avatar creation, each registered through a ProcessorMaker-tagged factory that
 * prepares its queries against the QueryExecutor and returns the system's Exec as an
 * Action<GameState>. All systems read and write the shared gs.tables, and every new entity id is
 * taken from gameEntity.Next(). Avatar creation spans two processors: CreateAvatars builds the
 * avatar rows and writes avatarID back into each CreateAvatar row, and PostCreateAvatars reads
 * those rows and then clears createAvatar and equipAvatarLoadout. Mines and grenades are driven by
 * time filters: a mine's activationTime and explosionTime, and a grenade's explosionTime, are
 * compared against gs.Time inside the prepared queries.
 */
using System;
using ES;
using ES.Active;
using static ES.Query;
using BEPUutilities;
using Common.Debug;
using Common.Game.Physics;

namespace Common.Game
{
    public partial class GameState
    {
        [ProcessorMaker(ProcessorName.SniperSway)]
        public static Action<GameState> MakeProcessorSniperSway(QueryExecutor queryExecutor)
        {
            var system = new CharacterStateSystem();
            // Visits every entity that has all five components, so an avatar that is missing any
            // one of them (for example SniperSway) gets no breathing update at all.
            system.query = new Query().Join<GameStateTables>()
                .Components(ts => ts.characterSheetParams, ts => ts.aiming, ts => ts.sniperSway, ts => ts.characterState, ts => ts.endurance).Prepare(queryExecutor);
            return system.Exec;
        }

        [ProcessorMaker(ProcessorName.Suicide)]
        public static Action<GameState> MakeProcessorSuicide(QueryExecutor queryExecutor)
        {
            var system = new SuicideActionSystem();
            // Each Suicide input action is joined through its suicider field to the avatar it
            // names; actions whose suicider has no Avatar row produce no callback.
            system.query = new Query().Join<InputActionTables>().Components(ts => ts.suicide)
                .Join<GameStateTables>(ts => ts.suicide, c => c.suicider).Components(ts => ts.avatar).Prepare(queryExecutor);
            return system.Exec;
        }

        [ProcessorMaker(ProcessorName.ThrowGrenade)]
        public static Action<GameState> MakeProcessorThrowGrenade(QueryExecutor queryExecutor)
        {
            var system = new ThrowGrenadeSystem();
            // The throw trigger joins each ThrowGrenade input action by its owner to that avatar's
            // grenade state, while the swing query below walks every avatar independently of input
            // so that swings and cooldowns keep advancing on ticks with no action.
            system.triggerThrowQuery = new Query().Join<InputActionTables>().Components(ts => ts.throwGrenade)
                .Join<GameStateTables>(ts => ts.throwGrenade, c => c.owner).Components(ts => ts.avatar, ts => ts.grenadeState, ts => ts.characterSheetParams).Prepare(queryExecutor);
            system.updateSwingQuery = new Query().Join<GameStateTables>()
                .Components(ts => ts.avatar, ts => ts.transformation, ts => ts.grenadeState, ts => ts.look, ts => ts.characterSheetParams).Prepare(queryExecutor);
            return system.Exec;
        }

        [ProcessorMaker(ProcessorName.CheckGrenade)]
        public static Action<GameState> MakeProcessorCheckGrenade(QueryExecutor queryExecutor)
        {
            var system = new GrenadeExplosionSystem();
            system.queryGrenade = new Query().Join<GameStateTables>()
                .Components(ts => ts.grenade, (c, t) => c.explosionTime <= t, ts => ts.transformation).Prepare(queryExecutor);
            return system.Exec;
        }

        [ProcessorMaker(ProcessorName.UpdateKickWarning)]
        public static Action<GameState> MakeProcessorUpdateKickWarning(QueryExecutor queryExecutor)
        {
            var system = new KickMessageSystem();
            system.query = new Query().Join<GameStateTables>().Components(ts => ts.kickMessage).Prepare(queryExecutor);
            return system.Exec;
        }

        [ProcessorMaker(ProcessorName.CheckMine)]
        public static Action<GameState> MakeProcessorCheckMine(QueryExecutor queryExecutor)
        {
            var system = new MineActivationSystem();
            // Mines are returned only once their activationTime has been reached;
            // MineActivationSystem pushes activationTime to MaxTime after triggering, which
            // removes the mine from this query on later ticks.
            system.queryMine = new Query().Join<GameStateTables>()
                .Components(ts => ts.mine, (c, t) => c.activationTime <= t, ts => ts.transformation).Prepare(queryExecutor);
            // Zombies and avatars are queried separately because zombies trigger a mine regardless
            // of team while avatars are filtered by the owner's team.
            system.queryZombie = new Query().Join<GameStateTables>().Components(ts => ts.zombie, ts => ts.transformation).Prepare(queryExecutor);
            system.queryAvatar = new Query().Join<GameStateTables>().Components(ts => ts.avatar, ts => ts.transformation).Prepare(queryExecutor);
            return system.Exec;
        }

        [ProcessorMaker(ProcessorName.KillMine)]
        public static Action<GameState> MakeProcessorKillMine(QueryExecutor queryExecutor)
        {
            var system = new DestroyMineSystem();
            // Selects mines whose explosionTime has passed and joins each to its owner's Avatar
            // row to obtain the owner's client for the damage record.
            system.queryMine = new Query().Join<GameStateTables>().Components(ts => ts.mine, (c, t) => c.explosionTime <= t)
                .Join<GameStateTables>(ts => ts.mine, c => c.owner).Components(ts => ts.avatar).Prepare(queryExecutor);
            return system.Exec;
        }

        [ProcessorMaker(ProcessorName.CreateAvatars)]
        public static Action<GameState> MakeProcessorCreateAvatars(QueryExecutor queryExecutor)
        {
            var system = new CreateAvatarSystem();
            system.query = new Query().Join<GameStateTables>().Components(ts => ts.createAvatar).Prepare(queryExecutor);
            // Chain: Equipped row → its loadout's EquipAvatarLoadout row (created in
            // CreateAvatarSystem) → the avatar that row points to → the Possession named by
            // Equipped.possession → the Item owned by that possession, giving one callback per
            // equipped item of each newly spawned avatar.
            system.equipQuery = new Query().Join<UserTables>().Components(ts => ts.equipped)
                .Join<GameStateTables>(ts => ts.equipped, c => c.loadout).Components(ts => ts.equipAvatarLoadout)
                .Join<GameStateTables>(ts => ts.equipAvatarLoadout, c => c.avatar).Components(ts => ts.avatar, ts => ts.currentWeapon)
                .JoinTo1<UserTables>(ts => ts.equipped, c => c.possession).Components(ts => ts.possession)
                .Join<ItemTables>(ts => ts.possession, c => c.item).Components(ts => ts.item).Prepare(queryExecutor);
            // Lists every fitted weapon modifier with its possession and the modifier item;
            // matching to a particular weapon is done inside CreateAvatarSystem by comparing
            // weaponPossession.
            system.weaponModsQuery = new Query().Join<UserTables>().Components(ts => ts.fittedWeaponModifier)
                .Join<UserTables>(ts => ts.fittedWeaponModifier, c => c.modifierPossession).Components(ts => ts.possession)
                .Join<ItemTables>(ts => ts.possession, c => c.item).Components(ts => ts.item, ts => ts.weaponModifier).Prepare(queryExecutor);
            return system.Exec;
        }

        [ProcessorMaker(ProcessorName.PostCreateAvatars)]
        public static Action<GameState> MakeProcessorPostCreateAvatars(QueryExecutor queryExecutor)
        {
            var system = new SpawnAvatarSystem();
            // Joins each CreateAvatar request through the avatarID that CreateAvatarSystem wrote
            // into it, so this processor finds nothing useful unless CreateAvatars has already run
            // on the same requests.
            system.querySpawn = new Query().Join<GameStateTables>().Components(ts => ts.createAvatar)
                .Join<GameStateTables>(ts => ts.createAvatar, c => c.avatarID).Components(ts => ts.characterSheetParams).Prepare(queryExecutor);
            system.queryWeapon = new Query().Join<GameStateTables>().Components(ts => ts.weaponAmmo, ts => ts.characterSheetParams).Prepare(queryExecutor);
            system.queryMine = new Query().Join<GameStateTables>().Components(ts => ts.mineBag, ts => ts.equippedItem).Prepare(queryExecutor);
            system.queryBeacon = new Query().Join<GameStateTables>().Components(ts => ts.beaconBag, ts => ts.equippedItem).Prepare(queryExecutor);
            system.queryGrenade = new Query().Join<GameStateTables>().Components(ts => ts.grenadeBag, ts => ts.equippedItem, ts => ts.equippedPossession)
                .Join<UserTables>(ts => ts.equippedPossession, c => c.possession).Components(ts => ts.possession).Prepare(queryExecutor);
            return system.Exec;
        }

        [ProcessorMaker(ProcessorName.SpawnZombies)]
        public static Action<GameState> MakeProcessorSpawnZombies(QueryExecutor queryExecutor)
        {
            // Zombie spawning is built elsewhere; these two makers only forward the executor to
            // the zombie spawn factories.
            return GameServer.NPC.ZombieSpawn.MakeProcessorSpawnLogic(queryExecutor);
        }

        [ProcessorMaker(ProcessorName.CreateZombies)]
        public static Action<GameState> MakeProcessorCreateZombies(QueryExecutor queryExecutor)
        {
            return GameServer.NPC.ZombieSpawn.MakeProcessorSpawnZombie(queryExecutor);
        }

        private sealed partial class CharacterStateSystem
        {
            /// <summary>
            /// Per tick, advances a four-state breathing machine that scales the sniper sway
            /// amplitude: NotSet drifts the coefficient up to 1, Hold lowers it toward 0, Exhaust
            /// raises it to sniperSwayAmplitudeMultiplier, and Regain brings it back down toward 1
            /// as endurance recovers.
            /// </summary>
            public void Exec(GameState gs)
            {
                query.Exec(gs.tables, (ulong avatarID, ref CharacterSheetParams charSheetParams, ref Aiming aiming, ref SniperSway sniperSway, ref CharacterState charState, ref Endurance endurance) =>
                {

                    // The hold request survives only while aiming is fully complete and the sniper
                    // parameter is exactly 1.0, so releasing aim or any partial aim value cancels
                    // holding breath on this same tick.
                    charState.holdBreathTrigger = charState.holdBreathTrigger && aiming.normalizedTime.Equals(1.0f) && charSheetParams.sniper.Equals(1.0f);
                    switch (charState.breath)
                    {
                        case CharacterState.Breath.NotSet:
                            {

                                // Entering Hold also needs enough endurance; a request made with
                                // too little endurance is treated like no request and the
                                // coefficient keeps drifting upward instead.
                                if (charState.holdBreathTrigger && endurance.endurance >= charSheetParams.enduranceRequiredToHoldBreath)
                                {
                                    charState.breath = CharacterState.Breath.Hold;
                                }
                                else
                                {
                                    // Rises by stabilization speed times tick length and is capped
                                    // at 1.0; for example with speed 0.5 and a tick of 0.05 s it
                                    // gains 0.025 per tick, taking 40 ticks to climb from 0 back
                                    // to 1.
                                    sniperSway.amplitudeCoefficient += charSheetParams.sniperSwayStabilizationSpeed * TickDurationSec;
                                    sniperSway.amplitudeCoefficient = Math.Min(1.0f, sniperSway.amplitudeCoefficient);

                                }
                                break;
                            }
                        case CharacterState.Breath.Hold:
                            {
                                // Holding breath lowers the coefficient at the same rate it rises
                                // in NotSet, clamped at 0 so it never goes negative.
                                sniperSway.amplitudeCoefficient -= charSheetParams.sniperSwayStabilizationSpeed * TickDurationSec;
                                sniperSway.amplitudeCoefficient = Math.Max(0.0f, sniperSway.amplitudeCoefficient);

                                // Because the trigger was already masked above, leaving aim or
                                // releasing the hold returns to NotSet on the next pass through
                                // this switch.
                                if (!charState.holdBreathTrigger)
                                {
                                    charState.breath = CharacterState.Breath.NotSet;
                                }
                                break;
                            }
                        case CharacterState.Breath.Exhaust:
                            {
                                // Unlike the other states this uses sniperSwayIncreaseSpeed and
                                // has no upper clamp until the multiplier is reached.
                                sniperSway.amplitudeCoefficient += charSheetParams.sniperSwayIncreaseSpeed * TickDurationSec;
                                if (sniperSway.amplitudeCoefficient >= charSheetParams.sniperSwayAmplitudeMultiplier)
                                {
                                    sniperSway.amplitudeCoefficient = charSheetParams.sniperSwayAmplitudeMultiplier;
                                    // The endurance at the moment sway peaks is stored as the
                                    // starting point for the Regain interpolation below.
                                    sniperSway.enduranceBeforeRegaining = endurance.endurance;
                                    charState.breath = CharacterState.Breath.Regain;
                                }
                                break;
                            }
                        case CharacterState.Breath.Regain:
                            {
                                // Once endurance reaches the hold threshold, sway snaps to 1.0 and
                                // holding breath becomes possible again from NotSet.
                                if (endurance.endurance >= charSheetParams.enduranceRequiredToHoldBreath)
                                {
                                    charState.breath = CharacterState.Breath.NotSet;
                                    sniperSway.amplitudeCoefficient = 1.0f;
                                }
                                else
                                {
                                    // enduranceState is the fraction of the way from the stored
                                    // endurance to the threshold, and the coefficient blends from
                                    // the multiplier (at 0) to 1 (at 1); e.g. stored 20, threshold
                                    // 60, current 40 gives 0.5, and with multiplier 3 the
                                    // coefficient is 0.5 + 3 × 0.5 = 2.0.
                                    var enduranceState = (endurance.endurance - sniperSway.enduranceBeforeRegaining) / (charSheetParams.enduranceRequiredToHoldBreath - sniperSway.enduranceBeforeRegaining);
                                    sniperSway.amplitudeCoefficient = enduranceState + charSheetParams.sniperSwayAmplitudeMultiplier
                                                                              * (1.0f - enduranceState);
                                }
                                break;
                            }
                    }

                });
            }
        }

        private sealed class SuicideActionSystem
        {
            /// <summary>
            /// Query result type: Suicide input actions joined to the Avatar component of the
            /// avatar they name.
            /// </summary>
            public Entity1JoinTo0By0<InputActionTables>.E1Components1c<Suicide>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<Avatar>.Prepared query;

            public void Exec(GameState gs)
            {
                query.Exec(gs.inputActions, gs.tables, (ulong actionId, ref Suicide suicide, ulong avatarId, ref Avatar avatar) =>
                {
                    // Each suicide becomes a Damage row under a fresh entity id, with the avatar
                    // as both victim and attacker; the damage itself is applied by whatever
                    // consumes the damage table.
                    gs.tables.damage.Add(gs.tables.gameEntity.Next(), new Damage()
                    {
                        victimAvatar = avatarId,
                        attackerAvatar = avatarId,
                        attackerClient = avatar.client,
                        dmgType = Damage.DamageType.Suicide
                    });
                });
            }
        }

        private sealed class ThrowGrenadeSystem
        {
            /// <summary>
            /// Input-driven query: ThrowGrenade actions joined by owner to that avatar's Avatar,
            /// GrenadeState and CharacterSheetParams.
            /// </summary>
            public Entity1JoinTo0By0<InputActionTables>.E1Components1c<ThrowGrenade>.Entity2JoinTo1By1<GameStateTables>.E2Components3ccc<Avatar, GrenadeState, CharacterSheetParams>.Prepared triggerThrowQuery;
            /// <summary>
            /// State-driven query over every avatar that has the components needed to spawn a
            /// grenade at its position along its look direction.
            /// </summary>
            public Entity1JoinTo0By0<GameStateTables>.E1Components5ccccc<Avatar, Transformation, GrenadeState, Look, CharacterSheetParams>.Prepared updateSwingQuery;

            public void Exec(GameState gs)
            {
                // Both durations are converted with ToTicks and added to gs.Time, so they are in
                // whatever unit ToTicks expects rather than raw ticks.
                var SwingTime = 0.8f;
                var CooldownTime = 0.5f;

                triggerThrowQuery.Exec(gs.inputActions, gs.tables, (ulong throwGrenadeId, ref ThrowGrenade throwGrenade, ulong avatarId, ref Avatar avatar, ref GrenadeState grenadeState, ref CharacterSheetParams charSheetParams) =>
                {
                    // Throw requests are honoured only from ReadyToThrow; requests arriving during
                    // Swing or CoolingDown are dropped, not queued.
                    if (grenadeState.state == GrenadeState.State.ReadyToThrow)
                    {
                        grenadeState.itemId = throwGrenade.itemId;
                        // countDownTime marks the end of the swing, when the grenade body will be
                        // created.
                        grenadeState.countDownTime = gs.Time + ToTicksExtension.ToTicks(SwingTime);
                        // The fuse is measured from the throw request, not from release, so the
                        // swing time is part of it; with explosionTime 3 and SwingTime 0.8 the
                        // grenade exists in the world for only the remaining part of the fuse.
                        grenadeState.explosionTime = gs.Time + ToTicksExtension.ToTicks(throwGrenade.explosionTime);
                        grenadeState.state = GrenadeState.State.Swing;
                    }
                });

                updateSwingQuery.Exec(gs.tables, (ulong avatarId, ref Avatar avatar, ref Transformation transformation, ref GrenadeState grenadeState, ref Look look, ref CharacterSheetParams charSheetParams) =>
                {
                    switch (grenadeState.state)
                    {
                        case GrenadeState.State.Swing:
                            {
                                // Swing ends on the first tick at or after countDownTime; until
                                // then nothing is created.
                                if (gs.Time >= grenadeState.countDownTime)
                                {
                                    // One id carries the Grenade, Body, Transformation and
                                    // BodyVelocity rows; GrenadeExplosionSystem deletes all four
                                    // under this same id.
                                    var grenadeId = gs.tables.gameEntity.Next();
                                    gs.tables.grenade.Add(grenadeId, new Grenade()
                                    {
                                        owner = avatarId,
                                        ownerClient = avatar.client,
                                        itemId = grenadeState.itemId,
                                        minDamage = charSheetParams.grenadeMinDamage,
                                        maxDamage = charSheetParams.grenadeMaxDamage,
                                        minDamageDistance = charSheetParams.grenadeMinDamageDistance,
                                        maxDamageDistance = charSheetParams.grenadeMaxDamageDistance,
                                        explosionTime = grenadeState.explosionTime,
                                    });

                                    // The rigid body description is found by label text; First
                                    // with a predicate scans the label table on every throw.
                                    gs.tables.body.Add(grenadeId, new Body()
                                    {
                                        rigidBody = gs.phyDescTables.label.First(p => p.text == "grenade"),
                                    });

                                    // The grenade starts at the avatar's position raised by
                                    // avatarHeight along the up axis, with no rotation.
                                    gs.tables.transformation.Add(grenadeId, new Transformation()
                                    {
                                        position = transformation.position + Vector3.Up * charSheetParams.avatarHeight,
                                        rotation = Quaternion.Identity,
                                    });
                                    // Launch velocity is the look direction's forward vector
                                    // scaled by a fixed factor, independent of the character
                                    // sheet.
                                    gs.tables.bodyVelocity.Add(grenadeId, new BodyVelocity()
                                    {
                                        linearVelocity = look.dir.Forward() * 18,
                                    });

                                    // After release the same countDownTime field is reused as the
                                    // end of the cooldown.
                                    grenadeState.state = GrenadeState.State.CoolingDown;
                                    grenadeState.countDownTime = gs.Time + ToTicksExtension.ToTicks(CooldownTime);
                                }
                            }
                            break;
                        // ReadyToThrow has no case here; it is left only through the trigger query
                        // above.
                        case GrenadeState.State.CoolingDown:
                            {
                                if (gs.Time >= grenadeState.countDownTime)
                                {
                                    grenadeState.state = GrenadeState.State.ReadyToThrow;
                                }
                            }
                            break;
                    }
                });
            }
        }

        private sealed class GrenadeExplosionSystem
        {
            /// <summary>
            /// Query result type: due grenades with their current transformation.
            /// </summary>
            public Entity1JoinTo0By0<GameStateTables>.E1Components2tc<Grenade, Transformation>.Prepared queryGrenade;

            public void Exec(GameState gs)
            {
                // Deleters are obtained before the query so that removals go through them rather
                // than directly from tables being walked by the callback.
                var deleterGrenade = gs.tables.GetDeferredDeleter(gs.tables.grenade);
                var deleterBody = gs.tables.GetDeferredDeleter(gs.tables.body);
                var deleterTransformation = gs.tables.GetDeferredDeleter(gs.tables.transformation);
                var deleterBodyVelocity = gs.tables.GetDeferredDeleter(gs.tables.bodyVelocity);

                // gs.Time is the value the grenade query's explosionTime filter compares against.
                queryGrenade.Exec(gs.tables, gs.Time, (ulong grenadeId, ref Grenade grenade, ref Transformation transform) =>
                {
                    var explosionId = gs.tables.gameEntity.Next();
                    gs.tables.explosion.Add(explosionId, new Explosion()
                    {
                        culpritAvatar = grenade.owner,
                        culpritClient = grenade.ownerClient,
                        itemId = grenade.itemId,
                        position = transform.position,
                        minDamage = grenade.minDamage,
                        maxDamage = grenade.maxDamage,
                        minDamageDistance = grenade.minDamageDistance,
                        maxDamageDistance = grenade.maxDamageDistance,
                    });

                    // The visual effect shares the explosion's id and carries its own expireTime,
                    // separate from the damage-bearing Explosion row.
                    gs.tables.explosionEffect.Add(explosionId, new ExplosionEffect()
                    {
                        position = transform.position,
                        expireTime = gs.Time + ToTicksExtension.ToTicks(2),
                    });

                    // All four rows added by ThrowGrenadeSystem under this id are removed, so the
                    // grenade is processed by this query only once.
                    deleterGrenade.Delete(grenadeId);
                    deleterBody.Delete(grenadeId);
                    deleterTransformation.Delete(grenadeId);
                    deleterBodyVelocity.Delete(grenadeId);
                });
            }
        }

        private sealed class KickMessageSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components1c<KickMessage>.Prepared query;

            public void Exec(GameState gs)
            {
                // Message rows are removed through a deferred deleter obtained before the walk
                // over the kickMessage table.
                var deleter = gs.tables.GetDeferredDeleter(gs.tables.kickMessage);

                query.Exec(gs.tables, (ulong id, ref KickMessage kickMessage) =>
                {
                    // A message whose time is at or before now is removed and converted into a
                    // Kick row under the same id.
                    if (kickMessage.time <= gs.Time)
                    {
                        deleter.Delete(id);
                        // AddReplace keeps at most one Kick row per id even if one already exists.
                        gs.tables.kick.AddReplace(id);
                    }
                });
            }
        }

        private sealed class MineActivationSystem
        {
            /// <summary>
            /// Query result type: mines whose activationTime is due, with their position.
            /// </summary>
            public Entity1JoinTo0By0<GameStateTables>.E1Components2tc<Mine, Transformation>.Prepared queryMine;
            public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Zombie, Transformation>.Prepared queryZombie;
            public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Avatar, Transformation>.Prepared queryAvatar;

            public void Exec(GameState gs)
            {
                // For each armed mine, any zombie in range triggers it; only if none does are
                // enemy avatars checked.
                queryMine.Exec(gs.tables, gs.Time, (ulong mineID, ref Mine mine, ref Transformation transform) =>
                {
                    var position = transform.position;
                    var detectionRangeSq = mine.detectionRangeSq;
                    var activated = false;
                    // Squared distances are compared with detectionRangeSq, avoiding a square
                    // root; e.g. a range of 5 stored as 25 triggers for an offset of (3, 4, 0),
                    // since 9 + 16 = 25.
                    queryZombie.Exec(gs.tables, (ulong zombieID, ref Zombie zombie, ref Transformation zombieTransform) =>
                    {
                        if ((zombieTransform.position - position).LengthSquared() <= detectionRangeSq)
                        {
                            activated = true;
                            // This return ends only the current callback; the query still visits
                            // the remaining zombies, and activated simply stays true.
                            return;
                        }
                    });
                    if (!activated)
                    {
                        // If the owner avatar no longer exists, TryGetCopy fails and team stays 0,
                        // so only avatars with a non-zero team can then trigger the mine.
                        Avatar avatar = new Avatar();
                        ulong team = 0;
                        if (gs.tables.avatar.TryGetCopy(mine.owner, ref avatar))
                        {
                            team = avatar.team;
                        }
                        queryAvatar.Exec(gs.tables, (ulong avatarID, ref Avatar avatar1, ref Transformation avatarTransform) =>
                        {
                            // Avatars on the owner's team, including the owner, never trigger the
                            // mine.
                            if (avatar1.team != team)
                            {
                                if ((avatarTransform.position - position).LengthSquared() <= detectionRangeSq)
                                {
                                    activated = true;
                                    return;
                                }
                            }
                        });
                    }

                    if (activated)
                    {
                        // Setting activationTime to MaxTime removes the mine from queryMine's
                        // filter, so activation happens once and the explosion time is not pushed
                        // back on later ticks.
                        mine.activationTime = GameState.MaxTime;
                        // explosionDelay is added to the current tick, so it must already be in
                        // ticks; DestroyMineSystem picks the mine up once this time passes.
                        mine.explosionTime = gs.Time + mine.explosionDelay;
                    }
                });
            }
        }

        private sealed class DestroyMineSystem
        {
            /// <summary>
            /// Query result type: mines past explosionTime joined by owner to the owner's Avatar.
            /// </summary>
            public Entity1JoinTo0By0<GameStateTables>.E1Components1t<Mine>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<Avatar>.Prepared queryMine;

            public void Exec(GameState gs)
            {
                // The time argument feeds the explosionTime filter; the mine stays selected on
                // every later tick for as long as the Mine row exists.
                queryMine.Exec(gs.tables, gs.tables, gs.Time, (ulong mineID, ref Mine mine, ulong avatarId, ref Avatar avatar) =>
                {
                    // The damage targets the mine's own id as victim with a fixed healthAmount of
                    // 100, credited to the mine's owner and client.
                    gs.tables.damage.Add(gs.tables.gameEntity.Next(), new Damage()
                    {
                        healthAmount = 100,
                        victimAvatar = mineID,
                        attackerAvatar = mine.owner,
                        attackerClient = avatar.client,
                        dmgType = Damage.DamageType.Suicide
                    });
                });
            }
        }

        private sealed class DeadMineSystem
        {
            /// <summary>
            /// Query result type: Death rows joined to the Mine and Transformation of the entity
            /// that died.
            /// </summary>
            public Entity1JoinTo0By0<GameStateTables>.E1Components1c<Death>.Entity2JoinTo1By1<GameStateTables>.E2Components2cc<Mine, Transformation>.Prepared query;

            public void Exec(GameState gs)
            {
                // All four per-mine rows are removed through deleters obtained before the walk.
                var mineDeleter = gs.tables.GetDeferredDeleter(gs.tables.mine);
                var transformDeleter = gs.tables.GetDeferredDeleter(gs.tables.transformation);
                var mannequinDeleter = gs.tables.GetDeferredDeleter(gs.tables.mannequin);
                var healthDeleter = gs.tables.GetDeferredDeleter(gs.tables.health);

                // For each dead mine, its rows are removed and an Explosion is raised at its last
                // position.
                query.Exec(gs.tables, gs.tables, (ulong deathID, ref Death death, ulong mineID, ref Mine mine, ref Transformation transform) =>
                {
                    mineDeleter.Delete(mineID);
                    transformDeleter.Delete(mineID);
                    mannequinDeleter.Delete(mineID);
                    healthDeleter.Delete(mineID);

                    Avatar avatar = new Avatar();
                    // The return value is ignored; if the owner avatar is gone, avatar stays
                    // default-constructed and culpritClient takes Avatar's default client value.
                    gs.tables.avatar.TryGetCopy(mine.owner, ref avatar);
                    gs.tables.explosion.Add(gs.tables.gameEntity.Next(), new Explosion()
                    {
                        culpritAvatar = mine.owner,
                        culpritClient = avatar.client,
                        position = transform.position,
                        minDamage = mine.minDamage,
                        maxDamage = mine.maxDamage,
                        minDamageDistance = mine.minDamageDistance,
                        maxDamageDistance = mine.maxDamageDistance,
                        itemId = mine.item,
                    });
                });
            }
        }

        /// <summary>
        /// Runs in two phases on the same tick: the first loop creates one avatar per CreateAvatar
        /// request and links its loadout via EquipAvatarLoadout, then equipQuery turns every
        /// equipped item of those loadouts into per-avatar item entities.
        /// </summary>
        private sealed class CreateAvatarSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components1c<CreateAvatar>.Prepared query;
            public Entity1JoinTo0By0<UserTables>.E1Components1c<Equipped>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<EquipAvatarLoadout>.Entity3JoinTo2By1<GameStateTables>.E3Components2cc<Avatar, CurrentWeapon>.Entity4JoinTo1By1<UserTables>.E4Components1c<Possession>.Entity5JoinTo4By1<ItemTables>.E5Components1c<Item>.Prepared equipQuery;
            public Entity1JoinTo0By0<UserTables>.E1Components1c<FittedWeaponModifier>.Entity2JoinTo1By1<UserTables>.E2Components1c<Possession>.Entity3JoinTo2By1<ItemTables>.E3Components2cc<Item, WeaponModifier>.Prepared weaponModsQuery;

            public void Exec(GameState gs)
            {
                var tables = gs.tables;

                // No pending requests means no work, which also skips the base character sheet
                // lookup.
                if (tables.createAvatar.count == 0)
                    return;

                var deleter = tables.GetDeferredDeleter(tables.useConsumables);
                // Only the first base character sheet row is used; every avatar references it and
                // every hand weapon copies its parameters.
                var baseCharSheetParamsID = gs.cards.baseCharacterSheetParams.First();
                var baseCharSheetParams = gs.cards.baseCharacterSheetParams.GetCopy(baseCharSheetParamsID);

                // CreateAvatar rows are keyed by client id, so each client gets at most one avatar
                // per pass.
                query.Exec(tables, (ulong clientID, ref CreateAvatar spawn) =>
                {
                    // The client's useConsumables row is queued for deletion once its avatar is
                    // built.
                    deleter.Delete(clientID);

                    var avatarID = tables.gameEntity.Next();
                    gs.Log.Trace(LogTag.Game, "spawn avatar", avatarID);

                    // GetCopy assumes the requesting client exists in the client table.
                    var userID = tables.client.GetCopy(clientID).user;

                    // First returns 0 if the user has no loadout. Only the first matching loadout is
                    // used.
                    var loadoutID = gs.profiles.loadout.First(l => l.account == userID);
                    // The row is keyed by loadout id, so equipQuery can reach the avatar from each
                    // Equipped row's loadout; two avatars sharing a loadout would both write under
                    // the same key.
                    tables.equipAvatarLoadout.Add(loadoutID, new EquipAvatarLoadout() { avatar = avatarID });

                    // The reverse link, from avatar to loadout, is stored on the avatar.
                    tables.avatarLoadout.Add(avatarID, new AvatarLoadout() { loadout = loadoutID });

                    var teamID = spawn.team;

                    tables.avatar.Add(avatarID, new Avatar() { client = clientID, team = teamID });

                    tables.qteFightAvailability.Add(avatarID, new QteFightAvailability() { availableTime = 0 });

                    tables.characterSheet.Add(avatarID, new CharacterSheet() { baseCharacterSheet = baseCharSheetParamsID });
                    // Added empty; it is then reachable through the avatarID join in
                    // SpawnAvatarSystem.querySpawn.
                    tables.characterSheetParams.Add(avatarID);

                    tables.characterState.Add(avatarID, new CharacterState()
                    {
                        body = CharacterState.Body.NotSet,
                        move = CharacterState.Move.NotSet,
                        aim = CharacterState.Aim.NotSet,
                        ground = CharacterState.Ground.NotSet,
                        whyInAir = CharacterState.AirReason.NotSet,
                    });

                    // Sway starts at the neutral coefficient 1.0, matching what
                    // CharacterStateSystem's NotSet state drifts toward.
                    tables.sniperSway.Add(avatarID, new SniperSway() { amplitudeCoefficient = 1.0f });

                    // Three empty card slots, for move, body and aim, are created as separate
                    // entities tied to this avatar's sheet and recorded in CharacterStateCards
                    // below.
                    var moveCardInUse = tables.gameEntity.Next();
                    tables.cardsToUse.Add(moveCardInUse, new CardToUse() { characterSheet = avatarID });

                    var bodyCardInUse = tables.gameEntity.Next();
                    tables.cardsToUse.Add(bodyCardInUse, new CardToUse() { characterSheet = avatarID });

                    var aimCardInUse = tables.gameEntity.Next();
                    tables.cardsToUse.Add(aimCardInUse, new CardToUse() { characterSheet = avatarID });

                    tables.characterStateCards.Add(avatarID, new CharacterStateCards()
                    {
                        moveCardInUse = moveCardInUse,
                        bodyCardInUse = bodyCardInUse,
                        aimCardInUse = aimCardInUse,
                    });

                    tables.spreadState.Add(avatarID, new SpreadState() { rotation = Quaternion.Identity });
                    tables.viewKickState.Add(avatarID, new ViewKickState() { rotation = Quaternion.Identity });
                    tables.gunKickState.Add(avatarID, new GunKickState() { rotation = Quaternion.Identity });
                    tables.currentWeapon.Add(avatarID);
                    tables.barrelDirection.Add(avatarID);

                    tables.knifeState.Add(avatarID, new KnifeState() { state = KnifeState.State.Disable, hitTime = 0 });
                    // Grenade state starts ready to throw, so the first ThrowGrenade action is
                    // accepted immediately.
                    tables.grenadeState.Add(avatarID, new GrenadeState() { state = GrenadeState.State.ReadyToThrow, countDownTime = 0 });

                    tables.rngState.Add(avatarID);

                    // Two more empty card slots track the current weapon and its state, stored in
                    // CurrentWeaponCard.
                    var weaponCardInUse = tables.gameEntity.Next();
                    tables.cardsToUse.Add(weaponCardInUse, new CardToUse() { characterSheet = avatarID });

                    var weaponStateCardInUse = tables.gameEntity.Next();
                    tables.cardsToUse.Add(weaponStateCardInUse, new CardToUse() { characterSheet = avatarID });

                    tables.currentWeaponCard.Add(avatarID, new CurrentWeaponCard()
                    {
                        weaponCardInUse = weaponCardInUse,
                        weaponStateCardInUse = weaponStateCardInUse,
                    });

                    tables.target.Add(avatarID);

                    // The current time is passed as the argument t and stored as the client's
                    // startPlaying time.
                    gs.matchState.clientMetaData.Assign<int>(clientID, (ref ClientMetaData score, int t) =>
                    {
                        score.startPlayingTime = t;
                    }, gs.Time);

                    // Writing the id back into the request is what lets PostCreateAvatars find the
                    // avatar later.
                    spawn.avatarID = avatarID;
                });

                // Runs after every request is processed so that all EquipAvatarLoadout rows exist
                // before the join walks them.
                equipQuery.Exec(gs.profiles, tables, tables, gs.profiles, gs.items,
                    (ulong equipID, ref Equipped eq, ulong loadoutID, ref EquipAvatarLoadout createAvatarLoadout, ulong avatarID, ref Avatar avatar, ref CurrentWeapon currentWeapon, ulong possID, ref Possession posession, ulong itemID, ref Item item) =>
                    {
                        // Each equipped item gets its own entity linking the avatar, the item, its
                        // slot and the owning possession.
                        var equippedItemID = tables.gameEntity.Next();
                        tables.equippedPossession.Add(equippedItemID, new EquippedPossesion() { possession = possID });
                        tables.equippedItem.Add(equippedItemID, new EquippedItem() { avatar = avatarID, item = itemID, slot = eq.slot });

                        switch (eq.slot)
                        {
                            case EquipmentSlot.RightHand:
                            case EquipmentSlot.LeftHand:
                                {

                                    // The right hand always becomes current; the left hand only
                                    // fills an empty slot, so the right-hand weapon wins
                                    // regardless of which callback runs first.
                                    if (eq.slot == EquipmentSlot.RightHand)
                                        currentWeapon.weapon = equippedItemID;
                                    if (eq.slot == EquipmentSlot.LeftHand && currentWeapon.weapon == 0)
                                        currentWeapon.weapon = equippedItemID;

                                    tables.weapon.Add(equippedItemID, new Weapon() { owner = avatarID });

                                    tables.weaponTrigger.Add(equippedItemID, new WeaponTrigger()
                                    {
                                        triggerState = false,
                                        prevTriggerState = false,
                                    });

                                    // Each weapon gets its own copy of the base character sheet
                                    // parameters, later referenced as the weapon's own
                                    // characterSheet in its card.
                                    tables.characterSheetParams.Add(equippedItemID, ref baseCharSheetParams);
                                    tables.weaponAmmo.Add(equippedItemID);
                                    tables.reloading.Add(equippedItemID, new Reloading() { state = Reloading.State.Inactive });
                                    tables.changingWeapon.Add(equippedItemID, new ChangingWeapon() { endTime = 0, state = ChangingWeapon.State.Show });

                                    var weaponPossesionId = possID;

                                    // Walks every fitted modifier and keeps only those fitted to
                                    // this weapon's possession, creating one WeaponMod entity per
                                    // match.
                                    weaponModsQuery.Exec(gs.profiles, gs.profiles, gs.items,
                                        (ulong wpID, ref FittedWeaponModifier weaponPossession, ulong pID, ref Possession possession, ulong modItemID, ref Item itm, ref WeaponModifier weaponModifier) =>
                                        {
                                            // Compares the possession id captured from the outer
                                            // callback with the modifier's weaponPossession field.
                                            if (weaponPossesionId != weaponPossession.weaponPossession)
                                                return;

                                            var weaponModID = tables.gameEntity.Next();
                                            tables.weaponMod.Add(weaponModID, new WeaponMod() { weapon = equippedItemID, mod = modItemID });
                                        });

                                    break;
                                }

                            // The bag is chosen from the item tables, not from the slot: mine
                            // items go to mineBag, beacon items to beaconBag, and grenade items in
                            // these slots to grenadeBag.
                            case EquipmentSlot.Mine:
                            case EquipmentSlot.Beacon:
                                {

                                    if (gs.items.mine.Exists(itemID))
                                    {
                                        tables.mineBag.Add(equippedItemID);
                                    }
                                    else if (gs.items.beacon.Exists(itemID))
                                    {
                                        tables.beaconBag.Add(equippedItemID);
                                    }
                                    else if (gs.items.grenade.Exists(itemID))
                                    {
                                        tables.grenadeBag.Add(equippedItemID);
                                    }

                                    // A consume request is raised only when the client opted into
                                    // consumables and has at least one; AddReplace keeps one
                                    // request per possession.
                                    if (tables.useConsumables.Exists(avatar.client) && posession.amount > 0)
                                    {
                                        tables.consume.AddReplace(possID);
                                    }

                                    break;
                                }
                            // Consumable slots create no bag; they only raise the same consume
                            // request.
                            case EquipmentSlot.FirstConsumables:
                            case EquipmentSlot.SecondConsumables:
                                {
                                    if (tables.useConsumables.Exists(avatar.client) && posession.amount > 0)
                                    {
                                        tables.consume.AddReplace(possID);
                                    }
                                    break;
                                }
                        }

                        {
                            // Items that are also cards add a card to use, keyed by the equipped
                            // item entity.
                            if (gs.cards.card.Exists(itemID))
                            {
                                switch (eq.slot)
                                {
                                    case EquipmentSlot.RightHand:
                                    case EquipmentSlot.LeftHand:
                                        {
                                            // The mega card is keyed by possession and created
                                            // only once, so re-spawning with the same weapon
                                            // reuses the existing card and its forge request.
                                            if (!gs.megaCards.card.Exists(possID))
                                            {
                                                gs.megaCards.card.Add(possID, new Card()
                                                {
                                                    name = item.name
                                                });
                                                // GetCopy assumes an upgrade row exists for this
                                                // possession.
                                                var level = gs.profiles.possessionUpgrade.GetCopy(possID).level;
                                                tables.forgeMegaCardWeapon.Add(possID, new ForgeMegaCardWeapon()
                                                {
                                                    item = itemID,
                                                    weapon = equippedItemID,
                                                    level = level
                                                });
                                            }

                                            // Hand-slot cards apply to the weapon's own character
                                            // sheet, the copy made above.
                                            tables.cardsToUse.Add(equippedItemID, new CardToUse()
                                            {
                                                card = possID,
                                                characterSheet = equippedItemID
                                            });
                                            break;
                                        }

                                    // Any other slot's card applies to the avatar's character
                                    // sheet and references the item rather than the possession.
                                    default:
                                        {
                                            tables.cardsToUse.Add(equippedItemID, new CardToUse()
                                            {
                                                card = itemID,
                                                characterSheet = avatarID
                                            });
                                            break;
                                        }
                                }
                            }
                        }
                    });
            }
        }

        private sealed partial class SpawnAvatarSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components1c<CreateAvatar>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<CharacterSheetParams>.Prepared querySpawn;
            public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<WeaponAmmo, CharacterSheetParams>.Prepared queryWeapon;
            public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<MineBag, EquippedItem>.Prepared queryMine;
            public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<BeaconBag, EquippedItem>.Prepared queryBeacon;
            public Entity1JoinTo0By0<GameStateTables>.E1Components3ccc<GrenadeBag, EquippedItem, EquippedPossesion>.Entity2JoinTo1By3<UserTables>.E2Components1c<Possession>.Prepared queryGrenade;

            public void Exec(GameState gs)
            {
                // State for this pass is carried on a SpawnPass object whose methods are handed to
                // the queries as callbacks.
                var spawnPass = new SpawnPass();
                spawnPass.system = this;
                spawnPass.gs = gs;
                spawnPass.tables = gs.tables;

                // The check comes before the remaining fields are filled, so an empty tick returns
                // with only the system, gs and tables set.
                if (spawnPass.tables.createAvatar.count == 0)
                    return;

                spawnPass.profiles = gs.profiles;

                // Visits each CreateAvatar request joined to the new avatar's character sheet
                // parameters via the avatarID filled in by CreateAvatarSystem.
                querySpawn.Exec(spawnPass.tables, spawnPass.tables, spawnPass.SpawnAvatar);

                // The deleters are set on the pass object after the spawn query and before the
                // weapon query.
                spawnPass.deleterCharSheetParams = spawnPass.tables.GetDeferredDeleter(spawnPass.tables.characterSheetParams);
                spawnPass.deleterCardsToUse = spawnPass.tables.GetDeferredDeleter(spawnPass.tables.cardsToUse);

                // Visits every entity with weapon ammo and character sheet parameters, not only
                // those of this tick's new avatars.
                queryWeapon.Exec(spawnPass.tables, spawnPass.SetupWeapon);

                // Clearing both request tables here ends the spawn cycle; CreateAvatarSystem and
                // this system both return early until new requests arrive.
                spawnPass.tables.createAvatar.Clear();
                spawnPass.tables.equipAvatarLoadout.Clear();
            }
        }
    }
}
