/*
 * Turns each client's per-tick command into input actions, then applies the movement actions to
 * the avatar's look, rotation and character controller. Each factory builds its prepared queries
 * once and returns the Process delegate of an object that holds them. DeferredCommands.Process
 * empties gs.inputActions and re-queues deferred reloads and aims, so it has to run before
 * commands are processed in a tick or it would wipe that tick's actions. PlayerCommands compares a
 * command's buttons with the previous command's buttons and appends shot, reload, weapon-change,
 * consumable, knife, pickup, move and state-change actions, which InputActions and the other
 * systems consume later. The avatar cleanup handlers delete the rows keyed by or pointing at a
 * destroyed avatar, its weapons, equipped items and effects.
 */
using Common.Debug;
using Common.Game.Physics;
using static Common.Utility;
using ES;
using ES.System;
using static ES.Query;
using BEPUphysics;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionShapes;
using BEPUphysics.Materials;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Common.Game.Input;
using BEPUutilities;

namespace Common.Game{
    public partial class GameState{

        /// <summary>Turns one client command (with the buttons of the one before) into input actions.</summary>
        public static Action<GameState, Commands.Command, Input.Buttons> MakeProducerInputActions(QueryExecutor queryExecutor) {
            // A single PlayerCommands instance holds the prepared queries and the reusable id
            // list, and the returned delegate is bound to it, so the queries are prepared once and
            // reused on every call.
            var commands = new PlayerCommands();
            // The main query starts from the ids in the id list, joins each to its avatar's
            // controller, state, cooldown, sheet parameters and current weapon, then follows
            // currentWeapon.weapon to that weapon's rows; the lambda parameters in
            // PlayerCommands.Process follow this join order.
            commands.query = new Query().Join<IdTables>().Components(ts => ts.ids)
                .Join<GameStateTables>().Components(ts => ts.characterController, ts => ts.characterState, ts => ts.shootCooldown, ts => ts.characterSheetParams, ts => ts.currentWeapon)
                .Join<GameStateTables>(ts => ts.currentWeapon, c => c.weapon).Components(ts => ts.weapon, ts => ts.weaponAmmo, ts => ts.reloading, ts => ts.changingWeapon).Prepare(queryExecutor);
            // Matches equipped items carrying a mine bag, keeps those whose equippedItem.avatar is
            // in the id list passed at Exec time, and follows equippedItem.item to the mine's item
            // row; the beacon and grenade queries below have the same shape with their own bag and
            // item components.
            commands.queryMine = new Query().Join<GameStateTables>().Components(ts => ts.mineBag, ts => ts.equippedItem)
                .Join<IdTables>(ts => ts.equippedItem, c => c.avatar).Components(ts => ts.ids)
                .JoinTo1<ItemTables>(ts => ts.equippedItem, c => c.item).Components(ts => ts.mine).Prepare(queryExecutor);
            commands.queryBeacon = new Query().Join<GameStateTables>().Components(ts => ts.beaconBag, ts => ts.equippedItem)
                .Join<IdTables>(ts => ts.equippedItem, c => c.avatar).Components(ts => ts.ids)
                .JoinTo1<ItemTables>(ts => ts.equippedItem, c => c.item).Components(ts => ts.beacon).Prepare(queryExecutor);
            commands.queryGrenade = new Query().Join<GameStateTables>().Components(ts => ts.grenadeBag, ts => ts.equippedItem)
                .Join<IdTables>(ts => ts.equippedItem, c => c.avatar).Components(ts => ts.ids)
                .JoinTo1<ItemTables>(ts => ts.equippedItem, c => c.item).Components(ts => ts.grenade).Prepare(queryExecutor);
            // The id table is created once and refilled with a single avatar id on each Process
            // call.
            commands.tmpIdList = new IdTables();
            return commands.Process;
        }

        /// <summary>Clears the last tick's input actions and re-issues the deferred reloads and aims.</summary>
        public static Action<GameState> MakeProcessorClearActions(QueryExecutor queryExecutor) {
            // Both deferred queries scan a single table with no join.
            var deferred = new DeferredCommands();
            deferred.queryDeferredReloading = new Query().Join<GameStateTables>().Components(ts => ts.startDeferredReloading).Prepare(queryExecutor);
            deferred.queryDeferredAiming = new Query().Join<GameStateTables>().Components(ts => ts.startDeferredAiming).Prepare(queryExecutor);
            return deferred.Process;
        }

        [ProcessorMaker(ProcessorName.AvatarMovement)]
        public static Action<GameState> MakeProcessorAvatarMovement(QueryExecutor queryExecutor) {
            // Each MoveAction is joined to its InputAction and, through inputAction.character, to
            // that character's rows.
            var movement = new InputActions();
            movement.query = new Query().Join<InputActionTables>().Components(ts => ts.moveAction, ts => ts.inputAction)
                .Join<GameStateTables>(ts => ts.inputAction, c => c.character)
                .Components(ts => ts.transformation, ts => ts.look, ts => ts.characterController, ts => ts.characterSheetParams, ts => ts.characterState).Prepare(queryExecutor);
            return movement.Process;
        }

        #region Destroy avatar

        private sealed partial class AvatarComponentCleaner {
            internal sealed partial class Cleanup {

                /// <summary>
                /// Each handler receives the matched row plus the avatar being destroyed; OnBeacon,
                /// OnGrenade, OnWeaponHit and OnWeaponShot only remove the matched row by its id
                /// through the matching deleter.
                /// </summary>
                public void OnBeacon( ulong equippedItemID, ref BeaconBag beaconBag, ref EquippedItem equippedItem, ulong avatarID, ref DestroyAvatar destroyAvatar ){
                    beaconDeleter.Delete( equippedItemID );
                }

                public void OnGrenade( ulong equippedItemID, ref GrenadeBag grenadeBag, ref EquippedItem equippedItem, ulong avatarID, ref DestroyAvatar destroyAvatar ){
                    grenadeDeleter.Delete( equippedItemID );
                }

                public void OnWeaponHit( ulong id, ref WeaponHitEffect effect, ulong avatarID, ref DestroyAvatar destroyAvatar ){
                    weaponHitDeleter.Delete( id );
                }

                public void OnWeaponShot( ulong id, ref WeaponShotEffect effect, ulong avatarID, ref DestroyAvatar destroyAvatar ){
                    weaponShotDeleter.Delete( id );
                }

                /// <summary>
                /// Deletes every per-avatar row keyed by the avatar id first, then the rows in
                /// shared tables whose fields point at the avatar.
                /// </summary>
                public void OnAvatar( ulong id, ref DestroyAvatar destroy ){
                    gs.Log.Trace( LogTag.Game, "destroy avatar", id );

                    gs.tables.character.Delete( id );
                    gs.tables.avatar.Delete( id );
                    gs.tables.health.Delete( id );
                    gs.tables.regeneration.Delete( id );
                    gs.tables.endurance.Delete( id );
                    gs.tables.jumpCooldown.Delete( id );
                    gs.tables.shootCooldown.Delete( id );
                    gs.tables.look.Delete( id );
                    gs.tables.transformation.Delete( id );
                    gs.tables.bodyVelocity.Delete( id );
                    gs.tables.characterController.Delete( id );
                    gs.tables.characterControllerDesc.Delete( id );
                    gs.tables.characterState.Delete( id );
                    gs.tables.characterStateCards.Delete( id );
                    gs.tables.hands.Delete( id );
                    gs.tables.currentWeapon.Delete( id );
                    gs.tables.characterSheetParams.Delete( id );
                    gs.tables.characterSheet.Delete( id );
                    gs.tables.currentWeaponCard.Delete( id );
                    gs.tables.avatarLoadout.Delete( id );

                    gs.tables.target.Delete( id );
                    gs.tables.aiming.Delete( id );
                    gs.tables.qteFightAvailability.Delete( id );
                    // RemoveAll with a predicate is used where rows have their own ids and only
                    // refer to the avatar through a field, so Delete(id) would not find them.
                    gs.tables.cardsToUse.RemoveAll( c => c.characterSheet == id );
                    gs.tables.damageMarker.RemoveAll( dm => dm.avatar == id );
                    gs.tables.damageShock.RemoveAll( ds => ds.avatar == id );
                    gs.tables.flinch.RemoveAll( c => c.victim == id );
                    gs.tables.hitIndicator.RemoveAll( c => c.shooter == id );

                    gs.tables.mannequin.Delete( id );

                    // Attacks are removed whether the avatar was the attacker or the victim, so no
                    // attack row keeps pointing at a deleted avatar.
                    gs.tables.attack.RemoveAll( c => c.attacker == id || c.victim == id );

                    gs.tables.barrelDirection.Delete( id );
                    gs.tables.spreadState.Delete( id );
                    gs.tables.viewKickState.Delete( id );
                    gs.tables.gunKickState.Delete( id );

                    gs.tables.knifeState.Delete( id );
                    gs.tables.grenadeState.Delete( id );

                    gs.tables.rngState.Delete( id );
                    gs.tables.sniperSway.Delete( id );

                    // Beacons of the avatar - suicide each one
                    if( beaconCallback == null ){
                        // The method group becomes a delegate only on the first destroyed avatar
                        // and is then kept in the field, so later calls reuse it instead of
                        // creating a new one.
                        beaconCallback = DamageOwnedBeacon;
                    }
                    // Suicide damage is queued for each beacon the avatar owns. The damage goes
                    // through the normal damage path, whose beacon death removes the beacon rows.
                    gs.tables.beacon.FindAndAssign( beaconCallback, id, gs );

                    // Detection rows that refer to this avatar through pry are dropped.
                    gs.tables.detected.RemoveAll( c => c.pry == id );

                    gs.tables.marker.Delete( id );
                }

                /// <summary>
                /// Deletes the weapon and each row keyed by its id, plus any weapon mods whose
                /// weapon field points at it.
                /// </summary>
                public void OnWeapon( ulong weaponID, ref Weapon weapon, ulong avatarID, ref DestroyAvatar destroy ){
                    delWeapon.Delete( weaponID );
                    gs.tables.weaponAmmo.Delete( weaponID );
                    gs.tables.weaponTrigger.Delete( weaponID );
                    gs.tables.reloading.Delete( weaponID );
                    gs.tables.changingWeapon.Delete( weaponID );
                    gs.tables.weaponMod.RemoveAll( c => c.weapon == weaponID );
                }

                /// <summary>
                /// The same equipped-item id is removed through both deleters.
                /// </summary>
                public void OnEquipped( ulong equippedID, ref EquippedItem equipped, ulong avatarID, ref DestroyAvatar destroy ){
                    equippedDeleter.Delete( equippedID );
                    equippedPossessionDeleter.Delete( equippedID );
                }

                /// <summary>
                /// Called for each beacon row with the destroyed avatar's id and the game state;
                /// only beacons owned by that avatar get a damage row, with a fresh entity id, 100
                /// health damage of type Suicide, and zero for attacker avatar and client.
                /// </summary>
                static void DamageOwnedBeacon( ulong beaconID, ref Beacon beacon, ulong avatarID, GameState gameState ){
                    if( beacon.owner == avatarID ){
                        gameState.tables.damage.Add( gameState.tables.gameEntity.Next(), new Damage {
                            healthAmount = 100,
                            victimAvatar = beaconID,
                            attackerAvatar = 0,
                            attackerClient = 0,
                            dmgType = Damage.DamageType.Suicide,
                        } );
                    }
                }
            }
        }

        #endregion

        #region Process player commands

        /// <summary>
        /// Holds the prepared queries and the scratch id list set up by MakeProducerInputActions.
        /// </summary>
        private sealed class PlayerCommands {
            /// <summary>
            /// prevButtons are the previous command's buttons; comparing them with command.buttons
            /// turns held keys into one-shot presses.
            /// </summary>
            public void Process(GameState gs, Commands.Command command, Input.Buttons prevButtons) {
                var now = gs.Time;
                // A command stamped with any other tick is ignored entirely, so it only takes
                // effect on the tick it names.
                if (command.time != now) {
                    return;
                }

                // Find a matching avatar for this command, there should be only one

                var clientAvatarID = gs.tables.avatar.First(a => a.client == command.client);

                // An id of 0 is treated as no avatar for this client, and the command is dropped.
                if(clientAvatarID == 0) return;

                // The scratch list is cleared and given the one avatar id so the query visits only
                // that avatar.
                tmpIdList.ids.Clear();
                tmpIdList.ids.Add(clientAvatarID);

                // Rows arrive by ref, so writes to charState.runTrigger and holdBreathTrigger
                // change the stored state directly; move, body and aim are only copied into
                // locals, and any change to them is emitted as an action at the end.
                query.Exec( 
                tmpIdList, gs.tables, gs.tables, (ulong tmpId, ref ES.EmptyIdComponent tmp, ulong avatarID, ref CharacterController charController, ref CharacterState charState, ref ShootCooldown shootCooldown, ref CharacterSheetParams charSheetParams, ref CurrentWeapon currentWeapon, ulong weaponID, ref Weapon weapon, ref WeaponAmmo ammo, ref Reloading reloading, ref ChangingWeapon changingWeapon) => {

                    // Extract current action states

                    var action = gs.inputActions;
                    // These locals start at the stored states and are changed by the transitions
                    // below; comparing them with charState at the end decides which change-state
                    // actions are queued.
                    var move = charState.move;
                    var body = charState.body;
                    var aim = charState.aim;

                    bool jump = false;
                    bool reloadingInProgress = reloading.state != Reloading.State.Inactive;
                    bool changingWeaponInProgress = changingWeapon.state != ChangingWeapon.State.Inactive;
                    var shoot = (command.buttons & Input.Buttons.Shoot) != 0;
                    // An avatar counts as in a QTE when it has either a qteFight or a qteResult
                    // row; this flag blocks most actions below and drops aim.
                    bool QTE = gs.tables.qteFight.Exists(avatarID) || gs.tables.qteResult.Exists(avatarID);

                    // While the avatar's knife state is Active, reload, weapon change, knife,
                    // pickup and shooting are blocked.
                    var knifeState = gs.tables.knifeState.GetCopy( avatarID ).state;
                    var knifeActive = knifeState == KnifeState.State.Active;

                    // moving, shoot and takeDrop read only the current buttons, so they stay true
                    // for as long as the key is held.
                    var moving = (command.buttons & ( Input.Buttons.Forward | Input.Buttons.Backward | Input.Buttons.Left | Input.Buttons.Right ) ) != 0;
                    // Edge-triggered flags are true only when the key is down now and was up in
                    // prevButtons; holding Crouch for three commands gives crouch true on the
                    // first and false on the next two.
                    var crouch = ( command.buttons & Input.Buttons.Crouch ) != 0 && ( prevButtons & Input.Buttons.Crouch ) == 0;
                    // run is level-triggered but false while already running, aiming or reloading.
                    var run    = ( command.buttons & Input.Buttons.Run )    != 0 && move != CharacterState.Move.Run && aim != CharacterState.Aim.Aim && reloadingInProgress == false;
                    var toJump = ( command.buttons & Input.Buttons.Jump )   != 0 && ( prevButtons & Input.Buttons.Jump )   == 0;
                    var aiming = ( command.buttons & Input.Buttons.Aim )    != 0 && ( prevButtons & Input.Buttons.Aim )    == 0;
                    var reload = ( command.buttons & Input.Buttons.Reload ) != 0 && ( prevButtons & Input.Buttons.Reload ) == 0;
                    var changeWeapon = ( command.buttons & Input.Buttons.ChangeWeapon ) != 0 && ( prevButtons & Input.Buttons.ChangeWeapon ) == 0;
                    var consumeToggle0 = (command.buttons & Input.Buttons.Consume0) != 0 && (prevButtons & Input.Buttons.Consume0) == 0;
                    var consumeToggle1 = (command.buttons & Input.Buttons.Consume1) != 0 && (prevButtons & Input.Buttons.Consume1) == 0;
                    var knife = ( command.buttons & Input.Buttons.Knife ) != 0 && ( prevButtons & Input.Buttons.Knife ) == 0;
                    var takeDrop = ( command.buttons & Input.Buttons.Pickup ) != 0;

                    // Block actions

                    moving &= !QTE;
                    crouch &= !QTE;
                    run    &= !QTE;
                    toJump &= !QTE;
                    aiming &= !QTE;
                    // Reload, weapon change, knife and pickup are blocked by an active knife as
                    // well as by a QTE; moving, crouch, run, jump and aim only by the QTE.
                    reload &= !QTE && !knifeActive;
                    changeWeapon &= !QTE && !knifeActive;
                    knife &= !QTE && !knifeActive;
                    takeDrop &= !QTE && !knifeActive;

                    // shouldShoot needs ammo in the clip, the weapon's next shot moment reached
                    // and no active knife; it only feeds shouldSemiReload, which marks
                    // one-round-at-a-time reload weapons (reloadOneByOne > 0) that can still fire,
                    // letting aiming or shooting interrupt their reload.
                    var shouldShoot = ammo.ammoInClip > 0 && now >= weapon.nextShotMoment && !knifeActive;
                    var shouldSemiReload = shouldShoot && charSheetParams.reloadOneByOne > 0;

                    // Extract movement vector

                    Vector2 localDirection = Vector2.Zero;
                    // Forward adds +Y and Backward −Y, Right adds −X and Left +X; opposite keys
                    // cancel to zero.
                    if((command.buttons & Input.Buttons.Forward) != 0) localDirection += new Vector2(0, 1);
                    if((command.buttons & Input.Buttons.Backward) != 0) localDirection += new Vector2(0, -1);
                    if((command.buttons & Input.Buttons.Right) != 0) localDirection += new Vector2(-1, 0);
                    if((command.buttons & Input.Buttons.Left) != 0) localDirection += new Vector2(1, 0);
                    // The zero check avoids normalizing a zero vector; Forward plus Left gives (1,
                    // 1), normalized to about (0.707, 0.707), so diagonal input is no longer than
                    // straight input.
                    if(localDirection != Vector2.Zero) localDirection.Normalize();

                    // Body state transitions

                    if(charState.body == CharacterState.Body.Normal) {
                        // From Normal only a fresh Crouch press changes the body.
                        if(crouch) {
                            body = CharacterState.Body.Crouch;
                        }
                    } else if(charController.canStand) {
                        // A non-Normal body stands on a Crouch press, a Jump press, running while
                        // moving, or a QTE, but only when the controller reports room to stand;
                        // otherwise it stays as it is.
                        if(crouch || toJump || (moving && run) || QTE) {
                            body = CharacterState.Body.Normal;
                        }
                    }

                    // Run either from keyboard or trigger
                    if((command.buttons & Input.Buttons.Run) != 0 && move != CharacterState.Move.Run && aim != CharacterState.Aim.Aim && !reloadingInProgress) charState.runTrigger = true;
                    // runTrigger is latched while Run is held under the conditions above and
                    // cleared only when Run is released, so a press made before the Walk-to-Run
                    // conditions hold can still start a run once they do.
                    if((command.buttons & Input.Buttons.Run) == 0 && (prevButtons & Input.Buttons.Run) != 0) charState.runTrigger = false;

                    // Hold-breath follows the button on every command, with no edge detection.
                    charState.holdBreathTrigger = (command.buttons & Input.Buttons.HoldBreath) != 0;

                    // Move state transitions

                    switch(charState.move) {
                    // Idle becomes Walk as soon as any direction key is held.
                    case CharacterState.Move.Idle:
                        if(moving) {
                            move = CharacterState.Move.Walk;
                        }
                        break;
                    case CharacterState.Move.Walk:
                        if(moving) {
                            var endurance = gs.tables.endurance.GetCopy(avatarID);
                            // Running needs movement with a forward component (Y > 0, so forward
                            // diagonals count), no Shoot, no burst weapon, enough endurance, and
                            // room to stand or already standing; with endurance 40 against
                            // enduranceRequiredToRun 50 the avatar keeps walking even with Run
                            // held.
                            if(!weapon.isBurst && !shoot && localDirection.Y > 0 && endurance.endurance >= charSheetParams.enduranceRequiredToRun && (charController.canStand || charState.body == CharacterState.Body.Normal)) {
                               // A latched runTrigger is consumed when the run starts; otherwise a
                               // Jump press while Run is held also starts a run and leaves the
                               // trigger as it is.
                               if (charState.runTrigger) {
                                    move = CharacterState.Move.Run;
                                    charState.runTrigger = false;
                               }
                               else if (toJump && (command.buttons & Input.Buttons.Run) != 0)
                                   move = CharacterState.Move.Run;
                            }
                        } else {
                            move = CharacterState.Move.Idle;
                        }
                        break;
                    case CharacterState.Move.Run:
                        if(moving) {

                            // Block run
                            if(toJump) {
                                // A Jump press drops the run to walk but keeps runTrigger set
                                // while Run is held, so the Walk case can switch back to Run on a
                                // later command once its conditions hold.
                                move = CharacterState.Move.Walk;
                                charState.runTrigger = (command.buttons & Input.Buttons.Run) != 0;
                            }
                            else if(run || crouch || aiming || shoot || reload || localDirection.Y <= 0 || changeWeapon)               
                            {   
                                // Any other action that conflicts with running, or losing the
                                // forward component, ends the run and clears the trigger, so Run
                                // must be pressed again.
                                move = CharacterState.Move.Walk;
                                charState.runTrigger = false;
                            }                 

                        } else {
                            // Releasing all direction keys stops the avatar and clears the
                            // trigger.
                            move = CharacterState.Move.Idle;
                            charState.runTrigger = false;
                        }
                        break;
                    }

                    // Fix aimState

                    var runChanged = move == CharacterState.Move.Run || charState.move == CharacterState.Move.Run;
                    // shootingWithEmptyClip becomes true when the current weapon is fully out of
                    // ammo, fire is requested, and the avatar's other weapon slot holds a weapon
                    // with any ammo; it then forces a weapon change and drops aim.
                    var shootingWithEmptyClip = false;

                    // Skipped while a weapon change is already running, so a second change is not
                    // queued on top of it.
                    if(ammo.ammoInClip == 0 && ammo.ammoInInventory == 0 && !changingWeaponInProgress) {
                        if(shoot || weapon.isBurst || (command.buttons & Input.Buttons.Shoot) != 0) {
                                var equipped = new EquippedItem();
                                // The current weapon's equipped row gives its slot; the other slot
                                // is Weapon2 when the current one is Weapon1, and Weapon1 in every
                                // other case.
                                if(gs.tables.equippedItem.TryGetCopy(weaponID, out equipped)) {

                                    var anotherWeaponSlot = equipped.slot == EquipmentSlot.Weapon1 ? EquipmentSlot.Weapon2 : EquipmentSlot.Weapon1;
                                    // The other weapon is found by scanning equipped items for
                                    // this avatar in that slot; 0 means the slot is empty and no
                                    // switch happens.
                                    var anotherAvatarWeaponID = gs.tables.equippedItem.First(c => c.avatar == avatarID && c.slot == anotherWeaponSlot );
                                    if(anotherAvatarWeaponID > 0)
                                    {
                                        var anotherWeaponAmmo = new WeaponAmmo();
                                        if (gs.tables.weaponAmmo.TryGetCopy(anotherAvatarWeaponID, out anotherWeaponAmmo))
                                        {
                                            // Example: current weapon with 0 in clip and 0 in
                                            // inventory, other weapon with 0 in clip and 20 in
                                            // inventory, gives true.
                                            shootingWithEmptyClip = anotherWeaponAmmo.ammoInClip > 0 || anotherWeaponAmmo.ammoInInventory != 0;
                                        }
                                    }
                                }
                        }
                    }

                    // Aim state transitions

                    if(aim == CharacterState.Aim.Idle) {
                        // Aim toggles: from Idle a fresh Aim press enters aiming unless a reload
                        // is running, except on one-by-one reload weapons that can still fire.
                        if(aiming && (!reloadingInProgress || shouldSemiReload)) {
                            aim = CharacterState.Aim.Aim;
                        }
                    }
                    else
                    {
                        // From Aim, a second Aim press, running or starting or stopping a run
                        // (runChanged), a reload, a weapon-change press, an automatic switch off
                        // an empty weapon, or a QTE return aim to Idle.
                        if(aiming || runChanged || reloadingInProgress || changeWeapon || shootingWithEmptyClip || QTE)
                        {
                            aim = CharacterState.Aim.Idle;
                        }
                    }


                    // Process actions

                    if(!QTE)
                    { 
                        // Actions in this block are produced only outside a QTE; the
                        // cancel-reload, move, QTE, state-change and suicide actions after it are
                        // still produced during one.
                        if (toJump)
                        {
                            var jumpCD = gs.tables.jumpCooldown.GetCopy(avatarID);
                            // The check uses the body state stored before this command, so a
                            // crouched avatar pressing Jump stands this tick but does not jump
                            // until a later press; jumpCD.power must also reach jumpCDMinToJump.
                            if(charState.body == CharacterState.Body.Normal && jumpCD.power >= charSheetParams.jumpCDMinToJump)
                            {
                                jump = true;
                            }
                            else
                            {
                                jump = false;
                            }
                        }
                        // Firing needs Shoot held, no reload or weapon change running, a cooldown
                        // value of at least 1 and no active knife; clip ammo is not checked here.
                        if(shoot && !reloadingInProgress && !changingWeaponInProgress && shootCooldown.value >= 1 && !knifeActive) {
                            var shootAction = gs.NewInputAction( command.observeTime, avatarID );
                            action.shotAction.Add(shootAction);
                        }
                        // A reload is requested by a fresh Reload press without Shoot, or
                        // automatically when the clip is empty and the avatar was not running at
                        // the start of this command.
                        if((reload && !shoot) || (ammo.ammoInClip == 0 && charState.move != CharacterState.Move.Run))
                        {
                            // It still needs no reload or change in progress, spare ammo and a
                            // clip below capacity; clip 0 of weaponAmmoInClip 30 with 60 in
                            // inventory queues a reload with no key pressed, while clip 30 of 30
                            // never does.
                            if(!reloadingInProgress && !changingWeaponInProgress && ammo.ammoInInventory > 0 && ammo.ammoInClip < charSheetParams.weaponAmmoInClip)
                            {
                                var reloadAction = gs.NewInputAction( command.observeTime, avatarID );
                                action.startReloadingWeapon.Add( reloadAction );
                            }
                        }
                        // && binds tighter than ||, so a Change Weapon press switches only when
                        // not shooting and not on a burst weapon, while shootingWithEmptyClip
                        // switches regardless.
                        if(changeWeapon && !shoot && !weapon.isBurst || shootingWithEmptyClip)
                        {
                            var changeWepanAction = gs.NewInputAction( command.observeTime, avatarID );
                            action.startChangingWeapon.Add( changeWepanAction );
                        }
                        // Either consumable press runs all three item queries; an item is used
                        // only if its equipped slot matches a pressed toggle, so pressing both can
                        // use one item from each slot.
                        if(consumeToggle0 || consumeToggle1)
                        {	
                            //use of mines
                            var avatarPosition = gs.tables.transformation.GetCopy(avatarID).position;
                            var avatarDir = gs.tables.look.GetCopy(avatarID).dir;

                            // The mine's damage and distance values come from the character sheet,
                            // while its detection range and activation time come from the mine
                            // item row.
                            var mineMinDamage = charSheetParams.mineMinDamage;
                            var mineMaxDamage = charSheetParams.mineMaxDamage;
                            var mineMinDamageDistance = charSheetParams.mineMinDamageDistance;
                            var mineMaxDamageDistance = charSheetParams.mineMaxDamageDistance;
                            var explosionDelay = charSheetParams.mineExplosionDelay.ToTicks();

                            queryMine.Exec(gs.tables, tmpIdList, gs.items, ( ulong equippedItemID, ref MineBag mineBag, ref EquippedItem equipped, ulong aID, ref ES.EmptyIdComponent empty, ulong mineID, ref Common.Mine mine ) => {
                                // An empty bag places nothing; otherwise the amount is decremented
                                // through the ref parameter, so the stored bag shrinks by one per
                                // placement.
                                if(mineBag.amount > 0)
                                {
                                    if((consumeToggle0 && equipped.slot == EquipmentSlot.Consumeable_0) || (consumeToggle1 && equipped.slot == EquipmentSlot.Consumeable_1))
                                    {
                                        // Detection range is stored squared for comparison with
                                        // squared distances, so a range of 3 gives 9; activation
                                        // time is the current tick plus the mine's activation time
                                        // in ticks.
                                        gs.inputActions.placeMine.Add(gs.tables.gameEntity.Next(), new PlaceMine() {
                                            owner = avatarID,
                                            position = avatarPosition,
                                            minDamage = mineMinDamage,
                                            maxDamage = mineMaxDamage,
                                            detectionRangeSq = mine.detectionRange * mine.detectionRange,
                                            minDamageDistance = mineMinDamageDistance,
                                            maxDamageDistance = mineMaxDamageDistance,
                                            activationTime = gs.Time + mine.activationTime.ToTicks(),
                                            explosionDelay = explosionDelay,
                                            item = equipped.item
                                        });
                                        mineBag.amount--;
                                    }
                                }
                            } );
                            //use of beacons
                            var beaconDetectionRangeSq = charSheetParams.beaconDetectionRange * charSheetParams.beaconDetectionRange;
                            // Beacons use the character sheet's detection range, squared the same
                            // way, rather than a value from the beacon item row.
                            queryBeacon.Exec( gs.tables, tmpIdList, gs.items, ( ulong equippedItemID, ref BeaconBag beaconBag, ref EquippedItem equipped, ulong aID, ref ES.EmptyIdComponent empty, ulong beaconID, ref Common.Beacon beacon ) => {
                                if(beaconBag.amount > 0)
                                {
                                    if((consumeToggle0 && equipped.slot == EquipmentSlot.Consumeable_0) || (consumeToggle1 && equipped.slot == EquipmentSlot.Consumeable_1))
                                    {
                                        gs.inputActions.placeBeacon.Add(gs.tables.gameEntity.Next(), new PlaceBeacon() {
                                            owner = avatarID,
                                            position = avatarPosition,                                   
                                            detectionRangeSq = beaconDetectionRangeSq
                                        });
                                        beaconBag.amount--;
                                    }
                                }
                            });
                            //use of grenade
                            queryGrenade.Exec(gs.tables, tmpIdList, gs.items, ( ulong equippedItemID, ref GrenadeBag grenadeBag, ref EquippedItem equipped, ulong aID, ref ES.EmptyIdComponent empty, ulong grenadeID, ref Common.Grenade grenade ) => {
                                // Grenades follow the same bag and slot rules; explosionTime takes
                                // the grenade's activationTime as stored.
                                if(grenadeBag.amount > 0)
                                {
                                    if((consumeToggle0 && equipped.slot == EquipmentSlot.Consumeable_0) || (consumeToggle1 && equipped.slot == EquipmentSlot.Consumeable_1))
                                    {
                                        gs.inputActions.throwGrenade.Add(gs.tables.gameEntity.Next(), new ThrowGrenade() {
                                            owner = avatarID,
                                            itemId = equipped.item,
                                            explosionTime = grenade.activationTime
                                        });
                                        grenadeBag.amount--;
                                    }
                                }
                            });
                        }
                        if(knife)
                        {
                            // Knife and pickup actions carry only observe time and avatar; the
                            // knife press was edge-triggered, while pickup is issued on every
                            // command with Pickup held.
                            var knifeAction = gs.NewInputAction(command.observeTime, avatarID);
                            action.knifeAction.Add(knifeAction);									
                        }
                        if(takeDrop)
                        {
                            var pickupAction = gs.NewInputAction(command.observeTime, avatarID);
                            action.takeDropAction.Add(pickupAction);
                        }
                    }

                    // A running reload is cancelled by a weapon-change press, a run change, a QTE,
                    // an active knife, or, on one-by-one reload weapons that can still fire, by
                    // aiming or shooting; this sits outside the non-QTE block so a QTE can cancel
                    // it.
                    if(reloadingInProgress) {
                        if(changeWeapon || runChanged || (shouldSemiReload && (aiming || shoot)) || (QTE || knifeActive)) {
                            var cancelReloadingWeapon = gs.NewInputAction(command.observeTime, avatarID);
                            action.cancelReloadingWeapon.Add( cancelReloadingWeapon );
                        }
                    }

                    // A move action is queued for every accepted command, even with no keys held
                    // or during a QTE, so look angles and the hit mannequin are passed on each
                    // tick; jump stays false unless set above.
                    var moveActionId = gs.NewInputAction( command.observeTime, avatarID );
                    action.moveAction.Add( moveActionId, new MoveAction { pitch = command.pitch, yaw = command.yaw, jump = jump, wishDirection = localDirection, mannequinAtGunPoint = command.hitMannequinID, hitBoxType = command.hitBoxType } );            

                    // Queue state changes as actions

                    if((command.buttons & Input.Buttons.Qte) != 0)
                    {
                        // The QTE action is keyed by the avatar id itself rather than by a new
                        // input action id, and is added on each command with the Qte button held.
                        action.qteAction.Add(avatarID);
                    }

                    // Only real differences from the stored state are emitted, so an unchanged
                    // move, body or aim state queues nothing.
                    if(charState.move != move) {
                        var moveStateActionId = gs.NewInputAction( command.observeTime, avatarID );
                        action.changeMoveState.Add( moveStateActionId, new ChangeMoveState { state = move } );
                    }

                    if(charState.body != body) {
                        var bodyStateActionId = gs.NewInputAction( command.observeTime, avatarID );
                        action.changeBodyState.Add( bodyStateActionId, new ChangeBodyState { state = body } );
                    }

                    if(charState.aim != aim) {
                        var aimStateActionId = gs.NewInputAction( command.observeTime, avatarID );
                        action.changeAimState.Add( aimStateActionId, new ChangeAimState { state = aim } );
                    }

                    // Suicide is level-triggered and queued on each command with the button held.
                    if((command.buttons & Input.Buttons.Suicide) != 0) {
                        var suicideActionId = gs.NewInputAction( command.observeTime, avatarID );
                        action.suicide.Add( suicideActionId, new Suicide { suicider = avatarID } );
                    }

                }   );

            }

            /// <summary>
            /// Field types mirror the query chain, and each Exec lambda must list ids and
            /// components in the same order.
            /// </summary>
            public ES.Query.Entity1JoinTo0By0<ES.IdTables>.E1Components1c<ES.EmptyIdComponent>.Entity2JoinTo1ByID<GameStateTables>.E2Components5ccccc<CharacterController, CharacterState, ShootCooldown, CharacterSheetParams, CurrentWeapon>.Entity3JoinTo2By5<GameStateTables>.E3Components4cccc<Weapon, WeaponAmmo, Reloading, ChangingWeapon>.Prepared query;

            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<MineBag, EquippedItem>.Entity2JoinTo1By2<ES.IdTables>.E2Components1c<ES.EmptyIdComponent>.Entity3JoinTo1By2<ItemTables>.E3Components1c<Common.Mine>.Prepared queryMine;
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<BeaconBag, EquippedItem>.Entity2JoinTo1By2<ES.IdTables>.E2Components1c<ES.EmptyIdComponent>.Entity3JoinTo1By2<ItemTables>.E3Components1c<Common.Beacon>.Prepared queryBeacon;
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components2cc<GrenadeBag, EquippedItem>.Entity2JoinTo1By2<ES.IdTables>.E2Components1c<ES.EmptyIdComponent>.Entity3JoinTo1By2<ItemTables>.E3Components1c<Common.Grenade>.Prepared queryGrenade;
            /// <summary>
            /// Scratch id list, refilled per Process call with the command's avatar and passed to
            /// all four queries to limit them to that avatar.
            /// </summary>
            public ES.IdTables tmpIdList;
        }

        #endregion

        #region Deferred start aiming and reloading

        private sealed class DeferredCommands {

            public void Process(GameState gs) {

                // Clear old input actions

                gs.inputActions.Clear();

                // Each deferred reload row becomes a fresh startReloadingWeapon action with the
                // same observe time and character.
                queryDeferredReloading.Exec(gs.tables, (ulong actionID, ref InputAction startDeferredReloading) =>
                {
                    var reloadAction = gs.NewInputAction(startDeferredReloading.observeTime, startDeferredReloading.character);
                    gs.inputActions.startReloadingWeapon.Add(reloadAction);

                });
                // Each deferred aim row becomes a change of aim state to Aim.
                queryDeferredAiming.Exec(gs.tables, (ulong actionID, ref InputAction startDeferredAiming) =>
                {
                    var information = gs.NewInputAction(startDeferredAiming.observeTime, startDeferredAiming.character);
                    gs.inputActions.changeAimState.Add(information, new ChangeAimState
                    {
                        state = CharacterState.Aim.Aim
                    });
                });

                // The deferred tables are emptied after re-issuing, so each deferred entry
                // produces its action once.
                gs.tables.startDeferredReloading.Clear();
                gs.tables.startDeferredAiming.Clear();
            }


            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<InputAction>.Prepared queryDeferredReloading;
            public ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<InputAction>.Prepared queryDeferredAiming;
        }

        #endregion

        #region Process input actions

        private sealed class InputActions {
            public void Process(GameState gs) {

                // For each MoveAction, the joined InputAction's character supplies the transform,
                // look, controller, sheet parameters and state rows, all written by ref.
                query.Exec(gs.inputActions, gs.tables, (ulong actionID, ref MoveAction moveAction, ref InputAction action, ulong charID, ref Transformation transform, ref Look look, ref CharacterController controller, ref CharacterSheetParams charSheetParams, ref CharacterState charState) => {

                    var yaw = moveAction.yaw;
                    var pitch = moveAction.pitch;          

                    // Look takes both pitch and yaw, while the body transform takes yaw only, so
                    // the avatar turns horizontally without tilting.
                    look.dir = Quaternion.FromEuler(new Vector3(pitch, yaw, 0));
                    look.yaw = yaw;
                    look.pitch = pitch;
                    transform.rotationAngle = yaw;
                    transform.rotation = Quaternion.FromEuler(new Vector3(0, yaw, 0));

                    // freeze is reset on every action and set again only while a qteFight or
                    // qteResult row exists, so the avatar unfreezes once the QTE rows are gone.
                    controller.freeze = false;
                    if (gs.tables.qteFight.Exists(charID)) {
                        BEPUutilities.Vector3 attacker_mannequin_pos = gs.tables.qteFight.GetCopy(charID).attackerPos;
                        // During a QTE the client's yaw is overridden: the body turns toward the
                        // attacker's position with the vertical part ignored, and rotationAngle is
                        // recomputed from that rotation so both agree; look keeps the client's
                        // angles.
                        transform.rotation = Quaternion.LookRotationZeroY(attacker_mannequin_pos - transform.position);
                        transform.rotationAngle = (float)transform.rotation.ToEuler().Y;
                        controller.freeze = true;
                    }
                    else if (gs.tables.qteResult.Exists(charID))
                    {
                        BEPUutilities.Vector3 attacker_mannequin_pos = gs.tables.qteResult.GetCopy(charID).attackerPos;
                        transform.rotation = Quaternion.LookRotationZeroY(attacker_mannequin_pos - transform.position);
                        transform.rotationAngle = (float)transform.rotation.ToEuler().Y;
                        controller.freeze = true;
                    }

                    // Aiming switches all three speed limits to the aim variants from the
                    // character sheet, based on the stored aim state.
                    if (charState.aim == CharacterState.Aim.Aim) 
                    {
                        controller.speedLimitForward = charSheetParams.speedLimitForwardAim;
                        controller.speedLimitSide = charSheetParams.speedLimitSideAim;
                        controller.speedLimitBackward = charSheetParams.speedLimitBackwardAim;
                    }
                    else
                    {
                        controller.speedLimitForward = charSheetParams.speedLimitForward;
                        controller.speedLimitSide = charSheetParams.speedLimitSide;
                        controller.speedLimitBackward = charSheetParams.speedLimitBackward;
                    }

                    controller.maxAirSpeed = charSheetParams.maxAirSpeed;
                    // lookRotation takes transform.rotation after any QTE override, so a frozen
                    // avatar's controller faces the attacker.
                    controller.wishDirection = moveAction.wishDirection;
                    controller.lookRotation = transform.rotation;
                    controller.jump = moveAction.jump;
                    controller.landingFrictionMutiplier = charSheetParams.landingFrictionMultiplier;
                } );
            }

            public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<MoveAction, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components5ccccc<Transformation, Look, CharacterController, CharacterSheetParams, CharacterState>.Prepared query;
        }

        #endregion

        #region Change body state

        private sealed partial class ChangeBodyStateSystem {
            /// <summary>
            /// Joins each ChangeBodyState action through its character to the character state and,
            /// by the same id, to the mannequin row.
            /// </summary>
            public ES.Query.Entity1JoinTo0By0<InputActionTables>.E1Components2cc<ChangeBodyState, InputAction>.Entity2JoinTo1By2<GameStateTables>.E2Components1c<CharacterState>.Entity3JoinTo2ByID<GameStateTables>.E3Components1c<Mannequin>.Prepared query;
        }

        #endregion
    }
}
