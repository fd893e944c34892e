/*
 * Registers factory methods that each build one game-state system, prepare its table queries once
 * against a QueryExecutor, and return the system's update method as an Action<GameState> to run on
 * later game states. The systems cover three kinds of work. Some map character and weapon state
 * onto card components, or expand forge requests into mega-card pieces. Others advance per-tick
 * values such as aiming, endurance, hand state timers and health regeneration. The rest gather
 * match scores per client and fold live scores into totals and bests. Each system reads and writes
 * only through the GameState passed to it and the prepared queries it holds. The systems that
 * filter a join by entity id refill their own private IdTables before each use.
 */
using System;
using System.Linq;
using Common.Game.Physics;
using ES;
using static Common.Game.Damage;

namespace Common.Game
{
    public partial class GameState
    {
        /// <summary>
        /// The attribute ties this factory to its processor name. Each factory builds its queries
        /// once, so the delegate it returns only executes prepared queries on each call.
        /// </summary>
        [ProcessorMaker(ProcessorName.CharacterStateCards)]
        public static Action<GameState> MakeProcessorCharacterStateCards(QueryExecutor queryExecutor)
        {
            // The three queries share the same first join and differ only in which card reference
            // they follow, so each card slot is updated by its own pass.
            var system = new CharacterStateCardsSystem();
            // The query matches characters that have both CharacterState and CharacterStateCards,
            // then follows the bodyCardInUse reference to the entity holding the CardToUse that
            // will be overwritten.
            system.queryBody = new Query().Join<GameStateTables>().Components(ts => ts.characterState, ts => ts.characterStateCards)
                .Join<GameStateTables>(ts => ts.characterStateCards, c => c.bodyCardInUse).Components(ts => ts.cardsToUse).Prepare(queryExecutor);
            system.queryMove = new Query().Join<GameStateTables>().Components(ts => ts.characterState, ts => ts.characterStateCards)
                .Join<GameStateTables>(ts => ts.characterStateCards, c => c.moveCardInUse).Components(ts => ts.cardsToUse).Prepare(queryExecutor);
            system.queryAim = new Query().Join<GameStateTables>().Components(ts => ts.characterState, ts => ts.characterStateCards)
                .Join<GameStateTables>(ts => ts.characterStateCards, c => c.aimCardInUse).Components(ts => ts.cardsToUse).Prepare(queryExecutor);
            return system.UpdateCharacterStatesCards;
        }

        [ProcessorMaker(ProcessorName.WeaponCards)]
        public static Action<GameState> MakeProcessorWeaponCards(QueryExecutor queryExecutor)
        {
            var system = new WeaponCardSystem();
            // Both joins hang off the CurrentWeaponCard entity, so one row yields the weapon card
            // and the weapon state card of the same character together.
            system.queryWeaponCard = new Query().Join<GameStateTables>().Components(ts => ts.currentWeapon, ts => ts.currentWeaponCard)
                .Join<GameStateTables>(ts => ts.currentWeaponCard, c => c.weaponCardInUse).Components(ts => ts.cardsToUse)
                .JoinTo1<GameStateTables>(ts => ts.currentWeaponCard, c => c.weaponStateCardInUse).Components(ts => ts.cardsToUse).Prepare(queryExecutor);
            return system.UpdateWeaponCard;
        }

        [ProcessorMaker(ProcessorName.AllWeaponUpgrades)]
        public static Action<GameState> MakeProcessorAllWeaponUpgrades(QueryExecutor queryExecutor)
        {
            var system = new MegaWeaponCardSystem();
            // Each ForgeMegaCardWeapon component is a pending request; the system drains all of
            // them in one call.
            system.queryMegaWeaponItems = new Query().Join<GameStateTables>().Components(ts => ts.forgeMegaCardWeapon).Prepare(queryExecutor);
            // The upgrade and mod queries join against an IdTables filter, so they only return
            // rows whose weapon reference is one of the ids placed in idTables just before the
            // query runs.
            system.queryUpgrades = new Query().Join<CardTables>().Components(ts => ts.cardWeaponLevel)
                .Join<IdTables>(ts => ts.cardWeaponLevel, c => c.weapon).Components(ts => ts.ids).Prepare(queryExecutor);
            system.queryMods = new Query().Join<GameStateTables>().Components(ts => ts.weaponMod)
                .Join<IdTables>(ts => ts.weaponMod, c => c.weapon).Components(ts => ts.ids).Prepare(queryExecutor);
            // This scratch id table is owned by this system alone and is refilled for every
            // request inside UpdateMegaWeaponCard.
            system.idTables = new IdTables();
            return system.UpdateMegaWeaponCard;
        }

        [ProcessorMaker(ProcessorName.Aiming)]
        public static Action<GameState> MakeProcessorAiming(QueryExecutor queryExecutor)
        {
            var system = new AimingSystem();
            system.query = new Query().Join<GameStateTables>().Components(ts => ts.aiming, ts => ts.characterState, ts => ts.characterSheetParams).Prepare(queryExecutor);
            return system.UpdateAiming;
        }

        [ProcessorMaker(ProcessorName.Endurance)]
        public static Action<GameState> MakeProcessorEndurance(QueryExecutor queryExecutor)
        {
            var system = new EnduranceSystem();
            system.query = new Query().Join<GameStateTables>().Components(ts => ts.endurance, ts => ts.characterState, ts => ts.characterSheetParams).Prepare(queryExecutor);
            return system.UpdateEndurance;
        }

        [ProcessorMaker(ProcessorName.StoreScoreInfo)]
        public static Action<GameState> MakeProcessorStoreScoreInfo(QueryExecutor queryExecutor)
        {
            var system = new ScoreSystem();
            // The score is found by following avatar to client, then looking up the ClientScore
            // that has the client's id in the match state tables.
            system.queryScore = new Query().Join<GameStateTables>().Components(ts => ts.avatar)
                .Join<GameStateTables>(ts => ts.avatar, c => c.client).Components(ts => ts.client)
                .Join<MatchStateTables>().Components(ts => ts.liveScore).Prepare(queryExecutor);
            // Input actions are joined by their character reference against tmpIdList, which
            // UpdateScore fills with one avatar id at a time.
            system.queryJump = new Query().Join<InputActionTables>().Components(ts => ts.moveAction, ts => ts.inputAction)
                .Join<IdTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.ids).Prepare(queryExecutor);
            system.tmpIdList = new IdTables();
            return system.UpdateScore;
        }

        [ProcessorMaker(ProcessorName.ScoreShots)]
        public static Action<GameState> MakeProcessorScoreShots(QueryExecutor queryExecutor)
        {
            var system = new ShotScoreSystem();
            // The filter passes only shot effects stamped one tick before the time given to Exec,
            // so each shot is counted once, on the tick after it was created.
            system.queryShots = new Query().Join<GameStateTables>().Components(ts => ts.weaponShotEffect, (c, t) => c.shotTime == t - 1)
                .Join<GameStateTables>(ts => ts.weaponShotEffect, c => c.shooter).Components(ts => ts.characterState, ts => ts.avatar)
                .Join<MatchStateTables>(ts => ts.avatar, c => c.client).Components(ts => ts.liveScore).Prepare(queryExecutor);
            // Only damage of type Shot is counted, credited to the ClientScore of the attacking
            // client.
            system.queryHits = new Query().Join<GameStateTables>().Components(ts => ts.damage, c => c.dmgType == Damage.DamageType.Shot)
                .Join<MatchStateTables>(ts => ts.damage, c => c.attackerClient).Components(ts => ts.liveScore).Prepare(queryExecutor);
            return system.UpdateShots;
        }

        [ProcessorMaker(ProcessorName.UpdateTotalScore)]
        public static Action<GameState> MakeProcessorUpdateTotalScore(QueryExecutor queryExecutor)
        {
            var system = new TotalScoreSystem();
            // Rows are clients that carry a pending UpdateTotalAndBestScore request along with
            // their three ClientScore components.
            system.queryUpdateTotal = new Query().Join<MatchStateTables>()
                .Components(ts => ts.updateTotalAndBestScore, ts => ts.totalScore, ts => ts.bestScore, ts => ts.liveScore).Prepare(queryExecutor);
            return system.UpdateTotalScore;
        }

        [ProcessorMaker(ProcessorName.Hands)]
        public static Action<GameState> MakeProcessorHands(QueryExecutor queryExecutor)
        {
            var system = new HandStateSystem();
            // An idle weapon stays idle; any other state ends when its time is up.
            system.query = new Query().Join<GameStateTables>()
                .Components(ts => ts.hands, (c, t) => c.state != Hands.State.WeaponIdle && c.endTime <= t).Prepare(queryExecutor);
            return system.UpdateHandStates;
        }

        [ProcessorMaker(ProcessorName.Regeneration)]
        public static Action<GameState> MakeProcessorRegeneration(QueryExecutor queryExecutor)
        {
            var system = new HealthRegenerationSystem();
            // Regeneration credits restored hit points to the live score of the avatar's client,
            // so only avatars linked to a client with a score are processed.
            system.query = new Query().Join<GameStateTables>().Components(ts => ts.regeneration, ts => ts.health, ts => ts.characterSheetParams, ts => ts.avatar)
                .Join<MatchStateTables>(ts => ts.avatar, c => c.client).Components(ts => ts.liveScore).Prepare(queryExecutor);
            return system.UpdateHealthRegeneration;
        }

        /// <summary>
        /// Copies each character's body, move and aim state into the card slots it references, one
        /// pass per slot.
        /// </summary>
        private sealed class CharacterStateCardsSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<CharacterState, CharacterStateCards>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<CardToUse>.Prepared queryBody;
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<CharacterState, CharacterStateCards>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<CardToUse>.Prepared queryMove;
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<CharacterState, CharacterStateCards>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<CardToUse>.Prepared queryAim;

            public void UpdateCharacterStatesCards(GameState gs)
            {
                // Process body
                queryBody.Exec(gs.tables, gs.tables, (ulong charID, ref CharacterState state, ref CharacterStateCards cards, ulong cardID, ref CardToUse bodyCardToUse) =>
                {
                    // The body enum value is cast to int and used as an index into bodyStateID, so
                    // the enum's values must fall within the array's range or the lookup throws.
                    // The card is rewritten on every call whether or not the state changed.
                    bodyCardToUse.card = bodyStateID[(int)state.body];
                });

                // Process move
                queryMove.Exec(gs.tables, gs.tables, (ulong charID, ref CharacterState state, ref CharacterStateCards cards, ulong cardID, ref CardToUse moveCardToUse) =>
                {
                    moveCardToUse.card = moveStateID[(int)state.move];
                });

                // Process aim
                queryAim.Exec(gs.tables, gs.tables, (ulong charID, ref CharacterState state, ref CharacterStateCards cards, ulong cardID, ref CardToUse aimCardToUse) =>
                {
                    aimCardToUse.card = aimStateID[(int)state.aim];
                });
            }
        }

        /// <summary>
        /// Keeps a character's weapon card and weapon state card in step with the weapon currently
        /// held, based on the health recorded for that weapon's possession.
        /// </summary>
        private sealed class WeaponCardSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<CurrentWeapon, CurrentWeaponCard>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<CardToUse>.Entity3JoinTo1By2<GameStateTables>.E3Components1c<CardToUse>.Prepared queryWeaponCard;

            public void UpdateWeaponCard(GameState gs)
            {
                queryWeaponCard.Exec(gs.tables, gs.tables, gs.tables, (ulong charID, ref CurrentWeapon currentWeapon, ref CurrentWeaponCard weaponCard, ulong weaponCardID, ref CardToUse cardToUse, ulong weaponStateCardID, ref CardToUse weaponStateCardToUse) =>
                {
                    // Work happens only when the held weapon differs from the one last recorded in
                    // weaponCard.weapon. A change in health while the same weapon stays equipped
                    // does not update the state card.
                    if (weaponCard.weapon != currentWeapon.weapon)
                    {
                        // The weapon entity's equipped possession id becomes the weapon card, and
                        // the same id keys the weapon's health in the profile tables.
                        var weaponPossessionId = gs.tables.equippedPossession.GetCopy(currentWeapon.weapon).possession;
                        weaponCard.weapon = currentWeapon.weapon;
                        cardToUse.card = weaponPossessionId;
                        var weaponHealth = new PossessionHealth();
                        // A possession with no health record gets one at 100 and uses index 0, the
                        // same band an 80-or-higher reading selects.
                        if (!gs.profiles.possessionHealth.TryGetCopy(weaponPossessionId, ref weaponHealth))
                        {
                            gs.profiles.possessionHealth.Add(weaponPossessionId, new PossessionHealth{health = 100});
                            weaponStateCardToUse.card = weaponStateID[0];
                        }
                        else
                        {
                            // Health picks the band: below 60 selects index 2, 60 to 79 selects
                            // index 1, and 80 or more selects index 0. For example, health 70
                            // fails the first test and passes the second, so weaponStateID[1] is
                            // used.
                            if (weaponHealth.health < 60)
                            {
                                weaponStateCardToUse.card = weaponStateID[2];
                            }
                            else if (weaponHealth.health < 80)
                            {
                                weaponStateCardToUse.card = weaponStateID[1];
                            }
                            else
                            {
                                weaponStateCardToUse.card = weaponStateID[0];
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Turns each forge request into a set of MegaCardPiece entities linked to the request's
        /// entity id. The pieces are the item itself, every upgrade card of the item up to the
        /// requested level, and every mod attached to the weapon.
        /// </summary>
        private sealed class MegaWeaponCardSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<ForgeMegaCardWeapon>.Prepared queryMegaWeaponItems;
            public ES.Query.Entity1JoinTo0By0<CardTables>.E1Components1c<CardWeaponLevel>.Entity2JoinTo1By1<IdTables>.E2Components1c<EmptyIdComponent>.Prepared queryUpgrades;
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<WeaponMod>.Entity2JoinTo1By1<IdTables>.E2Components1c<EmptyIdComponent>.Prepared queryMods;
            public IdTables idTables;

            public void UpdateMegaWeaponCard(GameState gs)
            {
                // With no requests the method returns before bumping Version, so readers watching
                // the version see no change.
                if (gs.tables.forgeMegaCardWeapon.Empty())
                {
                    return;
                }

                // Every piece gets a fresh id from megaCardEntity, and megaID, the request's
                // entity id, links all the pieces of one request.
                queryMegaWeaponItems.Exec(gs.tables, (ulong megaID, ref ForgeMegaCardWeapon forgeMegaCard) =>
                {
                    // Create and add first piece
                    var megaPiece1ID = gs.megaCards.megaCardEntity.Next();
                    gs.megaCards.megaCardPiece.Add(megaPiece1ID, new MegaCardPiece { megaCard = megaID, pieceCard = forgeMegaCard.item });
                    // Clearing first keeps ids from the previous request out of the filter, so the
                    // upgrade query matches only levels of this request's item.
                    idTables.ids.Clear();
                    idTables.ids.Add(forgeMegaCard.item);

                    // Copied into a local so the nested lambda can use it. The forgeMegaCard
                    // parameter is passed by ref, and a C# lambda cannot capture a ref parameter.
                    var weaponLevel = forgeMegaCard.level;
                    // Add upgrade pieces
                    queryUpgrades.Exec(gs.cards, idTables, (ulong cardID, ref CardWeaponLevel level, ulong emptyID, ref EmptyIdComponent empty) =>
                    {
                        // Levels up to and including the requested one become pieces. For a
                        // request at level 2, cards at levels 0, 1 and 2 are added and a level 3
                        // card is skipped.
                        if (level.level <= weaponLevel)
                        {
                            var megaPieceXLID = gs.megaCards.megaCardEntity.Next();
                            gs.megaCards.megaCardPiece.Add(megaPieceXLID, new MegaCardPiece { megaCard = megaID, pieceCard = cardID });
                        }
                    });
                    // The mod query filters on the weapon entity rather than the item, so the
                    // filter is reset to forgeMegaCard.weapon.
                    idTables.ids.Clear();
                    idTables.ids.Add(forgeMegaCard.weapon);

                    // Add mod pieces
                    queryMods.Exec(gs.tables, idTables, (ulong modID, ref WeaponMod mod, ulong emptyID, ref EmptyIdComponent empty) =>
                    {
                        var megaPieceXLID = gs.megaCards.megaCardEntity.Next();
                        gs.megaCards.megaCardPiece.Add(megaPieceXLID, new MegaCardPiece { megaCard = megaID, pieceCard = mod.mod });
                    });
                    // The filter is left empty so the next request, or the next call, starts
                    // clean.
                    idTables.ids.Clear();
                });

                // Clear requests
                gs.tables.forgeMegaCardWeapon.Clear();
                // Requests are cleared before this line so they are not forged again on the next
                // call. Version then rises once per call that did work, however many requests it
                // handled.
                ++gs.megaCards.Version;
            }
        }

        private sealed partial class SpawnAvatarSystem
        {
            /// <summary>
            /// Holds the tables, deferred deleters and owning system that a spawn pass needs, so
            /// the query callbacks can reach them without capturing extra state.
            /// </summary>
            internal sealed class SpawnPass
            {
                public SpawnAvatarSystem system;
                public GameStateTables tables;
                public UserTables profiles;
                public DeferredDeleter deleterCharSheetParams;
                public DeferredDeleter deleterCardsToUse;
                public GameState gs;

                /// <summary>
                /// Adds the full set of runtime components for a new avatar and fills its equipped
                /// item bags. Starting health and armour come from the character sheet and are
                /// truncated to int, with current values equal to their maximums.
                /// </summary>
                public void SpawnAvatar(ulong spawnID, ref CreateAvatar spawn, ulong avatarID, ref CharacterSheetParams charSheetParams)
                {
                    tables.health.Add(avatarID, new Health { hp = (int)charSheetParams.health, maxHp = (int)charSheetParams.health, ap = (int)charSheetParams.armour, maxAp = (int)charSheetParams.armour });
                    tables.regeneration.Add(avatarID, new Regeneration { nextTick = 0, paused = false });
                    tables.endurance.Add(avatarID, new Endurance{ endurance = charSheetParams.endurance });
                    tables.jumpCooldown.Add(avatarID, new JumpCooldown { power = 1f });
                    tables.shootCooldown.Add(avatarID, new ShootCooldown { value = 1f });
                    tables.transformation.Add(avatarID, new Transformation
                    {
                        position = spawn.position,
                        rotation = spawn.rotation
                    });
                    tables.look.Add(avatarID, new Look { dir = spawn.rotation });
                    // The hands start in ShowWeapon with an end time two converted ticks ahead.
                    // HandStateSystem switches them to WeaponIdle once that time is reached.
                    tables.hands.Add(avatarID, new Hands { state = Hands.State.ShowWeapon, endTime = gs.Time + ToTicksExtension.ToTicks(2) });
                    tables.aiming.Add(avatarID, new Aiming {normalizedTime = 0 });

                    // Controller
                    var characterControllerDescID = gs.phyDescTables.characterController.First();
                    // The controller descriptor taken is whichever comes first in the physics
                    // descriptor table.
                    tables.characterController.Add(avatarID, new CharacterController { lookRotation = spawn.rotation });
                    gs.tables.characterControllerDesc.Add(avatarID, new CharacterControllerDesc {controller = characterControllerDescID});
                    tables.bodyVelocity.Add(avatarID);

                    tables.mannequin.Add(avatarID, new Mannequin { mannequinDesc = gs.phyDescTables.mannequinDesc.First(a => a.type == MannequinType.HumanoidStand) });

                    // mine
                    var mineCount = charSheetParams.mineCount;
                    // The query visits every mine bag and sets only those equipped by this avatar,
                    // so spawn cost grows with the number of bags in the tables.
                    system.queryMine.Exec(tables, (ulong mineID, ref MineBag mineBag, ref EquippedItem equippedItem) =>
                    {
                        if (equippedItem.avatar == avatarID)
                        {
                            mineBag.amount = (int)mineCount;
                        }
                    });

                    // beacon
                    var beaconCount = charSheetParams.beaconCount;
                    system.queryBeacon.Exec(tables, (ulong beaconID, ref BeaconBag beaconBag, ref EquippedItem equippedItem) =>
                    {
                        if (equippedItem.avatar == avatarID)
                        {
                            beaconBag.amount = (int)beaconCount;
                        }
                    });

                    // grenade
                    var grenadeCount = charSheetParams.grenadeCount;
                    // A grenade bag is refilled only when the profile possession behind it still
                    // has a positive amount; otherwise its amount is left as it was.
                    system.queryGrenade.Exec(tables, profiles, (ulong grenadeID, ref GrenadeBag grenadeBag, ref EquippedItem equippedItem, ref EquippedPossesion equippedPossesion, ulong possessionId, ref Possession possession) =>
                    {
                        if (equippedItem.avatar == avatarID && possession.amount > 0)
                        {
                            grenadeBag.amount = (int)grenadeCount;
                        }
                    });
                }

                /// <summary>
                /// Copies the weapon's starting ammo from its character sheet, cast to uint, and
                /// then queues the weapon's sheet parameters and CardToUse for deletion through the
                /// deferred deleters instead of removing them on the spot.
                /// </summary>
                public void SetupWeapon(ulong weaponID, ref WeaponAmmo wpAmmo, ref CharacterSheetParams weaponCharSheetParams)
                {
                    wpAmmo.ammoInClip = (uint)weaponCharSheetParams.weaponAmmoInClip;
                    wpAmmo.ammoInInventory = (uint)weaponCharSheetParams.weaponAmmoInInventory;

                    // delete params
                    deleterCharSheetParams.Delete(weaponID);
                    deleterCardsToUse.Delete(weaponID);
                }
            }
        }

        private sealed class AimingSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components3ccc<Aiming, CharacterState, CharacterSheetParams>.Prepared query;

            /// <summary>
            /// Moves normalizedTime toward 1 while aiming and toward 0 otherwise, clamped to the 0
            /// to 1 range. Each tick adds or removes speed times TickDurationSec, so an aimingSpeed
            /// of 4 takes 0.25 seconds of ticks to go from 0 to 1.
            /// </summary>
            public void UpdateAiming(GameState gs)
            {
                query.Exec(gs.tables, (ulong id, ref Aiming aiming, ref CharacterState characterState, ref CharacterSheetParams characterSheetParams) =>
                {
                    var speed = characterSheetParams.aimingSpeed;
                    if (characterState.aim == CharacterState.Aim.Not)
                    {
                        aiming.normalizedTime = Math.Max(aiming.normalizedTime - speed * TickDurationSec, 0f);
                    }
                    else
                    {
                        aiming.normalizedTime = Math.Min(aiming.normalizedTime + speed * TickDurationSec, 1f);
                    }
                });
            }
        }

        private sealed class EnduranceSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components3ccc<Endurance, CharacterState, CharacterSheetParams>.Prepared query;

            /// <summary>
            /// Running drains endurance and wins over breath holding, so a running character who
            /// also holds breath is drained only at the run rate. Hitting zero clamps the value and
            /// drops the character to Walk. When neither applies, endurance regenerates up to the
            /// sheet's endurance value. That includes the Exhausted breath state.
            /// </summary>
            public void UpdateEndurance(GameState gs)
            {
                query.Exec(gs.tables, (ulong id, ref Endurance endurance, ref CharacterState charState, ref CharacterSheetParams charSheetParam) =>
                {
                    if (charState.move == CharacterState.Move.Run)
                    {
                        endurance.endurance -= charSheetParam.enduranceDepletionRun * TickDurationSec;
                        // Once depletion crosses zero the value is clamped, and the state change
                        // stops further drain from this branch on the next tick.
                        if (endurance.endurance <= 0f)
                        {
                            endurance.endurance = 0f;
                            charState.move = CharacterState.Move.Walk;
                        }
                    }
                    else if (charState.breath == CharacterState.Breath.Hold)
                    {
                        endurance.endurance -= charSheetParam.enduranceDepletionHoldBreath*TickDurationSec;
                        if (endurance.endurance <= 0f)
                        {
                            endurance.endurance = 0f;
                            // The breath state becomes Exhausted rather than returning to normal,
                            // so this branch stops draining until something else resets the breath
                            // state.
                            charState.breath = CharacterState.Breath.Exhausted;
                        }
                    }
                    else
                    {
                        endurance.endurance = Math.Min(endurance.endurance + charSheetParam.enduranceRegen * TickDurationSec, charSheetParam.endurance);
                    }
                });
            }
        }

        /// <summary>
        /// Adds per-tick movement, aiming, crouching and jump statistics to the live score of each
        /// avatar's client.
        /// </summary>
        private sealed class ScoreSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<Avatar>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<Client>.Entity3JoinTo2ByID<MatchStateTables>.E3Components1c<ClientScore>.Prepared queryScore;
            public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<MoveAction, InputAction>.Entity2JoinTo1By2<IdTables>.E2Components1c<EmptyIdComponent>.Prepared queryJump;
            public IdTables tmpIdList;

            public void UpdateScore(GameState gs)
            {
                // IsScoringEnabled gates the whole pass; when it reports false no score is
                // touched.
                if (!IsScoringEnabled(gs))
                {
                    return;
                }

                queryScore.Exec(gs.tables, gs.tables, gs.matchState, (ulong avatarID, ref Avatar avatar, ulong clientID, ref Client client, ulong scoreID, ref ClientScore liveScore) =>
                {
                    // Velocity and state are read as copies for the avatar being scored; they are
                    // not written back.
                    var bodyVelocity = gs.tables.bodyVelocity.GetCopy(avatarID);
                    // The amount added each tick is the speed, not the speed times the tick
                    // length. The distance fields therefore sum speeds over ticks.
                    var velocityLength = bodyVelocity.linearVelocity.Length();
                    var state = gs.tables.characterState.GetCopy(avatarID);

                    // average velocity used instead of start/end positions as the avatar can return to the same position in the same tick
                    if (state.move == CharacterState.Move.Run)
                    {
                        // Run and walk are exclusive, while flying distance is counted on top of
                        // either whenever the avatar is in the air.
                        liveScore.runDistance += velocityLength;
                    }
                    else if (state.move == CharacterState.Move.Walk)
                    {
                        liveScore.walkDistance += velocityLength;
                    }
                    if (state.ground == CharacterState.Ground.Air)
                    {
                        liveScore.flyDistance += velocityLength;
                    }
                    if (state.aim == CharacterState.Aim.Aim)
                    {
                        // Aim and crouch time are counted in ticks, one per update in the matching
                        // state.
                        ++liveScore.aimTime;
                    }
                    if (state.body == CharacterState.Body.Crouch)
                    {
                        ++liveScore.crouchTime;
                    }

                    // The filter holds only this avatar's id, so the jump query sees only input
                    // actions whose character is this avatar.
                    tmpIdList.Clear();
                    tmpIdList.ids.Add(avatarID);
                    // The count goes through a local because liveScore is a ref parameter and the
                    // nested lambda cannot capture it. The result is written back after the query.
                    var jumpCount = liveScore.jumpCount;
                    queryJump.Exec(gs.inputActions, tmpIdList, (ulong actionID, ref MoveAction moveAction, ref InputAction inputAction, ulong avID, ref EmptyIdComponent empty) =>
                    {
                        if (moveAction.jump)
                        {
                            ++jumpCount;
                        }
                    });
                    liveScore.jumpCount = jumpCount;
                });
            }
        }

        /// <summary>
        /// Counts shots fired and shot hits into the shooter's and attacker's live scores.
        /// </summary>
        private sealed class ShotScoreSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1t<WeaponShotEffect>.Entity2JoinTo1By1<GameStateTables>.E2Components2cc<CharacterState, Avatar>.Entity3JoinTo2By2<MatchStateTables>.E3Components1c<ClientScore>.Prepared queryShots;
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1f<Damage>.Entity2JoinTo1By1<MatchStateTables>.E2Components1c<ClientScore>.Prepared queryHits;

            public void UpdateShots(GameState gs)
            {
                if (!IsScoringEnabled(gs))
                {
                    return;
                }

                queryShots.Exec(gs.tables, gs.tables, gs.matchState, gs.Time, (ulong shotID, ref WeaponShotEffect effect, ulong avatarID, ref CharacterState charState, ref Avatar avatar, ulong clientID, ref ClientScore score) =>
                {
                    // Every shot adds to shots, and a shot fired while not aiming also adds to
                    // hipShots.
                    ++score.shots;
                    if (charState.aim == CharacterState.Aim.Not)
                    {
                        ++score.hipShots;
                    }
                });

                queryHits.Exec(gs.tables, gs.matchState, (ulong damageID, ref Damage damage, ulong clientID, ref ClientScore score) =>
                {
                    ++score.hits;
                    if (damage.hitBoxType == HitBoxType.Head && damage.dmgType == DamageType.Weapon)
                    {
                        ++score.headshots;
                    }
                    // Damage dealt is summed from absoluteDamage for every hit that passed the
                    // query filter.
                    score.damage += damage.absoluteDamage;
                });
            }
        }

        /// <summary>
        /// Folds each requesting client's live score into its total and best scores, field by
        /// field, using reflection over ClientScore's public fields.
        /// </summary>
        private sealed class TotalScoreSystem
        {
            /// <summary>
            /// The three ClientScore components map, in lambda parameter order, to total, best and
            /// live.
            /// </summary>
            public ES.Query.Entity1JoinTo0By0<MatchStateTables>.E1Components4cccc<UpdateTotalAndBestScore, ClientScore, ClientScore, ClientScore>.Prepared queryUpdateTotal;

            public void UpdateTotalScore(GameState gs)
            {
                queryUpdateTotal.Exec(gs.matchState, (ulong clientID, ref UpdateTotalAndBestScore add, ref ClientScore totalScore, ref ClientScore bestScore, ref ClientScore liveScore) =>
                {
                    // Reflection is needed so every public field of ClientScore is folded without
                    // naming each one here.
                    var fields = typeof(ClientScore).GetFields();
                    foreach (var fieldInfo in fields)
                    {
                        // The two team fields are merged into the total with bitwise OR and reset
                        // in the live score. They take no part in the best score.
                        if (fieldInfo.Name == nameof(ClientScore.killedEnemyTeam))
                        {
                            totalScore.killedEnemyTeam |= liveScore.killedEnemyTeam;
                            liveScore.killedEnemyTeam = 0;
                        }
                        else if (fieldInfo.Name == nameof(ClientScore.rescuedTeam))
                        {
                            totalScore.rescuedTeam |= liveScore.rescuedTeam;
                            liveScore.rescuedTeam = 0;
                        }
                        else if (fieldInfo.FieldType == typeof(float))
                        {
                            // Float fields add the live value to the total, reset the live value
                            // to zero, and raise the best value if the live one beats it. With
                            // live 12, total 40 and best 10, the result is total 52, live 0 and
                            // best 12.
                            var val = (float)fieldInfo.GetValue(liveScore);
                            // FieldInfo.SetValue on a struct works on a boxed copy. Each score is
                            // boxed, changed, then unboxed back into the ref variable, or the
                            // change would be lost.
                            var boxedTotal = (object)totalScore;
                            fieldInfo.SetValue(boxedTotal, (float)fieldInfo.GetValue(totalScore) + val);
                            totalScore = (ClientScore)boxedTotal;
                            var boxedLive = (object)liveScore;
                            fieldInfo.SetValue(boxedLive, 0f);
                            liveScore = (ClientScore)boxedLive;

                            // bestScore
                            var bestScoreVal = (float)fieldInfo.GetValue(bestScore);
                            if (val > bestScoreVal)
                            {
                                var boxedBest = (object)bestScore;
                                fieldInfo.SetValue(boxedBest, val);
                                bestScore = (ClientScore)boxedBest;
                            }
                        }
                        else
                        {
                            // Every other field is unboxed as int, so any public field of
                            // ClientScore that is neither float nor int and is not one of the two
                            // team fields would throw an InvalidCastException here.
                            var val = (int)fieldInfo.GetValue(liveScore);
                            var boxedTotal = (object)totalScore;
                            fieldInfo.SetValue(boxedTotal, (int)fieldInfo.GetValue(totalScore) + val);
                            totalScore = (ClientScore)boxedTotal;
                            var boxedLive = (object)liveScore;
                            fieldInfo.SetValue(boxedLive, 0);
                            liveScore = (ClientScore)boxedLive;

                            // bestScore
                            var bestScoreVal = (int)fieldInfo.GetValue(bestScore);
                            if (val > bestScoreVal)
                            {
                                var boxedBest = (object)bestScore;
                                fieldInfo.SetValue(boxedBest, val);
                                bestScore = (ClientScore)boxedBest;
                            }
                        }
                    }
                });

                // Clearing the requests makes each request fold the live score exactly once.
                gs.matchState.updateTotalAndBestScore.Clear();
            }
        }

        /// <summary>
        /// Advances hand states whose end time has passed: a weapon being shown becomes idle, and
        /// any other expired state becomes WeaponOff.
        /// </summary>
        private sealed class HandStateSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1t<Hands>.Prepared query;

            public void UpdateHandStates(GameState gs)
            {
                query.Exec(gs.tables, gs.Time, (ulong id, ref Hands hands) =>
                {
                    // The end time is left unchanged. A WeaponOff entry therefore keeps matching
                    // the filter and is set to WeaponOff again on every call.
                    if (hands.state == Hands.State.ShowWeapon)
                    {
                        hands.state = Hands.State.WeaponIdle;
                    }
                    else
                    {
                        hands.state = Hands.State.WeaponOff;
                    }
                });
            }
        }

        /// <summary>
        /// Pauses health regeneration while a character is within its damage cooldown, then
        /// restores regenerationAmount hit points every regenerationTickTime, up to maxHp.
        /// </summary>
        private sealed class HealthRegenerationSystem
        {
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components4cccc<Regeneration, Health, CharacterSheetParams, Avatar>.Entity2JoinTo1By4<MatchStateTables>.E2Components1c<ClientScore>.Prepared query;

            public void UpdateHealthRegeneration(GameState gs)
            {
                // Regeneration to health
                query.Exec(gs.tables, gs.matchState, (ulong id, ref Regeneration regen, ref Health health, ref CharacterSheetParams charSheetParams, ref Avatar avatar, ulong clientID, ref ClientScore liveScore) =>
                {
                    // Ticks since the character last took damage. Regeneration resumes only once
                    // this is strictly greater than the cooldown in ticks.
                    var cooldownElapsed = gs.Time - health.lastDamageTime;
                    // Cooldown elapsed
                    if (cooldownElapsed > charSheetParams.regenerationCooldown.ToTicks())
                    {
                        // Regeneration was paused and is resumed, recalculate regen time
                        if (regen.paused)
                        {
                            // On resume, hp is left unchanged: Math.Min of maxHp and hp only
                            // lowers hp to maxHp, and only when hp already meets the threshold.
                            if (health.hp >= (int)charSheetParams.regenerationThreshold)
                            {
                                health.hp = Math.Min(health.maxHp, health.hp);
                            }

                            regen.paused = false;
                            // The schedule restarts from the moment the cooldown ran out. Take
                            // lastDamageTime 100 with a cooldown of 60 ticks. At tick 160 the
                            // elapsed 60 is not greater than 60, so regeneration stays paused. At
                            // tick 161 it resumes with nextTick 160, and a tick is due at once.
                            regen.nextTick = health.lastDamageTime + charSheetParams.regenerationCooldown.ToTicks();
                        }
                    }
                    // We are still on cooldown, pause regeneration
                    else
                    {
                        // Each update inside the cooldown sets paused again, so the resume branch
                        // above runs after every fresh cooldown.
                        regen.paused = true;
                    }

                    // Perform regeneration
                    if (!regen.paused && regen.nextTick <= gs.Time)
                    {
                        // The gain is the smaller of regenerationAmount and the missing hp.
                        // Math.Max keeps the missing amount at zero when hp is above maxHp, so hp
                        // is never lowered. With amount 5, maxHp 100 and hp 98, only 2 is added.
                        var addAmt = Math.Min((int)charSheetParams.regenerationAmount, Math.Max(health.maxHp - health.hp, 0));
                        health.hp += addAmt;
                        liveScore.regeneration += addAmt;

                        // The next tick is counted from the scheduled one, not from the current
                        // time. In the trace above, a tick length of 10 puts the next gain at tick
                        // 170.
                        regen.nextTick += charSheetParams.regenerationTickTime.ToTicks();
                    }
                });
            }
        }
    }
}
