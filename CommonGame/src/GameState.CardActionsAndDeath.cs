/*
 * Builds the per-tick processors for card modifiers, character sheets, corpses, deaths and avatar
 * teardown. Each processor is a prepared query held by a small worker object, and that object's
 * method becomes the processor delegate. Card modifiers become per-card actions stored on
 * GameState, either as IL emitted for each card or as lists of found methods paired with values.
 * Those actions are later applied to the sheet named by each CardToUse row. The death processor
 * runs several handlers over the same Death rows, and they queue Corpse, DestroyAvatar and
 * AllowRespawn rows for other processors. The DestroyAvatar processor then removes the avatar's
 * bags, effects, weapons and equipped items.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BEPUutilities;
using ES;
using static ES.Query;

namespace Common.Game
{
	public partial class GameState
	{
		/// <summary>Sets how ProduceCardsActions turns card tables into card actions.</summary>
		public void MakeProcessorProduceCardsActions(QueryExecutor queryExecutor)
		{
			// One builder holds the prepared queries and scratch state, and is reused for every
			// card on every call of the chosen build method.
			var builder = new CardActionBuilder();
			builder.cardQuery = new Query().Join<CardTables>().Components(ts => ts.card).Prepare(queryExecutor);
			// Matches each ModifierValue to its card through an IdTables filter and to its
			// parameter-name row, keeping only Add operators; modMultQuery below is the same query
			// keeping only Multiply.
			builder.modAddQuery = new Query().Join<CardTables>().Components(ts => ts.modifierValue)
				.Join<IdTables>(ts => ts.modifierValue, c => c.card).Components(ts => ts.ids)
				.JoinTo1<CardTables>(ts => ts.modifierValue, c => c.charSheetParamName)
				.Components(ts => ts.charSheetParamName, ts => ts.charSheetParamOperator, c => c.oper == CharSheetParamModifierOperator.Add).Prepare(queryExecutor);
			builder.modMultQuery = new Query().Join<CardTables>().Components(ts => ts.modifierValue)
				.Join<IdTables>(ts => ts.modifierValue, c => c.card).Components(ts => ts.ids)
				.JoinTo1<CardTables>(ts => ts.modifierValue, c => c.charSheetParamName)
				.Components(ts => ts.charSheetParamName, ts => ts.charSheetParamOperator, c => c.oper == CharSheetParamModifierOperator.Multiply).Prepare(queryExecutor);
			// Scratch id set that limits the modifier queries to a single card; it is cleared and
			// refilled with one id per card.
			builder.workingCard = new IdTables();
			builder.gameState = this;
			// Decides which build method the generateCardsActions delegate later runs;
			// ApplyCardActions reads the same flag to choose which stored actions to run.
			if (usePregeneratedCardActions)
				generateCardsActions = builder.BuildPregeneratedActions;
			else
				generateCardsActions = builder.BuildDynamicActions;
		}

		[ProcessorMaker(ProcessorName.ComputeCharacterSheet)]
		public static Action<GameState> MakeProcessorComputeCharacterSheet(QueryExecutor queryExecutor)
		{
			var applier = new CardActionApplier();
			applier.query = new Query().Join<GameStateTables>().Components(ts => ts.cardsToUse)
				.Join<GameStateTables>(ts => ts.cardsToUse, c => c.characterSheet).Components(ts => ts.characterSheetParams).Prepare(queryExecutor);
			return applier.ApplyCardActions;
		}

		[ProcessorMaker(ProcessorName.CopyFromBaseCharacterSheetValues)]
		public static Action<GameState> MakeProcessorCopyFromBaseCharacterSheetValues(QueryExecutor queryExecutor)
		{
			var reset = new CharacterSheetReset();
			reset.query = new Query().Join<GameStateTables>().Components(ts => ts.characterSheetParams, ts => ts.characterSheet)
				.Join<CardTables>(ts => ts.characterSheet, c => c.baseCharacterSheet).Components(ts => ts.baseCharacterSheetParams).Prepare(queryExecutor);
			return reset.ResetCharacterSheets;
		}

		[ProcessorMaker(ProcessorName.Corpse)]
		public static Action<GameState> MakeProcessorCorpse(QueryExecutor queryExecutor)
		{
			var cleaner = new CorpseCleaner();
			// The current time is passed as t at Exec, so only corpses whose destroyTime is at or
			// before that time are matched.
			cleaner.query = new Query().Join<GameStateTables>().Components(ts => ts.corpse, (c, t) => c.destroyTime <= t).Prepare(queryExecutor);
			return cleaner.ClearCorpses;
		}

		[ProcessorMaker(ProcessorName.Death)]
		public static Action<GameState> MakeProcessorDeath(QueryExecutor queryExecutor)
		{
			var drop = new DeathDrop();
			// Joins each Death row to its victim's Transformation; the drop handler also gets its
			// own query over the drop table.
			drop.query = new Query().Join<GameStateTables>().Components(ts => ts.death)
				.Join<GameStateTables>(ts => ts.death, c => c.victim).Components(ts => ts.transformation).Prepare(queryExecutor);
			drop.queryDrop = new Query().Join<GameStateTables>().Components(ts => ts.drop).Prepare(queryExecutor);
			var reinit = new AvatarReinit();
			reinit.query = new Query().Join<GameStateTables>().Components(ts => ts.death)
				.Join<GameStateTables>(ts => ts.death, c => c.victim).Components(ts => ts.avatar, ts => ts.transformation).Prepare(queryExecutor);
			// Takes equipped rows in the PrimaryWeapon slot, joins them to their possession, and
			// keeps only possessions whose account id is in idTables.
			reinit.queryPrimaryWeapon = new Query().Join<UserTables>().Components(ts => ts.equipped, c => c.slot == EquipmentSlot.PrimaryWeapon)
				.Join<UserTables>(ts => ts.equipped, c => c.possession).Components(ts => ts.possession)
				.Join<IdTables>(ts => ts.possession, c => c.account).Components(ts => ts.ids).Prepare(queryExecutor);
			reinit.spawnZoneQuery = new Query().Join<GameStateTables>().Components(ts => ts.spawnZone).Prepare(queryExecutor);
			reinit.idTables = new IdTables();
			var zombieDeath = GameServer.NPC.ZombieDeath.MakeProcessDeath(queryExecutor);
			var mineDeath = new DeadMineSystem();
			mineDeath.query = new Query().Join<GameStateTables>().Components(ts => ts.death)
				.Join<GameStateTables>(ts => ts.death, c => c.victim).Components(ts => ts.mine, ts => ts.transformation).Prepare(queryExecutor);
			var beaconDeath = new BeaconDeath();
			beaconDeath.query = new Query().Join<GameStateTables>().Components(ts => ts.death)
				.Join<GameStateTables>(ts => ts.death, c => c.victim).Components(ts => ts.beacon, ts => ts.transformation).Prepare(queryExecutor);
			var deathLog = new DeathLogFiller();
			deathLog.deathLogInitQuery = new Query().Join<GameStateTables>().Components(ts => ts.death).Prepare(queryExecutor);
			// createdTime == t limits name resolution to log entries created this tick, so older
			// entries keep the ids they were given when created.
			deathLog.killerResolve = new Query().Join<GameStateTables>().Components(ts => ts.deathLog, (c, t) => c.createdTime == t)
				.Join<GameStateTables>(ts => ts.deathLog, c => c.killerClientId).Components(ts => ts.client)
				.Join<UserTables>(ts => ts.client, c => c.user).Components(ts => ts.account).Prepare(queryExecutor);
			deathLog.victimResolve = new Query().Join<GameStateTables>().Components(ts => ts.deathLog, (c, t) => c.createdTime == t)
				.Join<GameStateTables>(ts => ts.deathLog, c => c.victimAvatarId).Components(ts => ts.avatar)
				.Join<GameStateTables>(ts => ts.avatar, c => c.client).Components(ts => ts.client)
				.Join<UserTables>(ts => ts.client, c => c.user).Components(ts => ts.account).Prepare(queryExecutor);

			return gs =>
			{
				// Every part reads the Death rows of this tick, which are cleared last.
				drop.Exec(gs);
				// Queues Corpse, DestroyAvatar and AllowRespawn rows; the avatar's components are
				// removed later by the DestroyAvatar processor, not here.
				reinit.ReInitAvatars(gs);
				zombieDeath(gs);
				mineDeath.Exec(gs);
				beaconDeath.Exec(gs);
				deathLog.FillDeathLog(gs);
				gs.tables.death.Clear();
			};
		}

		[ProcessorMaker(ProcessorName.DestroyAvatar)]
		public static Action<GameState> MakeProcessorDestroyAvatar(QueryExecutor queryExecutor)
		{
			// Every cleaner query joins on DestroyAvatar rows, so only components tied to an
			// avatar queued for destruction are matched.
			var cleaner = new AvatarComponentCleaner();
			cleaner.queryAvatar = new Query().Join<GameStateTables>().Components(ts => ts.destroyAvatar).Prepare(queryExecutor);
			cleaner.queryWeapon = new Query().Join<GameStateTables>().Components(ts => ts.weapon)
				.Join<GameStateTables>(ts => ts.weapon, c => c.owner).Components(ts => ts.destroyAvatar).Prepare(queryExecutor);
			cleaner.queryEquipped = new Query().Join<GameStateTables>().Components(ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, c => c.avatar).Components(ts => ts.destroyAvatar).Prepare(queryExecutor);
			cleaner.queryWeaponHit = new Query().Join<GameStateTables>().Components(ts => ts.weaponHitEffect)
				.Join<GameStateTables>(ts => ts.weaponHitEffect, c => c.shooter).Components(ts => ts.destroyAvatar).Prepare(queryExecutor);
			cleaner.queryWeaponShot = new Query().Join<GameStateTables>().Components(ts => ts.weaponShotEffect)
				.Join<GameStateTables>(ts => ts.weaponShotEffect, c => c.shooter).Components(ts => ts.destroyAvatar).Prepare(queryExecutor);
			cleaner.queryMine = new Query().Join<GameStateTables>().Components(ts => ts.mineBag, ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, c => c.avatar).Components(ts => ts.destroyAvatar).Prepare(queryExecutor);
			cleaner.queryBeacon = new Query().Join<GameStateTables>().Components(ts => ts.beaconBag, ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, c => c.avatar).Components(ts => ts.destroyAvatar).Prepare(queryExecutor);
			cleaner.queryGrenade = new Query().Join<GameStateTables>().Components(ts => ts.grenadeBag, ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, c => c.avatar).Components(ts => ts.destroyAvatar).Prepare(queryExecutor);
			return cleaner.ClearAvatarComponents;
		}

		/// <summary>
		/// Turns each card's Add and Multiply modifiers into stored actions, in one of two forms
		/// picked in MakeProcessorProduceCardsActions.
		/// </summary>
		private sealed class CardActionBuilder
		{
			public Entity1JoinTo0By0<CardTables>.E1Components1c<Card>.Prepared cardQuery;
			public Entity1JoinTo0By0<CardTables>.E1Components1c<ModifierValue>.Entity2JoinTo1By1<IdTables>
				.E2Components1c<EmptyIdComponent>.Entity3JoinTo1By1<CardTables>
				.E3Components2cf<CharSheetParamName,CharSheetParamOperator>.Prepared modAddQuery;
			public Entity1JoinTo0By0<CardTables>.E1Components1c<ModifierValue>.Entity2JoinTo1By1<IdTables>
				.E2Components1c<EmptyIdComponent>.Entity3JoinTo1By1<CardTables>
				.E3Components2cf<CharSheetParamName,CharSheetParamOperator>.Prepared modMultQuery;
			public IdTables workingCard;
			public GameState gameState;

			/// <summary>
			/// Emits one dynamic method per card that edits a CharacterSheetParams passed by ref,
			/// then stores it in cardModificatorActions under the card id.
			/// </summary>
			public void BuildDynamicActions(CardTables cardTables)
			{
				cardQuery.Exec(cardTables, (ulong cardID, ref Card card) => {
					// Sets the filter to this card alone, so the modifier queries below only
					// return this card's modifiers.
					workingCard.ids.Clear(); workingCard.ids.Add(cardID);
					
					// create a data representation of the operation
					DynamicMethod m = new DynamicMethod(
						"DoCardAction"+cardID+card.name, null, new Type[] {typeof(CharacterSheetParams).MakeByRefType()},
						Assembly.GetExecutingAssembly().ManifestModule, true);
					// The add and multiply query callbacks below share this generator, so all Add
					// steps are emitted first and all Multiply steps after them.
					ILGenerator generator = m.GetILGenerator();

					modAddQuery.Exec(cardTables, workingCard, gameState.cards,
						 (ulong modId, ref ModifierValue modAdd, ulong cid, ref EmptyIdComponent crd, ulong charSheetParamNameId, ref CharSheetParamName charSheetPramName, ref CharSheetParamOperator oper) => { 
						 	// The parameter name row holds a field name of CharacterSheetParams,
						 	// which is looked up by reflection.
						 	FieldInfo field = typeof(CharacterSheetParams).GetField(charSheetPramName.name);
						 	// Pushes the sheet's address twice, once as the target of Stfld and
						 	// once for Ldfld, so each step computes field = field + value.
						 	generator.Emit(OpCodes.Ldarg_0);
						 	generator.Emit(OpCodes.Ldarg_0);
						 	generator.Emit(OpCodes.Ldfld, field);
						 	// The modifier value is baked into the IL as a 32-bit float constant,
						 	// so later changes to the ModifierValue row need a rebuild.
						 	generator.Emit(OpCodes.Ldc_R4, modAdd.value);
						 	generator.Emit(OpCodes.Add);
						 	generator.Emit(OpCodes.Stfld, field);
						 });
					
					modMultQuery.Exec(cardTables, workingCard, gameState.cards,
						                  (ulong modId, ref ModifierValue modMult, ulong cid, ref EmptyIdComponent crd, ulong charSheetParamNameId, ref CharSheetParamName charSheetPramName, ref CharSheetParamOperator oper) => { 
						                  	FieldInfo field = typeof(CharacterSheetParams).GetField(charSheetPramName.name);
						                  	generator.Emit(OpCodes.Ldarg_0);
						                  	generator.Emit(OpCodes.Ldarg_0);
						                  	generator.Emit(OpCodes.Ldfld, field);
						                  	generator.Emit(OpCodes.Ldc_R4, modMult.value);
						                  	// Same pattern as the Add step; with speed 10, an Add
						                  	// of 2 and a Multiply of 1.5, the emitted code gives
						                  	// (10 + 2) * 1.5 = 18.
						                  	generator.Emit(OpCodes.Mul);
						                  	generator.Emit(OpCodes.Stfld, field);
						                  });
					// Every IL body must end with Ret; a card with no modifiers gets a method that
					// only returns.
					generator.Emit(OpCodes.Ret);
					gameState.cardModificatorActions[cardID] = (CardModificatorDelegate)
						m.CreateDelegate(typeof(CardModificatorDelegate));
				});
			}

			/// <summary>
			/// Builds, for each card, a list of precompiled field operations plus a parallel list
			/// of their values, instead of emitting IL.
			/// </summary>
			public void BuildPregeneratedActions(CardTables cardTables)
			{
				// create a list from the modifier queries and structure the data for fast processing
				cardQuery.Exec(cardTables, (ulong cardID, ref Card card) => {
					workingCard.ids.Clear(); workingCard.ids.Add(cardID);
					// actionList[i] is always paired with paramList[i]; both lists are filled in
					// the same callback, so their lengths stay equal.
					List<CardFieldProcessorDelegate> actionList = new List<CardFieldProcessorDelegate>();
					List<float> paramList = new List<float>();

					modAddQuery.Exec(cardTables, workingCard, gameState.cards,
						(ulong modId, ref ModifierValue modAdd, ulong cid, ref EmptyIdComponent crd, ulong charSheetParamNameId, ref CharSheetParamName charSheetParamName, ref CharSheetParamOperator oper) => {
							// Looks up a method named DoAdd plus the parameter name, taking the
							// sheet by ref and the value as a float.
							MethodInfo getMethod =
								Type.GetType("ILGenerated.ILGenerated, CommonGameGeneratedAssembly").
								GetMethod("DoAdd"+charSheetParamName.name,new Type[] {typeof(CharacterSheetParams).MakeByRefType(), typeof(float)});
							if (getMethod == null)
							{
								// A parameter without a matching method stops the whole build with
								// an exception.
								throw new Exception("Cannot find card add modifier action for "+charSheetParamName.name);
							}
							actionList.Add((CardFieldProcessorDelegate)
								Delegate.CreateDelegate(typeof(CardFieldProcessorDelegate),getMethod));
							paramList.Add(modAdd.value);
						});

					// Multiply entries are appended after all Add entries, giving the same order
					// as the dynamic path: adds first, then multiplies.
					modMultQuery.Exec(cardTables, workingCard, gameState.cards,
						(ulong modId, ref ModifierValue modMult, ulong cid, ref EmptyIdComponent crd, ulong charSheetParamNameId, ref CharSheetParamName charSheetParamName, ref CharSheetParamOperator oper) => {
							MethodInfo getMethod =
								Type.GetType("ILGenerated.ILGenerated, CommonGameGeneratedAssembly").
								GetMethod("DoMult"+charSheetParamName.name,new Type[] {typeof(CharacterSheetParams).MakeByRefType(), typeof(float)});
							if (getMethod == null)
							{
								throw new Exception("Cannot find card mult modifier action for "+charSheetParamName.name);
							}
							actionList.Add((CardFieldProcessorDelegate)
								Delegate.CreateDelegate(typeof(CardFieldProcessorDelegate),getMethod));
							paramList.Add(modMult.value);
						});

					// Replaces any lists previously stored for this card id.
					gameState.cardModificatorActions2[cardID] = actionList;
					gameState.cardModificatorParams2[cardID] = paramList;
				});
			}
		}

		/// <summary>
		/// Applies the stored actions of each used card to the character sheet that its CardToUse
		/// row points at.
		/// </summary>
		private sealed class CardActionApplier
		{
			public Entity1JoinTo0By0<GameStateTables>
				.E1Components1c<CardToUse>.Entity2JoinTo1By1<GameStateTables>
				.E2Components1c<CharacterSheetParams>.Prepared query;

			public void ApplyCardActions(GameState gs)
			{
				if (!usePregeneratedCardActions) {
					// Each CardToUse row runs its card's single emitted method on the joined sheet
					// by ref, so changes land in the table.
					query.Exec(gs.tables, gs.tables, (ulong cardUseID, ref CardToUse cardToUse, ulong charSheetID, ref CharacterSheetParams charSheet) => {
					gs.cardModificatorActions[cardToUse.card](ref charSheet);});				
				} else {
					query.Exec(gs.tables, gs.tables, (ulong cardUseID, ref CardToUse cardToUse, ulong charSheetID, ref CharacterSheetParams charSheet) => {
					                	List<CardFieldProcessorDelegate> actions = gs.cardModificatorActions2[cardToUse.card];
					                	List<float> ps = gs.cardModificatorParams2[cardToUse.card];
					                	// Runs each operation with its paired value in stored
					                	// order; for the example above this gives 10 + 2 = 12,
					                	// then 12 * 1.5 = 18.
					                	for (int i=0; i<actions.Count; i++) {
					                		actions[i](ref charSheet,ps[i]);
					                	}
					                });
				}
			}
		}

		/// <summary>
		/// Restores each character's params from the base sheet its CharacterSheet row names.
		/// </summary>
		private sealed class CharacterSheetReset
		{
			public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<CharacterSheetParams,CharacterSheet>
				.Entity2JoinTo1By2<CardTables>.E2Components1c<CharacterSheetParams>.Prepared query;

			public void ResetCharacterSheets(GameState gs)
			{
				// reset each character's params to those of its base character sheet
				query.Exec(gs.tables, gs.cards, (ulong charID, ref CharacterSheetParams characterSheetParams, ref CharacterSheet charSheet, ulong baseCharSheetID, ref CharacterSheetParams baseCharacterSheetParams) => {
					// This overwrites every change made by card actions, so card actions must run
					// after this reset to have any effect.
					characterSheetParams = baseCharacterSheetParams;
				});
			}
		}

	#region Corpse deleting
		/// <summary>
		/// Removes corpses whose destroy time has passed.
		/// </summary>
		private sealed class CorpseCleaner
		{
			public Entity1JoinTo0By0<GameStateTables>.E1Components1t<Corpse>.Prepared query;

			public void ClearCorpses(GameState gs)
			{
				// delete all corpses which exceeded their destroy time
				DeferredDeleter deleterCorpse = gs.tables.GetDeferredDeleter(gs.tables.corpse);
				
				// Deletes go through the deferred deleter taken before the query, not directly
				// into the corpse table while it is being iterated.
				query.Exec(gs.tables, gs.Time, (ulong id, ref Corpse corpse) => {
				           	deleterCorpse.Delete(id);
				           });
			}
		}
	#endregion

	#region Avatar reinit
		/// <summary>
		/// Handles dead avatars: it queues the corpse and avatar removal, sets respawn timing,
		/// wears down the primary weapon and marks nearby spawn zones.
		/// </summary>
		private sealed class AvatarReinit
		{
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<Death>.Entity2JoinTo1By1<GameStateTables>
				.E2Components2cc<Avatar,Transformation>.Prepared query;
			public Entity1JoinTo0By0<UserTables>.E1Components1f<Equipped>.Entity2JoinTo1By1<UserTables>
				.E2Components1c<Possession>.Entity3JoinTo2By1<IdTables>.E3Components1c<EmptyIdComponent>.Prepared queryPrimaryWeapon;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<SpawnZone>.Prepared spawnZoneQuery;
			public IdTables idTables;

			public void ReInitAvatars(GameState gs)
			{
				// query after dead avatars
				query.Exec(gs.tables, gs.tables, (ulong deathID, ref Death death, ulong avatarId, ref Avatar avatar, ref Transformation transformation) => {
					// The corpse takes the avatar's id and the death's damage type, and is removed
					// by CorpseCleaner once its destroyTime passes.
					gs.tables.corpse.Add(avatarId,new Corpse {
					                     	dmgType = death.dmgType,
					                     	destroyTime = gs.Time + 7.ToTicks()});
					
					// remove avatar object
					gs.tables.destroyAvatar.Add(avatarId,new DestroyAvatar{});
					
					// dont let rejoin untill 3 sec, auto-rejoin at 3+15 sec
					gs.tables.allowRespawn.Add(avatar.client,new AllowRespawn {
					                           	afterTime = gs.Time + 3.ToTicks(),
					                           	autoRespawnTime = gs.Time + 3.ToTicks() + 15.ToTicks()
					                           });
					
					// wear down the possessions of the avatar's user when the match is in gameplay mode
					if (gs.matchState.matchState.GetCopy(1).matchMode == MatchMode.Gameplay) {
						// A client row is needed to find the user; without one, no possession wear
						// is applied.
						Client clientData = default(Client);
						if (gs.tables.client.TryGetCopy(avatar.client,ref clientData)) {
							// Reuses idTables as a filter holding only this user's id for
							// queryPrimaryWeapon.
							idTables.Clear(); idTables.ids.Add(clientData.user);
							queryPrimaryWeapon.Exec(gs.profiles, gs.profiles, idTables, (ulong equippedID, ref Equipped equipped, ulong possessionID, ref Possession possession, ulong accountID, ref EmptyIdComponent empty) => {
							                       	// Starts from fragility 2, repairCost 1 and
							                       	// costLimit 100, which TryGetCopy may overwrite from
							                       	// the item's repairItem row.
							                       	RepairItem repairItem = new RepairItem{fragility=2,repairCost=1,costLimit=100};
							                        gs.items.repairItem.TryGetCopy(possession.item, ref repairItem);
							                        // Assign updates an existing deterioration row; when
							                        // it returns false, a new row is added with
							                        // deterioration equal to fragility.
							                        if (!gs.tables.possessionDeterioration.Assign(possessionID, (ref PossessionDeterioration d, RepairItem r) => {
							                            d.deterioration = d.deterioration + r.fragility;
							                            // With the defaults, deterioration 99 becomes 101,
							                            // and 101 * 1 > 100 clamps it to 100 / 1 = 100.
							                            if (d.deterioration * repairItem.repairCost > r.costLimit)
								                            d.deterioration = r.costLimit / repairItem.repairCost;
							                        }, repairItem))
								                        gs.tables.possessionDeterioration.Add(possessionID, new PossessionDeterioration {
								                        	deterioration = repairItem.fragility
								                        });
							});
						}
					}
					// The team and position are copied to locals because ref parameters cannot be
					// used inside the nested lambda.
					ulong avatarTeam = avatar.team;
					Vector3 deathPos = transformation.position;
					spawnZoneQuery.Exec(gs.tables, (ulong zoneId, ref SpawnZone spawnZone) => {
					                   	// A death within radius + 5 of a spawn zone of the
					                   	// avatar's own team marks that zone; with radius 10, a
					                   	// death at distance 14 counts but one at 15 does not.
					                   	if (spawnZone.team == avatarTeam && Vector3.Distance(deathPos,spawnZone.position)<spawnZone.radius+5)
					                   		spawnZone.deathTime = gs.Time;
					                   });
				});
			}
		}
	#endregion

	#region Death time
		/// <summary>
		/// Writes one DeathLog entry per Death row, fills in user and client ids, then drops old
		/// entries.
		/// </summary>
		private sealed class DeathLogFiller
		{
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<Death>.Prepared deathLogInitQuery;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1t<DeathLog>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<Client>.Entity3JoinTo2By1<UserTables>
				.E3Components1c<Account>.Prepared killerResolve;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1t<DeathLog>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<Avatar>.Entity3JoinTo2By1<GameStateTables>.E3Components1c<Client>.Entity4JoinTo3By1<UserTables>
				.E4Components1c<Account>.Prepared victimResolve;

			public void FillDeathLog(GameState gs)
			{
				// Each entry gets a fresh entity id and createdTime equal to the current time,
				// which the resolve queries match on.
				deathLogInitQuery.Exec(gs.tables,(ulong deathId, ref Death death) => {
				                       	gs.tables.deathLog.Add(
				                       		gs.tables.gameEntity.Next(),
				                       		new DeathLog { killerAvatarId = death.killerAvatar, killerClientId = death.killerClient,
				                       			victimAvatarId = death.victim, weaponItemId = death.itemId, isHeadShot = death.isHeadShot, dmgType = death.dmgType,
				                       			createdTime=gs.Time 
				                       		});
				                       });
				
				// Sets killerUserId only when the killer client and its user's account rows are
				// found; otherwise the field stays unset.
				killerResolve.Exec(gs.tables,gs.tables,gs.profiles, gs.Time,
				                   (ulong deathLogId, ref DeathLog deathLogEntry, ulong clientId, ref Client killerClient, ulong userId, ref Account killerUser) => {
				                   	deathLogEntry.killerUserId = userId;
				                   });
				// Follows the victim avatar to its client and then to that client's user account,
				// storing both ids on the entry.
				victimResolve.Exec(gs.tables,gs.tables,gs.tables,gs.profiles, gs.Time,
				                   (ulong deathLogId, ref DeathLog deathLogEntry, ulong avatarId, ref Avatar victimAvatar, ulong clientId, ref Client victimClient, ulong userId, ref Account victimUser) => {
				                   	deathLogEntry.victimClientId = clientId;
				                   	deathLogEntry.victimUserId = userId;
				                   });
				// Entries live for 5.ToTicks() ticks; one created exactly at the threshold
				// survives, because the test is strictly less than.
				int thresholdTime = gs.Time - 5.ToTicks();
				gs.tables.deathLog.RemoveAll((c) => (c.createdTime < thresholdTime));
			}
		}
	#endregion

	#region Effect clearing
		private sealed partial class AvatarComponentCleaner
		{
			/// <summary>
			/// Each query pairs one component type with the DestroyAvatar row of the avatar it
			/// belongs to.
			/// </summary>
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<DestroyAvatar>.Prepared queryAvatar;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<Weapon>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<DestroyAvatar>.Prepared queryWeapon;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<EquippedItem>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<DestroyAvatar>.Prepared queryEquipped;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<WeaponHitEffect>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<DestroyAvatar>.Prepared queryWeaponHit;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<WeaponShotEffect>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<DestroyAvatar>.Prepared queryWeaponShot;
			public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<MineBag,EquippedItem>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<DestroyAvatar>.Prepared queryMine;
			public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<BeaconBag,EquippedItem>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<DestroyAvatar>.Prepared queryBeacon;
			public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<GrenadeBag,EquippedItem>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<DestroyAvatar>.Prepared queryGrenade;

			/// <summary>
			/// Runs the component queries in order, and clears DestroyAvatar only after all of
			/// them, since each one joins on it.
			/// </summary>
			public void ClearAvatarComponents(GameState gs)
			{
				// A new Cleanup is made per call, so deleters and gs never carry over from an
				// earlier tick.
				Cleanup cleanup = new Cleanup();
				cleanup.cleaner = this;
				cleanup.gs = gs;

				// Bag queries join through EquippedItem, so they run before OnEquipped takes the
				// equipped rows away.
				cleanup.mineDeleter = gs.tables.GetDeferredDeleter(gs.tables.mineBag);
				queryMine.Exec(gs.tables, gs.tables, cleanup.OnMine);

				cleanup.beaconDeleter = gs.tables.GetDeferredDeleter(gs.tables.beaconBag);
				queryBeacon.Exec(gs.tables, gs.tables, cleanup.OnBeacon);

				cleanup.grenadeDeleter = gs.tables.GetDeferredDeleter(gs.tables.grenadeBag);
				queryGrenade.Exec(gs.tables, gs.tables, cleanup.OnGrenade);

				cleanup.weaponHitDeleter = gs.tables.GetDeferredDeleter(gs.tables.weaponHitEffect);
				queryWeaponHit.Exec(gs.tables, gs.tables, cleanup.OnWeaponHit);

				cleanup.weaponShotDeleter = gs.tables.GetDeferredDeleter(gs.tables.weaponShotEffect);
				queryWeaponShot.Exec(gs.tables, gs.tables, cleanup.OnWeaponShot);

				// This query gets no deferred deleter of its own.
				queryAvatar.Exec(gs.tables, cleanup.OnAvatar);

				// destroy all isntances of the weapon
				cleanup.delWeapon = gs.tables.GetDeferredDeleter(gs.tables.weapon);
				queryWeapon.Exec(gs.tables, gs.tables, cleanup.OnWeapon);

				// Equipped items and equipped possessions are deleted in the same pass, which runs
				// after the bag queries that need EquippedItem.
				cleanup.equippedDeleter = gs.tables.GetDeferredDeleter(gs.tables.equippedItem);
				cleanup.equippedPossessionDeleter = gs.tables.GetDeferredDeleter(gs.tables.equippedPossession);
				queryEquipped.Exec(gs.tables, gs.tables, cleanup.OnEquipped);

				// Leaving rows here would make the next call clean the same avatars again.
				gs.tables.destroyAvatar.Clear();
			}

			internal sealed partial class Cleanup
			{
				/// <summary>
				/// Holds the per-call state the query callbacks share; each deleter is set just
				/// before the query that uses it.
				/// </summary>
				public AvatarComponentCleaner cleaner;
				public DeferredDeleter mineDeleter;
				public DeferredDeleter beaconDeleter;
				public DeferredDeleter grenadeDeleter;
				public DeferredDeleter weaponHitDeleter;
				public DeferredDeleter weaponShotDeleter;
				public DeferredDeleter delWeapon;
				public DeferredDeleter equippedDeleter;
				public DeferredDeleter equippedPossessionDeleter;
				public GameState gs;
				private static Table<Beacon>.FindAndAssignCallback<ulong, GameState> beaconCallback;

				public void OnMine(ulong equippedItemID, ref MineBag mineBag, ref EquippedItem equippedItem, ulong avatarID, ref DestroyAvatar destroyAvatar)
				{
					// Deletes by the equipped item's id, removing the mine bag row that shares it.
					mineDeleter.Delete(equippedItemID);
				}
			}
		}
	#endregion
	}
}
