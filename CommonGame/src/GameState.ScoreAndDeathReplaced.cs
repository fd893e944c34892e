/*
 * Builds the per-tick processors that run over the game state's component tables: live scoring,
 * weapon re-equip, health regeneration, card modifiers, corpses, deaths and avatar teardown. Each
 * maker prepares its queries once and returns a closure that is run on every tick. Score flows
 * from the live ClientScore into a cached total and a best score. Card effects are built by
 * generateCardsActions into per-card maps, which the card-applying processor then reads. The death
 * processor runs its sub-steps in a fixed order before clearing the death table, and avatar
 * teardown likewise clears its marker table once its queries have run.
 */
using Common.Debug;
using Common.Game;
using Common.Game.AI;
using GameServer.NPC;
using Common.Game.Physics;
using ES;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Game
{
	public partial class GameState
	{
		/// <summary>
		/// Adds pending penalty and reload points to each client's live score while the match is in
		/// gameplay. A client is skipped for this tick if one of its recorded move commands belongs
		/// to an entity that jumped.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.StoreScoreInfo)]
		public static Action<GameState> MakeProcessorStoreScoreInfo(QueryExecutor queryExecutor)
		{
			// Joins each avatar to its client and to that client's live ClientScore row.
			var queryScore = new Query()
				.Join<GameStateTables>()
				.Components<Avatar>(ts => ts.avatar)
				.Join<GameStateTables>(ts => ts.avatar, c => c.client)
				.Components<Client>(ts => ts.client)
				.Join<MatchStateTables>()
				.Components<ClientScore>(ts => ts.liveScore)
				.Prepare(queryExecutor);

			// Yields the ids of the characters that issued each move action, so that jumps can be
			// matched against the move command ids stored in a score.
			var queryJump = new Query()
				.Join<InputActionTables>()
				.Components<MoveAction, InputAction>(ts => ts.moveAction, ts => ts.inputAction)
				.Join<ES.IdTables>(ts => ts.inputAction, c => c.character)
				.Components<ES.EmptyIdComponent>(ts => ts.ids)
				.Prepare(queryExecutor);

			// Id set reused on every tick; it holds the ids of characters that jumped during the
			// current tick.
			var tmpIdList = new ES.IdTables();

			return gs =>
			{
				var idList = tmpIdList;
				// Cleared first so that jumps from an earlier tick can't block scoring now.
				idList.ClearAll();

				var table = gs.matchState.matchState;
				// With no match state row there is no mode to check, so nothing is scored.
				if (table.count == 0)
					return;

				MatchMode timeMode = MatchMode.Gameplay;
				// Only the first match state row is read; its mode decides for the whole tick.
				foreach (var entry in table.Enumerate())
				{
					timeMode = entry.Value.matchMode;
					break;
				}
				if (timeMode != MatchMode.Gameplay) // MATCH FINISH, ENDGAME, etc.
					return;

				// Find jumps
				foreach (var jump in queryJump.Execute<ES.EmptyIdComponent, MoveAction>())
				{
					// Only move actions with the jump flag set are collected.
					if (!jump.Item2.jump)
						continue;

					idList.Add(jump.Item1.entityId);
				}

				// Find score for headshot, bodyshot, reloadEvent, killed...
				foreach (var q in queryScore.Execute<Client, ClientScore, Avatar, ES.IdTables>())
				{
					var client = q.Item2; 
					// Clients with nothing pending need no work, including the jump check below.
					if (client.penaltiesCount == 0 && 
					    client.reloadEventsCount == 0)
						continue;

					var score = q.Item3;
					bool wasMoveCommands = false;
					// Only the first matching slot is zeroed, so a second jump recorded under the
					// same client is found on a later tick.
					for (int i = 0; i < score.totalMoveCommands; i++)
					{
						if (idList.Contains(score.moveCommandIds[i]))
						{
							score.moveCommandIds[i] = 0;
							wasMoveCommands = true;
							break;
						}
					}
					// When a jump matched, penalties and reload events stay pending and are scored
					// on a later tick that has no matching jump.
					if (wasMoveCommands)
						continue;

					score.totalScore += client.penaltiesCount;
					// longestCombo keeps the highest totalScore seen so far, e.g. total 100 with 3
					// penalties becomes 103, and longestCombo rises to 103 if it was lower.
					score.longestCombo = Math.Max(score.totalScore, score.longestCombo);
					client.penaltiesCount = 0;

					if (client.reloadEventsCount > 0)
					{
						ES.Query2T<Avatar, Transformation>.RowIterator tr;
						// Reloads count only when the avatar has a transformation row and isn't
						// airborne. Otherwise reloadEventsCount is kept and tried again on the
						// next tick.
						bool isAvilable = q.Item4.tableId1 != null &&
						                  gs.tables.transformation.TryGetEntityRow(q.Item4.tableId1.value, out tr) &&
						                  tr.Item2.motionState != Movement.MotionState.Airborne;
						if (isAvilable && client.reloadEventsCount > 0)
						{
							score.count[(int)(ScoreInfoType.ReloadEvent)] +=
								(short)(client.reloadEventsCount);
							// Each reload event is worth 5 points, so 2 events add 2 to the
							// ReloadEvent count and 10 to totalScore.
							score.totalScore += client.reloadEventsCount * 5;
							client.reloadEventsCount = 0;
						}
					}
				}
			};
		}

		/// <summary>
		/// Folds a client's live score into its cached total, resets the live score and raises the
		/// best score when the new total beats it.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.UpdateTotalScore)]
		public static Action<GameState> MakeProcessorUpdateTotalScore(QueryExecutor queryExecutor)
		{
			var queryUpdateTotal = new Query()
				.Join<MatchStateTables>()
				.Components<UpdateTotalAndBestScore, ClientScore, ClientScore, ClientScore>(
				ts => ts.updateTotalAndBestScore, ts => ts.totalScore, ts => ts.bestScore, ts => ts.liveScore)
				.Prepare(queryExecutor);

			return gs =>
			{
				foreach (var row in queryUpdateTotal.Execute<UpdateTotalAndBestScore, ClientScore, ClientScore, ClientScore>())
				{
					var totalScoreRow = row.Item2;
					var bestScore = row.Item3;
					var liveScore = row.Item4;

					// Only rows whose live score is stamped with the current tick's time are
					// folded in, so each live score is added once.
					if (liveScore.matchTime != gs.tables.time.value) 
						continue;

					// E.g. cached total 500 plus live 120 gives 620; a best of 600 then becomes
					// 620 below.
					totalScoreRow.cachedTotalScore += liveScore.totalScore;

					liveScore.totalScore = 0;
					liveScore.longestCombo = 0;
					// Walks every ScoreInfoType value from 0 up to the enum's count, so the count
					// array must have at least that many entries.
					for (ScoreInfoType t = (ScoreInfoType)0; t < (ScoreInfoType)Extensions.EnumCount<ScoreInfoType>(); ++t)
						liveScore.count[(int)t] = 0;

					var bestTotal = bestScore.cachedTotalScore;
					if (totalScoreRow.cachedTotalScore > bestTotal)
						bestScore.cachedTotalScore = totalScoreRow.cachedTotalScore;
				}
			};
		}

		/// <summary>
		/// Changes live scores for shots fired on the previous tick and for shot damage taken this
		/// tick.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.ScoreShots)]
		public static Action<GameState> MakeProcessorScoreShots(QueryExecutor queryExecutor)
		{
			// The filter keeps only shot effects whose shotTime is exactly one tick before the
			// query time.
			var queryShots =
				new Query()
				.Join<GameStateTables>()
				.Components<WeaponShotEffect>(ts => ts.weaponShotEffect, (c, t) => c.shotTime == t - 1)
				.Join<GameStateTables>(ts => ts.weaponShotEffect, c => c.shooter)
				.Components<CharacterState, Avatar>(ts => ts.characterState, ts => ts.avatar)
				.Join<MatchStateTables>(ts => ts.avatar, c => c.client)
				.Components<ClientScore>(ts => ts.liveScore)
				.Prepare(queryExecutor);

			// Keeps only damage of type Shot, joined to the attacking client's live score.
			var queryHits =
				new Query()
				.Join<GameStateTables>()
				.Components<Damage>(ts => ts.damage, c => c.dmgType == Damage.DamageType.Shot)
				.Join<MatchStateTables>(ts => ts.damage, c => c.attackerClient)
				.Components<ClientScore>(ts => ts.liveScore)
				.Prepare(queryExecutor);

			return gs =>
			{
				foreach (var shotsQuery in queryShots.Execute<WeaponShotEffect, CharacterState, ClientScore>())
				{
					var c = shotsQuery.Item4;
					// Dual-wield and single shots are counted apart, but each shot costs the same
					// 30 points.
					c.count[(int)(shotsQuery.Item1.isDualWield ? ScoreInfoType.ShotDual : ScoreInfoType.ShotSingle)] += 1;
					c.totalScore -= 30;
					c.longestCombo = Math.Max(c.totalScore, c.longestCombo);
				}

				foreach (var hitsQuery in queryHits.Execute<Damage, ClientScore>())
				{
					var c = hitsQuery.Item5;

					// Either shin hit costs 70 points and a head hit earns 1000. Hits anywhere
					// else change neither counts nor score.
					if (hitsQuery.Item1.hitLocation == ZombieHitLocations.Walker_Shin_R ||
					    hitsQuery.Item1.hitLocation == ZombieHitLocations.Walker_Shin_L)
					{
						c.count[(int)(ScoreInfoType.ShinHit)] += 1;
						c.totalScore -= 70;
						c.longestCombo = Math.Max(c.totalScore, c.longestCombo);
					}
					else if (hitsQuery.Item1.hitLocation == ZombieHitLocations.HEAD)
					{
						c.count[(int)(ScoreInfoType.HeadHit)] += 1;
						c.totalScore += 1000;
						c.longestCombo = Math.Max(c.totalScore, c.longestCombo);
					}
				}
			};
		}

		/// <summary>
		/// Finishes hide and switch weapon transitions whose end time has passed by equipping a
		/// weapon and returning the hands to ShowWeapon.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.Hands)]
		public static Action<GameState> MakeProcessorHands(QueryExecutor queryExecutor)
		{
			// The filter keeps hands in HideWeapon or SwitchWeapon state whose endTime is not
			// after the query time, i.e. the transition is due.
			var query = new Query()
				.Join<GameStateTables>()
				.Components<Hands>(ts => ts.hands, (c, t) => (c.state == Hands.State.HideWeapon || c.state == Hands.State.SwitchWeapon) && !(c.endTime > t))
				.Prepare(queryExecutor);

			return gs =>
			{
				foreach (var hands in query.Execute<Hands>())
				{
					var s = hands.Item1.state;
					if (s == Hands.State.HideWeapon) // Weapon is hidden -> equip the weapon
					{
						// With no slot given, EquipWeapon picks the weapon itself. The switch
						// branch below passes the slot stored before the switch.
						AvatarServer.EquipWeapon(gs, hands.entityId);

						hands.Item1.state = Hands.State.ShowWeapon;
					}
					else if (s == Hands.State.SwitchWeapon) // Weapon should be brought back after a timeout
					{
						AvatarServer.EquipWeapon(gs, hands.entityId, hands.Item1.lastSlot);

						hands.Item1.state = Hands.State.ShowWeapon;
					}
					// Start and end times are zeroed for each matched row, so the transition isn't
					// seen as timed any more.
					hands.Item1.startTime = 0;
					hands.Item1.endTime = 0;
				}
			};
		}

		/// <summary>
		/// Restores health at a fixed rate once a character's regeneration start time has come, and
		/// removes the regeneration row when health is full.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.Regeneration)]
		public static Action<GameState> MakeProcessorRegeneration(QueryExecutor queryExecutor)
		{
			var query = new Query()
				.Join<GameStateTables>()
				.Components<Regeneration, Health, CharacterSheetParams, Avatar>(
				    ts => ts.regeneration, ts => ts.health, ts => ts.characterSheetParams, ts => ts.avatar)
				.Join<MatchStateTables>(ts => ts.avatar, c => c.client)
				.Components<ClientScore>(ts => ts.liveScore)
				.Prepare(queryExecutor);

			return gs =>
			{
				foreach (var row in query.Execute<Regeneration, Health, CharacterSheetParams, ClientScore>())
				{
					var reg = row.Item1;
					if (reg.regenerationTime <= gs.tables.time.value)
					{
						var h = row.Item2;
						var cp = row.Item3;

						// duration is divided by 1000 to get the time over which full health is
						// restored, in the unit of DeltaTime.
						float dur = reg.duration / 1000.0f;
						// The gain per tick is maxHealth × DeltaTime ÷ dur. E.g. maxHealth 100,
						// duration 5000 (dur 5) and DeltaTime 0.02 give 0.4 per tick, so going
						// from empty to full takes 250 ticks.
						float deltaH = (cp.maxHealth * gs.Monitor.DeltaTime * (1.0f / dur));
                        
						// Clamped to maxHealth, so the last step sets health to exactly maxHealth
						// and the equality test below succeeds.
						h.health = Math.Min(h.health + deltaH, cp.maxHealth);

						if (h.health == cp.maxHealth)
							gs.tables.regeneration.Remove(row.entityId);
					}
				}
			};
		}

		/// <summary>
		/// Sets generateCardsActions, which fills the per-card action maps either from pregenerated
		/// data or by building delegates from the card modifier tables.
		/// </summary>
		public void MakeProcessorProduceCardsActions(QueryExecutor queryExecutor)
		{
			var cardQuery = new Query()
				.Join<CardTables>()
				.Components<Card>(ts => ts.card)
				.Prepare(queryExecutor);

			// Pairs each Add modifier value with the card it belongs to and the character sheet
			// parameter it changes. The query below does the same for Multiply.
			var modAddQuery = new Query()
				.Join<CardTables>()
				.Components<ModifierValue>(ts => ts.modifierValue)
				.Join<ES.IdTables>(ts => ts.modifierValue, c => c.card)
				.Components<ES.EmptyIdComponent>(ts => ts.ids)
				.JoinTo1<CardTables>(ts => ts.modifierValue, c => c.charSheetParamName)
				.Components<CharSheetParamName, CharSheetParamOperator>(ts=>ts.charSheetParamName, ts=>ts.charSheetParamOperator,
					c => c.oper == CharSheetParamModifierOperator.Add)
				.Prepare(queryExecutor);

			var modMultQuery = new Query()
				.Join<CardTables>()
				.Components<ModifierValue>(ts => ts.modifierValue)
				.Join<ES.IdTables>(ts => ts.modifierValue, c => c.card)
				.Components<ES.EmptyIdComponent>(ts => ts.ids)
				.JoinTo1<CardTables>(ts => ts.modifierValue, c => c.charSheetParamName)
				.Components<CharSheetParamName, CharSheetParamOperator>(ts=>ts.charSheetParamName, ts=>ts.charSheetParamOperator,
					c => c.oper == CharSheetParamModifierOperator.Multiply)
				.Prepare(queryExecutor);

			var workingCard = new ES.IdTables();
			// The pregenerated path fills all three maps (action, processor list, parameters). The
			// other path fills only cardModificatorActions.
			if (usePregeneratedCardActions == true)
			{
				generateCardsActions = (cards) =>
				{
					// Only the first entry of pregeneratedCardActions is read.
					var result = cards.pregeneratedCardActions.data[0].actions;
					for (int i = 0; i < result.Length; ++i)
					{
						var cardName = result[i].name;
						// Entries whose name is 0 are skipped. A later entry with the same name
						// overwrites an earlier one.
						if (cardName == 0)
							continue;
						cardModificatorActions[cardName] = result[i].apply;
                        cardModificatorActions2[cardName] = result[i].processor;
                        cardModificatorParams2[cardName] = result[i].parameters;
					}
				};
			}
			else
			{
				generateCardsActions = (cards) =>
				{
					workingCard.ClearAll();
					// For each card both modifier queries are scanned in full, and only the rows
					// whose joined card id equals this card are kept.
					foreach (var cardEntity in cardQuery.Execute<Card>())
					{
						var cardEntityId = cardEntity.entityId;

						// Initialize the table of actions
						var actionAdd = new List<Tuple<float, CharSheetParamNames>>();
						var actionMul = new List<Tuple<float, CharSheetParamNames>>();

						// Find add modifiers and append
						foreach (var params0 in modAddQuery.Execute<CharSheetParamName>())
						{
							// tableId2 holds the card id for the row being visited, so it is read
							// from the query while the loop is running.
							var modId = modAddQuery.tableId2.value;
							if (modId.value != cardEntityId)
								continue;
							// Found this card

							var charParamNameRow = params0.Item2;
							// currentTableRow1 is the modifier's value, stored with the parameter
							// type it targets.
							actionAdd.Add(Tuple.Create(modAddQuery.currentTableRow1.value, charParamNameRow.type));
						}

						// Find mul modifiers and append
						foreach (var params0 in modMultQuery.Execute<CharSheetParamName>())
						{
							var modId = modMultQuery.tableId2.value;
							if (modId.value != cardEntityId)
								continue;
							// Found this card

							var charParamNameRow = params0.Item2;
							actionMul.Add(Tuple.Create(modMultQuery.currentTableRow1.value, charParamNameRow.type));
						}


						// Make action function
						CardModificatorDelegate action = (CharacterSheetParams charSheet) =>
						{
							// All adds are applied before any multiply, e.g. a base of 10 with +5
							// and ×2 gives 30, not 20. Store then writes the results back to the
							// sheet.
							var cardFloat = new CardFloat(charSheet);
							foreach (var modifier in actionAdd)
								cardFloat.Add(modifier.Item2, modifier.Item1);
							foreach (var modifier in actionMul)
								cardFloat.Mul(modifier.Item2, modifier.Item1);

							cardFloat.Store();
						};

						// Store action into map
						cardModificatorActions[cardEntityId] = action;
					}
				};
			}
		}

		/// <summary>
		/// For each pending card use, applies the card's effects to the character sheet it is
		/// joined to.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.ApplyCards)]
		public static Action<GameState> MakeProcessorApplyCards(QueryExecutor queryExecutor)
		{
			var query = new Query()
				.Join<GameStateTables>()
				.Components<CardToUse>(ts => ts.cardsToUse)

				.Join<GameStateTables>(ts=>ts.cardsToUse, c=>c.characterSheet)
				.Components<CharacterSheetParams>(ts=>ts.characterSheetParams)

				.Prepare(queryExecutor);

			return gs =>
			{
				foreach (var cardToUse in query.Execute<CardToUse>())
				{
					var cardsToUse = cardToUse.Item1;
					var characterSheetRow = cardToUse.Item3;

					// Find delegate
					CardModificatorDelegate action;
					// A card with no entry in cardModificatorActions is skipped, even if it has a
					// processor list.
					if (gs.cardModificatorActions.TryGetValue(cardsToUse.card, out action))
                    {
                        List<CardFieldProcessorDelegate> processors;
                        // With no processor list, the single older delegate is used and a warning
                        // is logged.
                        if (!gs.cardModificatorActions2.TryGetValue(cardsToUse.card, out processors))
                        {
                            gs.Log.Warning("Reverting to old card modification delegates");
                            action(characterSheetRow);
                        }
                        else
                        {
                            // Each processor is called in order with the same parameter list and
                            // its own index, e.g. the third processor gets i = 2. Float and bool
                            // values are stored only after every processor has run.
                            List<float> parameters = gs.cardModificatorParams2[cardsToUse.card];
                            var chf = new CardFloat(characterSheetRow);
                            var chb = new CardBool(characterSheetRow);

                            for (int i = 0; i < processors.Count; i++)
                            {
                                processors[i](chf, chb, parameters, i);
                            }

                            chf.Store();
                            chb.Store();
                        }
                    }
                }
			};
		}

		/// <summary>
		/// Overwrites each character's card constants with the values from the base character sheet
		/// its CharacterSheet row points to.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.CopyFromBaseCharacterSheetValues)]
		public static Action<GameState> MakeProcessorCopyFromBaseCharacterSheetValues(QueryExecutor queryExecutor)
		{
			var query = new Query()
				.Join<GameStateTables>()
				.Components<CharacterSheetParams, CharacterSheet>(
				ts => ts.characterSheetParams, ts => ts.characterSheet)

				.Join<CardTables>(ts => ts.characterSheet, c => c.baseCharacterSheet)
				.Components<CharacterSheetParams>(ts => ts.baseCharacterSheetParams)

				.Prepare(queryExecutor);

			return gs =>
			{
				foreach(var row in query.Execute<CharacterSheetParams>())
				{
					var copyFrom = row.Item4;
					row.Item1.OverrideCardConstants(copyFrom);
				}
			};
		}

		/// <summary>
		/// Destroys each corpse entity whose destroyTime has been reached.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.Corpse)]
		public static Action<GameState> MakeProcessorCorpse(QueryExecutor queryExecutor)
		{
			var query = new Query()
			    .Join<GameStateTables>()
			    .Components<Corpse>(ts => ts.corpse, (c, t) => t >= c.destroyTime)
			    .Prepare(queryExecutor);

			return q =>
			{
				foreach (var row in query.Execute<Corpse>())
					q.tables.DestroyEntity(row.entityId);
			};
		}

		/// <summary>
		/// Turns each avatar death into a corpse entity carrying the avatar's dropped weapon, plus
		/// a spawn slot in the enclosing spawn zone and a loot-spawn action.
		/// </summary>
		static Action<GameState> MakeProcessAvatarDeath(QueryExecutor queryExecutor)
		{
			var query = new Query()
				.Join<GameStateTables>()
				.Components<Death>(ts => ts.death)
				.Join<GameStateTables>(ts => ts.death, c => c.victim)
				.Components<Avatar, Transformation>(ts => ts.avatar, ts => ts.transformation)
				.Prepare(queryExecutor);

			// Finds primary-weapon equips and the account that owns each possession, so the corpse
			// can be tied to the dead client's primary weapon.
			var queryPrimaryWeapon = new Query()
				.Join<UserTables>()
				.Components<Equipped>(ts => ts.equipped, c => c.slot == EquipmentSlot.PrimaryWeapon)
				.Join<UserTables>(ts => ts.equipped, c => c.possession)
				.Components<Possession>(ts => ts.possession)
				.Join<ES.IdTables>(ts => ts.possession, c => c.account)
				.Components<ES.EmptyIdComponent>(ts => ts.ids)
				.Prepare(queryExecutor);

			var spawnZoneQuery = new Query()
				.Join<GameStateTables>()
				.Components<SpawnZone>(ts => ts.spawnZone)
				.Prepare(queryExecutor);

			// Reused holder for the spawn zone found for the current death.
			var idTables = new IdTables();

			return gs =>
			{
				foreach (var death in query.Execute<Avatar, Transformation, Death>())
				{
					var avatar = death.Item1;
					var transformation = death.Item2;

					Weapon weaponCopy;
					// When the weapon lookup fails, weaponCopy stays null, which later forces a
					// zero impulse.
					if (gs.tables.weapon.TryGetValue(avatar.weapon, out weaponCopy))
						weaponCopy.drop = true;

					Vector3 spawnPos = transformation.pos;
					// Reset for each death so that a zone found for an earlier death isn't used
					// for this one.
					idTables.tableId0 = null;
					foreach (var spawnZoneRow in spawnZoneQuery.Execute<SpawnZone>())
					{
						// Bounds are inclusive and only x and z are tested; height is ignored. The
						// first zone that contains the position wins.
						if (spawnPos.x < spawnZoneRow.Item2.x1 || spawnPos.x > spawnZoneRow.Item2.x2)
							continue;
						if (spawnPos.z < spawnZoneRow.Item2.z1 || spawnPos.z > spawnZoneRow.Item2.z2)
							continue;
						idTables.tableId0 = spawnZoneQuery.tableId0;
						break;
					}

					var corpseEntityId = gs.tables.NextEntityId();
					// The corpse is removed by the corpse processor once 120000 time units have
					// passed from now.
					gs.tables.corpse.Add(corpseEntityId, new Corpse() { destroyTime = gs.tables.time.value + 120000, spawnZone = idTables.tableId0 });
					// The corpse's local name is the avatar's model value, held in a 32-length
					// NetString.
					gs.tables.characterState.Add(corpseEntityId, new CharacterState() { localName = new ES.NetString(32, avatar.model.value) });
					gs.tables.transformation.Add(corpseEntityId, transformation);

					// A small push against the weapon's forward direction is used only when a
					// weapon was found, the death's ignoreMask is 0 and its dmgTag is not 0. In
					// every other case the impulse is zero.
					var impulse = (weaponCopy != null && death.Item3.ignoreMask == 0 && death.Item3.dmgTag != 0) ?
						        weaponCopy.forwardDir * -0.02f : 
						        Vector3.Zero;
					gs.tables.drop.Add(corpseEntityId, new Drop() { item = avatar.weapon, impulse = impulse });

					// A client value of 0 means no client, so no health row is added to the
					// corpse.
					if(avatar.client != 0)
					{
						// Takes the first primary-weapon possession owned by the dead client's
						// account as the corpse's owner.
						foreach (var owner in queryPrimaryWeapon.Execute<Possession>())
						{
							if (owner.Item1.account != avatar.client)
								continue;
							gs.tables.health.Add(corpseEntityId, new Health() { killer = avatar.client, owner = owner.entityId });
							break;
						}
					}

					if(idTables.tableId0 != null)
					{
						var spawnZoneEntityId = idTables.tableId0.value;

						// A new spawn slot parented to the zone where the death happened.
						var spawnSlot = gs.tables.NextEntityId();
						gs.tables.spawnSlot.Add(spawnSlot);
						gs.tables.spawnSlotParent.Add(spawnSlot, new SpawnSlotParent() { zone = spawnZoneEntityId });
					}

					// Queues the loot-spawn delegate as a finished action on a new entity, once
					// per avatar death.
					gs.tables.action.Add(gs.tables.NextEntityId(),
						new Action() { act = Action.Done, delegateId = About.LootSpawn.Server });
				}
			};
		}

		/// <summary>
		/// Runs the death sub-processors in a fixed order and then clears the death table, so each
		/// death row is handled in one tick only.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.Death)]
		public static Action<GameState> MakeProcessorDeath(QueryExecutor queryExecutor)
		{
			var ProcessAvatarDeath = MakeProcessAvatarDeath(queryExecutor);
			var ProcessZombieDeath = ZombieDeath.MakeProcessDeath(queryExecutor);
			var ProcessMineDeath = MakeProcessorMineDeath(queryExecutor);
			var ProcessBeaconDeath = MakeProcessorBeaconDeath(queryExecutor);
			var ProcessDeathLog = MakeProcessDeathLog(queryExecutor);
			var ProcessDrop = MakeProcessCharacterDrop(queryExecutor);

			return gs =>
			{
				// Drops are handled first, before the avatar step below adds new drop rows.
				ProcessDrop(gs);
				ProcessAvatarDeath(gs);
				ProcessZombieDeath(gs);
				ProcessMineDeath(gs);
				ProcessBeaconDeath(gs);
				// The death log must run before the clear below, as it reads the death table.
				ProcessDeathLog(gs);

				gs.tables.death.Clear();
			};
		}

		/// <summary>
		/// Adds a DeathLog entity for each death, holding the killer and victim account names
		/// resolved through client and user tables.
		/// </summary>
		static Action<GameState> MakeProcessDeathLog(QueryExecutor queryExecutor)
		{
			var deathLogInitQuery = new Query()
			    .Join<GameStateTables>()
			    .Components<Death>(ts => ts.death)
			    .Prepare(queryExecutor);

			var killerResolve = new Query()
				.Join<GameStateTables>()
			    .Components<DeathLog>(ts => ts.deathLog, (c, t) => c.createdTime == t)
				.Join<GameStateTables>(ts => ts.deathLog, c => c.killerClientId)
				.Components<Client>(ts => ts.client)
				.Join<UserTables>(ts => ts.client, c => c.user)
				.Components<Account>(ts => ts.account)
			    .Prepare(queryExecutor);

			var victimResolve = new Query()
				.Join<GameStateTables>()
			    .Components<DeathLog>(ts => ts.deathLog, (c, t) => c.createdTime == t)
				.Join<GameStateTables>(ts => ts.deathLog, c => c.victimAvatarId)
				.Components<Avatar>(ts => ts.avatar)
				.Join<GameStateTables>(ts => ts.avatar, c => c.client)
				.Components<Client>(ts => ts.client)
				.Join<UserTables>(ts => ts.client, c => c.user)
				.Components<Account>(ts => ts.account)
				.Prepare(queryExecutor);

			return gs =>
			{
				// Skips the resolve queries when there are no deaths.
				if (gs.tables.death.count == 0)
					return;

				foreach (var row in deathLogInitQuery.Execute<Death>())
				{
					var killerAccount = string.Empty;
					var killerId = row.Item1.killerClientId;
					// A killer id of 0 means no killing client, so the killer name stays empty.
					if (killerId != 0)
					{
						// Scans the resolve rows for one whose entityId equals the killer client
						// id. If none matches, the name stays empty.
						foreach (var killAccount in killerResolve.Execute<Account>())
						{
							if (killAccount.entityId == killerId)
							{
								killerAccount = killAccount.Item2.name;
								break;
							}
						}
					}

					var victimAccount = string.Empty;
					var victimAvatarId = row.Item1.victimAvatarId;
					foreach (var victimAccountQuery in victimResolve.Execute<Avatar, Account>())
					{
						// Rows whose avatar has no client are skipped, so a victim without a
						// client gets an empty name.
						if (victimAccountQuery.Item1.client == 0)
							continue;

						if (victimAccountQuery.entityId == victimAvatarId)
						{
							victimAccount = victimAccountQuery.Item3.name;
							break;
						}
					}

					var id = gs.tables.NextEntityId();
					// Names are stored in 64-length NetStrings, and the row is stamped with the
					// current time.
					var newRow = new DeathLog()
					{
						createdTime = gs.tables.time.value,
						killerClientId = killerId,
						killerAccount = new ES.NetString(64, killerAccount),
						victimAvatarId = row.Item1.victimAvatarId,
						victimAccount = new ES.NetString(64, victimAccount),
					};
					gs.tables.deathLog.Add(id, newRow);
				}
			};
		}

		/// <summary>
		/// Removes every component of avatars marked with DestroyAvatar, together with their
		/// equipped items, weapon effects and bag entries, then clears the marker table.
		/// </summary>
		[ProcessorMakerAttribute(ProcessorName.DestroyAvatar)]
		public static Action<GameState> MakeProcessorDestroyAvatar(QueryExecutor queryExecutor)
		{
			var queryAvatar = new Query()
				.Join<GameStateTables>()
				.Components<DestroyAvatar>(ts => ts.destroyAvatar)
				.Prepare(queryExecutor);

			// Joins each weapon to its owner's DestroyAvatar marker.
			var queryWeapon = new Query()
				.Join<GameStateTables>()
				.Components<Weapon>(ts => ts.weapon)
				.Join<GameStateTables>(ts => ts.weapon, c => c.owner)
				.Components<DestroyAvatar>(ts => ts.destroyAvatar)
				.Prepare(queryExecutor);

			var queryEquipped = new Query()
				.Join<GameStateTables>()
				.Components<EquippedItem>(ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, c => c.avatar)
				.Components<DestroyAvatar>(ts => ts.destroyAvatar)
				.Prepare(queryExecutor);

			var queryWeaponHit = new Query()
				.Join<GameStateTables>()
				.Components<WeaponHitEffect>(ts => ts.weaponHitEffect)
				.Join<GameStateTables>(ts => ts.weaponHitEffect, c => c.shooter)
				.Components<DestroyAvatar>(ts => ts.destroyAvatar)
				.Prepare(queryExecutor);

			var queryWeaponShot = new Query()
				.Join<GameStateTables>()
				.Components<WeaponShotEffect>(ts => ts.weaponShotEffect)
				.Join<GameStateTables>(ts => ts.weaponShotEffect, c => c.shooter)
				.Components<DestroyAvatar>(ts => ts.destroyAvatar)
				.Prepare(queryExecutor);

			var queryMine = new Query()
				.Join<GameStateTables>()
				.Components<MineBag, EquippedItem>(ts => ts.mineBag, ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, c => c.avatar)
				.Components<DestroyAvatar>(ts => ts.destroyAvatar)
				.Prepare(queryExecutor);

			var queryBeacon = new Query()
				.Join<GameStateTables>()
				.Components<BeaconBag, EquippedItem>(ts => ts.beaconBag, ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, c => c.avatar)
				.Components<DestroyAvatar>(ts => ts.destroyAvatar)
				.Prepare(queryExecutor);

			var queryGrenade = new Query()
				.Join<GameStateTables>()
				.Components<GrenadeBag, EquippedItem>(ts => ts.grenadeBag, ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, c => c.avatar)
				.Components<DestroyAvatar>(ts => ts.destroyAvatar)
				.Prepare(queryExecutor);

			return gs =>
			{
				// Runs before the body state is removed below, since it reads the owner's last
				// body state to record whether the avatar was sprinting.
				foreach (var row in queryWeapon.Execute<Weapon, DestroyAvatar>())
				{
					var weapon = row.Item2;
					var dest = row.Item3;

					if (gs.tables.bodyState.TryGetLastCopy(weapon.owner) == BodyState.RunSprint)
						dest.stoppedSprint = true;
				}

				foreach (var row in queryAvatar.Execute<DestroyAvatar>())
				{
					var avatarId = row.entityId;

					// Removes each of the avatar's component rows one by one. An avatar entity
					// gets no component removal beyond the tables listed here.
					gs.tables.weaponState.Remove(avatarId);

					gs.tables.characterState.Remove(avatarId);
					gs.tables.transformation.Remove(avatarId);
					gs.tables.movementCmd.Remove(avatarId);
					gs.tables.weapon.Remove(avatarId);
					gs.tables.damage.Remove(avatarId);
					gs.tables.actionState.Remove(avatarId);

					gs.tables.characterSheet.Remove(avatarId);
					gs.tables.characterSheetParams.Remove(avatarId);
					gs.tables.cardsToUse.Remove(avatarId);
					gs.tables.avatar.Remove(avatarId);

					gs.tables.poisonPool.Remove(avatarId);

					gs.tables.aim.Remove(avatarId);
					gs.tables.hands.Remove(avatarId);
					gs.tables.charState.Remove(avatarId);
					gs.tables.regeneration.Remove(avatarId);
					gs.tables.bodyState.Remove(avatarId);
					gs.tables.death.Remove(avatarId);
					gs.tables.action.Remove(avatarId);

					gs.tables.serverCharState.Remove(avatarId);
				}

				// For each equipped item row whose avatar is marked, removes the item's own
				// components and then the link row itself.
				foreach(var row in queryEquipped.Execute<EquippedItem, DestroyAvatar>())
				{
					var itemId = row.Item1.item;

					gs.tables.description.Remove(itemId);
					gs.tables.transformation.Remove(itemId);
					gs.tables.owner.Remove(itemId);
					gs.tables.weaponRender.Remove(itemId);
					gs.tables.randomSeed.Remove(itemId);
					gs.tables.grenade.Remove(itemId);

					gs.tables.equippedItem.Remove(row.entityId);
				}

				// Hit and shot effects fired by a marked avatar are removed so they don't outlive
				// it.
				foreach (var row in queryWeaponHit.Execute<WeaponHitEffect, DestroyAvatar>())
					gs.tables.weaponHitEffect.Remove(row.entityId);

				foreach (var row in queryWeaponShot.Execute<WeaponShotEffect, DestroyAvatar>())
					gs.tables.weaponShotEffect.Remove(row.entityId);

				// Bag rows are keyed by the item id, so the item is what gets removed from each
				// bag table.
				foreach (var row in queryMine.Execute<MineBag, DestroyAvatar>())
					gs.tables.mineBag.Remove(row.Item1.item);

				foreach (var row in queryBeacon.Execute<BeaconBag, DestroyAvatar>())
					gs.tables.beaconBag.Remove(row.Item1.item);

				foreach (var row in queryGrenade.Execute<GrenadeBag, DestroyAvatar>())
					gs.tables.grenadeBag.Remove(row.Item1.item);
				
				// Cleared last because every query above joins on the DestroyAvatar rows.
				gs.tables.destroyAvatar.Clear();
			};
		}
	}
}
