/*
 * Builds the per-tick processors for weapon switching, recoil, spread, knife attacks, shoot and
 * jump cooldowns, and fall damage. Each ProcessorMaker method prepares ES queries, stores them on
 * a private system object and returns that object's Run as an Action<GameState>. Weapon switching
 * is a state machine on ChangingWeapon: an input action sets the current weapon to Hide with a
 * deadline; when it expires, the owner's other weapon is set to Show with endTime 0 and made
 * current; the show processor then stamps a deadline and later sets it to Inactive. Gun kick, view
 * kick and spread react to weaponShotEffect rows whose shotTime equals gs.Time, and step their
 * state by TickDurationSec. They draw random values from the character's own RNGState.
 */
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using Common;
using BEPUvector2 = BEPUutilities.Vector2;
using BEPUvector3 = BEPUutilities.Vector3;
using BEPUquaternion = BEPUutilities.Quaternion;
using static ES.Query;

namespace Common.Game
{
    public partial class GameState
    {
        /// <summary>
        /// Show phase of a weapon change: weapons in Show get a deadline on their first pass and
        /// become Inactive once gs.Time reaches it.
        /// </summary>
        [ProcessorMaker(ProcessorName.ShowWeapon)]
        public static Action<GameState> MakeProcessorShowWeapon(ES.QueryExecutor queryExecutor)
        {
            // One DropSystem instance holds both prepared queries, and the returned delegate is
            // bound to it, so the queries are built once and reused every tick.
            var system = new DropSystem();
            // A shown weapon with no deadline yet (endTime 0) is stamped once, then ends at it.
            system.queryStart = new ES.Query().Join<GameStateTables>()
                .Components(ts => ts.changingWeapon, c => c.state == ChangingWeapon.State.Show && c.endTime == 0, ts => ts.equippedItem)
                .Join<GameStateTables>(ts => ts.equippedItem, c => c.avatar).Components(ts => ts.characterSheetParams).Prepare(queryExecutor);
            // The second argument of the filter receives the gs.Time value passed to Exec, so a
            // weapon whose endTime is now or earlier is matched.
            system.queryFinish = new ES.Query().Join<GameStateTables>()
                .Components(ts => ts.changingWeapon, (c, t) => c.state == ChangingWeapon.State.Show && c.endTime <= t).Prepare(queryExecutor);
            return system.Run;
        }

        /// <summary>
        /// Hide phase end: once a hiding weapon's deadline passes, it is deactivated and the
        /// owner's other weapon is started in Show.
        /// </summary>
        [ProcessorMaker(ProcessorName.SwitchWeapon)]
        public static Action<GameState> MakeProcessorSwitchWeapon(ES.QueryExecutor queryExecutor)
        {
            var system = new DropFinishSystem();
            // The hiding weapon is joined through Weapon.owner to its avatar, which must have both
            // CharacterSheetParams and CurrentWeapon or the weapon is not processed.
            system.query = new ES.Query().Join<GameStateTables>()
                .Components(ts => ts.changingWeapon, (c, t) => c.state == ChangingWeapon.State.Hide && c.endTime <= t, ts => ts.weapon)
                .Join<GameStateTables>(ts => ts.weapon, c => c.owner).Components(ts => ts.characterSheetParams, ts => ts.currentWeapon).Prepare(queryExecutor);
            // Unfiltered scan of every weapon that has a ChangingWeapon component, run inside the
            // first query's callback to find the owner's other weapons.
            system.queryWeapons = new ES.Query().Join<GameStateTables>().Components(ts => ts.weapon, ts => ts.changingWeapon).Prepare(queryExecutor);
            return system.Run;
        }

        /// <summary>
        /// Turns each StartChangingWeapon input action into a Hide phase on the character's current
        /// weapon.
        /// </summary>
        [ProcessorMaker(ProcessorName.StartChangingWeapon)]
        public static Action<GameState> MakeProcessorStartChangingWeapon(ES.QueryExecutor queryExecutor)
        {
            var system = new DropBeginSystem();
            // Three-step join: action to character via InputAction.character, then character to
            // its current weapon via CurrentWeapon.weapon, and that weapon's ChangingWeapon is
            // updated.
            system.query = new ES.Query().Join<InputActionTables>().Components(ts => ts.startChangingWeapon, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.characterSheetParams, ts => ts.currentWeapon)
                .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components(ts => ts.changingWeapon).Prepare(queryExecutor);
            return system.Run;
        }

        [ProcessorMaker(ProcessorName.GunKick)]
        public static Action<GameState> MakeProcessorGunKick(ES.QueryExecutor queryExecutor)
        {
            var system = new GunKickSystem();
            // Only characters holding GunKickState, CharacterSheetParams and RNGState together are
            // simulated.
            system.queryState = new ES.Query().Join<GameStateTables>().Components(ts => ts.gunKickState, ts => ts.characterSheetParams, ts => ts.rngState).Prepare(queryExecutor);
            return system.Run;
        }

        [ProcessorMaker(ProcessorName.ViewKick)]
        public static Action<GameState> MakeProcessorViewKick(ES.QueryExecutor queryExecutor)
        {
            var system = new ViewKickSystem();
            // Same component shape as the gun kick query, but with ViewKickState, so the two
            // recoils are stepped independently from one shared RNGState.
            system.queryState = new ES.Query().Join<GameStateTables>().Components(ts => ts.viewKickState, ts => ts.characterSheetParams, ts => ts.rngState).Prepare(queryExecutor);
            return system.Run;
        }

        /// <summary>
        /// Knife attacks: the state query expires running swings, then the action query starts new
        /// ones for characters that are free.
        /// </summary>
        [ProcessorMaker(ProcessorName.Knife)]
        public static Action<GameState> MakeProcessorKnifeState(ES.QueryExecutor queryExecutor)
        {
            var system = new KnifeSystem();
            system.queryState = new ES.Query().Join<GameStateTables>().Components(ts => ts.knifeState).Prepare(queryExecutor);
            // Knife input actions are joined to their character through InputAction.character,
            // which must also have a BarrelDirection to give the swing's origin and direction.
            system.queryAction = new ES.Query().Join<InputActionTables>().Components(ts => ts.knifeAction, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character)
                .Components(ts => ts.characterSheetParams, ts => ts.knifeState, ts => ts.barrelDirection).Prepare(queryExecutor);
            return system.Run;
        }

        [ProcessorMaker(ProcessorName.Spread)]
        public static Action<GameState> MakeProcessorSpread(ES.QueryExecutor queryExecutor)
        {
            var system = new SpreadSystem();
            // CharacterState is included so movement, ground contact and aim mode can pick the
            // target spread.
            system.queryState = new ES.Query().Join<GameStateTables>()
                .Components(ts => ts.spreadState, ts => ts.characterSheetParams, ts => ts.characterState, ts => ts.rngState).Prepare(queryExecutor);
            return system.Run;
        }

        [ProcessorMaker(ProcessorName.ShootCooldown)]
        public static Action<GameState> MakeProcessorShootCooldown(ES.QueryExecutor queryExecutor)
        {
            var system = new ShootCooldownSystem();
            // Runs for every character with these three components, whatever its weapon state.
            system.query = new ES.Query().Join<GameStateTables>().Components(ts => ts.shootCooldown, ts => ts.characterState, ts => ts.characterSheetParams).Prepare(queryExecutor);
            return system.Run;
        }

        [ProcessorMaker(ProcessorName.JumpCooldown)]
        public static Action<GameState> MakeProcessorJumpCooldown(ES.QueryExecutor queryExecutor)
        {
            var system = new JumpCooldownSystem();
            system.query = new ES.Query().Join<GameStateTables>().Components(ts => ts.jumpCooldown, ts => ts.characterState, ts => ts.characterSheetParams).Prepare(queryExecutor);
            return system.Run;
        }

        /// <summary>
        /// Adds GroundHit damage from the controller's fall speed, and LethalSpeed damage from
        /// vertical body velocity.
        /// </summary>
        [ProcessorMaker(ProcessorName.FallDamage)]
        public static Action<GameState> MakeProcessorFallDamage(ES.QueryExecutor queryExecutor)
        {
            var system = new FallDamageSystem();
            // BodyVelocity is required for a match but is not read by the tiered damage callback.
            system.queryHit = new ES.Query().Join<GameStateTables>()
                .Components(ts => ts.characterController, ts => ts.characterSheetParams, ts => ts.health, ts => ts.bodyVelocity, ts => ts.avatar).Prepare(queryExecutor);
            system.queryLethal = new ES.Query().Join<GameStateTables>().Components(ts => ts.health, ts => ts.bodyVelocity, ts => ts.avatar).Prepare(queryExecutor);
            return system.Run;
        }

        /// <summary>
        /// Drives the Show phase; see the processor built in MakeProcessorShowWeapon.
        /// </summary>
        private sealed class DropSystem
        {
            /// <summary>
            /// Weapon entity with ChangingWeapon and EquippedItem, joined through
            /// EquippedItem.avatar to the avatar's CharacterSheetParams.
            /// </summary>
            public Entity1JoinTo0By0<GameStateTables>.E1Components2fc<ChangingWeapon, EquippedItem>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<CharacterSheetParams>.Prepared queryStart;
            public Entity1JoinTo0By0<GameStateTables>.E1Components1t<ChangingWeapon>.Prepared queryFinish;

            /// <summary>
            /// The deadline is stamped before the finish pass runs, so with a show duration of zero
            /// ticks, a weapon is stamped and set to Inactive in the same Run.
            /// </summary>
            public void Run(GameState gs)
            {
                queryStart.Exec(gs.tables, gs.tables, (ulong weaponID, ref ChangingWeapon changingWeaponFromCharacter, ref EquippedItem equippedItemFromCharacter,
                    ulong avatarID, ref CharacterSheetParams charSheetParamsFromCharacter) =>
                {
                    // The duration is converted to ticks so it can be added to gs.Time and later
                    // compared with it; for example, with Time 1000 and a 30-tick duration,
                    // endTime becomes 1030.
                    var delta = charSheetParamsFromCharacter.weaponShowDuration.ToTicks();
                    changingWeaponFromCharacter.endTime = gs.Time + delta;
                });
                queryFinish.Exec(gs.tables, gs.Time, (ulong weaponID, ref ChangingWeapon changingWeaponFromCharacter) =>
                {
                    changingWeaponFromCharacter.state = ChangingWeapon.State.Inactive;
                });
            }
        }

        /// <summary>
        /// Ends the Hide phase and hands over to the owner's next weapon, which the Show processor
        /// then picks up through its endTime 0 marker.
        /// </summary>
        private sealed class DropFinishSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components2tc<ChangingWeapon, Weapon>.Entity2JoinTo1By2<GameStateTables>.E2Components2cc<CharacterSheetParams, CurrentWeapon>.Prepared query;
            public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Weapon, ChangingWeapon>.Prepared queryWeapons;

            public void Run(GameState gs)
            {
                // The callback's weaponID is the weapon that finished hiding; avatarID is its
                // owner, whose CurrentWeapon is rewritten below.
                query.Exec(gs.tables, gs.tables, gs.Time, (ulong weaponID, ref ChangingWeapon changingWeaponFromCharacter, ref Weapon weaponFromCharacter,
                    ulong avatarID, ref CharacterSheetParams charSheetParamsFromCharacter, ref CurrentWeapon currentWeaponFromCharacter) =>
                {
                    // Deactivated first so the hidden weapon stays out of the Hide query on later
                    // ticks, even if no other weapon is found.
                    changingWeaponFromCharacter.state = ChangingWeapon.State.Inactive;
                    // Holds the chosen weapon; 0 means no other weapon of this owner was seen.
                    ulong weaponId = default;
                    queryWeapons.Exec(gs.tables, (ulong otherWeaponId, ref Weapon otherWeapon, ref ChangingWeapon changingOtherWeapon) =>
                    {
                        // Every weapon of the same owner other than the one just hidden is put
                        // into Show; if there are several, each is set to Show and the last one
                        // visited becomes current.
                        if (otherWeapon.owner == avatarID && otherWeaponId != weaponID)
                        {
                            weaponId = otherWeaponId;
                            // endTime 0 is the marker that the Show processor's start query waits
                            // for before it stamps a real deadline.
                            changingOtherWeapon.endTime = 0;
                            changingOtherWeapon.state = ChangingWeapon.State.Show;
                        }
                    });
                    // With no other weapon found, CurrentWeapon keeps pointing at the weapon that
                    // was just hidden, although that weapon is now Inactive.
                    if (weaponId != 0)
                        currentWeaponFromCharacter.weapon = weaponId;
                });
            }
        }

        /// <summary>
        /// Starts the Hide phase for each weapon-change request.
        /// </summary>
        private sealed class DropBeginSystem
        {
            public Entity1JoinTo0By0<InputActionTables>.E1Components2cc<StartChangingWeapon, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components2cc<CharacterSheetParams, CurrentWeapon>.Entity3JoinTo2By2<GameStateTables>.E3Components1c<ChangingWeapon>.Prepared query;

            public void Run(GameState gs)
            {
                // The current ChangingWeapon state is not checked, so a repeated request while a
                // weapon is already hiding restarts its deadline from the current time.
                query.Exec(gs.inputActions, gs.tables, gs.tables, (ulong actionId, ref StartChangingWeapon startChangingWeapon, ref InputAction inputAction,
                    ulong avatarID, ref CharacterSheetParams charSheetParamsFromCharacter, ref CurrentWeapon currentWeaponFromCharacter,
                    ulong weaponId, ref ChangingWeapon changingWeaponFromCharacter) =>
                {
                    // As with the show duration, the hide deadline is in ticks; Time 500 plus a
                    // 20-tick hide gives endTime 520, which the SwitchWeapon query matches from
                    // Time 520 on.
                    var delta = charSheetParamsFromCharacter.weaponHideDuration.ToTicks();
                    changingWeaponFromCharacter.endTime = gs.Time + delta;
                    changingWeaponFromCharacter.state = ChangingWeapon.State.Hide;
                });
            }
        }

        /// <summary>
        /// Spring-damper recoil of the weapon: shots add a random velocity impulse, then each tick
        /// the offset is pulled back toward zero, damped and clamped.
        /// </summary>
        private sealed class GunKickSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components3ccc<GunKickState, CharacterSheetParams, RNGState>.Prepared queryState;

            public void Run(GameState gs)
            {
                // All tuning values are read from the character sheet on every tick, so changes to
                // the sheet take effect at once.
                queryState.Exec(gs.tables, (ulong charId, ref GunKickState gunKickStateFromCharacter, ref CharacterSheetParams charSheetParamsFromCharacter, ref RNGState rngStateFromCharacter) =>
                {
                    var reducedKickBullets = (int)charSheetParamsFromCharacter.gunKickReducedKickBullets;
                    var reducedKickPercent = charSheetParamsFromCharacter.gunKickReducedKickPercent;
                    var rndV_Min = new BEPUvector2(charSheetParamsFromCharacter.gunKickVMinX, charSheetParamsFromCharacter.gunKickVMinY);
                    var rndV_Max = new BEPUvector2(charSheetParamsFromCharacter.gunKickVMaxX, charSheetParamsFromCharacter.gunKickVMaxY);
                    var centerAccMagnitude = charSheetParamsFromCharacter.gunKickCenterAccMagnitude;
                    var gunKickLimit = new BEPUvector2(charSheetParamsFromCharacter.gunKickLimitX, charSheetParamsFromCharacter.gunKickLimitY);
                    var gunKickSpeedMax = charSheetParamsFromCharacter.gunKickSpeedMax;
                    var gunKickSpeedDecay = charSheetParamsFromCharacter.gunKickSpeedDecay;
                    var gunKickStaticDecay = charSheetParamsFromCharacter.gunKickStaticDecay;

                    // The kick counts as at rest only when both the offset and the velocity are
                    // inside their dead zones; the squares are compared, so no square roots are
                    // needed.
                    var isStaticTransform = gunKickStateFromCharacter.gunKickPos.LengthSquared() < charSheetParamsFromCharacter.gunKickDeadZone * charSheetParamsFromCharacter.gunKickDeadZone &&
                        gunKickStateFromCharacter.gunKickV.LengthSquared() < charSheetParamsFromCharacter.gunKickVelocityDeadZone * charSheetParamsFromCharacter.gunKickVelocityDeadZone;

                    // Snapping to zero at rest stops tiny drift from building up between bursts.
                    if (isStaticTransform)
                        gunKickStateFromCharacter.gunKickV = gunKickStateFromCharacter.gunKickPos = BEPUvector2.Zero;

                    // A shot counts only when its shotTime equals the current tick, and several
                    // shots in one tick count as one. Any scans the whole weaponShotEffect table
                    // for each character.
                    if (gs.tables.weaponShotEffect.Any(s => s.shooter == charId && s.shotTime == gs.Time))
                    {
                        var i = new BEPUvector2();
                        // Each axis maps a value from NextRandomFloat linearly onto its range: 0
                        // gives the min and 1 gives the max. Both draws advance the character's
                        // RNGState, which the view kick and spread processors also use.
                        i.X = gs.NextRandomFloat(ref rngStateFromCharacter) * (rndV_Max.X - rndV_Min.X) + rndV_Min.X;
                        i.Y = gs.NextRandomFloat(ref rngStateFromCharacter) * (rndV_Max.Y - rndV_Min.Y) + rndV_Min.Y;

                        // The first shot from rest replaces the velocity with a scaled impulse and
                        // restarts the burst counter; later shots add to the existing velocity.
                        if (isStaticTransform)
                        {
                            gunKickStateFromCharacter.bullets = 0;
                            gunKickStateFromCharacter.gunKickV = i * reducedKickPercent;
                        }
                        else
                        {
                            if (gunKickStateFromCharacter.gunKickPos.X * i.X < 0)
                                i.X *= 1;

                            if (gunKickStateFromCharacter.gunKickPos.Y * i.Y < 0)
                                i.Y *= 1;

                            // The first reducedKickBullets shots of a burst have their kick scaled
                            // by reducedKickPercent; the counter starts at 0 and is incremented
                            // after each shot.
                            if (gunKickStateFromCharacter.bullets < reducedKickBullets)
                                i *= reducedKickPercent;

                            gunKickStateFromCharacter.gunKickV += i;
                            // Speed is capped by rescaling the vector, so direction is kept; for
                            // example, a velocity of (6,8) with a cap of 5 becomes (3,4).
                            if (gunKickStateFromCharacter.gunKickV.LengthSquared() > gunKickSpeedMax * gunKickSpeedMax)
                                gunKickStateFromCharacter.gunKickV = BEPUvector2.Normalize(gunKickStateFromCharacter.gunKickV) * gunKickSpeedMax;
                        }

                        // Counts shots since the kick last returned to rest. For example, the
                        // first shot from rest resets the counter to 0 and leaves it at 1.
                        ++gunKickStateFromCharacter.bullets;
                    }

                    // Unit vector toward the centre, or zero when the offset length is below 0.01,
                    // so that Normalize is not called on a near-zero vector.
                    var moveAcc = gunKickStateFromCharacter.gunKickPos.LengthSquared() > 0.0001f ? -BEPUvector2.Normalize(gunKickStateFromCharacter.gunKickPos) : BEPUvector2.Zero;
                    // On an axis where the velocity already points back toward the centre (offset
                    // and velocity of opposite sign), the pull is weakened by gunKickStaticDecay.
                    // For example, offset (3,4), velocity (-1,2), magnitude 10 and decay 4 give
                    // (-0.6*6, -0.8*10) = (-3.6, -8).
                    moveAcc.X *= (gunKickStateFromCharacter.gunKickPos.X * gunKickStateFromCharacter.gunKickV.X) < 0f ? (centerAccMagnitude - gunKickStaticDecay) : centerAccMagnitude;
                    moveAcc.Y *= (gunKickStateFromCharacter.gunKickPos.Y * gunKickStateFromCharacter.gunKickV.Y) < 0f ? (centerAccMagnitude - gunKickStaticDecay) : centerAccMagnitude;
                    // Linear damping opposite to the velocity, proportional to gunKickSpeedDecay.
                    moveAcc -= gunKickStateFromCharacter.gunKickV * gunKickSpeedDecay;

                    // Velocity is updated before position, and the new velocity moves the offset
                    // within the same tick.
                    gunKickStateFromCharacter.gunKickV += moveAcc * TickDurationSec;
                    gunKickStateFromCharacter.gunKickPos += gunKickStateFromCharacter.gunKickV * TickDurationSec;

                    // On passing the limit, that axis is pinned at ±limit with its velocity
                    // zeroed; an offset of -7 against a limit of 5 becomes -5.
                    if (Math.Abs(gunKickStateFromCharacter.gunKickPos.X) > gunKickLimit.X)
                    {
                        gunKickStateFromCharacter.gunKickV.X = 0;
                        gunKickStateFromCharacter.gunKickPos.X = Math.Sign(gunKickStateFromCharacter.gunKickPos.X) * gunKickLimit.X;
                    }

                    if (Math.Abs(gunKickStateFromCharacter.gunKickPos.Y) > gunKickLimit.Y)
                    {
                        gunKickStateFromCharacter.gunKickV.Y = 0;
                        gunKickStateFromCharacter.gunKickPos.Y = Math.Sign(gunKickStateFromCharacter.gunKickPos.Y) * gunKickLimit.Y;
                    }

                    // The offset is in degrees: Y drives yaw with its sign flipped, X drives
                    // pitch, and there is no roll.
                    gunKickStateFromCharacter.rotation = BEPUquaternion.CreateFromYawPitchRoll(BEPUutilities.MathHelper.ToRadians(-gunKickStateFromCharacter.gunKickPos.Y), BEPUutilities.MathHelper.ToRadians(gunKickStateFromCharacter.gunKickPos.X), 0);
                });
            }
        }

        /// <summary>
        /// Camera recoil: each shot sets a new random velocity, the offset is pulled back to
        /// centre, and each axis snaps to zero when it crosses the centre.
        /// </summary>
        private sealed class ViewKickSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components3ccc<ViewKickState, CharacterSheetParams, RNGState>.Prepared queryState;

            public void Run(GameState gs)
            {
                queryState.Exec(gs.tables, (ulong charId, ref ViewKickState viewKickStateFromCharacter, ref CharacterSheetParams charSheetParamsFromCharacter, ref RNGState rngStateFromCharacter) =>
                {
                    // Same per-tick shot test as the gun kick: only shots whose shotTime equals
                    // gs.Time count.
                    if (gs.tables.weaponShotEffect.Any(s => s.shooter == charId && s.shotTime == gs.Time))
                    {
                        // A burst starts when both the offset and the velocity have squared length
                        // below 0.0001.
                        viewKickStateFromCharacter.isFirstShot = viewKickStateFromCharacter.viewKickPos.LengthSquared() < 0.0001f && viewKickStateFromCharacter.viewKickV.LengthSquared() < 0.0001f;

                        // Random impulse within the sheet's min–max range per axis, drawn from the
                        // RNGState that the gun kick also uses.
                        viewKickStateFromCharacter.newViewKickV.X = gs.NextRandomFloat(ref rngStateFromCharacter) * (charSheetParamsFromCharacter.viewKickVMaxX - charSheetParamsFromCharacter.viewKickVMinX) + charSheetParamsFromCharacter.viewKickVMinX;
                        viewKickStateFromCharacter.newViewKickV.Y = gs.NextRandomFloat(ref rngStateFromCharacter) * (charSheetParamsFromCharacter.viewKickVMaxY - charSheetParamsFromCharacter.viewKickVMinY) + charSheetParamsFromCharacter.viewKickVMinY;

                        if (viewKickStateFromCharacter.isFirstShot)
                            viewKickStateFromCharacter.bullets = 0;
                        else
                        {
                            // An impulse on an axis where it points against the current offset is
                            // cut to a sixteenth, so the shot pushes the view back toward centre
                            // only weakly.
                            if (viewKickStateFromCharacter.viewKickPos.X * viewKickStateFromCharacter.newViewKickV.X < 0)
                                viewKickStateFromCharacter.newViewKickV.X /= 16;
                            if (viewKickStateFromCharacter.viewKickPos.Y * viewKickStateFromCharacter.newViewKickV.Y < 0)
                                viewKickStateFromCharacter.newViewKickV.Y /= 16;
                        }

                        // The reduced-kick scaling applies while the burst counter is below
                        // viewKickReducedKickBullets; on a first shot the counter has just been
                        // reset to 0, so it always applies then when that setting is above zero.
                        if (viewKickStateFromCharacter.bullets < charSheetParamsFromCharacter.viewKickReducedKickBullets)
                            viewKickStateFromCharacter.newViewKickV *= charSheetParamsFromCharacter.viewKickReducedKickPercent;

                        // The impulse replaces the current velocity rather than adding to it,
                        // unlike the gun kick.
                        viewKickStateFromCharacter.viewKickV = viewKickStateFromCharacter.newViewKickV;

                        viewKickStateFromCharacter.bullets++;
                    }

                    // Centering pull toward zero, skipped for offsets shorter than 0.01. The pull
                    // drops to a sixteenth on axes already moving back toward the centre, and no
                    // velocity damping is applied here.
                    var moveAcc = viewKickStateFromCharacter.viewKickPos.LengthSquared() > 0.0001f ? -BEPUvector2.Normalize(viewKickStateFromCharacter.viewKickPos) : BEPUvector2.Zero;
                    viewKickStateFromCharacter.viewKickCenterAcc.X = moveAcc.X * (viewKickStateFromCharacter.viewKickPos.X * viewKickStateFromCharacter.viewKickV.X < 0f ? (charSheetParamsFromCharacter.viewKickCenterAccMagnitude / 16) : charSheetParamsFromCharacter.viewKickCenterAccMagnitude);
                    viewKickStateFromCharacter.viewKickCenterAcc.Y = moveAcc.Y * (viewKickStateFromCharacter.viewKickPos.Y * viewKickStateFromCharacter.viewKickV.Y < 0f ? (charSheetParamsFromCharacter.viewKickCenterAccMagnitude / 16) : charSheetParamsFromCharacter.viewKickCenterAccMagnitude);

                    // The velocity is stepped first, then the position uses the new velocity.
                    viewKickStateFromCharacter.viewKickV = viewKickStateFromCharacter.viewKickV + viewKickStateFromCharacter.viewKickCenterAcc * TickDurationSec;
                    viewKickStateFromCharacter.viewKickPos = viewKickStateFromCharacter.viewKickPos + viewKickStateFromCharacter.viewKickV * TickDurationSec;

                    // Roll follows half of the horizontal velocity and is integrated separately.
                    // It is not clamped, and it is cleared only when X crosses zero.
                    viewKickStateFromCharacter.viewKickRollV = viewKickStateFromCharacter.viewKickV.X / 2;
                    viewKickStateFromCharacter.viewKickRollPos += viewKickStateFromCharacter.viewKickRollV * TickDurationSec;

                    // X is clamped by viewKickYawLimit and Y by viewKickPitchLimit; the axis that
                    // hits its limit loses its velocity.
                    if (Math.Abs(viewKickStateFromCharacter.viewKickPos.X) > charSheetParamsFromCharacter.viewKickYawLimit)
                    {
                        viewKickStateFromCharacter.viewKickV.X = 0;
                        viewKickStateFromCharacter.viewKickPos.X = Math.Sign(viewKickStateFromCharacter.viewKickPos.X) * charSheetParamsFromCharacter.viewKickYawLimit;
                    }

                    if (Math.Abs(viewKickStateFromCharacter.viewKickPos.Y) > charSheetParamsFromCharacter.viewKickPitchLimit)
                    {
                        viewKickStateFromCharacter.viewKickV.Y = 0;
                        viewKickStateFromCharacter.viewKickPos.Y = Math.Sign(viewKickStateFromCharacter.viewKickPos.Y) * charSheetParamsFromCharacter.viewKickPitchLimit;
                    }

                    // A sign change between the last and current offset means X passed through
                    // centre this tick. X, its velocity and roll are then zeroed, so the view
                    // settles instead of swinging past; for example, 0.2 followed by -0.1 snaps to
                    // 0.
                    if (viewKickStateFromCharacter.prevViewKickPos.X * viewKickStateFromCharacter.viewKickPos.X < 0)
                    {
                        viewKickStateFromCharacter.viewKickV.X = 0;
                        viewKickStateFromCharacter.viewKickPos.X = 0;
                        viewKickStateFromCharacter.viewKickRollPos = 0;
                        viewKickStateFromCharacter.viewKickRollV = 0;
                    }

                    // Same centre-crossing snap for Y, without touching roll.
                    if (viewKickStateFromCharacter.prevViewKickPos.Y * viewKickStateFromCharacter.viewKickPos.Y < 0)
                    {
                        viewKickStateFromCharacter.viewKickV.Y = 0;
                        viewKickStateFromCharacter.viewKickPos.Y = 0;
                    }

                    // Stored after the clamps and snaps, so the next tick's crossing test compares
                    // against the value actually used.
                    viewKickStateFromCharacter.prevViewKickPos = viewKickStateFromCharacter.viewKickPos;

                    // Same degree-to-rotation mapping as the gun kick: negated Y for yaw, X for
                    // pitch, no roll.
                    viewKickStateFromCharacter.rotation = BEPUquaternion.CreateFromYawPitchRoll(BEPUutilities.MathHelper.ToRadians(-viewKickStateFromCharacter.viewKickPos.Y), BEPUutilities.MathHelper.ToRadians(viewKickStateFromCharacter.viewKickPos.X), 0);
                });
            }
        }

        /// <summary>
        /// Knife swings cycle between Disable (free to swing) and Active (swing running until
        /// hitTime).
        /// </summary>
        private sealed class KnifeSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components1c<KnifeState>.Prepared queryState;
            public Entity1JoinTo0By0<InputActionTables>.E1Components2cc<KnifeAction, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components3ccc<CharacterSheetParams, KnifeState, BarrelDirection>.Prepared queryAction;

            public void Run(GameState gs)
            {
                // Expiry runs before new actions are read, so an action arriving on the tick a
                // swing ends starts the next swing at once.
                queryState.Exec(gs.tables, (ulong charID, ref KnifeState knifeStateFromCharacter) =>
                {
                    if (knifeStateFromCharacter.state == KnifeState.State.Active)
                    {
                        if (knifeStateFromCharacter.hitTime <= gs.Time)
                            knifeStateFromCharacter.state = KnifeState.State.Disable;
                    }
                });

                // Each knife action is joined through InputAction.character; a character without a
                // BarrelDirection cannot swing.
                queryAction.Exec(gs.inputActions, gs.tables, (ulong actionId, ref KnifeAction knifeActionFromKnifeAction, ref InputAction actionFromKnifeAction,
                    ulong charId, ref CharacterSheetParams charSheetFromCharacter, ref KnifeState knifeStateFromCharacter,
                    ref BarrelDirection barrelDirectionFromCharacter) =>
                {
                    // While a swing is Active, further actions are ignored rather than queued.
                    if (knifeStateFromCharacter.state == KnifeState.State.Disable)
                    {
                        // Both distance ends use knifeDamageMin, so damage is the same from 0 to
                        // knifeRange. The action's observeTime is used as the shot tick, not
                        // gs.Time.
                        var shot = new Shot
                        {
                            shooter = charId,
                            itemId = default,
                            minDistance = 0f,
                            maxDistance = charSheetFromCharacter.knifeRange,
                            damageOnMinDistance = (int)charSheetFromCharacter.knifeDamageMin,
                            damageOnMaxDistance = (int)charSheetFromCharacter.knifeDamageMin,
                            percent = charSheetFromCharacter.knifeDamagePercent,
                            armorPenetration = 1f,
                            tick = actionFromKnifeAction.observeTime,
                            origin = barrelDirectionFromCharacter.gunPosition,
                            direction = barrelDirectionFromCharacter.gunDirection,
                            radius = charSheetFromCharacter.knifeRadius,
                            mannequinAtGunPoint = 1,
                            hitBoxType = barrelDirectionFromCharacter.hitBoxType,
                            damageType = Damage.DamageType.Knife
                        };

                        var hitEffect = new WeaponHitEffect
                        {
                            shooter = charId,
                            shotTime = actionFromKnifeAction.observeTime,
                            origin = barrelDirectionFromCharacter.gunPosition,
                            direction = barrelDirectionFromCharacter.gunDirection,
                            hitType = Damage.DamageType.Knife
                        };
                        // Hit effect and shot share one new entity id from the gameEntity table.
                        var createEntity = gs.tables.gameEntity.Next();
                        gs.tables.weaponHitEffect.Add(createEntity, ref hitEffect);
                        gs.tables.shot.Add(createEntity, ref shot);
                        // The swing runs for knifeDuration in ticks; Time 200 with a 12-tick
                        // duration gives hitTime 212, and the swing is disabled on the first tick
                        // at or after that.
                        knifeStateFromCharacter.hitTime = gs.Time + charSheetFromCharacter.knifeDuration.ToTicks();
                        knifeStateFromCharacter.state = KnifeState.State.Active;
                    }
                });
            }
        }

        /// <summary>
        /// Per-character aim spread. Single-bullet weapons move currentSpread toward a target and
        /// pick a random offset inside it; multi-bullet weapons get a fixed spread and no rotation.
        /// </summary>
        private sealed class SpreadSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components4cccc<SpreadState, CharacterSheetParams, CharacterState, RNGState>.Prepared queryState;

            public void Run(GameState gs)
            {
                queryState.Exec(gs.tables, (ulong charId, ref SpreadState spreadStatesFromCharacter, ref CharacterSheetParams charSheetParamsFromCharacter, ref CharacterState characterStateFromCharacter, ref RNGState rngStateFromCharacter) =>
                {
                    // Exact float comparison with 1; any other bulletsPerShot value, such as 8 for
                    // a multi-pellet weapon, takes the fixed branch below.
                    if (charSheetParamsFromCharacter.bulletsPerShot.Equals(1f))
                    {
                        float spreadAcc = 0;
                        spreadStatesFromCharacter.isAds = false;
                        // Default rate; it stays in force for ADS and for aim modes other than ADS
                        // and None.
                        spreadAcc = charSheetParamsFromCharacter.spreadDecayRate;

                        // For aim values other than ADS and None, targetSpread is not written, so
                        // it keeps the previous tick's value.
                        if (characterStateFromCharacter.aim == CharacterState.Aim.ADS)
                        {
                            spreadStatesFromCharacter.targetSpread = charSheetParamsFromCharacter.spreadADS;
                            spreadStatesFromCharacter.isAds = true;
                        }
                        else if (characterStateFromCharacter.aim == CharacterState.Aim.None)
                        {
                            // This value is always overwritten by one of the two branches just
                            // below.
                            spreadStatesFromCharacter.targetSpread = charSheetParamsFromCharacter.spreadMin;

                            // Moving or not landed raises the target to spreadMax at
                            // spreadMoveAddRate; standing on the ground lets it fall to spreadMin
                            // at spreadDecayRate.
                            if (characterStateFromCharacter.move != CharacterState.Move.None ||
                                characterStateFromCharacter.ground != CharacterState.Ground.Land)
                            {
                                spreadAcc = charSheetParamsFromCharacter.spreadMoveAddRate;
                                spreadStatesFromCharacter.targetSpread = charSheetParamsFromCharacter.spreadMax;
                            }
                            else
                            {
                                spreadAcc = charSheetParamsFromCharacter.spreadDecayRate;
                                spreadStatesFromCharacter.targetSpread = charSheetParamsFromCharacter.spreadMin;
                            }

                            // A shot this tick jumps currentSpread up to at least spreadFireAdd ×
                            // spreadMax; with 0.5 and 4 that is 2, and a larger current spread is
                            // kept. This only happens when aim is None.
                            if (gs.tables.weaponShotEffect.Any(s => s.shooter == charId && s.shotTime == gs.Time))
                                spreadStatesFromCharacter.currentSpread = Math.Max(spreadStatesFromCharacter.currentSpread, charSheetParamsFromCharacter.spreadFireAdd * charSheetParamsFromCharacter.spreadMax);
                        }

                        // Moves toward the target by spreadAcc per second without overshoot; for
                        // example, 2 toward 1 at rate 5 with a 0.02 s tick gives 1.9, and a step
                        // past the target stops on it.
                        if (spreadStatesFromCharacter.currentSpread > spreadStatesFromCharacter.targetSpread)
                        {
                            spreadStatesFromCharacter.currentSpread -= spreadAcc * TickDurationSec;
                            if (spreadStatesFromCharacter.currentSpread <= spreadStatesFromCharacter.targetSpread)
                                spreadStatesFromCharacter.currentSpread = spreadStatesFromCharacter.targetSpread;
                        }
                        else
                        {
                            spreadStatesFromCharacter.currentSpread += spreadAcc * TickDurationSec;
                            if (spreadStatesFromCharacter.currentSpread >= spreadStatesFromCharacter.targetSpread)
                                spreadStatesFromCharacter.currentSpread = spreadStatesFromCharacter.targetSpread;
                        }

                        // Random direction around the full circle, scaled from one draw.
                        var angle = Math.PI * 2 * gs.NextRandomFloat(ref rngStateFromCharacter);
                        // Two draws are summed. If each is uniform in [0,1), the sum lies in
                        // [0,2), and folding values above 1 makes the radius density grow with the
                        // radius, which spreads points evenly over a disc.
                        var radVal = RandomXoroshiro.NextFloat(ref rngStateFromCharacter) + gs.NextRandomFloat(ref rngStateFromCharacter);
                        // Fold around 1: a sum of 1.3 becomes 0.7, and a sum of 0.4 stays 0.4.
                        var radDelta = radVal > 1f ? 2f - radVal : radVal;
                        var spreadV2 = new BEPUvector2(radDelta * (float)Math.Cos(angle), radDelta * (float)Math.Sin(angle)) * spreadStatesFromCharacter.currentSpread;
                        // The offset is in degrees scaled by currentSpread; Y goes to yaw and X to
                        // pitch, without the sign flip used by the kick rotations.
                        spreadStatesFromCharacter.rotation = BEPUquaternion.CreateFromYawPitchRoll(BEPUutilities.MathHelper.ToRadians(spreadV2.Y), BEPUutilities.MathHelper.ToRadians(spreadV2.X), 0);
                    }
                    else
                    {
                        // Multi-bullet path: no random rotation and no target tracking; the spread
                        // is held at spreadADS.
                        spreadStatesFromCharacter.isAds = characterStateFromCharacter.aim == CharacterState.Aim.ADS;
                        spreadStatesFromCharacter.currentSpread = charSheetParamsFromCharacter.spreadADS;
                        spreadStatesFromCharacter.rotation = BEPUquaternion.Identity;
                    }
                });
            }
        }

        /// <summary>
        /// Builds the readiness to shoot, stored in ShootCooldown.value, at
        /// enableToShootChangeSpeed per second.
        /// </summary>
        private sealed class ShootCooldownSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components3ccc<ShootCooldown, CharacterState, CharacterSheetParams>.Prepared query;

            public void Run(GameState gs)
            {
                query.Exec(gs.tables,
                (ulong id, ref ShootCooldown shootCooldown, ref CharacterState charState, ref CharacterSheetParams charSheetParam)
                =>
                {
                    // The reset happens before the increment, so while sprinting the value stays
                    // at one tick's worth; with a speed of 2 and a 0.05 s tick, that is 0.1.
                    if(charState.move == CharacterState.Move.Sprint)
                    {
                        shootCooldown.value = 0;
                    }
                    // The value grows by speed × tick duration and is passed through Clamp01, so
                    // from 0 it takes 1/enableToShootChangeSpeed seconds to reach 1.
                    shootCooldown.value = Utility.Clamp01(shootCooldown.value
                        + charSheetParam.enableToShootChangeSpeed * TickDurationSec);
                });
            }
        }

        /// <summary>
        /// Refills JumpCooldown.power at jumpCDRegainSpeed per second; CharacterState is matched
        /// but not read.
        /// </summary>
        private sealed class JumpCooldownSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components3ccc<JumpCooldown, CharacterState, CharacterSheetParams>.Prepared query;

            public void Run(GameState gs)
            {
                query.Exec(gs.tables,
                (ulong id, ref JumpCooldown jumpCooldown, ref CharacterState charState, ref CharacterSheetParams charSheetParam)
                =>
                {
                    // A regain speed of 0.5 with a 0.02 s tick adds 0.01 per tick before Clamp01
                    // is applied.
                    var delta = charSheetParam.jumpCDRegainSpeed * TickDurationSec;
                    jumpCooldown.power += delta;
                    jumpCooldown.power = Utility.Clamp01(jumpCooldown.power);
                });
            }
        }

        /// <summary>
        /// Two independent passes each add Damage rows credited to the victim itself. A character
        /// can get both a GroundHit and a LethalSpeed entry in one tick.
        /// </summary>
        private sealed class FallDamageSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components5ccccc<CharacterController, CharacterSheetParams, Health, BodyVelocity, Avatar>.Prepared queryHit;
            public Entity1JoinTo0By0<GameStateTables>.E1Components3ccc<Health, BodyVelocity, Avatar>.Prepared queryLethal;

            public void Run(GameState gs)
            {
                queryHit.Exec(gs.tables, (ulong charID, ref CharacterController ctrl, ref CharacterSheetParams charSheetParam, ref Health health, ref BodyVelocity vel, ref Avatar avatar) =>
                {
                    // Tiers are tested from the highest threshold down and each match returns, so
                    // at most one GroundHit row is added per character per tick. This ordering
                    // relies on the maximum speed being at least the medium and the medium at
                    // least the minimum.
                    if (ctrl.fallSpeed >= charSheetParam.fallDamageSpeedMaximum)
                    {
                        // Damage is a fraction of max HP truncated to int; maxHp 100 with a
                        // fraction of 0.333 gives 33.
                        gs.tables.damage.Add(gs.tables.gameEntity.Next(),
                            new Damage
                            {
                                healthAmount = (int)(health.maxHp * charSheetParam.fallDamageMaximum), victimAvatar = charID,
                                attackerAvatar = charID, attackerClient = avatar.client, dmgType = Damage.DamageType.GroundHit
                            });
                        return;
                    }

                    if (ctrl.fallSpeed >= charSheetParam.fallDamageSpeedMedium)
                    {
                        gs.tables.damage.Add(gs.tables.gameEntity.Next(),
                            new Damage
                            {
                                healthAmount = (int)(health.maxHp * charSheetParam.fallDamageMedium), victimAvatar = charID,
                                attackerAvatar = charID, attackerClient = avatar.client, dmgType = Damage.DamageType.GroundHit
                            });
                        return;
                    }

                    // The lowest tier; below fallDamageSpeedMinimum no GroundHit row is added.
                    if (ctrl.fallSpeed >= charSheetParam.fallDamageSpeedMinimum)
                        gs.tables.damage.Add(gs.tables.gameEntity.Next(),
                            new Damage
                            {
                                healthAmount = (int)(health.maxHp * charSheetParam.fallDamageMinimum), victimAvatar = charID,
                                attackerAvatar = charID, attackerClient = avatar.client, dmgType = Damage.DamageType.GroundHit
                            });
                });
                // Runs on every tick for each entity matched, so damage is added again on each
                // tick that the condition holds.
                queryLethal.Exec(gs.tables, (ulong id, ref Health health, ref BodyVelocity vel, ref Avatar avatar) =>
                {
                    // Triggers when the vertical velocity is below -22; the damage equals maxHp.
                    if (-vel.linearVelocity.Y > 22f)
                    {
                        gs.tables.damage.Add(gs.tables.gameEntity.Next(),
                            new Damage
                            {
                                healthAmount = health.maxHp, victimAvatar = id, attackerAvatar = id,
                                attackerClient = avatar.client, dmgType = Damage.DamageType.LethalSpeed
                            });
                    }
                });
            }
        }

        private sealed partial class CharacterStateSystem
        {
            public Entity1JoinTo0By0<GameStateTables>.E1Components5ccccc<CharacterSheetParams, Aiming, SniperSway, CharacterState, Endurance>.Prepared query;
        }
    }
}
