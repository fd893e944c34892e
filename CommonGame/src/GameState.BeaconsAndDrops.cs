/*
 * Runs per-tick processors over the game state: beacon detection and beacon removal, drops left on
 * kills and their pickup, mega card forging, kill-feed assist and rescue awards, and moving
 * pending achievements to granted ones. Each ProcessorMaker factory prepares its ES queries once
 * against a QueryExecutor, stores them on a processor object and returns that object's Exec as an
 * Action<GameState>. Each Exec then reads and writes gs.tables, the card tables or the achievement
 * tables, and several queue row removals through a DeferredDeleter instead of removing rows during
 * a query. Drops made by DeathDrop are taken later by TakeDropSystem, either by the killer
 * standing close or through a take-drop input action.
 */
namespace Common.Game {
using System;

using ES;

using LogTag  = Common.Debug.LogTag;

using BEPUphysics = global::BEPUphysics;
using BEPUutilities = global::BEPUutilities;

//=============================================================================

public partial class GameState {

	/// <summary>
	/// queryBeacon joins each beacon's Transformation and Beacon to the Avatar named by
	/// beacon.owner, so detection knows the owning team; queryEnemy lists every avatar with its
	/// position, and Exec filters that list by team.
	/// </summary>
	[ProcessorMaker(ProcessorName.BeaconDetection)]
	public static Action<GameState> MakeProcessorBeaconDetection(QueryExecutor queryExecutor) {
		var system = new BeaconDetection();
		system.queryBeacon = new Query().Join<GameStateTables>().Components(ts => ts.transformation, ts => ts.beacon)
			.Join<GameStateTables>(ts => ts.beacon, c => c.owner).Components(ts => ts.avatar).Prepare(queryExecutor);
		system.queryEnemy = new Query().Join<GameStateTables>().Components(ts => ts.avatar, ts => ts.transformation).Prepare(queryExecutor);
		return system.Exec;
	}

	/// <summary>
	/// pieceCardsQuery keeps only pieces whose megaCard is in forge.idTables. The two modifier
	/// queries keep only modifiers whose card is in forge.pieceCards, join each one to its
	/// MegaCardParameter accumulator and its CharSheetParamOperator by charSheetParamName, and
	/// filter on Add or Multiply.
	/// </summary>
	[ProcessorMaker(ProcessorName.UpdateMegaCards)]
	public static Action<GameState> MakeProcessorUpdateMegaCards(QueryExecutor queryExecutor) {
		var forge = new MegaCardForge();
		forge.paramsQuery = new Query().Join<CardTables>().Components(ts => ts.charSheetParamName).Prepare(queryExecutor);
		forge.cardsQuery = new Query().Join<CardTables>().Components(ts => ts.card).Prepare(queryExecutor);
		forge.megaParamQuery = new Query().Join<MegaCardForgeTables>().Components(ts => ts.megaCardParameter).Prepare(queryExecutor);
		forge.pieceCardsQuery = new Query().Join<CardTables>().Components(ts => ts.megaCardPiece)
			.Join<IdTables>(ts => ts.megaCardPiece, c => c.megaCard).Components(ts => ts.ids).Prepare(queryExecutor);
		forge.modAddQuery = new Query().Join<CardTables>().Components(ts => ts.modifierValue)
			.Join<IdTables>(ts => ts.modifierValue, c => c.card).Components(ts => ts.ids)
			.JoinTo1<MegaCardForgeTables>(ts => ts.modifierValue, c => c.charSheetParamName).Components(ts => ts.megaCardParameter)
			.JoinTo1<CardTables>(ts => ts.modifierValue, c => c.charSheetParamName)
			.Components(ts => ts.charSheetParamOperator, c => c.oper == CharSheetParamModifierOperator.Add).Prepare(queryExecutor);
		forge.modMultQuery = new Query().Join<CardTables>().Components(ts => ts.modifierValue)
			.Join<IdTables>(ts => ts.modifierValue, c => c.card).Components(ts => ts.ids)
			.JoinTo1<MegaCardForgeTables>(ts => ts.modifierValue, c => c.charSheetParamName).Components(ts => ts.megaCardParameter)
			.JoinTo1<CardTables>(ts => ts.modifierValue, c => c.charSheetParamName)
			.Components(ts => ts.charSheetParamOperator, c => c.oper == CharSheetParamModifierOperator.Multiply).Prepare(queryExecutor);
		// Scratch id sets that Exec fills for one mega card at a time and clears afterwards; the
		// prepared queries join against them as their second table.
		forge.idTables = new IdTables();
		forge.pieceCards = new IdTables();
		return forge.Exec;
	}

	[ProcessorMaker(ProcessorName.TakeDrop)]
	public static Action<GameState> MakeProcessorTakeDrop(QueryExecutor queryExecutor) {
		var system = new TakeDropSystem();
		// Pairs each drop with the avatar named by drop.owner, so only that avatar can take the
		// drop without an input action.
		system.queryAvatarSelfTake = new Query().Join<GameStateTables>().Components(ts => ts.transformation, ts => ts.drop)
			.Join<GameStateTables>(ts => ts.drop, c => c.owner).Components(ts => ts.avatar, ts => ts.transformation, ts => ts.characterSheetParams).Prepare(queryExecutor);
		// Joins each take-drop input action to the acting character's Health, Transformation and
		// CharacterSheetParams through inputAction.character.
		system.queryAction = new Query().Join<InputActionTables>().Components(ts => ts.takeDropAction, ts => ts.inputAction)
			.Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components(ts => ts.health, ts => ts.transformation, ts => ts.characterSheetParams).Prepare(queryExecutor);
		system.queryDrop = new Query().Join<GameStateTables>().Components(ts => ts.drop, ts => ts.transformation).Prepare(queryExecutor);
		system.queryHealth = new Query().Join<GameStateTables>().Components(ts => ts.health).Prepare(queryExecutor);
		// Ammo goes to the weapons in the hands.
		system.queryWeapon = new Query().Join<GameStateTables>().Components(ts => ts.weapon, ts => ts.weaponAmmo, ts => ts.equippedItem)
			.Join<ItemTables>(ts => ts.equippedItem, c => c.item).Components(ts => ts.item, c => (c.slotMask & (EquipmentSlot.RightHand | EquipmentSlot.LeftHand)) != 0).Prepare(queryExecutor);
		return system.Exec;
	}
	
//-----------------------------------------------------------------------------

	private sealed partial class KillAchievements {
		public GameState gs;
		/// <summary>
		/// Used as the endTime of every AwardedClient row this class adds.
		/// </summary>
		public int defaultEndTime;

		internal sealed partial class KillFeedScope {
			/// <summary>
			/// id is overwritten with each new achievement entity. victimID and killerID are
			/// compared with attack participants, and killerClientID receives the rescue awards.
			/// </summary>
			public ulong id, victimID, killerID, killerClientID;

			internal sealed class VictimInfo { }

			internal sealed partial class AttackScope {
				public KillFeedScope killFeedScope;
				public KillAchievements owner;
				/// <summary>
				/// rescues counts rescue attacks seen by this scope. rescuedTeam ORs together the
				/// client masks of rescued players.
				/// </summary>
				public int rescues, rescuedTeam;
				public ulong victimPrimaryWeapon;
				/// <summary>
				/// Created lazily on first use and then reused, so Assign is not handed a fresh
				/// delegate on each assist.
				/// </summary>
				private static Table<ClientScore>.AssignCallback<int> incrementAssistsCallback;

				/// <summary>
				/// An attack on the victim by anyone but the killer is an assist, awarded to the
				/// attacker's client. An attack by the victim on anyone but the killer is a rescue,
				/// awarded to the killer's client. Each award draws a new achievement entity id and
				/// adds an AwardedClient row plus one marker row.
				/// </summary>
				public void ProcessAttack(ulong attackID, ref Attack attack) {
					if (attack.victim == killFeedScope.victimID && attack.attacker != killFeedScope.killerID) {
						killFeedScope.id = owner.gs.pendingAchievements.achievmentEntity.Next();
						Avatar assistAvatar;
						if (owner.gs.tables.avatar.TryGetCopy(attack.attacker, out assistAvatar)) {
							owner.gs.pendingAchievements.awardedClient.Add(killFeedScope.id, new AwardedClient(){client=assistAvatar.client,endTime=owner.defaultEndTime});
							owner.gs.pendingAchievements.assistKill.Add(killFeedScope.id);
							if (incrementAssistsCallback == null) {
								incrementAssistsCallback = IncrementAssists;
							}
							// Passes 0 as the callback value; IncrementAssists ignores it and adds
							// one assist to the client's live score.
							owner.gs.matchState.liveScore.Assign(assistAvatar.client, incrementAssistsCallback, 0);
						}
					} else if (attack.attacker == killFeedScope.victimID && attack.victim != killFeedScope.killerID) {
						rescues++;
						killFeedScope.id = owner.gs.pendingAchievements.achievmentEntity.Next();
						owner.gs.pendingAchievements.awardedClient.Add(killFeedScope.id, new AwardedClient(){client=killFeedScope.killerClientID,endTime=owner.defaultEndTime});
						owner.gs.pendingAchievements.rescueKill.Add(killFeedScope.id);
						// Checks for exactly 3, so the rescuer award is added once per scope:
						// rescues 1 and 2 give only rescue kills, the third adds rescuer, and a
						// fourth adds nothing extra.
						if (rescues == 3) {
							killFeedScope.id = owner.gs.pendingAchievements.achievmentEntity.Next();
							owner.gs.pendingAchievements.awardedClient.Add(killFeedScope.id, new AwardedClient(){client=killFeedScope.killerClientID,endTime=owner.defaultEndTime});
							owner.gs.pendingAchievements.rescuer.Add(killFeedScope.id);
						}

						Avatar rescuedAvatar;
						if (owner.gs.tables.avatar.TryGetCopy(attack.victim, out rescuedAvatar)) {
							Client rescuedClient;
							if (owner.gs.tables.client.TryGetCopy(rescuedAvatar.client, out rescuedClient)) {
								// Example: rescuing players whose client masks are 1 and 4 leaves
								// rescuedTeam at 5.
								rescuedTeam |= rescuedClient.mask;
							}
						}
					}
				}

				/// <summary>
				/// Matches a query callback shape, and of its arguments it reads only
				/// possession.item.
				/// </summary>
				public void ReadVictimPrimaryWeapon(ulong equippedID, ref Equipped equipped, ulong possessionID, ref Possession possession, ulong accountID, ref EmptyIdComponent empty) {
					victimPrimaryWeapon = possession.item;
				}

				/// <summary>
				/// Always adds exactly one; v is not read.
				/// </summary>
				private static void IncrementAssists(ref ClientScore s, int v) {
					s.assists += 1;
				}
			}

			internal sealed class KilledEnemyFilter {
				public AttackScope attackScope;
				public VictimInfo victimInfo;
				public KillFeedScope killFeedScope;
				public KillAchievements owner;
				public int victimMask;
				public ulong killerAvatarClientID;

				/// <summary>
				/// True only when both the killer client and the enemy mask equal this filter's
				/// values.
				/// </summary>
				public bool Matches(KilledEnemy c) {
					return c.killerClient == killerAvatarClientID && c.enemyMask == victimMask;
				}
			}
		}
	}

	//--

	private sealed class TimedAchievementGranter<C> where C : ES.IComponent, new() {
		public ES.Query.Entity1JoinTo0By0<AchievementTables>.E1Components2ct<C, AwardedClient>.Prepared query;
		public Func<AchievementTables, Table<C>> achievementCallback;

		/// <summary>
		/// Copies each matching pending achievement and its AwardedClient into grantedAchievements
		/// under the same id, then queues both pending rows for deferred deletion.
		/// achievementCallback selects the same table in the pending and granted sets. The query
		/// also receives gs.Time, unlike AchievementGranter.
		/// </summary>
		public void Exec(GameState gs) {
			DeferredDeleter deleter            = gs.pendingAchievements.GetDeferredDeleter(gs.pendingAchievements.awardedClient);
			DeferredDeleter achievementDeleter = gs.pendingAchievements.GetDeferredDeleter(achievementCallback(gs.pendingAchievements));

			query.Exec(gs.pendingAchievements, gs.Time, (ulong id, ref C achievement, ref AwardedClient awardedClient) => {
				gs.grantedAchievements.awardedClient.Add(id, ref awardedClient);
				achievementCallback(gs.grantedAchievements).Add(id, ref achievement);
				deleter.Delete(id);
				achievementDeleter.Delete(id);
			});
		}
	}

	private sealed class AchievementGranter<C> where C : ES.IComponent, new() {
		public ES.Query.Entity1JoinTo0By0<AchievementTables>.E1Components2cc<C, AwardedClient>.Prepared query;
		public Func<AchievementTables, Table<C>> achievementCallback;

		/// <summary>
		/// Same move from pending to granted as TimedAchievementGranter, but the query receives no
		/// time argument.
		/// </summary>
		public void Exec(GameState gs) {
			DeferredDeleter deleter            = gs.pendingAchievements.GetDeferredDeleter(gs.pendingAchievements.awardedClient);
			DeferredDeleter achievementDeleter = gs.pendingAchievements.GetDeferredDeleter(achievementCallback(gs.pendingAchievements));

			query.Exec(gs.pendingAchievements, (ulong id, ref C achievement, ref AwardedClient awardedClient) => {
				gs.grantedAchievements.awardedClient.Add(id, ref awardedClient);
				achievementCallback(gs.grantedAchievements).Add(id, ref achievement);
				deleter.Delete(id);
				achievementDeleter.Delete(id);
			});
		}
	}

	//--

	private sealed class BeaconDetection {
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Transformation, Beacon>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<Avatar>.Prepared queryBeacon;
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Avatar, Transformation>.Prepared queryEnemy;

		/// <summary>
		/// For every beacon and every avatar of another team, one Detected row (beacon, owning
		/// avatar in pry, enemy in naked) is kept while the enemy is in range. A row is added on
		/// entering range, and its deletion is queued on leaving. Each pair also scans the detected
		/// table with First.
		/// </summary>
		public void Exec(GameState gs) {
			DeferredDeleter deleter = gs.tables.GetDeferredDeleter(gs.tables.detected);

			queryBeacon.Exec(gs.tables, gs.tables, (
				ulong beaconID,
				ref Transformation beaconTransform,
				ref Beacon beacon,
				ulong avatarID,
				ref Avatar avatar
				) => {

				var team = avatar.team;
				var position = beaconTransform.position;
				var detectionRangeSq = beacon.detectionRangeSq;

				queryEnemy.Exec(gs.tables, (
					ulong enemyID,
					ref Avatar enemyAvatar,
					ref Transformation transform
					) => {

					if (enemyAvatar.team != team) {
						// The code treats 0 as no existing detection row for this beacon and enemy
						// pair.
						ulong detectedID = gs.tables.detected.First(c=>(c.beacon==beaconID)&&(c.naked==enemyID));

						{ // true if enemy is in detection range for a beacon.
							// Squared lengths avoid a square root. Example: beacon at (0,0,0) and
							// enemy at (3,0,4) give 25, which is in range when detectionRangeSq is
							// at least 25, that is a range of 5.
							bool inRange = (position - transform.position).LengthSquared() <= detectionRangeSq;
							// True if enemy is in detection range and not already detected
							if (inRange && (detectedID == 0)) {
								detectedID = gs.tables.gameEntity.Next();
								gs.tables.detected.Add(
									+ detectedID,
									new Detected {
										beacon = beaconID,
										pry    = avatarID,
										naked  = enemyID,
									}
								);
							}else
							// True if the enemy isout of detection range but has beenpreviously detected.
							if (!inRange && (detectedID > 0)) {
								// Queued on the deleter rather than removed while the detected
								// table may still be read by later pairs.
								deleter.Delete(detectedID);
							}
						}
					}
				});
			});
		}
	}

	//--

	private sealed class BeaconDeath {
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<Death>.Entity2JoinTo1By1<GameStateTables>.E2Components2cc<Beacon, Transformation>.Prepared query;

		/// <summary>
		/// For each Death row joined to an entity with Beacon and Transformation, queues removal of
		/// that entity's beacon, transformation, mannequin and health rows.
		/// </summary>
		public void Exec(GameState gs) {
			DeferredDeleter beaconDeleter      = gs.tables.GetDeferredDeleter(gs.tables.beacon);
			DeferredDeleter transformDeleter   = gs.tables.GetDeferredDeleter(gs.tables.transformation);
			DeferredDeleter mannequinDeleter   = gs.tables.GetDeferredDeleter(gs.tables.mannequin);
			DeferredDeleter healthDeleter      = gs.tables.GetDeferredDeleter(gs.tables.health);
			
			query.Exec(gs.tables, gs.tables, (ulong deathID, ref Death death, ulong beaconID, ref Beacon beacon, ref Transformation transform) => {
				
				beaconDeleter.Delete(beaconID);
				transformDeleter.Delete(beaconID);
				mannequinDeleter.Delete(beaconID);
				healthDeleter.Delete(beaconID);
				 
				// Unlike the queued deletions, this removes every detection row of the dead beacon
				// at once.
				gs.tables.detected.RemoveAll(c=>c.beacon==beaconID);
			});
		}
	}

	//--

	private sealed class MegaCardForge {
		/// <summary>
		/// Built on the first forge run with one MegaCardParameter accumulator per
		/// CharSheetParamName in gs.cards; later runs reuse the same rows.
		/// </summary>
		public MegaCardForgeTables megaCardForgeTables;
		public ES.Query.Entity1JoinTo0By0<CardTables>.E1Components1c<CharSheetParamName>.Prepared paramsQuery;
		public ES.Query.Entity1JoinTo0By0<CardTables>.E1Components1c<Card>.Prepared cardsQuery;
		public ES.Query.Entity1JoinTo0By0<MegaCardForgeTables>.E1Components1c<MegaCardParameter>.Prepared megaParamQuery;
		public ES.Query.Entity1JoinTo0By0<CardTables>.E1Components1c<MegaCardPiece>.Entity2JoinTo1By1<IdTables>.E2Components1c<EmptyIdComponent>.Prepared pieceCardsQuery;
		public ES.Query.Entity1JoinTo0By0<CardTables>.E1Components1c<ModifierValue>.Entity2JoinTo1By1<IdTables>.E2Components1c<EmptyIdComponent>.Entity3JoinTo1By1<MegaCardForgeTables>.E3Components1c<MegaCardParameter>.Entity4JoinTo1By1<CardTables>.E4Components1f<CharSheetParamOperator>.Prepared modAddQuery;
		public ES.Query.Entity1JoinTo0By0<CardTables>.E1Components1c<ModifierValue>.Entity2JoinTo1By1<IdTables>.E2Components1c<EmptyIdComponent>.Entity3JoinTo1By1<MegaCardForgeTables>.E3Components1c<MegaCardParameter>.Entity4JoinTo1By1<CardTables>.E4Components1f<CharSheetParamOperator>.Prepared modMultQuery;
		public IdTables idTables;
		public IdTables pieceCards;

		public void Exec(GameState gs) {
			// Forging runs only when megaCards has changed. Example: a stored version of 7 and a
			// table still at 7 return at once.
			if (gs.megaCardsVersion == gs.megaCards.Version) {
				return;
			}
			gs.megaCardsVersion = gs.megaCards.Version;

			gs.Log.Trace(LogTag.Game, "Forging mega cards");
			if (megaCardForgeTables == null) {
				megaCardForgeTables = new MegaCardForgeTables();
				paramsQuery.Exec(gs.cards, (ulong paramID, ref CharSheetParamName param) => {
					megaCardForgeTables.megaCardParameter.Add(paramID);
				});
			}
			// All mega card modifiers are regenerated from scratch on each forge run.
			gs.megaCards.modifierValue.Clear();
			// Shared across all mega cards in this run, so the regenerated modifiers get ids 1, 2,
			// 3 and so on with no repeats.
			ulong id = 1;
			cardsQuery.Exec(gs.megaCards, (
				ulong megaCardID,
				ref Card megaCard
				) => {
				// Makes pieceCardsQuery match only the pieces of this mega card.
				idTables.ids.Add(megaCardID);
				pieceCardsQuery.Exec(gs.megaCards, idTables, (
					ulong pieceCardID,
					ref MegaCardPiece piece,
					ulong megaID,
					ref EmptyIdComponent empty
					) => {
					// Collects this mega card's piece cards so the modifier queries only see their
					// modifiers.
					pieceCards.ids.Add(piece.pieceCard);
				});

				// Resets every accumulator to 0, the additive identity, before summing.
				megaParamQuery.Exec(megaCardForgeTables, (ulong paramID, ref MegaCardParameter param) => {
					param.value=0;
				});
				modAddQuery.Exec(
					gs.cards , pieceCards , megaCardForgeTables , gs.cards , (
					ulong modID    , ref ModifierValue mod  ,
					ulong megaID   , ref EmptyIdComponent empty ,
					ulong paramID  , ref MegaCardParameter param ,
					ulong paramID2 , ref CharSheetParamOperator oper) => {
					// Example: pieces giving +5 and +3 to one parameter sum to 8, which is stored
					// as a single modifier.
					param.value += mod.value;
				});
				megaParamQuery.Exec(megaCardForgeTables, (ulong paramID, ref MegaCardParameter param) => {
					// Zero sums are skipped, so +5 and -5 on the same parameter produce no
					// modifier.
					if (param.value != 0) {
						gs.megaCards.modifierValue.Add(id++, new ModifierValue {
							card = megaCardID,
							value = param.value,
							charSheetParamName = paramID,
						});
					}
				});
				megaParamQuery.Exec(megaCardForgeTables, (ulong paramID, ref MegaCardParameter param) => {
					// Resets every accumulator to 1, the multiplicative identity, before
					// multiplying.
					param.value=1;
				});
				modMultQuery.Exec(
					gs.cards , pieceCards , megaCardForgeTables , gs.cards , (
					ulong modID    , ref ModifierValue mod  ,
					ulong megaID   , ref EmptyIdComponent empty ,
					ulong paramID  , ref MegaCardParameter param ,
					ulong paramID2 , ref CharSheetParamOperator oper) => {
					// Example: Multiply modifiers of 2 and 3 on one parameter give 6.
					param.value *= mod.value;
				});
				megaParamQuery.Exec(megaCardForgeTables, (ulong paramID, ref MegaCardParameter param) => {
					// A product of 1, including a parameter with no Multiply modifiers, adds no
					// modifier.
					if (param.value != 1) {
						gs.megaCards.modifierValue.Add(id++, new ModifierValue {
							card = megaCardID,
							value = param.value,
							charSheetParamName = paramID,
						});
					}
				});
				// Cleared so the next mega card starts with empty scratch sets.
				idTables.ids.Clear();
				pieceCards.ids.Clear();
			});
			// Called once per forge run, after every mega card has been regenerated.
			gs.ProduceCardsActions();
		}
	}
	
	//--

	private sealed class DeathDrop {
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<Death>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<Transformation>.Prepared query;
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<Drop>.Prepared queryDrop;

		public void Exec(GameState gs) {
			// The drop is placed at the Transformation joined to the death row. A death whose
			// killerAvatar equals its victim makes no drop.
			query.Exec(gs.tables, gs.tables, (ulong deathID, ref Death death, ulong avatarID, ref Transformation transform) => {
				if (death.killerAvatar == death.victim) {
					return;
				}

				ulong newDropID = gs.tables.gameEntity.Next();
				// Stays 0 when the killer's client row is missing.
				ulong killerTeam = 0;
				Client killerClient;
				if (gs.tables.client.TryGetCopy(death.killerClient, out killerClient)) {
					killerTeam = killerClient.team;
				}

				// An ammo drop when the victim still has an Avatar row, otherwise a health drop.
				var dropType = gs.tables.avatar.Exists(death.victim) ? Drop.DropType.Ammo : Drop.DropType.Health;
				gs.tables.drop.Add(newDropID, new Drop {
					type          = dropType,
					dissapearTime = gs.Time + ToTicksExtension.ToTicks(10f),
					owner         = death.killerAvatar,
					team          = killerTeam,
				});
				gs.tables.transformation.Add(newDropID, new Transformation {
					position      = transform.position,
					rotation      = BEPUutilities.Quaternion.Identity,
					rotationAngle = 0,
				});
			});

			DeferredDeleter deleter = gs.tables.GetDeferredDeleter(gs.tables.drop);
			queryDrop.Exec(gs.tables, (ulong dropId, ref Drop drop) => {
				if (drop.dissapearTime <= gs.Time) {
					deleter.Delete(dropId);
					// The transformation is removed at once, while the drop removal waits for
					// Commit after the query.
					gs.tables.transformation.Delete(dropId);
				}
			});
			// Applies the queued drop deletions once the drop query has finished.
			deleter.Commit();
		}
	}

	//--

	private sealed partial class TakeDropSystem {
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Transformation, Drop>.Entity2JoinTo1By2<GameStateTables>.E2Components3ccc<Avatar, Transformation, CharacterSheetParams>.Prepared queryAvatarSelfTake;
		public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<TakeDropAction, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components3ccc<Health, Transformation, CharacterSheetParams>.Prepared queryAction;
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Drop, Transformation>.Prepared queryDrop;
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<Health>.Prepared queryHealth;
		public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components3ccc<Weapon, WeaponAmmo, EquippedItem>.Entity2JoinTo1By3<ItemTables>.E2Components1f<Item>.Prepared queryWeapon;

		/// <summary>
		/// DropPickup carries the shared state into both passes. gs.tables.Commit runs after the
		/// self-take pass has queued its deletions and before the action pass searches queryDrop.
		/// </summary>
		public void Exec(GameState gs) {
			var pickup = new DropPickup();
			pickup.owner = this;
			pickup.gs = gs;
			pickup.dropDeleter = gs.tables.GetDeferredDeleter(gs.tables.drop);
			pickup.transformDeleter = gs.tables.GetDeferredDeleter(gs.tables.transformation);

			queryAvatarSelfTake.Exec(gs.tables, gs.tables, pickup.SelfTakeDrop);
			gs.tables.Commit();
			queryAction.Exec(gs.inputActions, gs.tables, pickup.TakeDrop);
		}

		internal sealed partial class DropPickup {
			public TakeDropSystem owner;
			public DeferredDeleter dropDeleter;
			public DeferredDeleter transformDeleter;
			public GameState gs;

			/// <summary>
			/// Pickup region is a vertical cylinder: horizontal distance at most pickupDistanceH
			/// and height difference at most pickupDistanceV. Example: an avatar at (0,0,0) and a
			/// drop at (3,1,4) are 5 apart horizontally and 1 vertically.
			/// </summary>
			public void SelfTakeDrop(ulong dropId, ref Transformation dropTransform, ref Drop drop, ulong avatarId, ref Avatar avatar, ref Transformation avatarTransform, ref CharacterSheetParams charSheetParams) {
				var avatarPosition = avatarTransform.position;
				var avatarPositionH = avatarTransform.position;
				// Vector3 is a struct, so zeroing Y changes only this local copy.
				avatarPositionH.Y = 0;
				var dropPositionH = dropTransform.position;
				dropPositionH.Y = 0;

				float distanceH = BEPUutilities.Vector3.Distance(dropPositionH, avatarPositionH);
				if (distanceH > pickupDistanceH || Math.Abs(avatarPosition.Y - dropTransform.position.Y) > pickupDistanceV) {
					return;
				}

				if (drop.type == Drop.DropType.Health) {
					// The cast to int drops any fraction of pickupHealth. The amount is applied by
					// scanning every health row for the avatar's id.
					int healthAmount = (int)charSheetParams.pickupHealth;
					owner.queryHealth.Exec(gs.tables, (ulong healthId, ref Health health) => {
						if (healthId == avatarId) {
							health.hp += healthAmount;
						}
					});
				} else {
					// Added to every hand-equipped weapon owned by the avatar, since queryWeapon
					// only returns weapons in hand slots.
					uint ammoAmount = (uint)charSheetParams.pickupAmmo;
					owner.queryWeapon.Exec(gs.tables, gs.items, (ulong weaponId, ref Weapon weapon, ref WeaponAmmo weaponAmmo, ref EquippedItem eq, ulong itemId, ref Item item) => {
						if (weapon.owner == avatarId) {
							weaponAmmo.ammoInInventory += ammoAmount;
						}
					});
				}
				// Both removals are queued, not applied, while queryAvatarSelfTake may still be
				// iterating.
				dropDeleter.Delete(dropId);
				transformDeleter.Delete(dropId);
			}

			/// <summary>
			/// Takes the nearest in-range drop whatever its owner. Health goes straight into the
			/// acting character's health, and ammo goes to that character's hand-equipped weapons.
			/// The drop rows are deleted directly once the search query has returned.
			/// </summary>
			public void TakeDrop(ulong actionId, ref TakeDropAction takeDropAction, ref InputAction inputAction, ulong characterId, ref Health health, ref Transformation transform, ref CharacterSheetParams charSheetParams) {
				var nearest = new NearestDropSearch();
				nearest.pickup = this;
				nearest.owner = owner;
				nearest.characterId = characterId;
				// A dropId of 0 means no drop was found. A dropDistance of MaxValue lets the first
				// in-range drop win.
				nearest.dropId = 0;
				nearest.dropItem = default(Drop);
				nearest.dropDistance = float.MaxValue;
				nearest.pos = transform.position;
				nearest.posH = transform.position;
				nearest.posH.Y = 0;
				owner.queryDrop.Exec(gs.tables, nearest.CheckDrop);

				if (nearest.dropId != 0) {
					if (nearest.dropItem.type == Drop.DropType.Health) {
						// The acting character's health is passed in by reference, so no scan of
						// the health table is needed.
						health.hp += (int)charSheetParams.pickupHealth;
					} else {
						var weaponPickup = new AmmoPickup();
						weaponPickup.nearest = nearest;
						weaponPickup.pickup = this;
						weaponPickup.owner = owner;
						weaponPickup.amount = (uint)charSheetParams.pickupAmmo;
						owner.queryWeapon.Exec(gs.tables, gs.items, weaponPickup.AddAmmo);
					}
					gs.tables.drop.Delete(nearest.dropId);
					gs.tables.transformation.Delete(nearest.dropId);
				}
			}

			/// <summary>Search for the nearest drop within pickup range of a character.</summary>
			internal sealed class NearestDropSearch {
				public DropPickup pickup;
				public TakeDropSystem owner;
				public ulong characterId;
				public ulong dropId;
				public Drop dropItem;
				public float dropDistance;
				public BEPUutilities.Vector3 pos;
				public BEPUutilities.Vector3 posH;

				/// <summary>
				/// Rejects equal distances, so the first drop seen at a given distance is kept.
				/// Example: drops 2 and then 1.5 away leave the 1.5 one.
				/// </summary>
				public void CheckDrop(ulong id, ref Drop drop, ref Transformation transform) {
					var dropPositionH = transform.position;
					dropPositionH.Y = 0;
					float distanceH = BEPUutilities.Vector3.Distance(dropPositionH, posH);
					// Same cylinder as SelfTakeDrop; the nearest drop inside it wins.
					if (distanceH > pickupDistanceH || Math.Abs(pos.Y - transform.position.Y) > pickupDistanceV || distanceH >= dropDistance) {
						return;
					}
					dropId = id;
					dropItem = drop;
					dropDistance = distanceH;
				}
			}

			/// <summary>Adds picked-up ammo to every weapon of the character.</summary>
			internal sealed class AmmoPickup {
				public NearestDropSearch nearest;
				public DropPickup pickup;
				public TakeDropSystem owner;
				public uint amount;

				public void AddAmmo(ulong weaponId, ref Weapon weapon, ref WeaponAmmo weaponAmmo, ref EquippedItem eq, ulong itemId, ref Item item) {
					// Only weapons owned by the acting character receive ammo.
					if (weapon.owner == nearest.characterId) {
						weaponAmmo.ammoInInventory += amount;
					}
				}
			}
		}
	}
}
}
