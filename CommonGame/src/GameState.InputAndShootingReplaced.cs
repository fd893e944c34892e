/*
 * Turns each tick's player command batch into rows in the gs.inputActions tables, then consumes
 * those rows to change character posture, aim, reloads, weapon switches, random-number state and
 * projectiles. Every Make… method prepares its queries once against the given QueryExecutor and
 * returns a closure that runs them on a GameState. The producer pairs each action row with an
 * InputAction that carries observeTime and character, and every processor joins back to the
 * character through InputAction.character. WeaponTriggers marks WeaponTrigger.shot from shotAction
 * rows, WeaponDirection writes BarrelDirection, and WeaponShooting reads both to spend ammo and
 * spawn or simulate projectiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BEPUutilities;
using ES;
using BepuPlugin;
using Vector3 = BEPUutilities.Vector3;

namespace Common.Game {
	public partial class GameState {
		/// <summary>
		/// Builds the per-tick producer. The returned closure walks every character together with
		/// its current weapon, reads edges between the stored controller buttons and the incoming
		/// command's buttons, and queues action rows. It also trims the character's stored command
		/// buffer, can advance the shared ackTime, and queues item shots for equipped mines,
		/// beacons or grenades.
		/// </summary>
		public static Action<GameState, Commands.Command, Input.Buttons> MakeProducerInputActions(
			QueryExecutor queryExecutor
		) {
			// Allocated once and captured by produce, so every call reuses the same scratch id
			// table for ExecuteQuery.
			var tmpIdList = new IdTables();
			// Character rows carry controller, state, cooldown, sheet and current-weapon
			// components, and are then followed through CurrentWeapon.weapon to that weapon's
			// Weapon, WeaponAmmo, Reloading and ChangingWeapon tables.
			var queryCharacters =
				new Query()
				   .Join<IdTables>().Components<EmptyIdComponent>(
						ts => ts.ids
					).Join<GameStateTables>().Components<
						 CharacterController, CharacterState, ShootCooldown, CharacterSheetParams, CurrentWeapon
					 >(
						ts => ts.characterController,
						ts => ts.characterState,
						ts => ts.shootCooldown,
						ts => ts.characterSheetParams,
						ts => ts.currentWeapon
					 ).Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components<
						 Weapon, WeaponAmmo, Reloading, ChangingWeapon
					 >(
						ts => ts.weapon,
						ts => ts.weaponAmmo,
						ts => ts.reloading,
						ts => ts.changingWeapon
					 )
				   .Prepare(queryExecutor)
				;
			// Equipped items with a mine bag, joined to their avatar's id and, through JoinTo1, to
			// exactly one Mine item. Used only for the item-shot step near the end of produce.
			var queryMine =
				new Query()
				   .Join<GameStateTables>().Components<MineBag, EquippedItem>(
						ts => ts.mineBag,
						ts => ts.equippedItem
					).Join<IdTables>(ts => ts.equippedItem, c => c.avatar).Components<EmptyIdComponent>(
						ts => ts.ids
					)
				   .JoinTo1<ItemTables>(ts => ts.equippedItem, c => c.item).Components<
						Mine
					>(
						ts => ts.mine
					)
				   .Prepare(queryExecutor)
				;
			// Same shape as queryMine, but over beacon bags and Beacon items; only tried when the
			// mine lookup finds nothing and Primary is held.
			var queryBeacon =
				new Query()
				   .Join<GameStateTables>().Components<BeaconBag, EquippedItem>(
						ts => ts.beaconBag,
						ts => ts.equippedItem
					).Join<IdTables>(ts => ts.equippedItem, c => c.avatar).Components<EmptyIdComponent>(
						ts => ts.ids
					)
				   .JoinTo1<ItemTables>(ts => ts.equippedItem, c => c.item).Components<
						Beacon
					>(
						ts => ts.beacon
					)
				   .Prepare(queryExecutor)
				;
			// Same shape again for grenade bags; tried last, and only when Grenade is held.
			var queryGrenade =
				new Query()
				   .Join<GameStateTables>().Components<GrenadeBag, EquippedItem>(
						ts => ts.grenadeBag,
						ts => ts.equippedItem
					).Join<IdTables>(ts => ts.equippedItem, c => c.avatar).Components<EmptyIdComponent>(
						ts => ts.ids
					)
				   .JoinTo1<ItemTables>(ts => ts.equippedItem, c => c.item).Components<
						Grenade
					>(
						ts => ts.grenade
					)
				   .Prepare(queryExecutor)
				;

			// cmd is the incoming command batch, and buttons is the button state used for votes,
			// slot selection and ProcessTrigger. Characters are handled one at a time in query row
			// order.
			void produce(GameState gs, Commands.Command cmd, Input.Buttons buttons)
			{
				// New input actions
				gs.queryExecutor.ExecuteQuery(
					tmpIdList, queryCharacters,
					(
						uint characterCount, IdTables characters,
						Table<CharacterController> cc,
						Table<CharacterState> charactersStates, Table<ShootCooldown> charactersCooldowns,
						Table<CharacterSheetParams> charactersSheetParams, Table<CurrentWeapon> currentWeapons,
						Table<Weapon> weapons, Table<WeaponAmmo> weaponsAmmos,
						Table<Reloading> weaponsReloading, Table<ChangingWeapon> weaponsChangingWeapons
					) => {
						for (uint i = 0; i < characterCount; i++) {
							// Table rows of the query line up by i, but the sheet row is found by
							// key, and currentWeapons is indexed with that sheet row rather than
							// with i.
							var character = characters.ids.key[i];
							var characterSheetIndex = charactersSheetParams.FindIndex(character);

							var currentWeaponCopy = currentWeapons.data[characterSheetIndex];
							// weaponIndex is the weapon's row in the weapon tables, so weapons,
							// weaponsAmmos and the related tables below are all indexed with it.
							var weaponIndex = weapons.FindIndex(currentWeaponCopy.weapon);

							var characterState = charactersStates.data[i];
							// Dead characters are skipped completely, including the command-buffer
							// trimming and the button correction at the end of the loop.
							if (characterState.fsm == CharacterState.Type.dead) {
								continue;
							}

							const int minCommands = 32;
							// A character whose state changed after the last acknowledged time is
							// skipped for this call when the batch already holds at least 32
							// commands.
							if (
								charactersStates.data[i].fsmChangeTime > gs.tables.gameNet.data[0].ackTime &&
								cmd.count >= minCommands
							) {
								continue;
							}

							if (cmd.count > 0) {
								// Comparing the masked values with > holds only when F is set in
								// the command and clear in the stored controller buttons, which
								// makes it a fresh press and not a hold. Each press queues a
								// ChangeBodyState row on a free entity, paired with an InputAction
								// for this character.
								if ((cmd.buttons.key & Input.Buttons.F) > (cc.data[i].state.buttons.key & Input.Buttons.F)
								   ) {
									var entity = cc.AddFree();
									gs.inputActions.changeBodyState.Add(
										entity,
										new ChangeBodyState()
									);
									gs.inputActions.inputAction.Add(
										entity,
										new InputAction
										{
											observeTime = (int) cmd.observeTime,
											character = character
										}
									);

									// In the arise or semiprone state, the same press queues a
									// second ChangeBodyState row with its own InputAction.
									if ((characterState.fsm == CharacterState.Type.arise) ||
										(characterState.fsm == CharacterState.Type.aliveSemiprone)) {
										var entity2 = cc.AddFree();
										gs.inputActions.changeBodyState.Add(
											entity2,
											new ChangeBodyState()
										);
										gs.inputActions.inputAction.Add(
											entity2,
											new InputAction
											{
												observeTime = (int) cmd.observeTime,
												character = character
											}
										);
									}
								}
							}

							{
								// BuyMenu or B records a vote keyed by the weapon slot type, and
								// the weapon switch below is skipped for this character. The vote
								// reaches matchFSM only on a client; on the server it is a no-op.
								if ((buttons.key & Input.Buttons.BuyMenu) > 0) {
									(gs as GameClientState)?.matchFSM.UpdateVotes(
										new Vote
										{
											player = character, votes = 1UL << currentWeaponCopy.pos.type,
										}
									);
								} else if ((buttons.key & Input.Buttons.B) > 0) {
									(gs as GameClientState)?.matchFSM.UpdateVotes(
										new Vote
										{
											player = character, votes = 1UL << currentWeaponCopy.pos.type,
										}
									);
								}

								// Weapon input runs only for a nonzero slot type, and only while
								// neither vote button is held.
								if (currentWeaponCopy.pos.type != 0 &&
									(buttons.key & Input.Buttons.BuyMenu) == 0 &&
									(buttons.key & Input.Buttons.B) == 0) {
									// True when any button bit differs between the stored
									// controller state and the command, not only Fire.
									bool modeChanged = cc.data[i].state.buttons.key !=
													   cmd.buttons.key;
									ChangingWeapon.Type weaponChanged = ChangingWeapon.Type.none;
									if (currentWeaponCopy.pos.type != 0) {
										// The checks run in order, so the last held slot wins. If
										// Slot1 and Slot3 are both held, weaponChanged ends as
										// melee.
										if ((buttons.key & Input.Buttons.Slot1) > 0) {
											weaponChanged = ChangingWeapon.Type.primary;
										}
										if ((buttons.key & Input.Buttons.Slot2) > 0) {
											weaponChanged = ChangingWeapon.Type.secondary;
										}
										if ((buttons.key & Input.Buttons.Slot3) > 0) {
											weaponChanged = ChangingWeapon.Type.melee;
										}
									}
									// A button change or a slot press queues a shoot action and
									// stores the command's buttons in the controller through
									// ChangeKeep, stamped with observeTime.
									if (modeChanged || (weaponChanged != ChangingWeapon.Type.none)) {
										gs.inputActions.NewShootAction(
											(int) cmd.observeTime,
											character
										);
										cc.ChangeKeep(
											i, cmd.observeTime,
											cmd.buttons
										);
									}

									bool triggering = false;
									// Weapon switching, firing and reload edges, and the aim and
									// shot actions below them, are produced only while the net
									// state is Active.
									if (gs.tables.gameNet.data[0].state == GameNetState.State.Active) {
										if (weaponChanged != ChangingWeapon.Type.none) {
											// The switch is applied only when the weapon's owner
											// has a sheet row with a nonzero owningClient; a
											// FindIndex miss gives -1.
											int fromIndex =
												charactersSheetParams.FindIndex(
													weapons.data[weaponIndex].owner
												);
											if (
												(fromIndex >= 0) &&
												(charactersSheetParams.data[fromIndex].owningClient != 0)) {
												// AddReplace keeps at most one pending change per
												// weapon, ending changeTime after the current game
												// time. Any running reload is removed and both
												// reload flags are cleared, so a switch cancels a
												// reload.
												weaponsChangingWeapons.AddReplace(
													currentWeaponCopy.weapon,
													new ChangingWeapon
													{
														pos = new Pos
														{
															type =
																currentWeaponCopy.pos.type !=
																0
																	? (byte) weaponChanged
																	: (byte) 0
														},
														endTime =
															gs.tables.gameTime.data[0].time +
															weapons.data[weaponIndex].changeTime
													}
												);
												weaponsReloading.Remove(
													currentWeaponCopy.weapon
												);
												weaponsAmmos.data[weaponIndex].state &=
													~(
														ShootCooldown.State.ReloadingSemi |
														ShootCooldown.State.ReloadingSpec
													);
												triggering = false;
											}
										} else {
											var buttonsPressed = cmd.buttons;
											// This is the opposite edge of the F check: Fire is
											// set in the stored buttons and clear in the command,
											// so the trigger was just released.
											if ((cc.data[i].state.buttons.key & Input.Buttons.Fire) >
												(buttonsPressed.key & Input.Buttons.Fire)) {
												// fireAborted holds when the weapon's CanAbortFire
												// mask shares a bit with the character's current
												// state.
												bool fireAborted = (weapons.data[weaponIndex].CanAbortFire &
																	charactersStates.data[i].fsm) > 0;
												if (
													(charactersStates.data[i].fsm == CharacterState.Type.aliveStanding
													) || fireAborted) {
													gs.inputActions.NewShootAction(
														(int) cmd.observeTime,
														character
													);

													int fromIndex =
														charactersSheetParams.FindIndex(
															weapons.data[weaponIndex].owner
														);
													if (
														(fromIndex >= 0) &&
														(charactersSheetParams.data[fromIndex].owningClient !=
														 0)) {
														// A pending weapon change is dropped only for a
														// standing character; the reload is dropped in every
														// case that passes the owner check.
														if (charactersStates.data[i].fsm ==
															CharacterState.Type.aliveStanding) {
															weaponsChangingWeapons.Remove(
																currentWeaponCopy.weapon
															);
														}

														weaponsReloading.Remove(
															currentWeaponCopy.weapon
														);
														weaponsAmmos.data[weaponIndex].state &=
															~(
																ShootCooldown.State.ReloadingSemi |
																ShootCooldown.State.ReloadingSpec
															);
														triggering = false;
													}

												}
											}

											// LINQ All returns true on an empty table, so with no
											// reloading rows at all the first operand holds, and a
											// stunned character then loses any reload or change of
											// its current weapon.
											if ((weaponsReloading.data.All(
													 c => c.data.recharging != 0
												 ) ||
												 weaponsChangingWeapons.data.All(
													 c => c.data.recharging != 0
												 )) &&
												charactersStates.data[i].fsm == CharacterState.Type.stunned) {
												weaponsReloading.Remove(currentWeaponCopy.weapon);
												weaponsChangingWeapons.Remove(currentWeaponCopy.weapon);
											}
											// A stun clears a pending reload and a pending weapon
											// change; the non-short-circuit | runs both Remove
											// calls.
											if (charactersStates.data[i].fsm == CharacterState.Type.stunned &&
												(weaponsReloading.Remove(currentWeaponCopy.weapon) |
												weaponsChangingWeapons.Remove(currentWeaponCopy.weapon))) {
												gs.inputActions.NewShootAction(
													(int) cmd.observeTime,
													character
												);
												weaponsAmmos.data[weaponIndex].state &=
													~(
														ShootCooldown.State.ReloadingSemi |
														ShootCooldown.State.ReloadingSpec
													);
											}

											// Both arms call ProcessTrigger with the same
											// arguments and differ only in whether the
											// finishReload out value is named. The returned bool
											// decides whether a ShotAction is queued below.
											triggering =
												(buttonsPressed.key & Input.Buttons.Fire) > 0
													? weapons.data[weaponIndex].ProcessTrigger(
														buttons, cmd.buttons,
														charactersStates.data[i].fsm,
														charactersCooldowns.data[i],
														ref weaponsAmmos.data[weaponIndex],
														out bool finishReload
													)
													: weapons.data[weaponIndex].ProcessTrigger(
														buttons, cmd.buttons,
														charactersStates.data[i].fsm,
														charactersCooldowns.data[i],
														ref weaponsAmmos.data[weaponIndex],
														out _
													);

											// Fresh Reload press: the bit is set in the command
											// and clear in the stored buttons.
											if ((buttonsPressed.key & Input.Buttons.Reload) >
												(cc.data[i].state.buttons.key & Input.Buttons.Reload)) {
												int fromIndex =
													charactersSheetParams.FindIndex(
														weapons.data[weaponIndex].owner
													);
												if ((fromIndex >= 0) &&
													(charactersSheetParams.data[fromIndex].owningClient != 0
													)) {
													// A reload starts when the weapon type requires one,
													// the clip is not full, and no special reload is
													// running. The InputAction is attached to
													// actionEntity.data[DataEnd - 1], which is the
													// entity that Next() has just produced.
													if (
														Reloading.IsRequired(
															weapons.data[weaponIndex].type,
															1
														) &&
														(weaponsAmmos.data[weaponIndex].clip !=
														 weapons.data[weaponIndex].capacity) &&
														((weaponsAmmos.data[weaponIndex].state &
														  ShootCooldown.State.ReloadingSpec) == 0)
													) {
														gs.inputActions.startReloadingWeapon.AddReplace(
															gs.inputActions.actionEntity.Next(),
															new StartReloadingWeapon()
														);
														gs.inputActions.inputAction.AddReplace(
															gs.inputActions.actionEntity.data[
																gs.inputActions.actionEntity.DataEnd - 1
															],
															new InputAction
															{
																observeTime =
																	(int) cmd.observeTime,
																character = character
															}
														);
														weaponsAmmos.data[weaponIndex].state &=
															~(
																ShootCooldown.State.ReloadingSemi |
																ShootCooldown.State.ReloadingSpec
															);
													} else if ((weaponsAmmos.data[weaponIndex].clip != 0
															   ) ||
															   (weaponsAmmos.data[weaponIndex].durability ==
																0)) {
														gs.inputActions.cancelReloadingWeapon.Add(
															gs.inputActions.actionEntity.Next(),
															new CancelReloadingWeapon()
														);
														gs.inputActions.inputAction.AddReplace(
															gs.inputActions.actionEntity.data[
																gs.inputActions.actionEntity.DataEnd - 1
															],
															new InputAction
															{
																observeTime =
																	(int) cmd.observeTime,
																character = character
															}
														);
														weaponsAmmos.data[weaponIndex].state &=
															~(
																ShootCooldown.State.ReloadingSemi |
																ShootCooldown.State.ReloadingSpec
															);
													}
												}
											}
										}

										// Every call in the Active state queues a ChangeAimState
										// row for the character, whether or not any button
										// changed.
										gs.inputActions.changeAimState.AddReplace(
											gs.inputActions.actionEntity.Next(),
											new ChangeAimState()
										);
										gs.inputActions.inputAction.AddReplace(
											gs.inputActions.actionEntity.data[
												gs.inputActions.actionEntity.DataEnd - 1
											],
											new InputAction
											{
												observeTime = (int) cmd.observeTime,
												character = character
											}
										);

										// When the owner has no sheet row, the shot is queued with
										// owningClient 0.
										if (triggering) {
											int fromIndex =
												charactersSheetParams.FindIndex(
													weapons.data[weaponIndex].owner
												);

											gs.inputActions.shotAction.AddReplace(
												gs.inputActions.actionEntity.Next(),
												new ShotAction
												{
													direction = cmd.direction,
													useAbilities = cmd.useAbilities,
													owningClient =
														fromIndex >= 0
															? charactersSheetParams.data[fromIndex]
																  .owningClient
															: 0,
												}
											);
											gs.inputActions.inputAction.AddReplace(
												gs.inputActions.actionEntity.data[
													gs.inputActions.actionEntity.DataEnd - 1
												],
												new InputAction
												{
													observeTime = (int) cmd.observeTime,
													character = character
												}
											);
										}
									}
								}
							}

							if (minCommands > 0) {
								// minPlayer is 1 on a client. On a server it is 1 if any gateway
								// is in a lobby other than the character's, and 0 otherwise.
								int minPlayer = !(gs is GameServerState)
									? 1
									: ((gs as GameServerState).playerGateway.data.Any(
											  b => b.data.lobbyId !=
												   charactersSheetParams.data[characterSheetIndex].lobby
										  )
											   ? 1
											   : 0);

								// fsmCopy holds the last state snapshot accepted for this
								// character, and stateChanged compares the live state against it.
								bool stateChanged =
									charactersStates.data[i].fsm !=
									charactersSheetParams.data[characterSheetIndex].fsmCopy.data[0];
								// Commands are kept when the state is unchanged, or when the game
								// time is already past both the change time and ackTime.
								bool keepCommands = !stateChanged ||
													(gs.tables.gameTime.data[0].time >
													 Math.Max(
														 charactersStates.data[i].fsmChangeTime,
														 gs.tables.gameNet.data[0].ackTime
													 ));
								// The snapshot follows the live state only when commands are kept
								// and the change time is neither 0 nor uint.MaxValue.
								if (keepCommands &&
									!(charactersStates.data[i].fsmChangeTime == 0 ||
									  charactersStates.data[i].fsmChangeTime == uint.MaxValue)) {
									charactersSheetParams.data[characterSheetIndex].fsmCopy.data[0] =
										charactersStates.data[i].fsm;
								}
								var commandsStored = cc.data[i].commands.RefData.Count;
								if (commandsStored > 0) {
									// When the batch is empty and at least 32 commands are stored,
									// the buffer is left as it is.
									if ((cmd.count == 0) && (commandsStored >= minCommands)) {
									} else if (keepCommands &&
											   (commandsStored >=
												minPlayer * Math.Max(gs.tables.gameNet.data[0].lag, minCommands) -
												1)) {
										cc.DropFront(i);
									}
								} else {
									if (cmd.count >= 1) {
										if (charactersSheetParams.data[characterSheetIndex].owningClient > 0) {
											// ackTime only moves forward and stays below the
											// current game time. With ackTime 100, observeTime 120
											// and time 115, it becomes max(min(120, 114), 100) =
											// 114.
											gs.tables.gameNet.data[0].ackTime = Math.Max(
												Math.Min(
													cmd.observeTime,
													gs.tables.gameTime.data[0].time - 1
												),
												gs.tables.gameNet.data[0].ackTime
											);

											if (stateChanged) {
												charactersSheetParams.data[characterSheetIndex].fsmCopy.data[0] =
													charactersStates.data[i].fsm;
											}
										}
									}
								}

								// Item shots read the command at index Duration − 1, which the
								// count check keeps inside the batch.
								if (cmd.count >= cc.data[i].state.Duration) {
									var cmdBack = cmd.commands[cc.data[i].state.Duration - 1];
									Common.Entity mineSelector = default(Common.Entity);
									// The command's entity index is written into mineSelector, and
									// only entities from the equipped-item table are tried. Mine
									// comes first, then beacon, then grenade, and the first store
									// that returns a nonzero entity wins.
									if ((mineSelector.idx = cmdBack.entity) != 0) {
										if (mineSelector.Table == gs.tables.itemEquippedTable) {
											var entity = gs.queryExecutor.ExecuteQuerySingle(
												queryMine,
												(
													BagTables bags, EquippedItem c, IdTables ids,
													Table<Mine> t
												) => bags.Store(t, mineSelector.idx)
											);
											if ((entity.idx == 0) &&
												((cmd.buttons.key & Input.Buttons.Primary) > 0)) {
												entity = gs.queryExecutor.ExecuteQuerySingle(
													queryBeacon,
													(
														BagTables bags, EquippedItem c, IdTables ids,
														Table<Beacon> t
													) => bags.Store(t, mineSelector.idx, false)
												);
											}
											if ((entity.idx == 0) &&
												((cmd.buttons.key & Input.Buttons.Grenade) > 0)) {
												entity = gs.queryExecutor.ExecuteQuerySingle(
													queryGrenade,
													(
														BagTables bags, EquippedItem c, IdTables ids,
														Table<Grenade> t
													) => bags.Store(t, mineSelector.idx)
												);
											}
											// Item shots are queued with useAbilities 0 and the
											// character's own owningClient.
											if (entity.idx != 0) {
												gs.inputActions.shotAction.AddReplace(
													gs.inputActions.actionEntity.Next(),
													new ShotAction
													{
														direction = cmd.direction,
														useAbilities = 0,
														owningClient =
															charactersSheetParams.data[characterSheetIndex]
																.owningClient,
													}
												);
												gs.inputActions.inputAction.AddReplace(
													gs.inputActions.actionEntity.data[
														gs.inputActions.actionEntity.DataEnd - 1
													],
													new InputAction
													{
														observeTime = (int) cmd.observeTime,
														character = character
													}
												);
											}
										}
									}
								}

								// Runs for every character that reached this point, and rewrites
								// the stored controller buttons from the stored and command keys
								// using the CommandBufferHeadState mask.
								HelperFunctions.CorrectCommandBufferHead(
									cc.data[i].state.buttons.key,
									cmd.buttons.key,
									out cc.data[i].state.buttons.key,
									Input.Buttons.CommandBufferHeadState
								);
							}
						}
					}
				);
			}

			return produce;
		}

		/// <summary>
		/// For every deferred reloading or aiming row, registers changes on the related
		/// input-action tables and restamps the row's observeTime with the current game time. When
		/// neither query had any row, both queries are removed from usedQueries.
		/// </summary>
		public static Action<GameState> MakeProcessorClearActions(
			QueryExecutor queryExecutor
		) {
			Query queryDeferredReloading =
				new Query()
				   .Join<GameStateTables>().Components<InputAction>(
						ts => ts.startDeferredReloading
					).Prepare(queryExecutor)
				;
			Query queryDeferredAiming =
				new Query()
				   .Join<GameStateTables>().Components<InputAction>(
						ts => ts.startDeferredAiming
					).Prepare(queryExecutor)
				;

			void process(GameState gs)
			{
				bool anyChanges = false;

				// Clear deferred input actions
				gs.queryExecutor.ExecuteQuery(
					queryDeferredReloading,
					(
						Reg<InputAction> ia
					) => {
						gs.inputActions.changeAimState.changes.Register(
							gs.inputActions.changeAimState.RefIdx
						);
						gs.inputActions.startReloadingWeapon.changes.Register(
							gs.inputActions.startReloadingWeapon.RefIdx
						);
						gs.inputActions.actionEntity.changes.Register(
							gs.inputActions.actionEntity.RefIdx
						);
						gs.inputActions.inputAction.changes.Register(
							gs.inputActions.inputAction.RefIdx
						);
						anyChanges = true;
						ia.data.observeTime = gs.tables.gameTime.data[0].time;
					}
				);
				// Clear deferred input actions
				gs.queryExecutor.ExecuteQuery(
					queryDeferredAiming,
					(
						Reg<InputAction> ia
					) => {
						gs.inputActions.changeAimState.changes.Register(
							gs.inputActions.changeAimState.RefIdx
						);
						gs.inputActions.actionEntity.changes.Register(
							gs.inputActions.actionEntity.RefIdx
						);
						gs.inputActions.inputAction.changes.Register(
							gs.inputActions.inputAction.RefIdx
						);
						anyChanges = true;
						ia.data.observeTime = gs.tables.gameTime.data[0].time;
					}
				);
				if (!anyChanges) {
					gs.queryExecutor.usedQueries.Remove(queryDeferredReloading);
					gs.queryExecutor.usedQueries.Remove(queryDeferredAiming);
				}
			}

			return process;
		}

		/// <summary>
		/// Writes each MoveAction into the character's controller command at the action's clamped
		/// observe time, and can turn the character's look toward the move direction.
		/// </summary>
		[ProcessorMaker(ProcessorName.AvatarMovement)]
		public static Action<GameState> MakeProcessorAvatarMovement(
			QueryExecutor queryExecutor
		)
		{
			var query =
				new Query().Join<InputActionTables>().Components<MoveAction, InputAction>(
					 ts => ts.moveAction,
					 ts => ts.inputAction
				 ).Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components<
						 Transformation, Look, CharacterController, CharacterSheetParams, CharacterState
					 >
					 (
						 ts => ts.transformation,
						 ts => ts.look,
						 ts => ts.characterController,
						 ts => ts.characterSheetParams,
						 ts => ts.characterState
					 )
				   .Prepare(queryExecutor);


			void process(GameState gs)
			{
				// MoveInput
				gs.queryExecutor.ExecuteQuery(
					query,
					(
						AntiRegistered<InputAction> action,
						AntiRegistered<MoveAction> move,
						AntiRegistered<Transformation> transformation,
						AntiRegistered<Look> look,
						Reg<CharacterController> cc,
						Reg<CharacterSheetParams> charactersSheetParams,
						Reg<CharacterState> charactersStates
					) => {
						// Clamps observeTime into [time − maxPastCommands, time − 1]. If time were
						// 500 and maxPastCommands 64, 400 would become 436 and 520 would become
						// 499.
						var observedTime = Math.Min(
							Math.Max(
								action.data.observeTime,
								gs.tables.gameTime.data[0].time - Common.Limits.maxPastCommands
							),
							gs.tables.gameTime.data[0].time - 1
						);
						var cmdDef = cc.GetCommandAt(observedTime);
						// Three cases. With a nonzero direction and walking allowed, the move
						// direction is used and look follows it. With a zero direction, look is
						// kept. Otherwise look is used if staying is allowed and rotation if not,
						// in both cases with X taken from the rotation.
						if ((move.data.direction != 0) && charactersStates.data.fsm.Allows(
								CharacterState.Type.aliveWalking
							)) {
							cmdDef.values = move.data.direction;
							look.data.direction = move.data.direction;
						} else if (move.data.direction == 0) {
							cmdDef.values = look.data.direction;
						} else {
							cmdDef.values = (charactersStates.data.fsm.Allows(CharacterState.Type.aliveStaying)
												? look.data.direction
												: transformation.data.rotation) with
							{
								X = transformation.data.rotation.X
							};
						}

						// Switches the controller to repeat the edited command only when it is not
						// repeating already.
						if (cc.data.keepKind != Common.Commands.CommandSetting.Kind.Repeat) {
							cc.ChangeRepeat(cmdDef);
						}
					}
				);
			}

			return process;
		}

		/// <summary>
		/// Toggles the body posture of characters targeted by ChangeBodyState rows.
		/// </summary>
		[ProcessorMaker(ProcessorName.ChangeBodyState)]
		public static Action<GameState> MakeProcessorChangeBodyState(
			QueryExecutor queryExecutor
		) {
			var query =
				new Query().Join<InputActionTables>().Components<ChangeBodyState, InputAction>(
					 ts => ts.changeBodyState,
					 ts => ts.inputAction
				 ).Join<GameStateTables>(ts => ts.inputAction, c => c.character)
				   .Components<CharacterState>(ts => ts.characterState)
				   .Join<GameStateTables>().Components<Mannequin>(ts => ts.mannequin)
				   .Prepare(queryExecutor)
				;

			void process(GameState gs)
			{
				// ChangeBodyState

				gs.queryExecutor.ExecuteQuery(
					query,
					(
						AntiRegistered<InputAction> action, AntiRegistered<ChangeBodyState> change,
						Reg<Mannequin> characterMannequin, Registrator<CharacterState> charactersStates
					) => {
						// Only a standing or semiprone character changes body state, and neither
						// during warmup nor while knocked.
						if (!gs.matchState.matchFSM.Allows(Common.Match.State.Warmup) &&
							!gs.tables.knockStates.data.Any(c => c.data.character == action.data.character) &&
							((charactersStates.data[characterMannequin.data.originator].fsm ==
							 CharacterState.Type.aliveStanding) ||
							(charactersStates.data[characterMannequin.data.originator].fsm ==
							 CharacterState.Type.aliveSemiprone))) {
							// State is read and written through the mannequin's originator, not
							// the action's character. The state becomes semiprone when fsm already
							// equals fsmGoal, and standing otherwise.
							charactersStates.Entity(
								characterMannequin.data.originator
							).fsm = charactersStates[characterMannequin.data.originator].fsm ==
									charactersStates[characterMannequin.data.originator].fsmGoal
								? Common.CharacterState.Type.aliveSemiprone
								: Common.CharacterState.Type.aliveStanding;
						}
					}
				);
			}

			return process;
		}

		/// <summary>
		/// Applies up and down requests from ChangeMoveState rows to the character's state.
		/// </summary>
		[ProcessorMaker(ProcessorName.ChangeMoveState)]
		public static Action<GameState> MakeProcessorChangeMoveState(
			QueryExecutor queryExecutor
		) {
			var query =
				new Query().Join<InputActionTables>().Components<ChangeMoveState, InputAction>(
					 ts => ts.changeMoveState,
					 ts => ts.inputAction
				 ).Join<GameStateTables>(ts => ts.inputAction, c => c.character)
				   .Components<CharacterState>(ts => ts.characterState)
				   .Prepare(queryExecutor)
				;

			void process(GameState gs)
			{
				// ChangeMoveState
				gs.queryExecutor.ExecuteQuery(
					query,
					(
						AntiRegistered<ChangeMoveState> change, Registrator<CharacterState> charactersStates
					) => {
						// Up is applied first, so when a row has both up and down, the down check
						// sees the standing state that up has just set.
						if (change.data.up && (charactersStates.RefData.fsm.Allows(CharacterState.Type.aliveStanding))
						   ) {
							charactersStates.RefData.fsm = CharacterState.Type.aliveStanding;
						}
						if (change.data.down && (charactersStates.RefData.fsm.ToAllows(
									CharacterState.Type.aliveSemiduck, Common.Match.State.Default
								) ||
								charactersStates.RefData.fsm.Allows(CharacterState.Type.aliveSemiprone))
						   ) {
							// Down flips between semiduck and semiprone: semiduck goes to
							// semiprone, and any other accepted state goes to semiduck.
							charactersStates.RefData.fsm = charactersStates.RefData.fsm == CharacterState.Type
																 .aliveSemiduck
								? CharacterState.Type.aliveSemiprone
								: CharacterState.Type.aliveSemiduck;
						}
					}
				);
			}

			return process;
		}

		/// <summary>
		/// Sets aimFSM from ChangeAimState rows.
		/// </summary>
		[ProcessorMaker(ProcessorName.ChangeAimState)]
		public static Action<GameState> MakeProcessorChangeAimState(
			QueryExecutor queryExecutor
		) {
			var query =
				new Query().Join<InputActionTables>().Components<ChangeAimState, InputAction>(
					 ts => ts.changeAimState,
					 ts => ts.inputAction
				 ).Join<GameStateTables>(ts => ts.inputAction, c => c.character)
				   .Components<CharacterState, CurrentWeapon>(ts => ts.characterState, ts => ts.currentWeapon)
				   .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon)
				   .Components<ChangingWeapon>(ts => ts.changingWeapon).Prepare(queryExecutor)
				;

			void process(GameState gs)
			{
				// ChangeAimState
				gs.queryExecutor.ExecuteQuery(
					query,
					(
						AntiRegistered<ChangeAimState> change, Registrator<CharacterState> charactersStates,
						Registrator<ChangingWeapon> changesOfWeapons
					) => {
						var value = CharacterState.AimFsm.none;
						// Aim is forced to none while any changing-weapon row names this
						// character. Otherwise a prone character gets prone aim, and the others
						// follow the aiming flag.
						if (!changesOfWeapons.data.Any(c => c.data.character == change.data.character)) {
							value = charactersStates.RefData.fsm == CharacterState.Type.aliveProne
								? CharacterState.AimFsm.prone
								: change.data.aiming
									? CharacterState.AimFsm.aiming
									: CharacterState.AimFsm.none;
						}
						charactersStates.RefData.aimFSM = value;
					}
				);
			}

			return process;
		}

		/// <summary>
		/// Aligns each lobby's random generator with the command delay and publishes the result as
		/// a prepared state keyed by lobby.
		/// </summary>
		[ProcessorMaker(ProcessorName.PrepareRandom)]
		public static Action<GameState> MakeProcessorPrepareRandom(QueryExecutor queryExecutor) {
			var query = new Query()
					.Join<GameStateTables>()
					.Components<RNGState, Avatar>(
						ts => ts.rngState,
						ts => ts.avatar
					)
					.Prepare(queryExecutor);

			void process(GameState gs) {
				var lag = gs.tables.gameNet.data[0].lag;
				gs.queryExecutor.ExecuteQuery(query, (
					Table<RNGState> rngStates,
					Reg<Avatar> av) => {
					// Avatars without a lobby, or whose lobby generator's first word is zero, are
					// skipped.
					var lobby = av.data.lobby.idx;

					if (lobby == 0) {
						return;
					}

					RNGState rngState =
						rngStates.FindByKey(lobby);

					if (rngState.value[0] == 0) {
						return;
					}

					// The tick offset is client minus game time for owner type 0, and game time
					// minus server time for any other owner type.
					int tickDelta = av.data.ownerType == 0
						? gs.tables.gameTime.data[0].client -
						  gs.tables.gameTime.data[0].time
						: gs.tables.gameTime.data[0].time -
						  gs.tables.gameTime.data[0].server;
	
					// Command delay in periods, rounded up: half the lag plus period − 1, divided
					// by period. With lag 50 and a period of 4 that is (25 + 3) / 4 = 7.
					int cmdDelta =
						(int)(lag / 2 + Common.Commands.CommandSetting.period - 1) /
						Common.Commands.CommandSetting.period;

					int delta = tickDelta + rngState.delta - cmdDelta;

					// A non-negative delta resets the stored delta, asks Prepare for delta + 1
					// steps and takes element delta. A negative delta is stored plus one period;
					// with −4 and a period of 4 that stores 0.
					if (delta >= 0) {
						rngState.delta = 0;

						ulong[] prepared = RandomXoroshiro.Prepare(rngState.value[0], (ulong)delta + 1);

						gs.tables.preparedRngStates.AddReplace(lobby, new PreparedRNGState{ value = prepared[delta] });
					}
					else {
						rngState.delta = (ushort)(delta + Common.Commands.CommandSetting.period);
					}
				});
			}

			return process;
		}

		/// <summary>
		/// Applies the counted part of a reload to rows past Prepare whose countTime has been
		/// reached.
		/// </summary>
		[ProcessorMaker(ProcessorName.LogicalReloading)]
		public static Action<GameState> MakeProcessorLogicalReloading(
			QueryExecutor queryExecutor
		) {
			var query = new Query()
					.Join<GameStateTables>()
					.Components<Reloading, WeaponAmmo, Weapon>(
						ts => ts.reloading,
						(c, t) => (c.state > Reloading.State.Prepare) && (c.countTime <= t),
						ts => ts.weaponAmmo,
						ts => ts.weapon
					)
					.Join<GameStateTables>(ts => ts.weapon, c => c.owner)
					.Components<CharacterSheetParams>(ts => ts.characterSheetParams)
					.Prepare(queryExecutor);

			void process(GameState gs) {
				gs.queryExecutor.ExecuteQuery(query, (
					Reloading reloading,
					WeaponAmmo ammo,
					AntiRegistered<Weapon> weapon,
					AntiRegistered<CharacterSheetParams> charactersSheetParams) => {
					if (ammo.durability > 0) {
						// A special reload caps the clip at one above its current count, so each
						// pass adds at most one round. With clip 3, capacity 8 and arg 5 the clip
						// becomes 4, and a full reload would make it 8.
						ushort clipCapacity = reloading.type == Reloading.Type.Special ? (ushort)Math.Min(ammo.clip + 1, weapon.data.clipCapacity) : weapon.data.clipCapacity;
						ammo.clip = Math.Min((ushort)(ammo.clip + reloading.arg), clipCapacity);

						// An arg of 0 zeroes the remaining durability.
						if (reloading.arg == 0) {
							ammo.durability = 0;
						}
					}
					// 0 ^ x equals x, so the AND keeps only the AimingSemi and ReloadingSemi flags
					// and clears every other bit.
					ammo.state &=
						0 ^ (ShootCooldown.State.AimingSemi |
							 ShootCooldown.State.ReloadingSemi);
				});
			}
			
			return process;
		}
		
		/// <summary>
		/// Finishes reloads whose endTime has been reached and whose state is not none.
		/// </summary>
		[ProcessorMaker(ProcessorName.Reloading)]
		public static Action<GameState> MakeProcessorReloading(
			QueryExecutor queryExecutor
		) {
			var query = new Query()
					.Join<GameStateTables>()
					.Components<Reloading, WeaponAmmo, Weapon>(
						ts => ts.reloading,
						(c, t) => (c.state != Reloading.State.none) && (c.endTime <= t),
						ts => ts.weaponAmmo,
						ts => ts.weapon
					)
					.Join<GameStateTables>(ts => ts.weapon, c => c.owner)
					.Components<CharacterSheetParams>(ts => ts.characterSheetParams)
					.Prepare(queryExecutor);

			void process(GameState gs) {
				gs.queryExecutor.ExecuteQuery(query, (
					Reloading re,
					WeaponAmmo ammo,
					AntiRegistered<Weapon> weapon,
					AntiRegistered<CharacterSheetParams> charactersSheetParams) => {
					switch (re.type) {
						case Reloading.Type.Full:
							ammo.clip = weapon.data.clipCapacity;
							break;
						// A special reload that is not yet full goes back to Prepare, sets
						// ReloadingSpec, pushes endTime by specReloadDuration + 1 and increments
						// type. A full clip with ReloadingSpec set moves to Finish, and the mask
						// then keeps only the ReloadingSpec bit.
						case Reloading.Type.Special:
							if (ammo.clip < weapon.data.clipCapacity) {
								re.state = Reloading.State.Prepare;
								ammo.state |= ShootCooldown.State.ReloadingSpec;
								re.endTime += (byte) (weapon.data.specReloadDuration + 1);
								re.type += (byte) 1;
							} else if ((ammo.state & ShootCooldown.State.ReloadingSpec) > 0) {
								re.state = Reloading.State.Finish;
								ammo.state &= 0 ^ ShootCooldown.State.ReloadingSpec;
							}
							break;
					}
					// Finish clears both reload flags and resets the row to none, ready for the
					// next start.
					if (re.state == Reloading.State.Finish) {
						ammo.state &= ~(ShootCooldown.State.ReloadingSemi | ShootCooldown.State.ReloadingSpec);
						re.state = Reloading.State.none;
					}
				});
			}
			
			return process;
		}
		
		/// <summary>
		/// Starts a reload of the character's current weapon from StartReloadingWeapon rows.
		/// </summary>
		[ProcessorMaker(ProcessorName.StartReloadingWeapon)]
		public static Action<GameState> MakeProcessorStartReloadingWeapon(
			QueryExecutor queryExecutor
		) {
			var query =
				new Query().Join<InputActionTables>().Components<StartReloadingWeapon, InputAction>(
					 ts => ts.startReloadingWeapon,
					 ts => ts.inputAction
				 ).Join<GameStateTables>(ts => ts.inputAction, c => c.character)
				   .Components<CharacterSheetParams, CurrentWeapon>(ts => ts.characterSheetParams, ts => ts.currentWeapon)
				   .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon)
				   .Components<Reloading, WeaponAmmo, Weapon>(
						ts => ts.reloading, ts => ts.weaponAmmo, ts => ts.weapon
					)
				   .Prepare(queryExecutor)
				;

			void process(GameState gs)
			{
				// StartReloadingWeapon
				gs.queryExecutor.ExecuteQuery(
					query,
					(
						AntiRegistered<InputAction> action,
						AntiRegistered<Reloading> reload,
						Registrator<WeaponAmmo> weaponsAmmos,
						AntiRegistered<Weapon> weapon,
						AntiRegistered<CurrentWeapon> currentWeapon,
						AntiRegistered<CharacterSheetParams> charactersSheetParams
					) => {
						// Weapons of type 0 and full clips are ignored. Otherwise the reload
						// template comes from the weapon type, countTime is observeTime plus
						// reloadDelay, ReloadingSemi is set, and any pending weapon change is
						// removed.
						if ((weapon.data.type != 0) && (weaponsAmmos.RefData.clip != weapon.data.clipCapacity)) {
							reload.data = Reloading.GetFromWeaponType(weapon.data.type);
							reload.data.countTime = action.data.observeTime + weapon.data.reloadDelay;

							weaponsAmmos.RefData.state |= ShootCooldown.State.ReloadingSemi;
							gs.tables.changingWeapon.Remove(currentWeapon.data.weapon);
						}
					}
				);
			}

			return process;
		}

		/// <summary>
		/// Removes the reloading row of the current weapon for each CancelReloadingWeapon row; the
		/// join itself only matches weapons that have a Reloading row.
		/// </summary>
		[ProcessorMaker(ProcessorName.CancelReloadingWeapon)]
		public static Action<GameState> MakeProcessorCancelReloadingWeapon(
			QueryExecutor queryExecutor
		) {
			var query =
				new Query().Join<InputActionTables>().Components<CancelReloadingWeapon, InputAction>(
					 ts => ts.cancelReloadingWeapon,
					 ts => ts.inputAction
				 ).Join<GameStateTables>(ts => ts.inputAction, c => c.character)
				   .Components<CharacterSheetParams, CurrentWeapon>(ts => ts.characterSheetParams, ts => ts.currentWeapon)
				   .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components<Reloading>(ts => ts.reloading)
				   .Prepare(queryExecutor)
				;

			void process(GameState gs)
			{
				// CancelReloadingWeapon
				gs.queryExecutor.ExecuteQuery(
					query,
					(
						AntiRegistered<InputAction> action,
						AntiRegistered<Reloading> reload,
						AntiRegistered<CurrentWeapon> currentWeapon,
						AntiRegistered<CharacterSheetParams> charactersSheetParams
					) => { gs.tables.reloading.Remove(currentWeapon.data.weapon); }
				);
			}

			return process;
		}

		/// <summary>
		/// Marks the current weapon's trigger as fired for every ShotAction and copies its
		/// owningClient, then removes every trigger row whose shot is still 0.
		/// </summary>
		[ProcessorMaker(ProcessorName.WeaponTriggers)]
		public static Action<GameState> MakeProcessorWeaponTriggers(
			QueryExecutor queryExecutor
		) {
			var triggerQuery =
				new Query().Join<InputActionTables>().Components<ShotAction, InputAction>(
					 ts => ts.shotAction,
					 ts => ts.inputAction
				 ).Join<GameStateTables>(ts => ts.inputAction, c => c.character)
				   .Components<CurrentWeapon>(ts => ts.currentWeapon)
				   .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon)
				   .Components<Weapon, WeaponTrigger>(
						ts => ts.weapon, ts => ts.weaponTrigger
					).Prepare(queryExecutor)
				;

			var clearTriggerQuery =
				new Query().Join<GameStateTables>().Components<WeaponTrigger>(ts => ts.weaponTrigger)
				   .Prepare(queryExecutor);
			void process(GameState gs)
			{
				// HandleShootAction
				gs.queryExecutor.ExecuteQuery(
					triggerQuery,
					(
						ShotAction action, AntiRegistered<Weapon> weapon,
						WeaponTrigger trigger
					) => {
						trigger.shot = 1;
						trigger.owningClient = action.owningClient;
					}
				);

				// ClearTriggers

				gs.queryExecutor.ExecuteQuery(
					clearTriggerQuery,
					(
						AntiRegistered<WeaponTrigger> trigger
					) => {
						if (trigger.data.shot == 0) {
							gs.tables.weaponTrigger.Remove(trigger.DataIdx);
						}
					}
				);
			}

			return process;
		}

		/// <summary>
		/// Writes each moving character's BarrelDirection by blending its aimed rotation with a
		/// random spread rotation.
		/// </summary>
		[ProcessorMaker(ProcessorName.WeaponDirection)]
		public static Action<GameState> MakeProcessorWeaponDirection(
			QueryExecutor queryExecutor
		) {
			var weaponDirectionQuery =
				new Query().Join<InputActionTables>().Components<MoveAction, InputAction>(
					 ts => ts.moveAction,
					 ts => ts.inputAction
				 ).Join<GameStateTables>(ts => ts.inputAction, c => c.character).Components<
						 Transformation, Look, CharacterSheetParams, BarrelDirection, SpreadState, ViewKickState,
						 GunKickState
					 >(
						 ts => ts.transformation,
						 ts => ts.look,
						 ts => ts.characterSheetParams,
						 ts => ts.barrelDirection,
						 ts => ts.spreadState,
						 ts => ts.viewKickState,
						 ts => ts.gunKickState
					 ).Prepare(queryExecutor)
				;

			void process(GameState gs)
			{
				// WeaponDirection
				gs.queryExecutor.ExecuteQuery(
					weaponDirectionQuery,
					(
						AntiRegistered<MoveAction> action,
						AntiRegistered<Transformation> transformation, AntiRegistered<Look> look,
						AntiRegistered<CharacterSheetParams> sheetParams, Registrator<BarrelDirection> direction,
						AntiRegistered<SpreadState> spread, AntiRegistered<ViewKickState> viewKickState,
						AntiRegistered<GunKickState> gunKickState
					) => {
						// Spread as a fraction of spreadStep in Fix64, with negatives raised to 0
						// and the result capped at one. A spread of half the step gives 0.5.
						var spreadDevProportion = new Fix64(
							(long) (spread.data.value.Max(0) * (1UL << Fix64.fractionalBits) /
									sheetParams.data.spreadStep)
						).Min(Fix64.one);

						var forward = Matrix.CreateFromQuaternion(transformation.data.rotation).Forward;
						var viewKick = viewKickState.data.GetViewKick();
						// Look is turned by the view kick about an axis mixing up and the right
						// vector from forward × up. With a non-negative aimFactor it is then
						// slerped toward the look offset from the body rotation by aimFactor ×
						// gun-kick change.
						var focusRotation =
							Quaternion.Concatenate(
								look.data.direction,
								Quaternion.CreateFromAxisAngle(
									Vector3.Up * viewKick.XY.X +
									Vector3.Cross(forward, Vector3.Up) * viewKick.XY.Y,
									viewKick.Angle
								)
							) *
							(sheetParams.data.aimFactor >= 0
								? Quaternion.Slerp(
									Quaternion.Identity,
									Quaternion.Concatenate(
										Quaternion.Inverse(transformation.data.rotation),
										look.data.direction
									).Normalized(),
									sheetParams.data.aimFactor *
									gunKickState.data.GetChange().Value
								)
								: Quaternion.Identity);
						// Two draws from the shared generator give the spread offset, so every
						// moving character consumes two values. The blend weight is
						// spreadDevProportion when aimFactor is 0, and one otherwise.
						direction.AddReplace(
							action.data.character,
							new BarrelDirection()
							{
								value = Quaternion.Slerp(
									Quaternion.Concatenate(
										transformation.data.rotation,
										focusRotation
									).Normalized(),
									Quaternion.Concatenate(
										transformation.data.rotation,
										CommonPhysics.AngleLocalSpace(
											new Vector2(
												(0.5f -
												 gs.NextRandomFloat(
													 ref gs.tables.rngState.data[0]
												 )) *
												spreadDevProportion.Value,
												(0.5f -
												 gs.NextRandomFloat(
													 ref gs.tables.rngState.data[0]
												 )) *
												spreadDevProportion.Value
											),
											sheetParams.data.spreadHorMax * 1e-2f *
											spreadDevProportion.Value
										)
									),
									((sheetParams.data.aimFactor == 0)
										 ? spreadDevProportion
										 : Fix64.one).Value
								)
							}
						);
					}
				);
			}

			return process;
		}
		
		/// <summary>
		/// Fires the current weapon of each character whose trigger is set, spending ammo and
		/// adding or simulating projectiles over the ticks between the observed time and ackTime.
		/// </summary>
		[ProcessorMaker(ProcessorName.WeaponShooting)]
		public static Action<GameState> MakeProcessorWeaponShooting(
			QueryExecutor queryExecutor
		) {
			var weaponShotQuery =
				new Query().Join<GameStateTables>().Components<
					 CharacterSheetParams, BarrelDirection, RNGState, CurrentWeapon
				 >(
					 ts => ts.characterSheetParams,
					 ts => ts.barrelDirection,
					 ts => ts.rngState,
					 ts => ts.currentWeapon
				 ).Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components<
						 Weapon, WeaponTrigger, WeaponAmmo, EquippedItem
					 >(
						 ts => ts.weapon, ts => ts.weaponTrigger, ts => ts.weaponAmmo, ts => ts.equippedItem
					 ).Prepare(queryExecutor)
				;


			void process(GameState gs)
			{
				// HandleShootAction
				gs.queryExecutor.ExecuteQuery(
					weaponShotQuery,
					(
						AntiRegistered<CharacterSheetParams> sheetParams, AntiRegistered<BarrelDirection> direction,
						Registrator<RNGState> rngState, AntiRegistered<CurrentWeapon> currentWeapon,
						AntiRegistered<Weapon> weapon, AntiRegistered<WeaponTrigger> trigger,
						Registrator<WeaponAmmo> ammo, AntiRegistered<EquippedItem> equippedItem
					) => {
						bool emptyClip = false;

						// A shot needs the trigger set, ammo in the clip or durability, and a
						// sheet owningClient equal to the trigger's.
						if ((trigger.data.shot > 0) &&
							((ammo.data.durability > 0) || (ammo.data.clip > 0)) &&
							(sheetParams.data.owningClient == trigger.data.owningClient)) {
							// Ability bit 3 refills by round(durabilityMax × 0.16); a
							// durabilityMax of 100 gives 16. Weapons other than Pistol and Hat add
							// it to the clip, capped at twice clipCapacity. Those two add it to
							// durability only if it fits below the maximum.
							if ((trigger.data.useAbilities & (1u << 3)) > 0) {
								ushort val =
									(ushort) Fix64.Round(
										new Fix64(sheetParams.RefData.durabilityMax) *
										new Fix64(0.16d)
									);
								if ((weapon.data.type != Common.Weapon.Type.Pistol) &&
									(weapon.data.type != Common.Weapon.Type.Hat)) {
									ammo.RefData.clip = (ushort) Math.Min(
										ammo.data.clip + val,
										weapon.data.clipCapacity * 2.0f
									);
								} else if (sheetParams.RefData.durabilityMax - ammo.data.durability >= val) {
									ammo.RefData.durability += val;
								}
							}

							// This subtraction is unsigned, so it is taken only when observedTime
							// is earlier than ackTime.
							var observedPastOverhead =
								gs.tables.gameNet.data[0].ackTime > trigger.data.observedTime
									? gs.tables.gameNet.data[0].ackTime - trigger.data.observedTime
									: 0U;
							// At most one of the two offsets is nonzero. With ackTime 50 and
							// observedTime 47 the past offset is 3 and the forward offset is 0.
							var observedForward =
								trigger.data.observedTime > gs.tables.gameNet.data[0].ackTime
									? trigger.data.observedTime - gs.tables.gameNet.data[0].ackTime
									: 0U;
							var weaponState = new ShootCooldown
							{
								type = weapon.data.type,
								transTime = weapon.data.STransTime,
								shootDelay = weapon.data.shootDelay,
								coolDelay = weapon.data.coolDelay,
								holdCooldown = weapon.data.holdCooldown
							};
							TimeLoop.Branch timeLoop;
							// With an active counter above zero, one is taken from it and only the
							// past loop is built. Otherwise the loop also gets a LoopUntil whose
							// predicate counts observedDiff down and holds once it reaches zero
							// while aborted is false.
							if (equippedItem.data.active > 0) {
								equippedItem.RefData.active--;
								timeLoop = TimeLoop
									.For<ShootCooldown>(weaponState)
									.Loop(observedPastOverhead * Common.Commands.CommandSetting.period);
							} else {
								timeLoop =
									TimeLoop
										.For<ShootCooldown>(weaponState)
										.Loop(observedPastOverhead * Common.Commands.CommandSetting.period);
								bool aborted = weaponState;
								var observedDiff = observedPastOverhead;
								timeLoop = timeLoop.LoopUntil(
									Common.Commands.CommandSetting.period,
									_ =>
										(observedDiff--) == 0 && (!aborted)
								);
							}

							// The branch exists only when the trigger was observed exactly at
							// ackTime. It adds the weapon's projectile row and spends a clip
							// round, or failing that a durability point with emptyClip set.
							// Weapons with singleAmmoMaterial spend nothing.
							var tickBranch =
								trigger.RefData.observedTime == gs.tables.gameNet.data[0].ackTime
									? timeLoop.Branching(
										Common.Commands.CommandSetting.period,
										() => {
											gs.matchState.gameActions.projectiles.AddReplace(
												weapon.data.projectile,
												new Projectile()
												{
													owningClient =
														sheetParams.data.owningClient,
													owner = currentWeapon.data.weapon,
													rngFrameState = rngState.data[0],
												}
											);

											if (ammo.RefData.clip > 0) {
												if (!weapon.data.singleAmmoMaterial) {
													ammo.RefData.clip--;
												}
											} else if (ammo.RefData.durability > 0) {
												if (!weapon.data.singleAmmoMaterial) {
													ammo.RefData.durability--;
													emptyClip = true;
												}
											}
										}
									)
									: null;

							const int trackFrame = 0;
							// Inside the server retention window, estimated projectiles are added
							// for forward frames after trackFrame and a projectile simulation runs
							// from frame 0. Outside it, the frames run over the branch with
							// non-estimated projectiles.
							if (trigger.data.observedTime <
								gs.tables.gameTime.data[0].server +
								Common.Commands.CommandSetting.retensiveServerProjectileUpdate) {
								if (observedForward > trackFrame) {
									timeLoop.LoopFromWithBranch(
										Common.Commands.CommandSetting.period, trackFrame + 1,
										observedForward,
										null,
										ref tickBranch,
										(
											_,
											sheet
										) => {
											Entity projectileBody =
												gs.matchState.gameActions.projectile.Next();
											gs.matchState.ProjectileAdd(
												projectileBody,
												direction.RefData.value,
												new Projectile()
												{
													owningClient =
														sheetParams.data.owningClient,
													owner = currentWeapon.data.weapon,
													rngFrameState = rngState.data[0],
												},
												weapon.data, sheet,
												estimate: true
											);
										}
									);
								}

								timeLoop.LoopFrom(
									Common.Commands.CommandSetting.period, 0, observedForward,
									null,
									(
										_, sheet
									) => {
										gs.matchState.ProjectileSimulation(
											direction.RefData.value,
											sheetParams.data,
											currentWeapon.data.weapon,
											weapon.data,
											sheet,
											rngState.RefData
										);
									}
								);
							} else {
								timeLoop.LoopOverBranch(
									Common.Commands.CommandSetting.period,
									observedForward, tickBranch,
									null,
									(
										_,
										sheet
									) => {
										Entity projectileBody =
											gs.matchState.gameActions.projectile.Next();
										gs.matchState.ProjectileAdd(
											projectileBody,
											direction.RefData.value,
											new Projectile()
											{
												owningClient =
													sheetParams.data.owningClient,
												owner = currentWeapon.data.weapon,
												rngFrameState = rngState.data[0],
											},
											weapon.data, sheet,
											estimate: false
										);
									}
								);
							}
							// The branches above only build the loop; Run executes it.
							timeLoop.Run(Common.Commands.CommandSetting.period);

							// When durability was spent, the mask keeps only the ReloadingSemi
							// flag.
							if (emptyClip) {
								ammo.RefData.state &= 0 ^ ShootCooldown.State.ReloadingSemi;
							}
						}
					}
				);
			}

			return process;
		}

		/// <summary>
		/// Prepares a spawn-zone query and an avatar query; the returned closure runs only the
		/// spawn-zone query.
		/// </summary>
		[ProcessorMaker(ProcessorName.SpawnZones)]
		public static Action<GameState> MakeProcessorSpawnZones(
			QueryExecutor queryExecutor
		) {
			var query =
				new Query().Join<GameStateTables>().Components<SpawnZone>(ts => ts.spawnZone)
				   .Prepare(queryExecutor)
				;

			var avatarQuery = new Query()
					.Join<GameStateTables>()
					.Components<
						Transformation, Avatar
					>(
						ts => ts.transformation, ts => ts.avatar
					)
					.Prepare(queryExecutor);

			void process(GameState gs) {
				gs.queryExecutor.ExecuteQuery(
					query,
					(pool, pos) => {
						// Each spawn-zone row passes the shared generator state by ref to
						// NextRandomFloat once.
						float value = gs.NextRandomFloat(ref gs.tables.rngState.data[0]);
					}
				);
			}
			
			return process;
		}
	}
}
