/*
 * Builds the per-tick processors of GameState: each ProcessorMaker factory prepares its queries
 * once against the QueryExecutor and returns a closure that, on every call, walks those queries
 * and hands the matched component rows to GameState instance methods. Row members A, B, C and
 * onward follow the order in which components are listed across all Components calls of a query,
 * with joins appending their columns after earlier ones. A predicate such as (c, t) =>
 * c.explosionTime <= t filters rows but adds no column. Inside a closure the loops run in a fixed
 * order, so later loops see what earlier loops changed in the same call.
 */
using System;
using System.Linq;
using ES;

namespace Common.Game
{
    public partial class GameState
    {
        #region Ability decisions

        /// <summary>
        /// Knife processor: A is knifeAction, B inputAction, C characterSheetParams, D knifeState,
        /// E barrelDirection in queryAction rows.
        /// </summary>
        [ProcessorMaker(ProcessorName.Knife)]
        public static Action<GameState> MakeProcessorKnifeState(QueryExecutor queryExecutor)
        {
            var queryState = new Query().Join<GameStateTables>().Components(ts => ts.knifeState).Prepare(queryExecutor);
            // Starts at each knife input action and follows its inputAction's character reference
            // into the game state, so only characters that issued a knife action this tick get a
            // row.
            var queryAction = 
                new Query().Join<InputActionTables>().Components(ts => ts.knifeAction, ts=>ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character)
                .Components(
                ts => ts.characterSheetParams,
                ts => ts.knifeState,
                ts => ts.barrelDirection)
                .Prepare(queryExecutor);

            // Order matters: actions are triggered first, then every knifeState advances its
            // timepoint, then velocity is derived from the already advanced knife state; swapping
            // the last two would move bodies using last tick's swing phase.
            return state =>
            {
                // trigger knife action
                foreach (var row in queryAction)
                    state.Trigger(row.A);

                // figure next knife state
                foreach (var row in queryState)
                    state.CalculateNextTimepointState(row.A);

                // update velocity for swinging knife 
                foreach (var row in queryAction)
                    state.UpdateBodyVelocity(row.B, row.C, row.D);
            };
        }

        /// <summary>
        /// Spread is regenerated for every character row that carries spreadState, sheet,
        /// characterState and rngState, with no input filter.
        /// </summary>
        [ProcessorMaker(ProcessorName.Spread)]
        public static Action<GameState> MakeProcessorSpread(QueryExecutor queryExecutor)
        {
            var queryState = new Query().Join<GameStateTables>().Components(ts => ts.spreadState, ts=>ts.characterSheetParams, ts=>ts.characterState, ts=>ts.rngState).Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in queryState)
                    state.GenerateSpread(row.A, row.B, row.C, row.D);
            };
        }

        /// <summary>
        /// Shoot cooldown advances for each row holding shootCooldown, characterState and
        /// characterSheetParams; arguments pass in that column order.
        /// </summary>
        [ProcessorMaker(ProcessorName.ShootCooldown)]
        public static Action<GameState> MakeProcessorShootCooldown(QueryExecutor queryExecutor)
        {
            var query = new Query().Join<GameStateTables>().Components(ts => ts.shootCooldown, ts => ts.characterState, ts => ts.characterSheetParams).Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in query)
                    state.CoolDownShootProgress(row.A, row.B, row.C);
            };
        }

        /// <summary>
        /// Same shape as the shoot cooldown processor, applied to jumpCooldown.
        /// </summary>
        [ProcessorMaker(ProcessorName.JumpCooldown)]
        public static Action<GameState> MakeProcessorJumpCooldown(QueryExecutor queryExecutor)
        {
            var query = new Query().Join<GameStateTables>().Components(ts => ts.jumpCooldown, ts => ts.characterState, ts => ts.characterSheetParams).Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in query)
                    state.CoolDownJumpProgress(row.A, row.B, row.C);
            };
        }

        #endregion
        #region Innate Mech

        /// <summary>
        /// Fall damage runs in two passes over different queries: damage is applied first, then
        /// death is checked.
        /// </summary>
        [ProcessorMaker(ProcessorName.FallDamage)]
        public static Action<GameState> MakeProcessorFallDamage(QueryExecutor queryExecutor)
        {
            // Columns: A characterController, B characterSheetParams, C health, D bodyVelocity, E
            // avatar; only three last-tick fields of the controller are forwarded.
            var queryHit = new Query()
                .Join<GameStateTables>().Components(ts => ts.characterController, ts => ts.characterSheetParams, ts => ts.health, ts => ts.bodyVelocity, ts => ts.avatar)
                .Prepare(queryExecutor);
            // This query needs no controller, so it also matches avatars that have health,
            // velocity and avatar but no characterController.
            var queryLethal = new Query().Join<GameStateTables>().Components(ts => ts.health, ts => ts.bodyVelocity, ts => ts.avatar).Prepare(queryExecutor);

            return state =>
            {
                foreach (var hit in queryHit)
                    state.AddFallDamage(
                        hit.A.fallSpeedLastTk,
                        hit.A.isFallingToDeathLastTk,
                        hit.A.isStandingSinceLastTkReal,
                        hit.B,
                        hit.C,
                        hit.D,
                        hit.E);

                // Die is called for every matching row, not only those just hurt, so any decision
                // about death is made inside Die against health already reduced by the loop above.
                foreach (var death in queryLethal)
                    state.Die(death.A, death.B, death.C);
            };
        }

        /// <summary>
        /// Sway velocity is computed from aiming, current sway, characterState and endurance,
        /// meaning Aiming and Endurance results feed this step depending on processor order.
        /// </summary>
        [ProcessorMaker(ProcessorName.SniperSway)]
        public static Action<GameState> MakeProcessorSniperSway(QueryExecutor queryExecutor)
        {
            var query = new Query().Join<GameStateTables>().Components(ts => ts.characterSheetParams, ts => ts.aiming, ts => ts.sniperSway, ts => ts.characterState, ts => ts.endurance).Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in query)
                    state.SetSwayVelocity(row.A, row.B, row.C, row.D, row.E);
            };
        }

        /// <summary>
        /// Suicide input is joined through its suicider reference to that character's avatar; A is
        /// the suicide action and B the avatar, the only column passed on.
        /// </summary>
        [ProcessorMaker(ProcessorName.Suicide)]
        public static Action<GameState> MakeProcessorSuicide(QueryExecutor queryExecutor)
        {
            var query = new Query().Join<InputActionTables>().Components(ts => ts.suicide).Join<GameStateTables>(ts => ts.suicide, c => c.suicider).Components(ts => ts.avatar).Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in query)
                    state.Suicide(row.B);
            };
        }

        #endregion

        #region Grenade

        /// <summary>
        /// Grenade throw: triggerThrowQuery rows are A throwGrenade, B avatar, C grenadeState, D
        /// characterSheetParams.
        /// </summary>
        [ProcessorMaker(ProcessorName.ThrowGrenade)]
        public static Action<GameState> MakeProcessorThrowGrenade(QueryExecutor queryExecutor)
        {
            var fakeQuery = new Query().Join<GameStateTables>().Components(ts => ts.grenadeState).Prepare(queryExecutor);
            // Only characters with a throwGrenade input this tick are matched, by following the
            // action's owner reference.
            var triggerThrowQuery = new Query().Join<InputActionTables>().Components(ts => ts.throwGrenade).Join<GameStateTables>(ts => ts.throwGrenade, c => c.owner)
                .Components(
                ts => ts.avatar,
                ts => ts.grenadeState,
                ts => ts.characterSheetParams).Prepare(queryExecutor);
            var updateSwingQuery = new Query().Join<GameStateTables>().Components(ts => ts.avatar, ts => ts.transformation, ts => ts.grenadeState, ts => ts.look, ts=>ts.characterSheetParams).Prepare(queryExecutor);

            // Spawning runs before the swing update so a grenade spawned this call already gets
            // its swing velocity in the same call.
            return state =>
            {
                // trigger grenade action
                foreach (var row in triggerThrowQuery)
                    state.TrySpawnGrenade(row.A, row.B, row.C);

                // update velocity for swinging grenade 
                foreach (var row in updateSwingQuery)
                    state.UpdateGrenadeSwingVelocity(row.A, row.B, row.C, row.D, row.E);
            };
        }

        /// <summary>
        /// Explosion check: only grenades whose explosionTime is at or before the query's time
        /// value t reach the loop, A being the grenade and B its transformation.
        /// </summary>
        [ProcessorMaker(ProcessorName.CheckGrenade)]
        public static Action<GameState> MakeProcessorCheckGrenade(QueryExecutor queryExecutor)
        {
            var queryGrenade = new Query().Join<GameStateTables>().Components(ts => ts.grenade, (c, t) => c.explosionTime <= t, ts => ts.transformation).Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in queryGrenade)
                    state.ProcessGrenadeExplosion(row.A, row.B);
            };
        }

        #endregion

        #region Kick
        
        /// <summary>
        /// Each kickMessage row is updated on every call, independent of any input.
        /// </summary>
        [ProcessorMaker(ProcessorName.UpdateKickWarning)]
        public static Action<GameState> MakeProcessorUpdateKickWarning(QueryExecutor queryExecutor)
        {
            var query = new Query().Join<GameStateTables>().Components(ts => ts.kickMessage).Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in query)
                    state.UpdateKickWarning(row.A);
            };
        }

        #endregion

        #region Mines

        /// <summary>
        /// Mine trigger check: a mine takes part only once its activationTime is at or before t.
        /// </summary>
        [ProcessorMaker(ProcessorName.CheckMine)]
        public static Action<GameState> MakeProcessorCheckMine(QueryExecutor queryExecutor)
        {
            
            var queryMine = new Query().Join<GameStateTables>().Components(ts => ts.mine, (c, t) => c.activationTime <= t, ts => ts.transformation).Prepare(queryExecutor);
            var queryZombie = new Query().Join<GameStateTables>().Components(ts => ts.zombie, ts => ts.transformation).Prepare(queryExecutor);
            var queryAvatar = new Query().Join<GameStateTables>().Components(ts => ts.avatar, ts => ts.transformation).Prepare(queryExecutor);

            return state =>
            {
                // Each armed mine is tested against every zombie and then every avatar, so cost
                // grows as mines times (zombies plus avatars); with 3 mines, 4 zombies and 2
                // avatars CheckMine runs 18 times.
                foreach (var row in queryMine) {

                    //step along all characters
                    foreach (var pairZombie in queryZombie)
                        state.CheckMine(row.A, row.B, pairZombie.A, pairZombie.B);

                    foreach (var pairAvatar in queryAvatar)
                        state.CheckMine(row.A, row.B, pairAvatar.A, pairAvatar.B);
                }
            };
        }

        /// <summary>
        /// Explosion of mines whose explosionTime has passed; the mine's owner reference is
        /// followed to that owner's avatar, giving rows of A mine and B avatar.
        /// </summary>
        [ProcessorMaker(ProcessorName.KillMine)]
        public static Action<GameState> MakeProcessorKillMine(QueryExecutor queryExecutor)
        {
            var queryMine = new Query().Join<GameStateTables>().Components(ts => ts.mine, (c, t) => c.explosionTime <= t)
                .Join<GameStateTables>(ts => ts.mine, c => c.owner).Components(ts => ts.avatar)
                .Prepare(queryExecutor);
            

            return state =>
            {
                foreach (var row in queryMine)
                    state.ProcessMineExplosion(row.A, row.B);
            };
        }

        /// <summary>
        /// Death rows are joined through their victim reference to a mine and its transformation,
        /// so only deaths whose victim is a mine entity match; A death, B mine, C transformation.
        /// </summary>
        static Action<GameState> MakeProcessorMineDeath(QueryExecutor queryExecutor)
        {
            var query = new Query().Join<GameStateTables>().Components(ts => ts.death).Join<GameStateTables>(ts => ts.death, c => c.victim)
                .Components(
                ts => ts.mine,
                ts => ts.transformation
                )
                .Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in query)
                    state.Kill(row.A, row.B, row.C);
            };
        }

        #endregion
        #region Avatar cards creation

        /// <summary>
        /// Avatar creation combines createAvatar requests with user loadout data and item
        /// definitions.
        /// </summary>
        [ProcessorMaker(ProcessorName.CreateAvatars)]
        public static Action<GameState> MakeProcessorCreateAvatars(QueryExecutor queryExecutor)
        {
            var query = new Query().Join<GameStateTables>().Components(ts => ts.createAvatar).Prepare(queryExecutor);

            // Chain: equipped entry, to its loadout's equipAvatarLoadout, to that loadout's avatar
            // and currentWeapon, then back from the equipped entry through JoinTo1 to the
            // possession and its item; columns A to F follow that order.
            var equipQuery = new Query().Join<UserTables>().Components(ts => ts.equipped)
                .Join<GameStateTables>(ts => ts.equipped, c => c.loadout).Components(ts => ts.equipAvatarLoadout)
                .Join<GameStateTables>(ts => ts.equipAvatarLoadout, c => c.avatar).Components(ts => ts.avatar, ts=>ts.currentWeapon)
                .JoinTo1<UserTables>(ts=> ts.equipped, c=>c.possession).Components(ts=>ts.possession)
                .Join<ItemTables>(ts => ts.possession, c => c.item).Components(ts => ts.item)
                .Prepare(queryExecutor);

            // Prepared here but not iterated by the closure; it is passed whole to CreateAvatar,
            // which receives the query object rather than rows.
            var weaponModsQuery = new Query().Join<UserTables>().Components(ts => ts.fittedWeaponModifier)
                .Join<UserTables>(ts => ts.fittedWeaponModifier, c => c.modifierPossession).Components(ts => ts.possession)
                .Join<ItemTables>(ts => ts.possession, c => c.item).Components(ts => ts.item, ts => ts.weaponModifier)
                .Prepare(queryExecutor);

            return state =>
            {
                // The equip loop does not filter by the outer request row, so every equipped row
                // is visited once per createAvatar row; with 2 requests and 3 equip rows
                // CreateAvatar runs 6 times.
                foreach (var row in query)
                {
                    foreach (var row2 in equipQuery)
                        state.CreateAvatar(
                            row.A,
                            row2.C, // avatar
                            row2.D, // currentWeapon
                            row2.E, // possession
                            row2.F, // Item
                            weaponModsQuery
                            );
                }
            };
        }

        #endregion

        #region Set up avatars

        /// <summary>
        /// Post-creation setup: shared avatar init for each spawn request, then weapon, mine,
        /// beacon and grenade init.
        /// </summary>
        [ProcessorMaker(ProcessorName.PostCreateAvatars)]
        public static Action<GameState> MakeProcessorPostCreateAvatars(QueryExecutor queryExecutor)
        {
            // Follows each createAvatar request's avatarID to that avatar's characterSheetParams,
            // passed as B.
            var querySpawn = new Query().Join<GameStateTables>().Components(ts => ts.createAvatar).Join<GameStateTables>(ts => ts.createAvatar, c => c.avatarID)
                .Components(ts => ts.characterSheetParams).Prepare(queryExecutor);
            var queryWeapon = new Query().Join<GameStateTables>().Components(ts => ts.weaponAmmo, ts => ts.characterSheetParams).Prepare(queryExecutor);
            var queryMine = new Query().Join<GameStateTables>().Components(ts => ts.mineBag, ts => ts.equippedItem).Prepare(queryExecutor);
            var queryBeacon = new Query().Join<GameStateTables>().Components(ts => ts.beaconBag, ts => ts.equippedItem).Prepare(queryExecutor);
            var queryGrenade = new Query().Join<GameStateTables>().Components(ts => ts.grenadeBag, ts => ts.equippedItem, ts=>ts.equippedPossession)
                .Join<UserTables>(ts=>ts.equippedPossession, c=>c.possession).Components(ts=>ts.possession)
                .Prepare(queryExecutor);
            
            return state =>
            {
                // Only this loop is tied to createAvatar requests; the four loops below visit
                // every row having the listed components, including avatars created on earlier
                // calls.
                foreach (var row in querySpawn)
                    state.InitAvatarShared(row.B);

                foreach (var walkerQuery in queryWeapon)
                    state.InitWeapon(walkerQuery.A, walkerQuery.B);

                foreach (var walkerQuery in queryMine)
                    state.InitMine(walkerQuery.A, walkerQuery.B);

                foreach (var walkerQuery in queryBeacon)
                    state.InitBeacon(walkerQuery.A, walkerQuery.B);

                foreach (var walkerQuery in queryGrenade)
                    state.InitGrenade(walkerQuery.A, walkerQuery.B, walkerQuery.C);

            };
        }
        #endregion
        #region Fill in current cards

        /// <summary>
        /// Applies the body, move and aim cards to characters, each through its own in-use
        /// reference.
        /// </summary>
        [ProcessorMaker(ProcessorName.CharacterStateCards)]
        public static Action<GameState> MakeProcessorCharacterStateCards(QueryExecutor queryExecutor)
        {
            // All three queries share one shape and differ only in which in-use reference of
            // characterStateCards is followed to cardsToUse; A characterState, B
            // characterStateCards, C cardsToUse.
            var queryBody = new Query().Join<GameStateTables>().Components(ts => ts.characterState, ts => ts.characterStateCards)
                .Join<GameStateTables>(ts => ts.characterStateCards, c => c.bodyCardInUse).Components(ts => ts.cardsToUse)
                .Prepare(queryExecutor);
            var queryMove = new Query().Join<GameStateTables>().Components(ts => ts.characterState, ts => ts.characterStateCards)
                .Join<GameStateTables>(ts => ts.characterStateCards, c => c.moveCardInUse).Components(ts => ts.cardsToUse)
                .Prepare(queryExecutor);
            var queryAim = new Query().Join<GameStateTables>().Components(ts => ts.characterState, ts => ts.characterStateCards)
                .Join<GameStateTables>(ts => ts.characterStateCards, c => c.aimCardInUse).Components(ts => ts.cardsToUse)
                .Prepare(queryExecutor);

            // Body, then move, then aim: each apply step sees the characterState as left by the
            // previous one.
            return state =>
            {
                foreach (var row in queryBody)
                    state.ApplyCardBody(row.A, row.B);

                foreach (var row in queryMove)
                    state.ApplyCardMove(row.A, row.B);

                foreach (var row in queryAim)
                    state.ApplyCardAim(row.A, row.B);
            };
        }

        /// <summary>
        /// Columns: A currentWeapon, B currentWeaponCard, C cardsToUse reached through
        /// weaponCardInUse, D cardsToUse reached through weaponStateCardInUse via JoinTo1.
        /// </summary>
        [ProcessorMaker(ProcessorName.WeaponCards)]
        public static Action<GameState> MakeProcessorWeaponCards(QueryExecutor queryExecutor)
        {
            var queryWeaponCard = new Query().Join<GameStateTables>().Components(ts => ts.currentWeapon, ts => ts.currentWeaponCard)
                .Join<GameStateTables>(ts => ts.currentWeaponCard, c => c.weaponCardInUse).Components(ts => ts.cardsToUse)
                .JoinTo1<GameStateTables>(ts => ts.currentWeaponCard, c => c.weaponStateCardInUse).Components(ts => ts.cardsToUse)
                .Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in queryWeaponCard)
                    state.ApplyWeaponCard(row.A, row.B, row.C);
            };
        }

        #endregion
        #region Mega cards things

        /// <summary>
        /// Mega weapon card generation for each forgeMegaCardWeapon row.
        /// </summary>
        [ProcessorMaker(ProcessorName.PrepareMegaCardsWeapon)]
        public static Action<GameState> MakeProcessorPrepareMegaCardsWeapon(QueryExecutor queryExecutor)
        {
            var queryMegaWeaponItems = new Query().Join<GameStateTables>().Components(ts => ts.forgeMegaCardWeapon).Prepare(queryExecutor);
            // Links each weapon level card, and below each weapon mod, to the ids row of its
            // weapon; both queries go to GenerateMegaCardsWeapon unexecuted.
            var queryUpgrades = new Query().Join<CardTables>().Components(ts => ts.cardWeaponLevel).Join<IdTables>(ts => ts.cardWeaponLevel, c => c.weapon).Components(ts => ts.ids).Prepare(queryExecutor);
            var queryMods = new Query().Join<GameStateTables>().Components(ts => ts.weaponMod).Join<IdTables>(ts => ts.weaponMod, c => c.weapon).Components(ts => ts.ids).Prepare(queryExecutor);
            // Created once when the processor is built, so the same IdTables instance is shared by
            // every call of the returned closure and keeps whatever it holds between ticks.
            var idTables = new IdTables();

            return state =>
            {
                foreach (var row in queryMegaWeaponItems)
                    state.GenerateMegaCardsWeapon(row.A, queryUpgrades, queryMods, idTables);
            };
        }

        #endregion

        #region Intermediate state likelyhood processors

        /// <summary>
        /// Aiming progress advances per character from its aiming, characterState and sheet;
        /// SniperSway reads the resulting aiming.
        /// </summary>
        [ProcessorMaker(ProcessorName.Aiming)]
        public static Action<GameState> MakeProcessorAiming(QueryExecutor queryExecutor)
        {
            var query = new Query().Join<GameStateTables>().Components(ts => ts.aiming, ts => ts.characterState, ts => ts.characterSheetParams).Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in query)
                    state.AimProgress(row.A, row.B, row.C);
            };
        }

        /// <summary>
        /// Endurance progress advances per character from the same state and sheet inputs as
        /// Aiming.
        /// </summary>
        [ProcessorMaker(ProcessorName.Endurance)]
        public static Action<GameState> MakeProcessorEndurance(QueryExecutor queryExecutor)
        {
            var query = new Query().Join<GameStateTables>().Components(ts => ts.endurance, ts => ts.characterState, ts => ts.characterSheetParams).Prepare(queryExecutor);

            return state =>
            {
                foreach (var row in query)
                    state.EnduranceProgress(row.A, row.B, row.C);
            };
        }

        #endregion
    }
}
