/*
 * Builds the per-tick processors for character stance, aiming, reloading, triggers, barrel pose
 * and shots; each is registered by a ProcessorMaker attribute and returned as a delegate over a
 * GameState. Every maker prepares one or more joined queries against the executor, usually running
 * from an input-action row through its character to that character's current weapon, stores them
 * on a small system object and hands back a method of that object. Reloading is a timed state
 * machine: StartReloadingSystem sets state, endTime and countTime, ReloadNoClipSystem moves ammo
 * once countTime is reached, and ReloadDealWithProgressSystem advances the state once endTime is
 * reached. ShootingSystem records this tick's and the previous tick's trigger state,
 * ProduceWeaponDirectionSystem stores the current and previous barrel pose, and WeaponShotSystem
 * reads both to emit Shot and WeaponHitEffect rows placed between those poses.
 */
using Common.Game.Physics;
using BEPUutilities;
using static Common.Game.Character;
using static ES.Query;
using System;
using System.Linq;
using static Common.Game.Weapon;
using ES.Table;

namespace Common.Game
{
    public partial class GameState
    {
        [ProcessorMaker(ProcessorName.ChangeBodyState)]
        public static Action<GameState> MakeProcessorChangeBodyState(ES.QueryExecutor queryExecutor)
        {
            var system = new ChangeBodyStateSystem();
            // Joins each ChangeBodyState input action through InputAction.character to that
            // character's CharacterState, and adds a Mannequin component as a third entity so the
            // system can swap its description.
            system.query = new ES.Query().Join<InputActionTables>().Components(ts => ts.changeBodyState, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.characterState)
                .Join<GameStateTables>().Components(ts => ts.mannequin).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.ChangeMoveState)]
        public static Action<GameState> MakeProcessorChangeMoveState(ES.QueryExecutor queryExecutor)
        {
            var system = new ChangeMoveStateSystem();
            // Each ChangeMoveState action is joined through InputAction.character to that
            // character's CharacterState, the only component the system changes.
            system.query = new ES.Query().Join<InputActionTables>().Components(ts => ts.changeMoveState, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.characterState).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.ChangeAimState)]
        public static Action<GameState> MakeProcessorChangeAimState(ES.QueryExecutor queryExecutor)
        {
            var system = new ChangeAimingStateSystem();
            // The second join follows CurrentWeapon.weapon to the weapon in hand, whose
            // ChangingWeapon state decides whether an aim request is applied now or deferred.
            system.query = new ES.Query().Join<InputActionTables>().Components(ts => ts.changeAimState, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.characterState, ts => ts.currentWeapon)
                .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components(ts => ts.changingWeapon).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.PrepareRandom)]
        public static Action<GameState> MakeProcessorPrepareRandom(ES.QueryExecutor queryExecutor)
        {
            var system = new UpdateProtagonSystem();
            // Visits every entity that holds both an RNGState and an Avatar; the system reseeds
            // these generators each time it runs.
            system.query = new ES.Query().Join<GameStateTables>().Components(ts => ts.rngState, ts => ts.avatar).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.LogicalReloading)]
        public static Action<GameState> MakeProcessorLogicalReloading(ES.QueryExecutor queryExecutor)
        {
            // The filter lambda gets each Reloading value together with the time passed to Exec,
            // so a reload is visited once its countTime has been reached; the system then pushes
            // countTime to MaxTime so the same count point is not handled twice.
            var system = new ReloadNoClipSystem();
            // Only a running reload counts; an inactive or cancelled one keeps its countTime unused.
            system.query = new ES.Query().Join<GameStateTables>()
                .Components(ts => ts.reloading, (c, t) => c.state != Reloading.State.Inactive && c.state != Reloading.State.Canceled && c.countTime <= t, ts => ts.weaponAmmo, ts => ts.weapon)
                .Join<GameStateTables>(ts => ts.weapon, c => c.owner).Components(ts => ts.characterSheetParams).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.Reloading)]
        public static Action<GameState> MakeProcessorReloading(ES.QueryExecutor queryExecutor)
        {
            var system = new ReloadDealWithProgressSystem();
            // Visits reloads whose endTime has been reached, cancelled ones included, so a
            // Canceled reload also returns to Inactive once its cancel duration has passed.
            system.query = new ES.Query().Join<GameStateTables>()
                .Components(ts => ts.reloading, (c, t) => c.state != Reloading.State.Inactive && c.endTime <= t, ts => ts.weaponAmmo, ts => ts.weapon)
                .Join<GameStateTables>(ts => ts.weapon, c => c.owner).Components(ts => ts.characterSheetParams).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.StartReloadingWeapon)]
        public static Action<GameState> MakeProcessorStartReloadingWeapon(ES.QueryExecutor queryExecutor)
        {
            var system = new StartReloadingSystem();
            // Joins the start action to the character's sheet and current weapon, then to that
            // weapon's Reloading, WeaponAmmo and Weapon components.
            system.query = new ES.Query().Join<InputActionTables>().Components(ts => ts.startReloadingWeapon, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.characterSheetParams, ts => ts.currentWeapon)
                .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components(ts => ts.reloading, ts => ts.weaponAmmo, ts => ts.weapon).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.CancelReloadingWeapon)]
        public static Action<GameState> MakeProcessorCancelReloadingWeapon(ES.QueryExecutor queryExecutor)
        {
            var system = new CancelReloadingSystem();
            // Only the held weapon's Reloading component is joined, since a cancel changes nothing
            // but its state and end time.
            system.query = new ES.Query().Join<InputActionTables>().Components(ts => ts.cancelReloadingWeapon, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.characterSheetParams, ts => ts.currentWeapon)
                .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components(ts => ts.reloading).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.WeaponTriggers)]
        public static Action<GameState> MakeProcessorWeaponTriggers(ES.QueryExecutor queryExecutor)
        {
            var system = new ShootingSystem();
            // For each character with a shot action this tick, follows CurrentWeapon.weapon to the
            // held weapon's trigger so it can be marked pressed.
            system.triggerQuery = new ES.Query().Join<InputActionTables>().Components(ts => ts.shotAction, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.currentWeapon)
                .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components(ts => ts.weapon, ts => ts.weaponTrigger).Prepare(queryExecutor);
            // Visits every WeaponTrigger, not just those with a shot action, so the per-tick reset
            // also reaches weapons whose owner sent nothing.
            system.clearTriggerQuery = new ES.Query().Join<GameStateTables>().Components(ts => ts.weaponTrigger).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.WeaponDirection)]
        public static Action<GameState> MakeProcessorWeaponDirection(ES.QueryExecutor queryExecutor)
        {
            var system = new ProduceWeaponDirectionSystem();
            // Only characters that sent a MoveAction get a new barrel pose; the others keep the
            // pose and previous pose from their last update.
            system.weaponDirectionQuery = new ES.Query().Join<InputActionTables>().Components(ts => ts.moveAction, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.transformation, ts => ts.look,
                    ts => ts.characterSheetParams, ts => ts.barrelDirection, ts => ts.spreadState, ts => ts.viewKickState, ts => ts.gunKickState).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.WeaponShooting)]
        public static Action<GameState> MakeProcessorWeaponShooting(ES.QueryExecutor queryExecutor)
        {
            var system = new WeaponShotSystem();
            // Starts from every character that has these components rather than from input
            // actions, so a burst already under way keeps firing in ticks without a shot action.
            system.weaponShotQuery = new ES.Query().Join<GameStateTables>()
                .Components(ts => ts.characterSheetParams, ts => ts.barrelDirection, ts => ts.rngState, ts => ts.currentWeapon)
                .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components(ts => ts.weapon, ts => ts.weaponTrigger, ts => ts.weaponAmmo, ts => ts.equippedItem).Prepare(queryExecutor);
            return system.Execute;
        }

        [ProcessorMaker(ProcessorName.SpawnZones)]
        public static Action<GameState> MakeProcessorSpawnZones(ES.QueryExecutor queryExecutor)
        {
            // Unlike the other makers this one returns the Always method, and it prepares an
            // avatar query over transformations alongside the spawn-zone query.
            var system = new SpawnZoneCaptureSystem();
            system.query = new ES.Query().Join<GameStateTables>().Components(ts => ts.spawnZone).Prepare(queryExecutor);
            system.avatarQuery = new ES.Query().Join<GameStateTables>().Components(ts => ts.transformation, ts => ts.avatar).Prepare(queryExecutor);
            return system.Always;
        }

        #region ChangeBodyState
        private sealed partial class ChangeBodyStateSystem
        {
            /// <summary>
            /// Writes the requested body to CharacterState and, for the two humanoid bodies, points
            /// the joined mannequin at the matching description row.
            /// </summary>
            public void Execute(GameState gs)
            {
                query.Exec(gs.inputActions, gs.tables, gs.tables, (ulong actionID, ref ChangeBodyState change, ref InputAction inputAction, ulong charID, ref CharacterState charState, ulong mannequinID, ref Mannequin mannequin) =>
                {
                    charState.body = change.state;
                    // Only the stand and crouch bodies swap the mannequin description. Other body
                    // states keep the current one. First returns 0 (no description row) if none of that type
                    // exists.
                    switch (change.state)
                    {
                        case CharacterState.Body.Humanoid_with_baked_animation:
                            mannequin.mannequinDesc = gs.phyDescTables.mannequinDesc.First(a => a.type == MannequinType.HumanoidStand);
                            break;
                        case CharacterState.Body.Humanoid_with_baked_animation_crouch:
                            mannequin.mannequinDesc = gs.phyDescTables.mannequinDesc.First(a => a.type == MannequinType.HumanoidCrouch);
                            break;
                    }
                });
            }
        }
        #endregion

        #region ChangeMoveState
        private sealed class ChangeMoveStateSystem
        {
            public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<ChangeMoveState, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<CharacterState>.Prepared query;

            public void Execute(GameState gs)
            {
                // Copies the requested move state straight onto the character; nothing here checks
                // the current move state first.
                query.Exec(gs.inputActions, gs.tables, (ulong actionID, ref ChangeMoveState change, ref InputAction inputAction, ulong charID, ref CharacterState charState) =>
                {
                    charState.move = change.state;
                });
            }
        }
        #endregion

        #region ChangeAimingState
        private sealed class ChangeAimingStateSystem
        {
            public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<ChangeAimState, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components2cc<CharacterState, CurrentWeapon>.Entity3JoinTo2By2<GameStateTables>.E3Components1c<ChangingWeapon>.Prepared query;

            /// <summary>
            /// An aim request made while the weapon change is not Ready is parked in
            /// startDeferredAiming instead of applied; every other change, leaving aim included,
            /// takes effect at once.
            /// </summary>
            public void Execute(GameState gs)
            {
                query.Exec(gs.inputActions, gs.tables, gs.tables, (ulong actionID, ref ChangeAimState change, ref InputAction inputAction, ulong charID, ref CharacterState charState, ref CurrentWeapon currentWeapon, ulong weaponID, ref ChangingWeapon changingWeapon) =>
                {
                    if ((change.state == CharacterState.Aim.Aiming) && changingWeapon.state != ChangingWeapon.State.Ready)
                    {
                        // A deferred aim is queued only when no startDeferredAiming row already
                        // names this character, so at most one waits per character and later aim
                        // requests meanwhile are dropped.
                        if (gs.tables.startDeferredAiming.First(c => c.character == charID) == 0)
                        {
                            // The stored row keeps only the character and observe time of the
                            // request and is keyed by this action's id.
                            gs.tables.startDeferredAiming.AddReplace(actionID, new InputAction() { character = inputAction.character, observeTime = inputAction.observeTime });
                        }
                    }
                    else
                    {
                        charState.aim = change.state;
                    }
                });
            }
        }
        #endregion

        #region UpdateProtagon
        private sealed class UpdateProtagonSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<RNGState, Avatar>.Prepared query;

            public void Execute(GameState gs)
            {
                // The seed is the game time plus the avatar's client value, so it depends only on
                // tick and client: at time 1000, clients 3 and 4 get seeds 1003 and 1004, and each
                // avatar gets a fresh seed every tick. WeaponShotSystem draws its pellet offsets
                // from an RNGState.
                query.Exec(gs.tables, (ulong avatarId, ref RNGState rngState, ref Avatar avatar) =>
                {
                    RandomXoroshiro.Seed(ref rngState, (ulong)gs.Time + avatar.client);
                });
            }
        }
        #endregion

        #region Reloading
        /// <summary>
        /// Moves ammunition at a reload's count point: one round per cycle for one-by-one reloads,
        /// or the whole clip at once otherwise.
        /// </summary>
        private sealed class ReloadNoClipSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components3tcc<Reloading, WeaponAmmo, Weapon>.Entity2JoinTo1By3<GameStateTables>.E2Components1c<CharacterSheetParams>.Prepared query;

            public void Execute(GameState gs)
            {
                query.Exec(gs.tables, gs.tables, gs.Time, (ulong weaponID, ref Reloading reloading, ref WeaponAmmo ammo, ref Weapon weapon, ulong charID, ref CharacterSheetParams charSheetParams) =>
                {
                    // Setting countTime to MaxTime takes this reload out of the query filter until
                    // StartReloadingSystem or a new Cycle sets a fresh count point.
                    reloading.countTime = MaxTime;
                    if (charSheetParams.reloadOneByOne > 0)
                    {

                        // With an empty inventory no round moves, yet the cycle has still run;
                        // ReloadDealWithProgressSystem sees the empty inventory at the cycle's end
                        // and moves to End.
                        if (ammo.ammoInInventory > 0u)
                        {
                            ammo.ammoInInventory = ammo.ammoInInventory - 1u;
                            ammo.ammoInClip = ammo.ammoInClip + 1u;
                        }
                        return;
                    }

                    // Pools the clip back into the inventory, refills up to capacity and leaves
                    // the rest: with 5 in the clip, 40 in inventory and capacity 30, inventory
                    // goes to 45, the clip to 30, and inventory ends at 15. With 5 and 20 the clip
                    // takes all 25 and inventory ends at 0.
                    ammo.ammoInInventory += ammo.ammoInClip;
                    ammo.ammoInClip = System.Math.Min(ammo.ammoInInventory, (uint)charSheetParams.weaponAmmoInClip);
                    ammo.ammoInInventory -= ammo.ammoInClip;
                });
            }
        }

        /// <summary>
        /// Advances the reload once endTime is reached: one-shot reloads (Default, Full) and the
        /// End and Canceled phases go to Inactive, while one-by-one reloads step from Begin to
        /// Cycle and repeat Cycle until done.
        /// </summary>
        private sealed class ReloadDealWithProgressSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components3tcc<Reloading, WeaponAmmo, Weapon>.Entity2JoinTo1By3<GameStateTables>.E2Components1c<CharacterSheetParams>.Prepared query;

            public void Execute(GameState gs)
            {
                query.Exec(gs.tables, gs.tables, gs.Time, (ulong weaponID, ref Reloading reloading, ref WeaponAmmo ammo, ref Weapon weapon, ulong charID, ref CharacterSheetParams charSheetParams) =>
                {
                    switch (reloading.state)
                    {
                        case Reloading.State.Default:
                            reloading.state = Reloading.State.Inactive;
                            break;
                        case Reloading.State.Full:
                            reloading.state = Reloading.State.Inactive;
                            break;
                        case Reloading.State.Begin:
                            reloading.state = Reloading.State.Cycle;
                            reloading.endTime = reloading.endTime + charSheetParams.weaponReloadDuration.ToTicks();
                            // Each cycle lasts weaponReloadDuration past the previous endTime, and
                            // its count point lies weaponReloadActualPercent of the way in,
                            // computed as endTime + (p - 1) * duration: with the old endTime at
                            // 100, a duration worth 50 ticks and p of 0.6, endTime becomes 150 and
                            // countTime 150 - 20 = 130.
                            reloading.countTime = reloading.endTime + ((charSheetParams.weaponReloadActualPercent - 1) * charSheetParams.weaponReloadDuration).ToTicks();
                            break;
                        case Reloading.State.Cycle:
                            // The cycle loop ends when the inventory is empty or the clip holds
                            // weaponAmmoInClip rounds; the round for the cycle just finished was
                            // moved at its count point, which comes before endTime while the
                            // percent is below 1.
                            if (ammo.ammoInInventory == 0 || ammo.ammoInClip == (int)charSheetParams.weaponAmmoInClip)
                            {
                                reloading.state = Reloading.State.End;
                                // cycle goes back to 1, and the End phase runs
                                // weaponReloadEndDuration past this cycle's end before returning
                                // to Inactive.
                                reloading.cycle = 1;
                                reloading.endTime = reloading.endTime + charSheetParams.weaponReloadEndDuration.ToTicks();
                            } else
                            {
                                // cycle counts the cycles of the current reload; each new cycle
                                // gets its own end time and count point computed as in the Begin
                                // case.
                                reloading.cycle = reloading.cycle + 1;
                                reloading.endTime = reloading.endTime + charSheetParams.weaponReloadDuration.ToTicks();
                                reloading.countTime = reloading.endTime + ((charSheetParams.weaponReloadActualPercent - 1) * charSheetParams.weaponReloadDuration).ToTicks();
                            }
                            break;
                        case Reloading.State.End:
                            reloading.state = Reloading.State.Inactive;
                            break;
                        case Reloading.State.Canceled:
                            reloading.state = Reloading.State.Inactive;
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Starts a reload of the held weapon, or defers the request while that weapon is firing a
        /// burst.
        /// </summary>
        private sealed class StartReloadingSystem
        {
            public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<StartReloadingWeapon, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components2cc<CharacterSheetParams, CurrentWeapon>.Entity3JoinTo2By2<GameStateTables>.E3Components3ccc<Reloading, WeaponAmmo, Weapon>.Prepared query;

            public void Execute(GameState gs)
            {
                query.Exec(gs.inputActions, gs.tables, gs.tables, (ulong actionID, ref StartReloadingWeapon startAction, ref InputAction action, ulong charID, ref CharacterSheetParams charSheetParams, ref CurrentWeapon currentWeapon, ulong weaponID, ref Reloading reloading, ref WeaponAmmo ammo, ref Weapon weapon) =>
                {
                    if (weapon.isBurst)
                    {
                        // During a burst the request goes to startDeferredReloading, at most once
                        // per character, and no reload state is changed.
                        if (gs.tables.startDeferredReloading.First(c => c.character == charID) == 0)
                        {
                            gs.tables.startDeferredReloading.AddReplace(
                               actionID,
                               new InputAction()
                               {
                                   character = action.character,
                                   observeTime = action.observeTime
                               });
                        }
                        return;
                    }

                    reloading.cycle = 1;

                    // One-by-one reloads open with a Begin phase in which no ammo moves, hence
                    // countTime at MaxTime; rounds are added only in the Cycle phases that
                    // ReloadDealWithProgressSystem schedules.
                    if (charSheetParams.reloadOneByOne > 0)
                    {
                        reloading.state = Reloading.State.Begin;
                        reloading.endTime = gs.Time + charSheetParams.weaponReloadBeginDuration.ToTicks();
                        reloading.countTime = MaxTime;
                        return;
                    } else if (ammo.ammoInClip == 0)
                    {
                        reloading.state = Reloading.State.Full;
                        reloading.endTime = gs.Time + charSheetParams.weaponReloadFullDuration.ToTicks();
                    } else
                    {
                        reloading.state = Reloading.State.Default;
                        reloading.endTime = gs.Time + charSheetParams.weaponReloadDuration.ToTicks();
                    }

                    {
                        // The count point is a share of weaponReloadDuration even in the Full
                        // state: with a duration worth 60 ticks and a percent of 0.5, ammo moves
                        // 30 ticks after the start.
                        int time = (charSheetParams.weaponReloadDuration * charSheetParams.weaponReloadActualPercent).ToTicks();
                        reloading.countTime = gs.Time + time;
                    }
                });
            }
        }

        private sealed class CancelReloadingSystem
        {
            public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<CancelReloadingWeapon, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components2cc<CharacterSheetParams, CurrentWeapon>.Entity3JoinTo2By2<GameStateTables>.E3Components1c<Reloading>.Prepared query;

            public void Execute(GameState gs)
            {
                query.Exec(gs.inputActions, gs.tables, gs.tables, (ulong actionID, ref CancelReloadingWeapon cancelAction, ref InputAction action, ulong charID, ref CharacterSheetParams charSheetParams, ref CurrentWeapon currentWeapon, ulong weaponID, ref Reloading reloading) =>
                {
                    // A repeated cancel does not extend the cancel phase. The test does not look
                    // at Inactive, so a cancel on an idle weapon also passes through Canceled for
                    // weaponReloadCancelDuration; no ammo moves meanwhile, since the ammo query
                    // skips Canceled.
                    if (reloading.state != Reloading.State.Canceled)
                    {
                        reloading.state = Reloading.State.Canceled;
                        reloading.endTime = gs.Time + charSheetParams.weaponReloadCancelDuration.ToTicks();
                    }
                });
            }
        }

        private sealed class ShootingSystem
        {
            public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<ShotAction, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<CurrentWeapon>.Entity3JoinTo2By1<GameStateTables>.E3Components2cc<Weapon, WeaponTrigger>.Prepared triggerQuery;
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<WeaponTrigger>.Prepared clearTriggerQuery;

            public void Execute(GameState gs)
            {
                // The shot table is emptied on each run, so a Shot row exists only until this
                // system runs again.
                gs.tables.shot.Clear();

                int time = gs.Time;
                int shotEffectDuration = 1.ToTicks();

                // Shot and hit effects are kept until 1.ToTicks() ticks after their shotTime and
                // removed at or past that point.
                gs.tables.weaponShotEffect.RemoveAll(c => c.shotTime + shotEffectDuration <= time);

                int hitEffectDuration = 1.ToTicks();
                gs.tables.weaponHitEffect.RemoveAll(c => c.shotTime + hitEffectDuration <= time);

                // This reset must come before triggerQuery, or this tick's presses would be wiped.
                // prevTriggerState keeps last tick's value and triggerState clears, so a trigger
                // stays pressed only while shot actions keep arriving; WeaponShotSystem treats
                // triggerState true with prevTriggerState false as a fresh press.
                clearTriggerQuery.Exec(gs.tables, (ulong id, ref WeaponTrigger trigger) =>
                {
                    trigger.prevTriggerState = trigger.triggerState;
                    trigger.triggerState = false;
                });

                triggerQuery.Exec(gs.inputActions, gs.tables, gs.tables, (ulong id, ref ShotAction shotAction, ref InputAction inputAction, ulong charId, ref CurrentWeapon currentWeapon, ulong weaponId, ref Weapon weapon, ref WeaponTrigger weaponTrigger) =>
                {
                    weaponTrigger.triggerState = true;
                });
            }
        }

        private sealed class ProduceWeaponDirectionSystem
        {
            public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<MoveAction, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components7ccccccc<Transformation, Look, CharacterSheetParams, BarrelDirection, SpreadState, ViewKickState, GunKickState>.Prepared weaponDirectionQuery;

            public void Execute(GameState gs)
            {
                weaponDirectionQuery.Exec(gs.inputActions, gs.tables, (ulong actionId, ref MoveAction moveAction, ref InputAction inputAction, ulong charId, ref Transformation transform, ref Look look, ref CharacterSheetParams charSheetParams, ref BarrelDirection barrelDirection, ref SpreadState spreadState, ref ViewKickState viewKickState, ref GunKickState gunKickState) =>
                {
                    // gunHeight moves toward avatarHeight by at most avatarHeightChangeSpeed times
                    // TickDurationSec per run: with avatarHeight 1.0, gunHeight 1.6, speed 2 and a
                    // 0.05 tick, the step of -0.6 is clamped to -0.1, leaving 1.5.
                    float height = charSheetParams.avatarHeight - barrelDirection.gunHeight;
                    float maxHeightDelta = charSheetParams.avatarHeightChangeSpeed * TickDurationSec;
                    height = MathHelper.Clamp(height, -maxHeightDelta, maxHeightDelta);

                    barrelDirection.gunHeight += height;
                    // The old pose is saved before it is overwritten; WeaponShotSystem
                    // interpolates between it and the new pose for shots scheduled inside the
                    // tick.
                    barrelDirection.prevGunDirection = barrelDirection.gunDirection;
                    barrelDirection.prevGunPosition = barrelDirection.gunPosition;
                    barrelDirection.observeTime = inputAction.observeTime;

                    // The look rotation is combined with the view-kick, gun-kick and spread
                    // rotations, and Forward of the result becomes the barrel direction.
                    Quaternion q = Quaternion.Concatenate(viewKickState.rotation, look.dir);
                    q = Quaternion.Concatenate(gunKickState.rotation, q);
                    q = Quaternion.Concatenate(spreadState.rotation, q);

                    barrelDirection.gunDirection = q.Forward();
                    // The barrel sits at the character's position raised by the smoothed gun
                    // height.
                    barrelDirection.gunPosition = transform.position;
                    barrelDirection.gunPosition.Y += barrelDirection.gunHeight;

                    // Both values come from the move action and are later copied onto each Shot.
                    barrelDirection.mannequinAtGunPoint = moveAction.mannequinAtGunPoint;
                    barrelDirection.hitBoxType = moveAction.hitBoxType;
                });
            }
        }

        private sealed class WeaponShotSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components4cccc<CharacterSheetParams, BarrelDirection, RNGState, CurrentWeapon>.Entity2JoinTo1By4<GameStateTables>.E2Components4cccc<Weapon, WeaponTrigger, WeaponAmmo, EquippedItem>.Prepared weaponShotQuery;

            /// <summary>
            /// Decides per character whether the weapon fires this tick, then emits every shot
            /// whose scheduled moment has been reached, so a fire rate above one shot per tick
            /// produces several shots in one tick.
            /// </summary>
            public void Execute(GameState gs)
            {
                int time = gs.Time;
                weaponShotQuery.Exec(gs.tables, gs.tables, (ulong charId, ref CharacterSheetParams charSheetParams, ref BarrelDirection barrelDirection, ref RNGState rngState, ref CurrentWeapon currentWeapon, ulong weaponId, ref Weapon weapon, ref WeaponTrigger trigger, ref WeaponAmmo ammo, ref EquippedItem equippedItem) =>
                {
                    // Burst mode comes from the sheet: a positive weaponFireBurstInterval makes
                    // the weapon fire fixed-length bursts started by a fresh press; otherwise it
                    // fires for as long as the trigger is held.
                    bool isBurst = charSheetParams.weaponFireBurstInterval > 0.0f;
                    bool fire = false;
                    if (!isBurst)
                    {
                        if (trigger.triggerState)
                        {
                            if (!trigger.prevTriggerState)
                            {
                                // On a fresh press the schedule restarts at now, so a
                                // nextShotMoment left far in the past does not make the loop fire
                                // a catch-up volley.
                                weapon.nextShotMoment = time;
                            }
                            fire = true;
                        } else
                        {
                            fire = false;
                        }
                    }
                    else if (weapon.isBurst)
                    {
                        // A burst under way keeps firing even after the trigger is released, until
                        // it reaches its length or the clip runs dry.
                        fire = true;
                    }
                    else if (weapon.timeOfNextBurst <= time && trigger.triggerState && !trigger.prevTriggerState)
                    {
                        // A new burst needs a fresh press, and the cooldown set when the last
                        // burst ended must have passed.
                        weapon.isBurst = true;
                        weapon.nextShotNumberInFireBurst = 0u;
                        weapon.nextShotMoment = time;
                        fire = true;
                    }

                    if (fire)
                    {
                        // shotTime is the gap between shots in ticks, 60.0f.ToFloatTicks() divided
                        // by weaponFireRate: if that tick value were 1200, a rate of 600 gives 2.
                        // nextShotMoment advances by this fractional amount, so remainders carry
                        // across ticks.
                        float shotTime = 60.0f.ToFloatTicks() / charSheetParams.weaponFireRate;
                        // effectId stays 0 until the first shot of this tick, so at most one
                        // WeaponShotEffect is added per character per tick however many shots
                        // fire.
                        ulong effectId = 0;
                        for (; ; )
                        {
                            // Stops once the next shot lies in the future; a burst that has
                            // already fired its full length ends here and its cooldown starts.
                            if (weapon.nextShotMoment > time)
                            {
                                if (isBurst && weapon.nextShotNumberInFireBurst >= charSheetParams.weaponFireBurstLength)
                                {
                                    weapon.nextShotNumberInFireBurst = 0u;
                                    weapon.isBurst = false;
                                    weapon.timeOfNextBurst = time + charSheetParams.weaponFireBurstInterval.ToTicks();
                                }
                                break;
                            }

                            // An empty clip stops firing, restarts the shot schedule at now and
                            // ends any burst in progress. The clip value is written back as zero.
                            if (ammo.ammoInClip <= 0)
                            {
                                ammo.ammoInClip = 0;
                                weapon.nextShotMoment = time;
                                if (isBurst)
                                {
                                    weapon.nextShotNumberInFireBurst = 0u;
                                    weapon.isBurst = false;
                                    weapon.timeOfNextBurst = time + charSheetParams.weaponFireBurstInterval.ToTicks();
                                }
                                break;
                            }

                            // Ends the burst when its length is reached while more shots are still
                            // due this tick.
                            if (isBurst && weapon.nextShotNumberInFireBurst >= charSheetParams.weaponFireBurstLength)
                            {
                                weapon.nextShotNumberInFireBurst = 0u;
                                weapon.isBurst = false;
                                weapon.timeOfNextBurst = time + charSheetParams.weaponFireBurstInterval.ToTicks();
                                break;
                            }

                            if (effectId == 0)
                            {
                                effectId = gs.tables.gameEntity.Next();
                                gs.tables.weaponShotEffect.Add(effectId, new WeaponShotEffect()
                                {
                                    shotTime = time,
                                    shooter = charId
                                });
                            }

                            // This is where the scheduled shot moment lies between the previous
                            // tick (0) and the current tick (1). It is used to interpolate the
                            // trace between the previous and current barrel pose.
                            float delta = 1.0f - (time - weapon.nextShotMoment);
                            int bulletsPerShot = (int)charSheetParams.bulletsPerShot;
                            {
                                // With time 10 and nextShotMoment 9.25, delta is 0.25, so origin
                                // and direction lie a quarter of the way from the previous pose to
                                // the current one; the direction is interpolated per component and
                                // not renormalised.
                                Vector3 traceOrigin = new Vector3(
                                    Utility.Lerp(barrelDirection.prevGunPosition.X, barrelDirection.gunPosition.X, delta),
                                    Utility.Lerp(barrelDirection.prevGunPosition.Y, barrelDirection.gunPosition.Y, delta),
                                    Utility.Lerp(barrelDirection.prevGunPosition.Z, barrelDirection.gunPosition.Z, delta)
                                    );

                                Vector3 traceDirection = new Vector3(
                                    Utility.Lerp(barrelDirection.prevGunDirection.X, barrelDirection.gunDirection.X, delta),
                                    Utility.Lerp(barrelDirection.prevGunDirection.Y, barrelDirection.gunDirection.Y, delta),
                                    Utility.Lerp(barrelDirection.prevGunDirection.Z, barrelDirection.gunDirection.Z, delta)
                                    );

                                WeaponHitEffect weaponHitEffect = new WeaponHitEffect()
                                {
                                    shooter = charId,
                                    shotTime = time,
                                    origin = traceOrigin,
                                    direction = traceDirection,
                                    hitType = Damage.DamageType.Shot
                                };

                                // Any weapon with more than one bullet per shot sets
                                // mannequinAtGunPoint, so it always takes the spread branch below,
                                // and the flag travels on each Shot.
                                if (bulletsPerShot > 1)
                                    barrelDirection.mannequinAtGunPoint = 1UL;

                                // Range, damage and hit multipliers are copied from the character
                                // sheet; tick carries the observe time of the input that set the
                                // barrel pose.
                                Shot shot = new Shot()
                                {
                                    shooter = charId,
                                    itemId = equippedItem.item,
                                    minDistance = (int)charSheetParams.weaponMinDistance,
                                    maxDistance = (int)charSheetParams.weaponMaxDistance,
                                    damageOnMinDistance = (int)charSheetParams.weaponDamageOnMinDistance,
                                    damageOnMaxDistance = (int)charSheetParams.weaponDamageOnMaxDistance,
                                    armorPenetration = charSheetParams.weaponArmourPenetration,
                                    headMultiplier = charSheetParams.weaponDamageHead,
                                    bodyMultiplier = charSheetParams.weaponDamageBody,
                                    armMultiplier = charSheetParams.weaponDamageArm,
                                    legMultiplier = charSheetParams.weaponDamageLeg,
                                    tick = barrelDirection.observeTime,
                                    origin = traceOrigin,
                                    direction = traceDirection,
                                    radius = 0f,
                                    mannequinAtGunPoint = barrelDirection.mannequinAtGunPoint,
                                    hitBoxType = barrelDirection.hitBoxType,
                                    damageType = Damage.DamageType.Shot
                                };


                                // Shotgun shot over the spread..
                                if (barrelDirection.mannequinAtGunPoint > 0 && bulletsPerShot > 1)
                                {
                                    // rot1 is the frame that looks along the interpolated trace,
                                    // and each pellet's random offset is applied inside it.
                                    Quaternion rot1 = Quaternion.LookRotation(traceDirection, Vector3.Up);
                                    for (int i = 0; i < bulletsPerShot; i++)
                                    {
                                        // Each pellet takes a random radius and angle, makes a
                                        // point in the local XY plane from them, scales it by
                                        // spreadADS as Euler angles and rotates Vector3.Backward
                                        // by the result in rot1's frame.
                                        float dist = gs.NextRandomFloat(ref rngState);
                                        double angle = gs.NextRandomFloat(ref rngState) * System.Math.PI * 2.0;

                                        Vector3 localTraceDirection = new Vector3((float)(System.Math.Cos(angle) * dist), (float)(System.Math.Sin(angle) * dist), 0.0f);

                                        Quaternion q_spread = Quaternion.FromEuler(localTraceDirection * charSheetParams.spreadADS);
                                        Quaternion.Multiply(ref rot1, ref q_spread, out Quaternion q);

                                        // Pellets reuse the same Shot and hit-effect values with
                                        // only the direction changed; each gets its own entity id,
                                        // shared by its Shot and WeaponHitEffect rows.
                                        shot.direction = Quaternion.Transform(Vector3.Backward, q);
                                        weaponHitEffect.direction = shot.direction;

                                        ulong shotId = gs.tables.gameEntity.Next();

                                        gs.tables.shot.Add(shotId, ref shot);
                                        gs.tables.weaponHitEffect.Add(shotId, ref weaponHitEffect);
                                    }
                                }
                                else
                                {
                                    // A single bullet is added under one new id in both tables.
                                    ulong shotId = gs.tables.gameEntity.Next();

                                    gs.tables.shot.Add(shotId, ref shot);
                                    gs.tables.weaponHitEffect.Add(shotId, ref weaponHitEffect);
                                }

                                // One clip round is used per shot, however many pellets it
                                // carries.
                                ammo.ammoInClip = ammo.ammoInClip - 1u;
                                if (isBurst)
                                    weapon.nextShotNumberInFireBurst = weapon.nextShotNumberInFireBurst + 1u;
                                // Advancing from the scheduled moment rather than from now keeps
                                // the fire rate steady across ticks.
                                weapon.nextShotMoment = weapon.nextShotMoment + shotTime;
                            }
                        }
                    }
                });
            }
        }
        #endregion

        #region Spawn
        private sealed partial class SpawnZoneCaptureSystem
        {
            /// <summary>
            /// Both queries are prepared in MakeProcessorSpawnZones: this one visits every
            /// SpawnZone, and avatarQuery every entity with both a Transformation and an Avatar.
            /// </summary>
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<SpawnZone>.Prepared query;
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Transformation, Avatar>.Prepared avatarQuery;
        }
        #endregion

    }
}
