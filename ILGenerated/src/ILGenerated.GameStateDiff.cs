/*
 * Computes the changes between two snapshots of the game-state tables and passes them to an
 * ES.TablePacker. It works in two passes. The first calls Diff once for each of the 57 tables,
 * with fixed indices 0 to 56. The second walks the tables' columns in order, calling ProcessPatch
 * with the same index and one column entry from ES.TableColumnsPatcher<T>.diff. Before most column
 * calls it writes encoding settings into limits, and for reference columns it also sets
 * patcher.referredIDs and referredIDCount. Settings that are not rewritten carry over, so the
 * order of these calls affects how columns are encoded.
 */
using Common.Game;
using Utility = Common.Utility;

namespace ILGenerated {
	public static partial class ILGenerated {
		/// <summary>
		/// The eid argument is not read anywhere in the body. Both sets are cast to
		/// GameStateTables, so callers must pass sets of that kind.
		/// </summary>
		public static void DoDiff(ES.TablePacker packer, int eid, ES.TableSet<GameStateTables> curSet, ES.TableSet<GameStateTables> nextSet) {
			// patcher holds the reference-table fields (referredIDs, referredIDCount, users,
			// items) that the reference columns below read and overwrite.
			var patcher = packer.columnPatcher;
			// Every sign, exponent and bits assignment below goes through this local, taken from
			// patcher.size once at the start.
			var limits = patcher.size;
			// The casts give named access to each table. A table's field name (for example
			// cardsToUse) does not always match its row type (CardToUse).
			var cur = (GameStateTables)curSet;
			var next = (GameStateTables)nextSet;
			// Table pass: each table pair gets a fixed index. The column pass below passes the
			// same index again for that table, for example 32 for health and 56 for zombie. All
			// Diff calls finish before the first ProcessPatch call.
			packer.Diff(0, cur.aiming, next.aiming);
			packer.Diff(1, cur.allowRespawn, next.allowRespawn);
			packer.Diff(2, cur.avatar, next.avatar);
			packer.Diff(3, cur.avatarLoadout, next.avatarLoadout);
			packer.Diff(4, cur.beacon, next.beacon);
			packer.Diff(5, cur.beaconBag, next.beaconBag);
			packer.Diff(6, cur.bodyVelocity, next.bodyVelocity);
			packer.Diff(7, cur.burningState, next.burningState);
			packer.Diff(8, cur.cardsToUse, next.cardsToUse);
			packer.Diff(9, cur.changingWeapon, next.changingWeapon);
			packer.Diff(10, cur.characterController, next.characterController);
			packer.Diff(11, cur.characterControllerDesc, next.characterControllerDesc);
			packer.Diff(12, cur.characterSheet, next.characterSheet);
			packer.Diff(13, cur.characterState, next.characterState);
			packer.Diff(14, cur.characterStateCards, next.characterStateCards);
			packer.Diff(15, cur.client, next.client);
			packer.Diff(16, cur.connectionRating, next.connectionRating);
			packer.Diff(17, cur.corpse, next.corpse);
			packer.Diff(18, cur.currentWeapon, next.currentWeapon);
			packer.Diff(19, cur.currentWeaponCard, next.currentWeaponCard);
			packer.Diff(20, cur.damageMarker, next.damageMarker);
			packer.Diff(21, cur.deathLog, next.deathLog);
			packer.Diff(22, cur.detected, next.detected);
			packer.Diff(23, cur.drop, next.drop);
			packer.Diff(24, cur.equippedItem, next.equippedItem);
			packer.Diff(25, cur.equippedPossession, next.equippedPossession);
			packer.Diff(26, cur.explosionEffect, next.explosionEffect);
			packer.Diff(27, cur.flinch, next.flinch);
			packer.Diff(28, cur.grenade, next.grenade);
			packer.Diff(29, cur.grenadeBag, next.grenadeBag);
			packer.Diff(30, cur.grenadeState, next.grenadeState);
			packer.Diff(31, cur.hands, next.hands);
			packer.Diff(32, cur.health, next.health);
			packer.Diff(33, cur.hitIndicator, next.hitIndicator);
			packer.Diff(34, cur.jumpCooldown, next.jumpCooldown);
			packer.Diff(35, cur.kick, next.kick);
			packer.Diff(36, cur.kickMessage, next.kickMessage);
			packer.Diff(37, cur.knifeState, next.knifeState);
			packer.Diff(38, cur.look, next.look);
			packer.Diff(39, cur.mannequin, next.mannequin);
			packer.Diff(40, cur.mine, next.mine);
			packer.Diff(41, cur.mineBag, next.mineBag);
			packer.Diff(42, cur.pickupEffect, next.pickupEffect);
			packer.Diff(43, cur.qteFight, next.qteFight);
			packer.Diff(44, cur.qteResult, next.qteResult);
			packer.Diff(45, cur.reloading, next.reloading);
			packer.Diff(46, cur.shootCooldown, next.shootCooldown);
			packer.Diff(47, cur.startDeferredAiming, next.startDeferredAiming);
			packer.Diff(48, cur.startDeferredReloading, next.startDeferredReloading);
			packer.Diff(49, cur.transformation, next.transformation);
			packer.Diff(50, cur.weapon, next.weapon);
			packer.Diff(51, cur.weaponAmmo, next.weaponAmmo);
			packer.Diff(52, cur.weaponHitEffect, next.weaponHitEffect);
			packer.Diff(53, cur.weaponMod, next.weaponMod);
			packer.Diff(54, cur.weaponShotEffect, next.weaponShotEffect);
			packer.Diff(55, cur.weaponTrigger, next.weaponTrigger);
			// zombie, at 56, is the last index. Any new table would need a new index in this pass
			// and the same index in its column calls.
			packer.Diff(56, cur.zombie, next.zombie);

			limits.sign = 0; limits.exponent = 7; limits.bits = 9; // Aiming.angle
			packer.ProcessPatch(0, cur.aiming, next.aiming, ES.TableColumnsPatcher<Aiming>.diff[0]);
			
			// Only bits changes here. This call still runs with sign 0 and exponent 7 from the
			// Aiming column.
			limits.bits = 24; // AllowRespawn.time
			packer.ProcessPatch(1, cur.allowRespawn, next.allowRespawn, ES.TableColumnsPatcher<AllowRespawn>.diff[0]);
			
			limits.bits = 24; // AllowRespawn.endTime
			packer.ProcessPatch(1, cur.allowRespawn, next.allowRespawn, ES.TableColumnsPatcher<AllowRespawn>.diff[1]);
			
			packer.ProcessPatch(1, cur.allowRespawn, next.allowRespawn, ES.TableColumnsPatcher<AllowRespawn>.diff[2]);
			
			// Reference column: the IDs come from the client table of next, not cur. The ID list
			// and the count must be assigned before the line below, which reads the count.
			patcher.referredIDs = next.client.ids; patcher.referredIDCount = next.client.count; // Avatar.clientID
			// The width is derived from the count just assigned, so it follows the number of
			// client rows in next. A change in that row count between frames can change the width
			// used here.
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(2, cur.avatar, next.avatar, ES.TableColumnsPatcher<Avatar>.diff[0]);
			
			limits.bits = 24; // Avatar.hitFlags
			packer.ProcessPatch(2, cur.avatar, next.avatar, ES.TableColumnsPatcher<Avatar>.diff[1]);
			
			limits.bits = 64; // Avatar.rewardPossibilities
			packer.ProcessPatch(2, cur.avatar, next.avatar, ES.TableColumnsPatcher<Avatar>.diff[2]);
			
			// This reference list is taken from patcher.users rather than from either table set,
			// so it does not depend on cur or next.
			patcher.referredIDs = patcher.users.loadout.ids; patcher.referredIDCount = patcher.users.loadout.count; // AvatarLoadout.activeLoadoutPlayer
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(3, cur.avatarLoadout, next.avatarLoadout, ES.TableColumnsPatcher<AvatarLoadout>.diff[0]);
			
			// Beacon.avatar refers to rows of next.avatar. The bits value derived below replaces
			// the 24 that AllowRespawn and Avatar left behind.
			patcher.referredIDs = next.avatar.ids; patcher.referredIDCount = next.avatar.count; // Beacon.avatar
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(4, cur.beacon, next.beacon, ES.TableColumnsPatcher<Beacon>.diff[0]);
			
			limits.bits = 32; // BeaconBag.count
			packer.ProcessPatch(5, cur.beaconBag, next.beaconBag, ES.TableColumnsPatcher<BeaconBag>.diff[0]);
			
			limits.sign = 1; limits.exponent = 4; limits.bits = 6; // BodyVelocity.overhead
			packer.ProcessPatch(6, cur.bodyVelocity, next.bodyVelocity, ES.TableColumnsPatcher<BodyVelocity>.diff[0]);
			
			limits.bits = 24; // BurningState.endTime
			packer.ProcessPatch(7, cur.burningState, next.burningState, ES.TableColumnsPatcher<BurningState>.diff[0]);
			
			// CardToUse.value is given 64 bits, and the next column replaces that with a
			// reference-derived width.
			limits.bits = 64; // CardToUse.value
			packer.ProcessPatch(8, cur.cardsToUse, next.cardsToUse, ES.TableColumnsPatcher<CardToUse>.diff[0]);
			
			// CardToUse.sheet refers to the characterSheet table of next.
			patcher.referredIDs = next.characterSheet.ids; patcher.referredIDCount = next.characterSheet.count; // CardToUse.sheet
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(8, cur.cardsToUse, next.cardsToUse, ES.TableColumnsPatcher<CardToUse>.diff[1]);
			
			limits.bits = 24; // ChangingWeapon.startTime
			packer.ProcessPatch(9, cur.changingWeapon, next.changingWeapon, ES.TableColumnsPatcher<ChangingWeapon>.diff[0]);
			
			limits.bits = 2; // ChangingWeapon.phase
			packer.ProcessPatch(9, cur.changingWeapon, next.changingWeapon, ES.TableColumnsPatcher<ChangingWeapon>.diff[1]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[0]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[1]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[2]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[3]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[4]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[5]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[6]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[7]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[8]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[9]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[10]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[11]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[12]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[13]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[14]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[15]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[16]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[17]);
			
			packer.ProcessPatch(10, cur.characterController, next.characterController, ES.TableColumnsPatcher<CharacterController>.diff[18]);
			
			// The first assignment after the CharacterController run. Settings added here would
			// not affect those columns.
			limits.bits = 64; // CharacterControllerDesc.creationTime
			packer.ProcessPatch(11, cur.characterControllerDesc, next.characterControllerDesc, ES.TableColumnsPatcher<CharacterControllerDesc>.diff[0]);
			
			limits.bits = 64; // CharacterSheet.revision
			packer.ProcessPatch(12, cur.characterSheet, next.characterSheet, ES.TableColumnsPatcher<CharacterSheet>.diff[0]);
			
			limits.bits = 1; // CharacterState.isAlive
			// The characterState table uses the Common.CharacterState row type here, not a type
			// from Common.Game.
			packer.ProcessPatch(13, cur.characterState, next.characterState, ES.TableColumnsPatcher<Common.CharacterState>.diff[0]);
			
			limits.bits = 1; // CharacterState.isDetected
			packer.ProcessPatch(13, cur.characterState, next.characterState, ES.TableColumnsPatcher<Common.CharacterState>.diff[1]);
			
			limits.bits = 2; // CharacterState.isInputActive
			packer.ProcessPatch(13, cur.characterState, next.characterState, ES.TableColumnsPatcher<Common.CharacterState>.diff[2]);
			
			limits.bits = 2; // CharacterState.isSprinting
			packer.ProcessPatch(13, cur.characterState, next.characterState, ES.TableColumnsPatcher<Common.CharacterState>.diff[3]);
			
			limits.bits = 2; // CharacterState.isStunned
			packer.ProcessPatch(13, cur.characterState, next.characterState, ES.TableColumnsPatcher<Common.CharacterState>.diff[4]);
			
			limits.bits = 2; // CharacterState.canShoot
			packer.ProcessPatch(13, cur.characterState, next.characterState, ES.TableColumnsPatcher<Common.CharacterState>.diff[5]);
			
			// All three CharacterStateCards columns refer to next.cardsToUse. Each one repeats the
			// assignment, so each column stays correct even if its neighbours are reordered or
			// removed.
			patcher.referredIDs = next.cardsToUse.ids; patcher.referredIDCount = next.cardsToUse.count; // CharacterStateCards.sheet
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(14, cur.characterStateCards, next.characterStateCards, ES.TableColumnsPatcher<CharacterStateCards>.diff[0]);
			
			// This repeats the previous assignment exactly, so the width matches the one used for
			// the sheet column.
			patcher.referredIDs = next.cardsToUse.ids; patcher.referredIDCount = next.cardsToUse.count; // CharacterStateCards.useable
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(14, cur.characterStateCards, next.characterStateCards, ES.TableColumnsPatcher<CharacterStateCards>.diff[1]);
			
			patcher.referredIDs = next.cardsToUse.ids; patcher.referredIDCount = next.cardsToUse.count; // CharacterStateCards.equipped
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(14, cur.characterStateCards, next.characterStateCards, ES.TableColumnsPatcher<CharacterStateCards>.diff[2]);
			
			limits.bits = 3; // Client.protocolVersion
			packer.ProcessPatch(15, cur.client, next.client, ES.TableColumnsPatcher<Client>.diff[0]);
			
			limits.bits = 64; // Client.connectTime
			packer.ProcessPatch(15, cur.client, next.client, ES.TableColumnsPatcher<Client>.diff[1]);
			
			limits.bits = 6; // ConnectionRating.bad
			packer.ProcessPatch(16, cur.connectionRating, next.connectionRating, ES.TableColumnsPatcher<ConnectionRating>.diff[0]);
			
			limits.bits = 24; // Corpse.time
			packer.ProcessPatch(17, cur.corpse, next.corpse, ES.TableColumnsPatcher<Corpse>.diff[0]);
			
			limits.bits = 3; // Corpse.numShots
			packer.ProcessPatch(17, cur.corpse, next.corpse, ES.TableColumnsPatcher<Corpse>.diff[1]);
			
			// CurrentWeapon.weapon and CurrentWeaponCard.weapon both take their width from the row
			// count of next.weapon.
			patcher.referredIDs = next.weapon.ids; patcher.referredIDCount = next.weapon.count; // CurrentWeapon.weapon
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(18, cur.currentWeapon, next.currentWeapon, ES.TableColumnsPatcher<CurrentWeapon>.diff[0]);
			
			patcher.referredIDs = next.weapon.ids; patcher.referredIDCount = next.weapon.count; // CurrentWeaponCard.weapon
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(19, cur.currentWeaponCard, next.currentWeaponCard, ES.TableColumnsPatcher<CurrentWeaponCard>.diff[0]);
			
			// The card and slot columns both refer to next.cardsToUse, so the width follows the
			// count of cardsToUse rows in next.
			patcher.referredIDs = next.cardsToUse.ids; patcher.referredIDCount = next.cardsToUse.count; // CurrentWeaponCard.card
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(19, cur.currentWeaponCard, next.currentWeaponCard, ES.TableColumnsPatcher<CurrentWeaponCard>.diff[1]);
			
			patcher.referredIDs = next.cardsToUse.ids; patcher.referredIDCount = next.cardsToUse.count; // CurrentWeaponCard.slot
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(19, cur.currentWeaponCard, next.currentWeaponCard, ES.TableColumnsPatcher<CurrentWeaponCard>.diff[2]);
			
			// After this reference column, referredIDs stays pointed at next.avatar until the next
			// reference column reassigns it. Plain columns in between leave it unchanged.
			patcher.referredIDs = next.avatar.ids; patcher.referredIDCount = next.avatar.count; // DamageMarker.avatar
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(20, cur.damageMarker, next.damageMarker, ES.TableColumnsPatcher<DamageMarker>.diff[0]);
			
			limits.bits = 24; // DamageMarker.time
			packer.ProcessPatch(20, cur.damageMarker, next.damageMarker, ES.TableColumnsPatcher<DamageMarker>.diff[1]);
			
			limits.sign = 1; limits.exponent = 5; limits.bits = 10; // DamageMarker.angle
			packer.ProcessPatch(20, cur.damageMarker, next.damageMarker, ES.TableColumnsPatcher<DamageMarker>.diff[2]);
			
			limits.bits = 24; // DeathLog.time
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[0]);
			
			limits.bits = 3; // DeathLog.death
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[1]);
			
			// DeathLog's third column has no assignment and runs with bits 3 from DeathLog.death
			// on the line above.
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[2]);
			
			limits.bits = 64; // DeathLog.killer
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[3]);
			
			limits.bits = 64; // DeathLog.flags
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[4]);
			
			limits.bits = 64; // DeathLog.weaponDef
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[5]);
			
			limits.bits = 64; // DeathLog.weaponAim
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[6]);
			
			limits.bits = 64; // DeathLog.weaponTrigger
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[7]);
			
			limits.bits = 64; // DeathLog.weaponHitEffect
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[8]);
			
			limits.bits = 64; // DeathLog.weaponShotEffect
			packer.ProcessPatch(21, cur.deathLog, next.deathLog, ES.TableColumnsPatcher<DeathLog>.diff[9]);
			
			// Detected.avatar and Detected.attacker both refer to rows of next.avatar.
			patcher.referredIDs = next.avatar.ids; patcher.referredIDCount = next.avatar.count; // Detected.avatar
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(22, cur.detected, next.detected, ES.TableColumnsPatcher<Detected>.diff[0]);
			
			patcher.referredIDs = next.avatar.ids; patcher.referredIDCount = next.avatar.count; // Detected.attacker
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(22, cur.detected, next.detected, ES.TableColumnsPatcher<Detected>.diff[1]);
			
			limits.bits = 64; // Drop.toGroundTime
			packer.ProcessPatch(23, cur.drop, next.drop, ES.TableColumnsPatcher<Drop>.diff[0]);
			
			limits.bits = 64; // Drop.wait
			packer.ProcessPatch(23, cur.drop, next.drop, ES.TableColumnsPatcher<Drop>.diff[1]);
			
			limits.bits = 1; // Drop.isGround
			packer.ProcessPatch(23, cur.drop, next.drop, ES.TableColumnsPatcher<Drop>.diff[2]);
			
			patcher.referredIDs = next.avatar.ids; patcher.referredIDCount = next.avatar.count; // EquippedItem.avatar
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(24, cur.equippedItem, next.equippedItem, ES.TableColumnsPatcher<EquippedItem>.diff[0]);
			
			// Items come from patcher.items, which is held by the patcher rather than by the table
			// sets.
			patcher.referredIDs = patcher.items.item.ids; patcher.referredIDCount = patcher.items.item.count; // EquippedItem.item
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(24, cur.equippedItem, next.equippedItem, ES.TableColumnsPatcher<EquippedItem>.diff[1]);
			
			// After a reference-derived width, this column returns to a fixed width of 9.
			limits.bits = 9; // EquippedItem.slot
			packer.ProcessPatch(24, cur.equippedItem, next.equippedItem, ES.TableColumnsPatcher<EquippedItem>.diff[2]);
			
			// EquippedPossesion is the row type name used by this table and is kept as spelled.
			patcher.referredIDs = patcher.users.possession.ids; patcher.referredIDCount = patcher.users.possession.count; // EquippedPossesion.player
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(25, cur.equippedPossession, next.equippedPossession, ES.TableColumnsPatcher<EquippedPossesion>.diff[0]);
			
			limits.bits = 24; // ExplosionEffect.startTime
			packer.ProcessPatch(26, cur.explosionEffect, next.explosionEffect, ES.TableColumnsPatcher<ExplosionEffect>.diff[0]);
			
			// ExplosionEffect's second column has no assignment and runs with bits 24 from
			// startTime.
			packer.ProcessPatch(26, cur.explosionEffect, next.explosionEffect, ES.TableColumnsPatcher<ExplosionEffect>.diff[1]);
			
			limits.bits = 24; // Flinch.endTime
			packer.ProcessPatch(27, cur.flinch, next.flinch, ES.TableColumnsPatcher<Flinch>.diff[0]);
			
			limits.bits = 64; // Grenade.throwTime
			packer.ProcessPatch(28, cur.grenade, next.grenade, ES.TableColumnsPatcher<Grenade>.diff[0]);
			
			limits.bits = 64; // Grenade.attackTime
			packer.ProcessPatch(28, cur.grenade, next.grenade, ES.TableColumnsPatcher<Grenade>.diff[1]);
			
			limits.bits = 64; // Grenade.explodeTime
			packer.ProcessPatch(28, cur.grenade, next.grenade, ES.TableColumnsPatcher<Grenade>.diff[2]);
			
			limits.bits = 32; // GrenadeBag.count
			packer.ProcessPatch(29, cur.grenadeBag, next.grenadeBag, ES.TableColumnsPatcher<GrenadeBag>.diff[0]);
			
			limits.bits = 24; // GrenadeState.endRestTime
			packer.ProcessPatch(30, cur.grenadeState, next.grenadeState, ES.TableColumnsPatcher<GrenadeState>.diff[0]);
			
			limits.bits = 24; // GrenadeState.endThrowTime
			packer.ProcessPatch(30, cur.grenadeState, next.grenadeState, ES.TableColumnsPatcher<GrenadeState>.diff[1]);
			
			// Each GrenadeState column sets its own width: 24, 24, 64, then 2.
			limits.bits = 64; // GrenadeState.isThrowing
			packer.ProcessPatch(30, cur.grenadeState, next.grenadeState, ES.TableColumnsPatcher<GrenadeState>.diff[2]);
			
			limits.bits = 2; // GrenadeState.phase
			packer.ProcessPatch(30, cur.grenadeState, next.grenadeState, ES.TableColumnsPatcher<GrenadeState>.diff[3]);
			
			limits.bits = 24; // Hands.restartTime
			packer.ProcessPatch(31, cur.hands, next.hands, ES.TableColumnsPatcher<Hands>.diff[0]);
			
			limits.bits = 2; // Hands.mode
			packer.ProcessPatch(31, cur.hands, next.hands, ES.TableColumnsPatcher<Hands>.diff[1]);
			
			// Health gives current and previous values the same widths (11 and 12), so health and
			// prevHealth are encoded alike, as are lowHealth and prevLowHealth.
			limits.bits = 11; // Health.health
			packer.ProcessPatch(32, cur.health, next.health, ES.TableColumnsPatcher<Health>.diff[0]);
			
			limits.bits = 12; // Health.lowHealth
			packer.ProcessPatch(32, cur.health, next.health, ES.TableColumnsPatcher<Health>.diff[1]);
			
			limits.bits = 24; // Health.timeOfDeath
			packer.ProcessPatch(32, cur.health, next.health, ES.TableColumnsPatcher<Health>.diff[2]);
			
			limits.bits = 11; // Health.prevHealth
			packer.ProcessPatch(32, cur.health, next.health, ES.TableColumnsPatcher<Health>.diff[3]);
			
			limits.bits = 12; // Health.prevLowHealth
			packer.ProcessPatch(32, cur.health, next.health, ES.TableColumnsPatcher<Health>.diff[4]);
			
			limits.bits = 24; // HitIndicator.time
			packer.ProcessPatch(33, cur.hitIndicator, next.hitIndicator, ES.TableColumnsPatcher<HitIndicator>.diff[0]);
			
			// HitIndicator's second column inherits bits 24 from HitIndicator.time.
			packer.ProcessPatch(33, cur.hitIndicator, next.hitIndicator, ES.TableColumnsPatcher<HitIndicator>.diff[1]);
			
			// JumpCooldown, at index 34, also runs with bits 24 left by HitIndicator. The kick
			// table at index 35 appears only in the Diff pass and has no column call, so the
			// column pass continues at 36.
			packer.ProcessPatch(34, cur.jumpCooldown, next.jumpCooldown, ES.TableColumnsPatcher<JumpCooldown>.diff[0]);
			
			// KickMessage.message uses a fixed 32-bit width.
			limits.bits = 32; // KickMessage.message
			packer.ProcessPatch(36, cur.kickMessage, next.kickMessage, ES.TableColumnsPatcher<KickMessage>.diff[0]);
			
			limits.bits = 24; // KnifeState.restartTime
			packer.ProcessPatch(37, cur.knifeState, next.knifeState, ES.TableColumnsPatcher<KnifeState>.diff[0]);
			
			limits.bits = 1; // KnifeState.isAlternative
			packer.ProcessPatch(37, cur.knifeState, next.knifeState, ES.TableColumnsPatcher<KnifeState>.diff[1]);
			
			limits.sign = 1; limits.exponent = 5; limits.bits = 6; // Look.yaw
			packer.ProcessPatch(38, cur.look, next.look, ES.TableColumnsPatcher<Look>.diff[0]);
			
			limits.sign = 0; limits.exponent = 5; limits.bits = 6; // Look.pitch
			packer.ProcessPatch(38, cur.look, next.look, ES.TableColumnsPatcher<Look>.diff[1]);
			
			limits.bits = 64; // Mannequin.creationTime
			packer.ProcessPatch(39, cur.mannequin, next.mannequin, ES.TableColumnsPatcher<Mannequin>.diff[0]);
			
			patcher.referredIDs = next.avatar.ids; patcher.referredIDCount = next.avatar.count; // Mine.avatar
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(40, cur.mine, next.mine, ES.TableColumnsPatcher<Mine>.diff[0]);
			
			limits.sign = 1; limits.exponent = 4; limits.bits = 7; // Mine.detonateRange
			packer.ProcessPatch(40, cur.mine, next.mine, ES.TableColumnsPatcher<Mine>.diff[1]);
			
			limits.bits = 32; // MineBag.count
			packer.ProcessPatch(41, cur.mineBag, next.mineBag, ES.TableColumnsPatcher<MineBag>.diff[0]);
			
			limits.bits = 8; // PickupEffect.timeSeconds
			packer.ProcessPatch(42, cur.pickupEffect, next.pickupEffect, ES.TableColumnsPatcher<PickupEffect>.diff[0]);
			
			patcher.referredIDs = next.avatar.ids; patcher.referredIDCount = next.avatar.count; // PickupEffect.avatar
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(42, cur.pickupEffect, next.pickupEffect, ES.TableColumnsPatcher<PickupEffect>.diff[1]);
			
			limits.bits = 1; // PickupEffect.isObjective
			packer.ProcessPatch(42, cur.pickupEffect, next.pickupEffect, ES.TableColumnsPatcher<PickupEffect>.diff[2]);
			
			limits.bits = 64; // QteFight.time
			packer.ProcessPatch(43, cur.qteFight, next.qteFight, ES.TableColumnsPatcher<QteFight>.diff[0]);
			
			packer.ProcessPatch(43, cur.qteFight, next.qteFight, ES.TableColumnsPatcher<QteFight>.diff[1]);
			
			limits.bits = 24; // QteFight.start
			packer.ProcessPatch(43, cur.qteFight, next.qteFight, ES.TableColumnsPatcher<QteFight>.diff[2]);
			
			limits.bits = 24; // QteFight.end
			packer.ProcessPatch(43, cur.qteFight, next.qteFight, ES.TableColumnsPatcher<QteFight>.diff[3]);
			
			packer.ProcessPatch(43, cur.qteFight, next.qteFight, ES.TableColumnsPatcher<QteFight>.diff[4]);
			
			// QteResult's first column runs with bits 24 left by QteFight.end.
			packer.ProcessPatch(44, cur.qteResult, next.qteResult, ES.TableColumnsPatcher<QteResult>.diff[0]);
			
			limits.bits = 24; // QteResult.time
			packer.ProcessPatch(44, cur.qteResult, next.qteResult, ES.TableColumnsPatcher<QteResult>.diff[1]);
			
			limits.bits = 24; // Reloading.time
			packer.ProcessPatch(45, cur.reloading, next.reloading, ES.TableColumnsPatcher<Reloading>.diff[0]);
			
			limits.bits = 4; // Reloading.state
			packer.ProcessPatch(45, cur.reloading, next.reloading, ES.TableColumnsPatcher<Reloading>.diff[1]);
			
			limits.bits = 24; // Reloading.progress
			packer.ProcessPatch(45, cur.reloading, next.reloading, ES.TableColumnsPatcher<Reloading>.diff[2]);
			
			limits.bits = 3; // Reloading.phase
			packer.ProcessPatch(45, cur.reloading, next.reloading, ES.TableColumnsPatcher<Reloading>.diff[3]);
			
			// ShootCooldown runs with bits 3 from Reloading.phase.
			packer.ProcessPatch(46, cur.shootCooldown, next.shootCooldown, ES.TableColumnsPatcher<ShootCooldown>.diff[0]);
			
			// Tables 47 and 48 share the InputAction row type. Both calls use that type's first
			// column entry, each with its own table index and its own 64-bit assignment.
			limits.bits = 64; // InputAction.triggerCountDown
			packer.ProcessPatch(47, cur.startDeferredAiming, next.startDeferredAiming, ES.TableColumnsPatcher<InputAction>.diff[0]);
			
			// The width is restated for the second InputAction table, so it does not depend on the
			// call above.
			limits.bits = 64; // InputAction.triggerCountDown
			packer.ProcessPatch(48, cur.startDeferredReloading, next.startDeferredReloading, ES.TableColumnsPatcher<InputAction>.diff[0]);
			
			// Transformation sets sign, exponent and bits for both of its columns: yaw 1, 6, 10
			// and pitch 0, 5, 8. These are the last sign and exponent assignments in the method.
			limits.sign = 1; limits.exponent = 6; limits.bits = 10; // Transformation.yaw
			packer.ProcessPatch(49, cur.transformation, next.transformation, ES.TableColumnsPatcher<Transformation>.diff[0]);
			
			limits.sign = 0; limits.exponent = 5; limits.bits = 8; // Transformation.pitch
			packer.ProcessPatch(49, cur.transformation, next.transformation, ES.TableColumnsPatcher<Transformation>.diff[1]);
			
			// Weapon's first three columns have no assignment. They run with bits 8, sign 0 and
			// exponent 5 from Transformation.pitch until Weapon.accuracy sets 7.
			packer.ProcessPatch(50, cur.weapon, next.weapon, ES.TableColumnsPatcher<Weapon>.diff[0]);
			
			packer.ProcessPatch(50, cur.weapon, next.weapon, ES.TableColumnsPatcher<Weapon>.diff[1]);
			
			packer.ProcessPatch(50, cur.weapon, next.weapon, ES.TableColumnsPatcher<Weapon>.diff[2]);
			
			// From here through the end of the method, sign 0 and exponent 5 remain in effect,
			// because only bits is assigned after this.
			limits.bits = 7; // Weapon.accuracy
			packer.ProcessPatch(50, cur.weapon, next.weapon, ES.TableColumnsPatcher<Weapon>.diff[3]);
			
			// Weapon.avatar refers to next.avatar, and its width follows the avatar count in next.
			patcher.referredIDs = next.avatar.ids; patcher.referredIDCount = next.avatar.count; // Weapon.avatar
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(50, cur.weapon, next.weapon, ES.TableColumnsPatcher<Weapon>.diff[4]);
			
			limits.bits = 24; // Weapon.LastShotTimestamp
			packer.ProcessPatch(50, cur.weapon, next.weapon, ES.TableColumnsPatcher<Weapon>.diff[5]);
			
			limits.bits = 10; // WeaponAmmo.clip
			packer.ProcessPatch(51, cur.weaponAmmo, next.weaponAmmo, ES.TableColumnsPatcher<WeaponAmmo>.diff[0]);
			
			limits.bits = 10; // WeaponAmmo.backpack
			packer.ProcessPatch(51, cur.weaponAmmo, next.weaponAmmo, ES.TableColumnsPatcher<WeaponAmmo>.diff[1]);
			
			packer.ProcessPatch(51, cur.weaponAmmo, next.weaponAmmo, ES.TableColumnsPatcher<WeaponAmmo>.diff[2]);
			
			packer.ProcessPatch(52, cur.weaponHitEffect, next.weaponHitEffect, ES.TableColumnsPatcher<WeaponHitEffect>.diff[0]);
			
			limits.bits = 3; // WeaponHitEffect.counter
			packer.ProcessPatch(52, cur.weaponHitEffect, next.weaponHitEffect, ES.TableColumnsPatcher<WeaponHitEffect>.diff[1]);
			
			// WeaponHitEffect.sourceAvatarID refers to next.avatar. The hitTime column after it
			// switches back to a fixed 24 bits.
			patcher.referredIDs = next.avatar.ids; patcher.referredIDCount = next.avatar.count; // WeaponHitEffect.sourceAvatarID
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(52, cur.weaponHitEffect, next.weaponHitEffect, ES.TableColumnsPatcher<WeaponHitEffect>.diff[2]);
			
			limits.bits = 24; // WeaponHitEffect.hitTime
			packer.ProcessPatch(52, cur.weaponHitEffect, next.weaponHitEffect, ES.TableColumnsPatcher<WeaponHitEffect>.diff[3]);
			
			// WeaponMod.mod refers to patcher.items.weaponModifier. WeaponMod.weapon, right after,
			// refers to next.weapon, so each column resets both referredIDs and the width.
			patcher.referredIDs = patcher.items.weaponModifier.ids; patcher.referredIDCount = patcher.items.weaponModifier.count; // WeaponMod.mod
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(53, cur.weaponMod, next.weaponMod, ES.TableColumnsPatcher<WeaponMod>.diff[0]);
			
			patcher.referredIDs = next.weapon.ids; patcher.referredIDCount = next.weapon.count; // WeaponMod.weapon
			limits.bits = Utility.CalcUsedBits(patcher.referredIDCount);
			packer.ProcessPatch(53, cur.weaponMod, next.weaponMod, ES.TableColumnsPatcher<WeaponMod>.diff[1]);
			
			limits.bits = 24; // WeaponShotEffect.shootTime
			packer.ProcessPatch(54, cur.weaponShotEffect, next.weaponShotEffect, ES.TableColumnsPatcher<WeaponShotEffect>.diff[0]);
			
			// Both WeaponTrigger columns have no assignment and run with bits 24 from
			// WeaponShotEffect.shootTime.
			packer.ProcessPatch(55, cur.weaponTrigger, next.weaponTrigger, ES.TableColumnsPatcher<WeaponTrigger>.diff[0]);
			
			packer.ProcessPatch(55, cur.weaponTrigger, next.weaponTrigger, ES.TableColumnsPatcher<WeaponTrigger>.diff[1]);
			
			// Zombie's four columns each set their own width: 64, 1, 4 and 24. Their result does
			// not depend on what came before, apart from sign 0 and exponent 5.
			limits.bits = 64; // Zombie.creationTime
			packer.ProcessPatch(56, cur.zombie, next.zombie, ES.TableColumnsPatcher<Zombie>.diff[0]);
			
			limits.bits = 1; // Zombie.isZombie
			packer.ProcessPatch(56, cur.zombie, next.zombie, ES.TableColumnsPatcher<Zombie>.diff[1]);
			
			limits.bits = 4; // Zombie.requestedNewAppearanceIndex
			packer.ProcessPatch(56, cur.zombie, next.zombie, ES.TableColumnsPatcher<Zombie>.diff[2]);
			
			limits.bits = 24; // Zombie.lastZombiefiedTime
			// Last column call. The settings in limits and patcher.referredIDs are left as this
			// and earlier calls set them, with referredIDs still pointing at next.weapon from
			// WeaponMod.weapon.
			packer.ProcessPatch(56, cur.zombie, next.zombie, ES.TableColumnsPatcher<Zombie>.diff[3]);
		}
	}
}
