/*
 * Keeps two game-state table sets in step and moves one set through a bit stream. DoCopyTableSet
 * makes the first set take on the contents of the second, table by table, and DoMergeTableSet
 * folds the second into the first. In both, four entity fields that carry a nextID are set by
 * plain assignment instead of a table method. DoPackFull writes 57 of the tables into a BitPacker,
 * and DoUnpackFull reads the same 57 back in the same order with the same type arguments, so the
 * two lists must change together. Tables left out of both lists are not touched by packing or
 * unpacking.
 */
namespace ILGenerated
{
	public static partial class ILGenerated
	{
		/// <summary>
		/// Treats a as the destination and b as the source, and only a is changed. Each table on a
		/// is told to Copy from its counterpart on b, with one explicit line per field in
		/// alphabetical order. The method keeps no state of its own, and both a and b must be
		/// non-null.
		/// </summary>
		public static void DoCopyTableSet(Common.Game.GameStateTables a, Common.Game.GameStateTables b)
		{
			// Each line hands the source table to the destination table's Copy. The table field on
			// a is never reassigned, so whatever the destination ends up holding is decided by
			// that table's Copy.
			a.aiming.Copy(b.aiming);
			a.allowRespawn.Copy(b.allowRespawn);
			a.attack.Copy(b.attack);
			// attackEntity is the first of four fields, along with gameEntity, killedEnemyEntity
			// and mapEntity, that are set with = instead of through Copy. DoMergeTableSet handles
			// the same four by comparing nextID.
			a.attackEntity = b.attackEntity;
			a.avatar.Copy(b.avatar);
			a.avatarLoadout.Copy(b.avatarLoadout);
			a.barrelDirection.Copy(b.barrelDirection);
			a.beacon.Copy(b.beacon);
			a.beaconBag.Copy(b.beaconBag);
			a.body.Copy(b.body);
			a.bodyVelocity.Copy(b.bodyVelocity);
			a.burningState.Copy(b.burningState);
			a.cardsToUse.Copy(b.cardsToUse);
			a.changingWeapon.Copy(b.changingWeapon);
			a.character.Copy(b.character);
			a.characterController.Copy(b.characterController);
			a.characterControllerDesc.Copy(b.characterControllerDesc);
			a.characterSheet.Copy(b.characterSheet);
			a.characterSheetParams.Copy(b.characterSheetParams);
			a.characterState.Copy(b.characterState);
			a.characterStateCards.Copy(b.characterStateCards);
			a.client.Copy(b.client);
			a.commonKillCount.Copy(b.commonKillCount);
			a.connectionRating.Copy(b.connectionRating);
			a.consume.Copy(b.consume);
			a.corpse.Copy(b.corpse);
			a.createAvatar.Copy(b.createAvatar);
			a.currentWeapon.Copy(b.currentWeapon);
			a.currentWeaponCard.Copy(b.currentWeaponCard);
			a.damage.Copy(b.damage);
			a.damageMarker.Copy(b.damageMarker);
			a.damageShock.Copy(b.damageShock);
			a.death.Copy(b.death);
			a.deathLog.Copy(b.deathLog);
			a.destroyAvatar.Copy(b.destroyAvatar);
			a.detected.Copy(b.detected);
			a.drop.Copy(b.drop);
			a.endurance.Copy(b.endurance);
			a.equipAvatarLoadout.Copy(b.equipAvatarLoadout);
			a.equippedItem.Copy(b.equippedItem);
			a.equippedPossession.Copy(b.equippedPossession);
			a.explosion.Copy(b.explosion);
			a.explosionEffect.Copy(b.explosionEffect);
			a.flinch.Copy(b.flinch);
			a.forgeMegaCardWeapon.Copy(b.forgeMegaCardWeapon);
			// gameEntity is the second entity field assigned directly and not through Copy.
			a.gameEntity = b.gameEntity;
			a.gameTime.Copy(b.gameTime);
			a.grenade.Copy(b.grenade);
			a.grenadeBag.Copy(b.grenadeBag);
			a.grenadeState.Copy(b.grenadeState);
			a.gunKickState.Copy(b.gunKickState);
			a.hands.Copy(b.hands);
			a.health.Copy(b.health);
			a.hitIndicator.Copy(b.hitIndicator);
			a.jumpCooldown.Copy(b.jumpCooldown);
			a.kick.Copy(b.kick);
			a.kickMessage.Copy(b.kickMessage);
			a.killedEnemy.Copy(b.killedEnemy);
			// killedEnemyEntity is the third entity field taken over by plain assignment.
			a.killedEnemyEntity = b.killedEnemyEntity;
			a.knifeState.Copy(b.knifeState);
			a.lastHeadShotTime.Copy(b.lastHeadShotTime);
			a.lastKiller.Copy(b.lastKiller);
			a.locator.Copy(b.locator);
			a.locatorDesc.Copy(b.locatorDesc);
			a.look.Copy(b.look);
			a.mannequin.Copy(b.mannequin);
			// mapEntity is the last of the four entity fields assigned with =.
			a.mapEntity = b.mapEntity;
			a.marker.Copy(b.marker);
			a.mine.Copy(b.mine);
			a.mineBag.Copy(b.mineBag);
			a.movementController.Copy(b.movementController);
			a.movementControllerDesc.Copy(b.movementControllerDesc);
			a.pickupEffect.Copy(b.pickupEffect);
			a.possessionDeterioration.Copy(b.possessionDeterioration);
			a.qte.Copy(b.qte);
			a.qteDesc.Copy(b.qteDesc);
			a.qteFight.Copy(b.qteFight);
			a.qteFightAvailability.Copy(b.qteFightAvailability);
			a.qteResult.Copy(b.qteResult);
			a.queryVisible.Copy(b.queryVisible);
			a.regeneration.Copy(b.regeneration);
			a.reloading.Copy(b.reloading);
			a.respawnAvatar.Copy(b.respawnAvatar);
			a.responseVisible.Copy(b.responseVisible);
			a.rngState.Copy(b.rngState);
			a.shootCooldown.Copy(b.shootCooldown);
			a.shot.Copy(b.shot);
			a.sniperSway.Copy(b.sniperSway);
			a.spawnPoint.Copy(b.spawnPoint);
			a.spawnZombie.Copy(b.spawnZombie);
			a.spawnZone.Copy(b.spawnZone);
			a.spreadState.Copy(b.spreadState);
			a.startDeferredAiming.Copy(b.startDeferredAiming);
			a.startDeferredReloading.Copy(b.startDeferredReloading);
			a.target.Copy(b.target);
			a.transformation.Copy(b.transformation);
			a.useConsumables.Copy(b.useConsumables);
			a.viewKickState.Copy(b.viewKickState);
			a.weapon.Copy(b.weapon);
			a.weaponAmmo.Copy(b.weaponAmmo);
			a.weaponHitEffect.Copy(b.weaponHitEffect);
			a.weaponMod.Copy(b.weaponMod);
			a.weaponShotEffect.Copy(b.weaponShotEffect);
			a.weaponTrigger.Copy(b.weaponTrigger);
			a.zombie.Copy(b.zombie);
			a.zombieCommanderDesc.Copy(b.zombieCommanderDesc);
			a.zombieCommanderState.Copy(b.zombieCommanderState);
			a.zombieDesc.Copy(b.zombieDesc);
			// zombieSpawnPoint closes the list. Nothing loops over the fields, so a table added to
			// the set needs its own line here and in DoMergeTableSet, or it is silently skipped.
			a.zombieSpawnPoint.Copy(b.zombieSpawnPoint);
		}
		/// <summary>
		/// Folds b into a, and a alone is changed. Each table on a calls Merge with the matching
		/// table on b, and what Merge keeps for a given table is up to that table's type. Only the
		/// four entity fields have their rule written out in this method.
		/// </summary>
		public static void DoMergeTableSet(Common.Game.GameStateTables a, Common.Game.GameStateTables b)
		{
			// Nothing here is overwritten outright except where the nextID tests below pick b's
			// entity value.
			a.aiming.Merge(b.aiming);
			a.allowRespawn.Merge(b.allowRespawn);
			a.attack.Merge(b.attack);
			// Keeps whichever attackEntity has the lower nextID. With a at 12 and b at 9, 12 > 9
			// is true, so a takes b's value. With a at 9 and b at 12, or with both at 9, a keeps
			// its own value because the test is strict.
			if (a.attackEntity.nextID > b.attackEntity.nextID)
				a.attackEntity = b.attackEntity;
			a.avatar.Merge(b.avatar);
			a.avatarLoadout.Merge(b.avatarLoadout);
			a.barrelDirection.Merge(b.barrelDirection);
			a.beacon.Merge(b.beacon);
			a.beaconBag.Merge(b.beaconBag);
			a.body.Merge(b.body);
			a.bodyVelocity.Merge(b.bodyVelocity);
			a.burningState.Merge(b.burningState);
			a.cardsToUse.Merge(b.cardsToUse);
			a.changingWeapon.Merge(b.changingWeapon);
			a.character.Merge(b.character);
			a.characterController.Merge(b.characterController);
			a.characterControllerDesc.Merge(b.characterControllerDesc);
			a.characterSheet.Merge(b.characterSheet);
			a.characterSheetParams.Merge(b.characterSheetParams);
			a.characterState.Merge(b.characterState);
			a.characterStateCards.Merge(b.characterStateCards);
			a.client.Merge(b.client);
			a.commonKillCount.Merge(b.commonKillCount);
			a.connectionRating.Merge(b.connectionRating);
			a.consume.Merge(b.consume);
			a.corpse.Merge(b.corpse);
			a.createAvatar.Merge(b.createAvatar);
			a.currentWeapon.Merge(b.currentWeapon);
			a.currentWeaponCard.Merge(b.currentWeaponCard);
			a.damage.Merge(b.damage);
			a.damageMarker.Merge(b.damageMarker);
			a.damageShock.Merge(b.damageShock);
			a.death.Merge(b.death);
			a.deathLog.Merge(b.deathLog);
			a.destroyAvatar.Merge(b.destroyAvatar);
			a.detected.Merge(b.detected);
			a.drop.Merge(b.drop);
			a.endurance.Merge(b.endurance);
			a.equipAvatarLoadout.Merge(b.equipAvatarLoadout);
			a.equippedItem.Merge(b.equippedItem);
			a.equippedPossession.Merge(b.equippedPossession);
			a.explosion.Merge(b.explosion);
			a.explosionEffect.Merge(b.explosionEffect);
			a.flinch.Merge(b.flinch);
			a.forgeMegaCardWeapon.Merge(b.forgeMegaCardWeapon);
			// Applies the same lowest-nextID rule to gameEntity. On a tie, a keeps its own value.
			if (a.gameEntity.nextID > b.gameEntity.nextID)
				a.gameEntity = b.gameEntity;
			a.gameTime.Merge(b.gameTime);
			a.grenade.Merge(b.grenade);
			a.grenadeBag.Merge(b.grenadeBag);
			a.grenadeState.Merge(b.grenadeState);
			a.gunKickState.Merge(b.gunKickState);
			a.hands.Merge(b.hands);
			a.health.Merge(b.health);
			a.hitIndicator.Merge(b.hitIndicator);
			a.jumpCooldown.Merge(b.jumpCooldown);
			a.kick.Merge(b.kick);
			a.kickMessage.Merge(b.kickMessage);
			a.killedEnemy.Merge(b.killedEnemy);
			// Applies the same strict lowest-nextID rule to killedEnemyEntity. For example, a at 5
			// and b at 3 gives a b's value.
			if (a.killedEnemyEntity.nextID > b.killedEnemyEntity.nextID)
				a.killedEnemyEntity = b.killedEnemyEntity;
			a.knifeState.Merge(b.knifeState);
			a.lastHeadShotTime.Merge(b.lastHeadShotTime);
			a.lastKiller.Merge(b.lastKiller);
			a.locator.Merge(b.locator);
			a.locatorDesc.Merge(b.locatorDesc);
			a.look.Merge(b.look);
			a.mannequin.Merge(b.mannequin);
			// Applies the lowest-nextID rule to the last entity field, mapEntity.
			if (a.mapEntity.nextID > b.mapEntity.nextID)
				a.mapEntity = b.mapEntity;
			a.marker.Merge(b.marker);
			a.mine.Merge(b.mine);
			a.mineBag.Merge(b.mineBag);
			a.movementController.Merge(b.movementController);
			a.movementControllerDesc.Merge(b.movementControllerDesc);
			a.pickupEffect.Merge(b.pickupEffect);
			a.possessionDeterioration.Merge(b.possessionDeterioration);
			a.qte.Merge(b.qte);
			a.qteDesc.Merge(b.qteDesc);
			a.qteFight.Merge(b.qteFight);
			a.qteFightAvailability.Merge(b.qteFightAvailability);
			a.qteResult.Merge(b.qteResult);
			a.queryVisible.Merge(b.queryVisible);
			a.regeneration.Merge(b.regeneration);
			a.reloading.Merge(b.reloading);
			a.respawnAvatar.Merge(b.respawnAvatar);
			a.responseVisible.Merge(b.responseVisible);
			a.rngState.Merge(b.rngState);
			a.shootCooldown.Merge(b.shootCooldown);
			a.shot.Merge(b.shot);
			a.sniperSway.Merge(b.sniperSway);
			a.spawnPoint.Merge(b.spawnPoint);
			a.spawnZombie.Merge(b.spawnZombie);
			a.spawnZone.Merge(b.spawnZone);
			a.spreadState.Merge(b.spreadState);
			a.startDeferredAiming.Merge(b.startDeferredAiming);
			a.startDeferredReloading.Merge(b.startDeferredReloading);
			a.target.Merge(b.target);
			a.transformation.Merge(b.transformation);
			a.useConsumables.Merge(b.useConsumables);
			a.viewKickState.Merge(b.viewKickState);
			a.weapon.Merge(b.weapon);
			a.weaponAmmo.Merge(b.weaponAmmo);
			a.weaponHitEffect.Merge(b.weaponHitEffect);
			a.weaponMod.Merge(b.weaponMod);
			a.weaponShotEffect.Merge(b.weaponShotEffect);
			a.weaponTrigger.Merge(b.weaponTrigger);
			a.zombie.Merge(b.zombie);
			a.zombieCommanderDesc.Merge(b.zombieCommanderDesc);
			a.zombieCommanderState.Merge(b.zombieCommanderState);
			a.zombieDesc.Merge(b.zombieDesc);
			// Like DoCopyTableSet, this method has no loop, so a new table must be added here by
			// hand.
			a.zombieSpawnPoint.Merge(b.zombieSpawnPoint);
		}
		/// <summary>
		/// Writes a subset of the tables, 57 calls in all, into the packer b. Each call's type
		/// argument names the row type of that table. The order of calls here is the order the
		/// tables are laid down, and DoUnpackFull relies on it.
		/// </summary>
		public static void DoPackFull(ES.TableSet<Common.Game.GameStateTables> a, Common.BitPacker b)
		{
			// The cast to GameStateTables is what gives access to the named table fields used
			// below.
			var tables = (Common.Game.GameStateTables)a;
			// aiming is written first, so reading it must also be the first call in DoUnpackFull.
			ES.TablePacker.PackFull<Common.Game.Aiming>(tables.aiming, b);
			ES.TablePacker.PackFull<Common.Game.AllowRespawn>(tables.allowRespawn, b);
			ES.TablePacker.PackFull<Common.Game.Avatar>(tables.avatar, b);
			ES.TablePacker.PackFull<Common.Game.AvatarLoadout>(tables.avatarLoadout, b);
			ES.TablePacker.PackFull<Common.Game.Beacon>(tables.beacon, b);
			ES.TablePacker.PackFull<Common.Game.BeaconBag>(tables.beaconBag, b);
			ES.TablePacker.PackFull<Common.Game.BodyVelocity>(tables.bodyVelocity, b);
			ES.TablePacker.PackFull<Common.Game.BurningState>(tables.burningState, b);
			// cardsToUse is packed with the singular CardToUse as its type argument. The same
			// argument must be used on the unpack side.
			ES.TablePacker.PackFull<Common.Game.CardToUse>(tables.cardsToUse, b);
			ES.TablePacker.PackFull<Common.Game.ChangingWeapon>(tables.changingWeapon, b);
			ES.TablePacker.PackFull<Common.Game.CharacterController>(tables.characterController, b);
			ES.TablePacker.PackFull<Common.Game.CharacterControllerDesc>(tables.characterControllerDesc, b);
			ES.TablePacker.PackFull<Common.Game.CharacterSheet>(tables.characterSheet, b);
			// characterState is the one table here whose row type comes from Common rather than
			// Common.Game.
			ES.TablePacker.PackFull<Common.CharacterState>(tables.characterState, b);
			ES.TablePacker.PackFull<Common.Game.CharacterStateCards>(tables.characterStateCards, b);
			ES.TablePacker.PackFull<Common.Game.Client>(tables.client, b);
			ES.TablePacker.PackFull<Common.Game.ConnectionRating>(tables.connectionRating, b);
			ES.TablePacker.PackFull<Common.Game.Corpse>(tables.corpse, b);
			ES.TablePacker.PackFull<Common.Game.CurrentWeapon>(tables.currentWeapon, b);
			ES.TablePacker.PackFull<Common.Game.CurrentWeaponCard>(tables.currentWeaponCard, b);
			ES.TablePacker.PackFull<Common.Game.DamageMarker>(tables.damageMarker, b);
			ES.TablePacker.PackFull<Common.Game.DeathLog>(tables.deathLog, b);
			ES.TablePacker.PackFull<Common.Game.Detected>(tables.detected, b);
			ES.TablePacker.PackFull<Common.Game.Drop>(tables.drop, b);
			ES.TablePacker.PackFull<Common.Game.EquippedItem>(tables.equippedItem, b);
			// equippedPossession uses EquippedPossesion as its type argument, spelled as written,
			// and DoUnpackFull uses the same spelling.
			ES.TablePacker.PackFull<Common.Game.EquippedPossesion>(tables.equippedPossession, b);
			ES.TablePacker.PackFull<Common.Game.ExplosionEffect>(tables.explosionEffect, b);
			ES.TablePacker.PackFull<Common.Game.Flinch>(tables.flinch, b);
			ES.TablePacker.PackFull<Common.Game.Grenade>(tables.grenade, b);
			ES.TablePacker.PackFull<Common.Game.GrenadeBag>(tables.grenadeBag, b);
			ES.TablePacker.PackFull<Common.Game.GrenadeState>(tables.grenadeState, b);
			ES.TablePacker.PackFull<Common.Game.Hands>(tables.hands, b);
			ES.TablePacker.PackFull<Common.Game.Health>(tables.health, b);
			ES.TablePacker.PackFull<Common.Game.HitIndicator>(tables.hitIndicator, b);
			ES.TablePacker.PackFull<Common.Game.JumpCooldown>(tables.jumpCooldown, b);
			ES.TablePacker.PackFull<Common.Game.Kick>(tables.kick, b);
			ES.TablePacker.PackFull<Common.Game.KickMessage>(tables.kickMessage, b);
			ES.TablePacker.PackFull<Common.Game.KnifeState>(tables.knifeState, b);
			ES.TablePacker.PackFull<Common.Game.Look>(tables.look, b);
			ES.TablePacker.PackFull<Common.Game.Mannequin>(tables.mannequin, b);
			ES.TablePacker.PackFull<Common.Game.Mine>(tables.mine, b);
			ES.TablePacker.PackFull<Common.Game.MineBag>(tables.mineBag, b);
			ES.TablePacker.PackFull<Common.Game.PickupEffect>(tables.pickupEffect, b);
			ES.TablePacker.PackFull<Common.Game.QteFight>(tables.qteFight, b);
			ES.TablePacker.PackFull<Common.Game.QteResult>(tables.qteResult, b);
			ES.TablePacker.PackFull<Common.Game.Reloading>(tables.reloading, b);
			ES.TablePacker.PackFull<Common.Game.ShootCooldown>(tables.shootCooldown, b);
			// startDeferredAiming and startDeferredReloading share the InputAction row type and
			// are written one after the other. If their order differed from DoUnpackFull, the
			// types would still match and the compiler would report nothing.
			ES.TablePacker.PackFull<Common.Game.InputAction>(tables.startDeferredAiming, b);
			ES.TablePacker.PackFull<Common.Game.InputAction>(tables.startDeferredReloading, b);
			ES.TablePacker.PackFull<Common.Game.Transformation>(tables.transformation, b);
			ES.TablePacker.PackFull<Common.Game.Weapon>(tables.weapon, b);
			ES.TablePacker.PackFull<Common.Game.WeaponAmmo>(tables.weaponAmmo, b);
			ES.TablePacker.PackFull<Common.Game.WeaponHitEffect>(tables.weaponHitEffect, b);
			ES.TablePacker.PackFull<Common.Game.WeaponMod>(tables.weaponMod, b);
			ES.TablePacker.PackFull<Common.Game.WeaponShotEffect>(tables.weaponShotEffect, b);
			ES.TablePacker.PackFull<Common.Game.WeaponTrigger>(tables.weaponTrigger, b);
			// zombie is the last table written. Tables such as attack, body, damage, gameTime and
			// rngState, and all four entity fields, are not packed at all.
			ES.TablePacker.PackFull<Common.Game.Zombie>(tables.zombie, b);
		}
		/// <summary>
		/// Reads back what DoPackFull wrote, filling each listed table of a from b. Each UnpackFull
		/// call takes its data from the same packer in sequence, so this body must list the same
		/// tables, in the same order, with the same type arguments as DoPackFull.
		/// </summary>
		public static void DoUnpackFull(ES.TableSet<Common.Game.GameStateTables> a, Common.BitPacker b)
		{
			// Uses the same cast as DoPackFull to reach the named table fields.
			var tables = (Common.Game.GameStateTables)a;
			// This must stay the first read, matching the first PackFull call, which is on aiming.
			ES.TablePacker.UnpackFull<Common.Game.Aiming>(tables.aiming, b);
			ES.TablePacker.UnpackFull<Common.Game.AllowRespawn>(tables.allowRespawn, b);
			ES.TablePacker.UnpackFull<Common.Game.Avatar>(tables.avatar, b);
			ES.TablePacker.UnpackFull<Common.Game.AvatarLoadout>(tables.avatarLoadout, b);
			ES.TablePacker.UnpackFull<Common.Game.Beacon>(tables.beacon, b);
			ES.TablePacker.UnpackFull<Common.Game.BeaconBag>(tables.beaconBag, b);
			ES.TablePacker.UnpackFull<Common.Game.BodyVelocity>(tables.bodyVelocity, b);
			ES.TablePacker.UnpackFull<Common.Game.BurningState>(tables.burningState, b);
			ES.TablePacker.UnpackFull<Common.Game.CardToUse>(tables.cardsToUse, b);
			ES.TablePacker.UnpackFull<Common.Game.ChangingWeapon>(tables.changingWeapon, b);
			ES.TablePacker.UnpackFull<Common.Game.CharacterController>(tables.characterController, b);
			ES.TablePacker.UnpackFull<Common.Game.CharacterControllerDesc>(tables.characterControllerDesc, b);
			ES.TablePacker.UnpackFull<Common.Game.CharacterSheet>(tables.characterSheet, b);
			// Uses Common.CharacterState here as well, mirroring the pack side.
			ES.TablePacker.UnpackFull<Common.CharacterState>(tables.characterState, b);
			ES.TablePacker.UnpackFull<Common.Game.CharacterStateCards>(tables.characterStateCards, b);
			ES.TablePacker.UnpackFull<Common.Game.Client>(tables.client, b);
			ES.TablePacker.UnpackFull<Common.Game.ConnectionRating>(tables.connectionRating, b);
			ES.TablePacker.UnpackFull<Common.Game.Corpse>(tables.corpse, b);
			ES.TablePacker.UnpackFull<Common.Game.CurrentWeapon>(tables.currentWeapon, b);
			ES.TablePacker.UnpackFull<Common.Game.CurrentWeaponCard>(tables.currentWeaponCard, b);
			ES.TablePacker.UnpackFull<Common.Game.DamageMarker>(tables.damageMarker, b);
			ES.TablePacker.UnpackFull<Common.Game.DeathLog>(tables.deathLog, b);
			ES.TablePacker.UnpackFull<Common.Game.Detected>(tables.detected, b);
			ES.TablePacker.UnpackFull<Common.Game.Drop>(tables.drop, b);
			ES.TablePacker.UnpackFull<Common.Game.EquippedItem>(tables.equippedItem, b);
			ES.TablePacker.UnpackFull<Common.Game.EquippedPossesion>(tables.equippedPossession, b);
			ES.TablePacker.UnpackFull<Common.Game.ExplosionEffect>(tables.explosionEffect, b);
			ES.TablePacker.UnpackFull<Common.Game.Flinch>(tables.flinch, b);
			ES.TablePacker.UnpackFull<Common.Game.Grenade>(tables.grenade, b);
			ES.TablePacker.UnpackFull<Common.Game.GrenadeBag>(tables.grenadeBag, b);
			ES.TablePacker.UnpackFull<Common.Game.GrenadeState>(tables.grenadeState, b);
			ES.TablePacker.UnpackFull<Common.Game.Hands>(tables.hands, b);
			ES.TablePacker.UnpackFull<Common.Game.Health>(tables.health, b);
			ES.TablePacker.UnpackFull<Common.Game.HitIndicator>(tables.hitIndicator, b);
			ES.TablePacker.UnpackFull<Common.Game.JumpCooldown>(tables.jumpCooldown, b);
			ES.TablePacker.UnpackFull<Common.Game.Kick>(tables.kick, b);
			ES.TablePacker.UnpackFull<Common.Game.KickMessage>(tables.kickMessage, b);
			ES.TablePacker.UnpackFull<Common.Game.KnifeState>(tables.knifeState, b);
			ES.TablePacker.UnpackFull<Common.Game.Look>(tables.look, b);
			ES.TablePacker.UnpackFull<Common.Game.Mannequin>(tables.mannequin, b);
			ES.TablePacker.UnpackFull<Common.Game.Mine>(tables.mine, b);
			ES.TablePacker.UnpackFull<Common.Game.MineBag>(tables.mineBag, b);
			ES.TablePacker.UnpackFull<Common.Game.PickupEffect>(tables.pickupEffect, b);
			ES.TablePacker.UnpackFull<Common.Game.QteFight>(tables.qteFight, b);
			ES.TablePacker.UnpackFull<Common.Game.QteResult>(tables.qteResult, b);
			ES.TablePacker.UnpackFull<Common.Game.Reloading>(tables.reloading, b);
			ES.TablePacker.UnpackFull<Common.Game.ShootCooldown>(tables.shootCooldown, b);
			// These two InputAction tables must be read in the same order they were written.
			// Reading them swapped would load one table's data into the other with no type error.
			ES.TablePacker.UnpackFull<Common.Game.InputAction>(tables.startDeferredAiming, b);
			ES.TablePacker.UnpackFull<Common.Game.InputAction>(tables.startDeferredReloading, b);
			ES.TablePacker.UnpackFull<Common.Game.Transformation>(tables.transformation, b);
			ES.TablePacker.UnpackFull<Common.Game.Weapon>(tables.weapon, b);
			ES.TablePacker.UnpackFull<Common.Game.WeaponAmmo>(tables.weaponAmmo, b);
			ES.TablePacker.UnpackFull<Common.Game.WeaponHitEffect>(tables.weaponHitEffect, b);
			ES.TablePacker.UnpackFull<Common.Game.WeaponMod>(tables.weaponMod, b);
			ES.TablePacker.UnpackFull<Common.Game.WeaponShotEffect>(tables.weaponShotEffect, b);
			ES.TablePacker.UnpackFull<Common.Game.WeaponTrigger>(tables.weaponTrigger, b);
			// This is the last read. Tables not listed, such as gameTime, rngState or the entity
			// fields, keep whatever values a held before this call.
			ES.TablePacker.UnpackFull<Common.Game.Zombie>(tables.zombie, b);
		}
	}
}
