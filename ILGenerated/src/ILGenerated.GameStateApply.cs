/*
 * Runs a patch held by a TablePacker over every table of a pair of game-state table sets, one
 * previous and one current. DoApply works in two phases. First it calls Apply once for each of the
 * 57 tables, indices 0 to 56, passing the previous and current instance of each table. Then it
 * makes one ProcessPatch call per column, passing the table's index, the table pair and a
 * per-column delegate taken from TableColumnsPatcher<T>.apply. Before many of these column calls
 * it writes the sign, exponent and bits fields of the column patcher's size object, and for
 * columns that point into another table it also sets referredIDs and referredIDCount, so the order
 * of the calls carries state from one column to the next.
 */
namespace ILGenerated
{
    using Common;
    using Common.Game;
    using ES;

    /// <summary>
    /// Apply patch to copied tables.
    /// </summary>
    public static partial class ILGenerated
    {
        /// <summary>
        /// Both sets must convert to GameStateTables, because they are cast before any table is
        /// touched. Each table uses the same index in both phases, so index 32 pairs with health in
        /// its Apply call and in every one of its ProcessPatch calls. Keep that pairing if a table
        /// is added or moved.
        /// </summary>
        public static void DoApply(TablePacker p, int mask, TableSet<GameStateTables> previousSet, TableSet<GameStateTables> currentSet)
        {
            // The explicit conversion exposes the named table fields that every call below reads.
            // Both sets are converted the same way, so each call can pass the matching previous
            // and current table of one kind.
            var previous = (GameStateTables)previousSet;
            var current = (GameStateTables)currentSet;
            // cp and size are read once here and reused by every column call. Nothing passes the
            // size fields to ProcessPatch as arguments. They are written in place on the lines
            // that need them, so the values in effect for a column are whatever the most recent
            // write left there.
            var cp = p.columnPatcher;
            var size = cp.size;

            // Table phase: each table, from aiming at 0 to zombie at 56, gets exactly one Apply
            // call before any column is processed. Because this phase finishes first, a reference
            // column below that reads current.client, current.avatar or current.weapon sees a
            // table that has already been through Apply, even when that table's own columns are
            // processed later in the list.
            p.Apply(0, previous.aiming, current.aiming);
            p.Apply(1, previous.allowRespawn, current.allowRespawn);
            p.Apply(2, previous.avatar, current.avatar);
            p.Apply(3, previous.avatarLoadout, current.avatarLoadout);
            p.Apply(4, previous.beacon, current.beacon);
            p.Apply(5, previous.beaconBag, current.beaconBag);
            p.Apply(6, previous.bodyVelocity, current.bodyVelocity);
            p.Apply(7, previous.burningState, current.burningState);
            p.Apply(8, previous.cardsToUse, current.cardsToUse);
            p.Apply(9, previous.changingWeapon, current.changingWeapon);
            p.Apply(10, previous.characterController, current.characterController);
            p.Apply(11, previous.characterControllerDesc, current.characterControllerDesc);
            p.Apply(12, previous.characterSheet, current.characterSheet);
            p.Apply(13, previous.characterState, current.characterState);
            p.Apply(14, previous.characterStateCards, current.characterStateCards);
            // client, index 15, is also the table whose ids and count feed the first avatar
            // column. That avatar column is processed before client's own two columns.
            p.Apply(15, previous.client, current.client);
            p.Apply(16, previous.connectionRating, current.connectionRating);
            p.Apply(17, previous.corpse, current.corpse);
            p.Apply(18, previous.currentWeapon, current.currentWeapon);
            p.Apply(19, previous.currentWeaponCard, current.currentWeaponCard);
            p.Apply(20, previous.damageMarker, current.damageMarker);
            p.Apply(21, previous.deathLog, current.deathLog);
            p.Apply(22, previous.detected, current.detected);
            p.Apply(23, previous.drop, current.drop);
            p.Apply(24, previous.equippedItem, current.equippedItem);
            p.Apply(25, previous.equippedPossession, current.equippedPossession);
            p.Apply(26, previous.explosionEffect, current.explosionEffect);
            p.Apply(27, previous.flinch, current.flinch);
            p.Apply(28, previous.grenade, current.grenade);
            p.Apply(29, previous.grenadeBag, current.grenadeBag);
            p.Apply(30, previous.grenadeState, current.grenadeState);
            p.Apply(31, previous.hands, current.hands);
            p.Apply(32, previous.health, current.health);
            p.Apply(33, previous.hitIndicator, current.hitIndicator);
            p.Apply(34, previous.jumpCooldown, current.jumpCooldown);
            // kick, index 35, gets this Apply call but no ProcessPatch call in the column phase,
            // which goes from jumpCooldown at 34 straight to kickMessage at 36.
            p.Apply(35, previous.kick, current.kick);
            p.Apply(36, previous.kickMessage, current.kickMessage);
            p.Apply(37, previous.knifeState, current.knifeState);
            p.Apply(38, previous.look, current.look);
            p.Apply(39, previous.mannequin, current.mannequin);
            p.Apply(40, previous.mine, current.mine);
            p.Apply(41, previous.mineBag, current.mineBag);
            p.Apply(42, previous.pickupEffect, current.pickupEffect);
            p.Apply(43, previous.qteFight, current.qteFight);
            p.Apply(44, previous.qteResult, current.qteResult);
            p.Apply(45, previous.reloading, current.reloading);
            p.Apply(46, previous.shootCooldown, current.shootCooldown);
            p.Apply(47, previous.startDeferredAiming, current.startDeferredAiming);
            p.Apply(48, previous.startDeferredReloading, current.startDeferredReloading);
            p.Apply(49, previous.transformation, current.transformation);
            p.Apply(50, previous.weapon, current.weapon);
            p.Apply(51, previous.weaponAmmo, current.weaponAmmo);
            p.Apply(52, previous.weaponHitEffect, current.weaponHitEffect);
            p.Apply(53, previous.weaponMod, current.weaponMod);
            p.Apply(54, previous.weaponShotEffect, current.weaponShotEffect);
            p.Apply(55, previous.weaponTrigger, current.weaponTrigger);
            p.Apply(56, previous.zombie, current.zombie);

            // Column phase: each call passes the table index from the Apply phase, the previous
            // and current table, and the delegate for one column, apply[k]. Within a table,
            // columns are processed in k order starting at 0. Any size writes on the same line set
            // the values that column is processed with.
            size.sign = 0; size.exponent = 7; size.bits = 9; p.ProcessPatch(0, previous.aiming, current.aiming, TableColumnsPatcher<Common.Game.Aiming>.apply[0]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(1, previous.allowRespawn, current.allowRespawn, TableColumnsPatcher<Common.Game.AllowRespawn>.apply[0]);
            // apply[1] repeats the settings of apply[0]. apply[2] on the next line writes nothing,
            // so it runs with the sign 0, exponent 24 and bits 24 left here.
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(1, previous.allowRespawn, current.allowRespawn, TableColumnsPatcher<Common.Game.AllowRespawn>.apply[1]);
            p.ProcessPatch(1, previous.allowRespawn, current.allowRespawn, TableColumnsPatcher<Common.Game.AllowRespawn>.apply[2]);
            // Reference column: referredIDs and referredIDCount are pointed at the current client
            // table's ids and count, exponent is set to 0, and bits comes from
            // Utility.CalcUsedBits on that count. The width therefore follows how many rows the
            // referenced table holds at this call, not a fixed number. The same four-part setup is
            // used for every column below that refers to another table.
            cp.referredIDs = current.client.ids; cp.referredIDCount = current.client.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(2, previous.avatar, current.avatar, TableColumnsPatcher<Common.Game.Avatar>.apply[0]);

            // Only the size fields are rewritten here. referredIDs and referredIDCount keep
            // pointing at client's ids until the next reference column replaces them.
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(2, previous.avatar, current.avatar, TableColumnsPatcher<Common.Game.Avatar>.apply[1]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(2, previous.avatar, current.avatar, TableColumnsPatcher<Common.Game.Avatar>.apply[2]);
            // This reference target comes from cp.users, not from the current set. Further down,
            // cp.users.possession, cp.items.item and cp.items.weaponModifier are used in the same
            // way, so those targets live on the column patcher rather than among the 57 tables.
            cp.referredIDs = cp.users.loadout.ids; cp.referredIDCount = cp.users.loadout.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(3, previous.avatarLoadout, current.avatarLoadout, TableColumnsPatcher<Common.Game.AvatarLoadout>.apply[0]);

            // beacon refers to the current avatar table, which is the most common reference target
            // in this method and has already been through Apply.
            cp.referredIDs = current.avatar.ids; cp.referredIDCount = current.avatar.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(4, previous.beacon, current.beacon, TableColumnsPatcher<Common.Game.Beacon>.apply[0]);
            size.sign = 0; size.exponent = 32; size.bits = 32; p.ProcessPatch(5, previous.beaconBag, current.beaconBag, TableColumnsPatcher<Common.Game.BeaconBag>.apply[0]);
            // sign is 1 here. Besides bodyVelocity, only damageMarker apply[2], look apply[0],
            // mine apply[1] and transformation apply[0] set sign to 1, and every other write sets
            // it to 0.
            size.sign = 1; size.exponent = 4; size.bits = 6; p.ProcessPatch(6, previous.bodyVelocity, current.bodyVelocity, TableColumnsPatcher<Common.Game.BodyVelocity>.apply[0]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(7, previous.burningState, current.burningState, TableColumnsPatcher<Common.Game.BurningState>.apply[0]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(8, previous.cardsToUse, current.cardsToUse, TableColumnsPatcher<Common.Game.CardToUse>.apply[0]);
            // cardsToUse pairs a fixed-width column, apply[0], with a reference into
            // characterSheet, apply[1]. characterSheet's own column is processed later, at index
            // 12, after this read of its ids.
            cp.referredIDs = current.characterSheet.ids; cp.referredIDCount = current.characterSheet.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(8, previous.cardsToUse, current.cardsToUse, TableColumnsPatcher<Common.Game.CardToUse>.apply[1]);

            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(9, previous.changingWeapon, current.changingWeapon, TableColumnsPatcher<Common.Game.ChangingWeapon>.apply[0]);
            size.sign = 0; size.exponent = 2; size.bits = 2; p.ProcessPatch(9, previous.changingWeapon, current.changingWeapon, TableColumnsPatcher<Common.Game.ChangingWeapon>.apply[1]);
            // The nineteen characterController columns, apply[0] to apply[18], write no size
            // fields. All of them run with sign 0, exponent 2 and bits 2 from the changingWeapon
            // column above, and with referredIDs still on characterSheet's ids. Adding a size
            // write before any one of them would also change what every later one in the run
            // receives.
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[0]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[1]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[2]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[3]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[4]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[5]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[6]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[7]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[8]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[9]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[10]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[11]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[12]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[13]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[14]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[15]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[16]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[17]);
            p.ProcessPatch(10, previous.characterController, current.characterController, TableColumnsPatcher<Common.Game.CharacterController>.apply[18]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(11, previous.characterControllerDesc, current.characterControllerDesc, TableColumnsPatcher<Common.Game.CharacterControllerDesc>.apply[0]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(12, previous.characterSheet, current.characterSheet, TableColumnsPatcher<Common.Game.CharacterSheet>.apply[0]);
            // These delegates come from TableColumnsPatcher<Common.CharacterState>, the one row
            // type here outside Common.Game. Its six columns set widths of 1 for apply[0] and
            // apply[1], and 2 for apply[2] to apply[5].
            size.sign = 0; size.exponent = 1; size.bits = 1; p.ProcessPatch(13, previous.characterState, current.characterState, TableColumnsPatcher<Common.CharacterState>.apply[0]);
            size.sign = 0; size.exponent = 1; size.bits = 1; p.ProcessPatch(13, previous.characterState, current.characterState, TableColumnsPatcher<Common.CharacterState>.apply[1]);
            size.sign = 0; size.exponent = 2; size.bits = 2; p.ProcessPatch(13, previous.characterState, current.characterState, TableColumnsPatcher<Common.CharacterState>.apply[2]);
            size.sign = 0; size.exponent = 2; size.bits = 2; p.ProcessPatch(13, previous.characterState, current.characterState, TableColumnsPatcher<Common.CharacterState>.apply[3]);
            size.sign = 0; size.exponent = 2; size.bits = 2; p.ProcessPatch(13, previous.characterState, current.characterState, TableColumnsPatcher<Common.CharacterState>.apply[4]);
            size.sign = 0; size.exponent = 2; size.bits = 2; p.ProcessPatch(13, previous.characterState, current.characterState, TableColumnsPatcher<Common.CharacterState>.apply[5]);

            // Each of the three characterStateCards columns sets referredIDs to cardsToUse again,
            // even though the value does not change between them. Every line is therefore
            // self-contained and can be reordered or removed without affecting the others.
            cp.referredIDs = current.cardsToUse.ids; cp.referredIDCount = current.cardsToUse.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(14, previous.characterStateCards, current.characterStateCards, TableColumnsPatcher<Common.Game.CharacterStateCards>.apply[0]);
            cp.referredIDs = current.cardsToUse.ids; cp.referredIDCount = current.cardsToUse.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(14, previous.characterStateCards, current.characterStateCards, TableColumnsPatcher<Common.Game.CharacterStateCards>.apply[1]);
            cp.referredIDs = current.cardsToUse.ids; cp.referredIDCount = current.cardsToUse.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(14, previous.characterStateCards, current.characterStateCards, TableColumnsPatcher<Common.Game.CharacterStateCards>.apply[2]);

            // client's own columns: apply[0] uses 3 bits and apply[1] uses 64. These run well
            // after client's ids were used as the avatar reference target.
            size.sign = 0; size.exponent = 3; size.bits = 3; p.ProcessPatch(15, previous.client, current.client, TableColumnsPatcher<Common.Game.Client>.apply[0]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(15, previous.client, current.client, TableColumnsPatcher<Common.Game.Client>.apply[1]);
            // exponent and bits take different values here, 64 and 6, as they do in several other
            // columns such as aiming, health, look and transformation. They are written as
            // separate fields, and nothing in this method ties one to the other.
            size.sign = 0; size.exponent = 64; size.bits = 6; p.ProcessPatch(16, previous.connectionRating, current.connectionRating, TableColumnsPatcher<Common.Game.ConnectionRating>.apply[0]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(17, previous.corpse, current.corpse, TableColumnsPatcher<Common.Game.Corpse>.apply[0]);
            size.sign = 0; size.exponent = 3; size.bits = 3; p.ProcessPatch(17, previous.corpse, current.corpse, TableColumnsPatcher<Common.Game.Corpse>.apply[1]);
            // currentWeapon and currentWeaponCard apply[0] both refer to weapon, index 50, whose
            // own columns are processed near the end of the list.
            cp.referredIDs = current.weapon.ids; cp.referredIDCount = current.weapon.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(18, previous.currentWeapon, current.currentWeapon, TableColumnsPatcher<Common.Game.CurrentWeapon>.apply[0]);
            cp.referredIDs = current.weapon.ids; cp.referredIDCount = current.weapon.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(19, previous.currentWeaponCard, current.currentWeaponCard, TableColumnsPatcher<Common.Game.CurrentWeaponCard>.apply[0]);
            // Like the characterStateCards columns, these two take their reference target from
            // cardsToUse.
            cp.referredIDs = current.cardsToUse.ids; cp.referredIDCount = current.cardsToUse.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(19, previous.currentWeaponCard, current.currentWeaponCard, TableColumnsPatcher<Common.Game.CurrentWeaponCard>.apply[1]);
            cp.referredIDs = current.cardsToUse.ids; cp.referredIDCount = current.cardsToUse.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(19, previous.currentWeaponCard, current.currentWeaponCard, TableColumnsPatcher<Common.Game.CurrentWeaponCard>.apply[2]);
            cp.referredIDs = current.avatar.ids; cp.referredIDCount = current.avatar.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(20, previous.damageMarker, current.damageMarker, TableColumnsPatcher<Common.Game.DamageMarker>.apply[0]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(20, previous.damageMarker, current.damageMarker, TableColumnsPatcher<Common.Game.DamageMarker>.apply[1]);
            // Of damageMarker's three columns, this one alone has sign 1, with exponent 5 and bits
            // 10. apply[0] is a reference into avatar and apply[1] uses 24 bits.
            size.sign = 1; size.exponent = 5; size.bits = 10; p.ProcessPatch(20, previous.damageMarker, current.damageMarker, TableColumnsPatcher<Common.Game.DamageMarker>.apply[2]);
            // deathLog has ten columns. apply[2] writes nothing and runs with sign 0, exponent 3
            // and bits 3 from apply[1]. apply[3] to apply[9] each set sign 0, exponent 64 and bits
            // 64.
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[0]);
            size.sign = 0; size.exponent = 3; size.bits = 3; p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[1]);
            p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[2]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[3]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[4]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[5]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[6]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[7]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[8]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(21, previous.deathLog, current.deathLog, TableColumnsPatcher<Common.Game.DeathLog>.apply[9]);
            // Both detected columns refer to avatar, and each sets that reference up on its own
            // line.
            cp.referredIDs = current.avatar.ids; cp.referredIDCount = current.avatar.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(22, previous.detected, current.detected, TableColumnsPatcher<Common.Game.Detected>.apply[0]);
            cp.referredIDs = current.avatar.ids; cp.referredIDCount = current.avatar.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(22, previous.detected, current.detected, TableColumnsPatcher<Common.Game.Detected>.apply[1]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(23, previous.drop, current.drop, TableColumnsPatcher<Common.Game.Drop>.apply[0]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(23, previous.drop, current.drop, TableColumnsPatcher<Common.Game.Drop>.apply[1]);
            size.sign = 0; size.exponent = 1; size.bits = 1; p.ProcessPatch(23, previous.drop, current.drop, TableColumnsPatcher<Common.Game.Drop>.apply[2]);
            cp.referredIDs = current.avatar.ids; cp.referredIDCount = current.avatar.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(24, previous.equippedItem, current.equippedItem, TableColumnsPatcher<Common.Game.EquippedItem>.apply[0]);
            // After apply[0] refers to avatar, apply[1] switches the reference to cp.items.item,
            // so two columns of one table can point into different tables. apply[2] then uses a
            // fixed 9 bits while referredIDs stays on the item table.
            cp.referredIDs = cp.items.item.ids; cp.referredIDCount = cp.items.item.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(24, previous.equippedItem, current.equippedItem, TableColumnsPatcher<Common.Game.EquippedItem>.apply[1]);
            size.sign = 0; size.exponent = 9; size.bits = 9; p.ProcessPatch(24, previous.equippedItem, current.equippedItem, TableColumnsPatcher<Common.Game.EquippedItem>.apply[2]);
            cp.referredIDs = cp.users.possession.ids; cp.referredIDCount = cp.users.possession.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(25, previous.equippedPossession, current.equippedPossession, TableColumnsPatcher<Common.Game.EquippedPossesion>.apply[0]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(26, previous.explosionEffect, current.explosionEffect, TableColumnsPatcher<Common.Game.ExplosionEffect>.apply[0]);
            // explosionEffect apply[1] writes nothing and runs with the 0, 24, 24 set for
            // apply[0].
            p.ProcessPatch(26, previous.explosionEffect, current.explosionEffect, TableColumnsPatcher<Common.Game.ExplosionEffect>.apply[1]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(27, previous.flinch, current.flinch, TableColumnsPatcher<Common.Game.Flinch>.apply[0]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(28, previous.grenade, current.grenade, TableColumnsPatcher<Common.Game.Grenade>.apply[0]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(28, previous.grenade, current.grenade, TableColumnsPatcher<Common.Game.Grenade>.apply[1]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(28, previous.grenade, current.grenade, TableColumnsPatcher<Common.Game.Grenade>.apply[2]);
            size.sign = 0; size.exponent = 32; size.bits = 32; p.ProcessPatch(29, previous.grenadeBag, current.grenadeBag, TableColumnsPatcher<Common.Game.GrenadeBag>.apply[0]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(30, previous.grenadeState, current.grenadeState, TableColumnsPatcher<Common.Game.GrenadeState>.apply[0]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(30, previous.grenadeState, current.grenadeState, TableColumnsPatcher<Common.Game.GrenadeState>.apply[1]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(30, previous.grenadeState, current.grenadeState, TableColumnsPatcher<Common.Game.GrenadeState>.apply[2]);
            size.sign = 0; size.exponent = 2; size.bits = 2; p.ProcessPatch(30, previous.grenadeState, current.grenadeState, TableColumnsPatcher<Common.Game.GrenadeState>.apply[3]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(31, previous.hands, current.hands, TableColumnsPatcher<Common.Game.Hands>.apply[0]);
            size.sign = 0; size.exponent = 2; size.bits = 2; p.ProcessPatch(31, previous.hands, current.hands, TableColumnsPatcher<Common.Game.Hands>.apply[1]);
            // health follows a repeating pattern: apply[0] and apply[3] use exponent 4 with 11
            // bits, apply[1] and apply[4] use exponent 1 with 12 bits, and apply[2] uses 24 with
            // 24.
            size.sign = 0; size.exponent = 4; size.bits = 11; p.ProcessPatch(32, previous.health, current.health, TableColumnsPatcher<Common.Game.Health>.apply[0]);
            size.sign = 0; size.exponent = 1; size.bits = 12; p.ProcessPatch(32, previous.health, current.health, TableColumnsPatcher<Common.Game.Health>.apply[1]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(32, previous.health, current.health, TableColumnsPatcher<Common.Game.Health>.apply[2]);
            size.sign = 0; size.exponent = 4; size.bits = 11; p.ProcessPatch(32, previous.health, current.health, TableColumnsPatcher<Common.Game.Health>.apply[3]);
            size.sign = 0; size.exponent = 1; size.bits = 12; p.ProcessPatch(32, previous.health, current.health, TableColumnsPatcher<Common.Game.Health>.apply[4]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(33, previous.hitIndicator, current.hitIndicator, TableColumnsPatcher<Common.Game.HitIndicator>.apply[0]);
            // hitIndicator apply[1] writes nothing and keeps the 24, 24 from apply[0].
            p.ProcessPatch(33, previous.hitIndicator, current.hitIndicator, TableColumnsPatcher<Common.Game.HitIndicator>.apply[1]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(34, previous.jumpCooldown, current.jumpCooldown, TableColumnsPatcher<Common.Game.JumpCooldown>.apply[0]);
            size.sign = 0; size.exponent = 32; size.bits = 32; p.ProcessPatch(36, previous.kickMessage, current.kickMessage, TableColumnsPatcher<Common.Game.KickMessage>.apply[0]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(37, previous.knifeState, current.knifeState, TableColumnsPatcher<Common.Game.KnifeState>.apply[0]);
            size.sign = 0; size.exponent = 1; size.bits = 1; p.ProcessPatch(37, previous.knifeState, current.knifeState, TableColumnsPatcher<Common.Game.KnifeState>.apply[1]);
            // look's two columns differ only in sign: apply[0] sets it to 1 and apply[1] to 0, and
            // both use exponent 5 with 6 bits.
            size.sign = 1; size.exponent = 5; size.bits = 6; p.ProcessPatch(38, previous.look, current.look, TableColumnsPatcher<Common.Game.Look>.apply[0]);
            size.sign = 0; size.exponent = 5; size.bits = 6; p.ProcessPatch(38, previous.look, current.look, TableColumnsPatcher<Common.Game.Look>.apply[1]);
            size.sign = 0; size.exponent = 34; size.bits = 64; p.ProcessPatch(39, previous.mannequin, current.mannequin, TableColumnsPatcher<Common.Game.Mannequin>.apply[0]);
            cp.referredIDs = current.avatar.ids; cp.referredIDCount = current.avatar.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(40, previous.mine, current.mine, TableColumnsPatcher<Common.Game.Mine>.apply[0]);
            // mine apply[0] refers to avatar, and apply[1] is a signed column with exponent 4 and
            // 7 bits. referredIDs still points at avatar's ids while apply[1] runs.
            size.sign = 1; size.exponent = 4; size.bits = 7; p.ProcessPatch(40, previous.mine, current.mine, TableColumnsPatcher<Common.Game.Mine>.apply[1]);
            size.sign = 0; size.exponent = 32; size.bits = 32; p.ProcessPatch(41, previous.mineBag, current.mineBag, TableColumnsPatcher<Common.Game.MineBag>.apply[0]);
            size.sign = 0; size.exponent = 8; size.bits = 8; p.ProcessPatch(42, previous.pickupEffect, current.pickupEffect, TableColumnsPatcher<Common.Game.PickupEffect>.apply[0]);
            // pickupEffect places a reference into avatar between two fixed-width columns of 8
            // bits and 1 bit.
            cp.referredIDs = current.avatar.ids; cp.referredIDCount = current.avatar.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(42, previous.pickupEffect, current.pickupEffect, TableColumnsPatcher<Common.Game.PickupEffect>.apply[1]);
            size.sign = 0; size.exponent = 1; size.bits = 1; p.ProcessPatch(42, previous.pickupEffect, current.pickupEffect, TableColumnsPatcher<Common.Game.PickupEffect>.apply[2]);
            // qteFight apply[1] reuses the 64, 64 set for apply[0], and apply[4] reuses the 24, 24
            // set for apply[3]. qteResult apply[0] on the following line likewise runs with the
            // 24, 24 left from qteFight apply[4].
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(43, previous.qteFight, current.qteFight, TableColumnsPatcher<Common.Game.QteFight>.apply[0]);
            p.ProcessPatch(43, previous.qteFight, current.qteFight, TableColumnsPatcher<Common.Game.QteFight>.apply[1]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(43, previous.qteFight, current.qteFight, TableColumnsPatcher<Common.Game.QteFight>.apply[2]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(43, previous.qteFight, current.qteFight, TableColumnsPatcher<Common.Game.QteFight>.apply[3]);
            p.ProcessPatch(43, previous.qteFight, current.qteFight, TableColumnsPatcher<Common.Game.QteFight>.apply[4]);
            p.ProcessPatch(44, previous.qteResult, current.qteResult, TableColumnsPatcher<Common.Game.QteResult>.apply[0]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(44, previous.qteResult, current.qteResult, TableColumnsPatcher<Common.Game.QteResult>.apply[1]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(45, previous.reloading, current.reloading, TableColumnsPatcher<Common.Game.Reloading>.apply[0]);
            size.sign = 0; size.exponent = 4; size.bits = 4; p.ProcessPatch(45, previous.reloading, current.reloading, TableColumnsPatcher<Common.Game.Reloading>.apply[1]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(45, previous.reloading, current.reloading, TableColumnsPatcher<Common.Game.Reloading>.apply[2]);
            size.sign = 0; size.exponent = 3; size.bits = 3; p.ProcessPatch(45, previous.reloading, current.reloading, TableColumnsPatcher<Common.Game.Reloading>.apply[3]);
            // shootCooldown writes no size fields, so its one column runs with sign 0, exponent 3
            // and bits 3 carried over from reloading apply[3].
            p.ProcessPatch(46, previous.shootCooldown, current.shootCooldown, TableColumnsPatcher<Common.Game.ShootCooldown>.apply[0]);
            // startDeferredAiming and startDeferredReloading are two tables with the same row
            // type. Both use TableColumnsPatcher<Common.Game.InputAction>.apply[0] and differ only
            // in index and table pair.
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(47, previous.startDeferredAiming, current.startDeferredAiming, TableColumnsPatcher<Common.Game.InputAction>.apply[0]);
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(48, previous.startDeferredReloading, current.startDeferredReloading, TableColumnsPatcher<Common.Game.InputAction>.apply[0]);
            // transformation apply[0] is signed, with exponent 6 and 10 bits. apply[1] is
            // unsigned, with exponent 5 and 8 bits.
            size.sign = 1; size.exponent = 6; size.bits = 10; p.ProcessPatch(49, previous.transformation, current.transformation, TableColumnsPatcher<Common.Game.Transformation>.apply[0]);
            size.sign = 0; size.exponent = 5; size.bits = 8; p.ProcessPatch(49, previous.transformation, current.transformation, TableColumnsPatcher<Common.Game.Transformation>.apply[1]);
            // weapon apply[0] to apply[2] write no size fields, so they run with sign 0, exponent
            // 5 and bits 8 from transformation apply[1]. apply[3] then sets 7 bits, and apply[4]
            // sets up a reference into avatar.
            p.ProcessPatch(50, previous.weapon, current.weapon, TableColumnsPatcher<Common.Game.Weapon>.apply[0]);
            p.ProcessPatch(50, previous.weapon, current.weapon, TableColumnsPatcher<Common.Game.Weapon>.apply[1]);
            p.ProcessPatch(50, previous.weapon, current.weapon, TableColumnsPatcher<Common.Game.Weapon>.apply[2]);
            size.sign = 0; size.exponent = 7; size.bits = 7; p.ProcessPatch(50, previous.weapon, current.weapon, TableColumnsPatcher<Common.Game.Weapon>.apply[3]);
            cp.referredIDs = current.avatar.ids; cp.referredIDCount = current.avatar.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(50, previous.weapon, current.weapon, TableColumnsPatcher<Common.Game.Weapon>.apply[4]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(50, previous.weapon, current.weapon, TableColumnsPatcher<Common.Game.Weapon>.apply[5]);
            // Both weaponAmmo apply[0] and apply[1] set 10 bits. apply[2] and the first
            // weaponHitEffect column that follows write nothing and so also run with sign 0,
            // exponent 10 and bits 10.
            size.sign = 0; size.exponent = 10; size.bits = 10; p.ProcessPatch(51, previous.weaponAmmo, current.weaponAmmo, TableColumnsPatcher<Common.Game.WeaponAmmo>.apply[0]);
            size.sign = 0; size.exponent = 10; size.bits = 10; p.ProcessPatch(51, previous.weaponAmmo, current.weaponAmmo, TableColumnsPatcher<Common.Game.WeaponAmmo>.apply[1]);
            p.ProcessPatch(51, previous.weaponAmmo, current.weaponAmmo, TableColumnsPatcher<Common.Game.WeaponAmmo>.apply[2]);
            p.ProcessPatch(52, previous.weaponHitEffect, current.weaponHitEffect, TableColumnsPatcher<Common.Game.WeaponHitEffect>.apply[0]);
            // exponent 0 here comes with a fixed 3 bits and is not a reference setup. referredIDs
            // is not reassigned, and bits is a constant rather than a CalcUsedBits result.
            size.sign = 0; size.exponent = 0; size.bits = 3; p.ProcessPatch(52, previous.weaponHitEffect, current.weaponHitEffect, TableColumnsPatcher<Common.Game.WeaponHitEffect>.apply[1]);
            cp.referredIDs = current.avatar.ids; cp.referredIDCount = current.avatar.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(52, previous.weaponHitEffect, current.weaponHitEffect, TableColumnsPatcher<Common.Game.WeaponHitEffect>.apply[2]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(52, previous.weaponHitEffect, current.weaponHitEffect, TableColumnsPatcher<Common.Game.WeaponHitEffect>.apply[3]);
            // weaponMod points first into cp.items.weaponModifier and then into the current weapon
            // table, index 50. All of weapon's columns have already been processed above this
            // line.
            cp.referredIDs = cp.items.weaponModifier.ids; cp.referredIDCount = cp.items.weaponModifier.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(53, previous.weaponMod, current.weaponMod, TableColumnsPatcher<Common.Game.WeaponMod>.apply[0]);
            cp.referredIDs = current.weapon.ids; cp.referredIDCount = current.weapon.count; size.sign = 0; size.exponent = 0; size.bits = Utility.CalcUsedBits(cp.referredIDCount); p.ProcessPatch(53, previous.weaponMod, current.weaponMod, TableColumnsPatcher<Common.Game.WeaponMod>.apply[1]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(54, previous.weaponShotEffect, current.weaponShotEffect, TableColumnsPatcher<Common.Game.WeaponShotEffect>.apply[0]);
            // Neither weaponTrigger column writes size fields, so both run with the 0, 24, 24 set
            // for weaponShotEffect.
            p.ProcessPatch(55, previous.weaponTrigger, current.weaponTrigger, TableColumnsPatcher<Common.Game.WeaponTrigger>.apply[0]);
            p.ProcessPatch(55, previous.weaponTrigger, current.weaponTrigger, TableColumnsPatcher<Common.Game.WeaponTrigger>.apply[1]);
            // zombie, index 56, ends the column phase. When the method returns, the size fields
            // hold sign 0, exponent 24 and bits 24 from zombie apply[3], and referredIDs still
            // points at the weapon table's ids from the last reference column.
            size.sign = 0; size.exponent = 64; size.bits = 64; p.ProcessPatch(56, previous.zombie, current.zombie, TableColumnsPatcher<Common.Game.Zombie>.apply[0]);
            size.sign = 0; size.exponent = 1; size.bits = 1; p.ProcessPatch(56, previous.zombie, current.zombie, TableColumnsPatcher<Common.Game.Zombie>.apply[1]);
            size.sign = 0; size.exponent = 4; size.bits = 4; p.ProcessPatch(56, previous.zombie, current.zombie, TableColumnsPatcher<Common.Game.Zombie>.apply[2]);
            size.sign = 0; size.exponent = 24; size.bits = 24; p.ProcessPatch(56, previous.zombie, current.zombie, TableColumnsPatcher<Common.Game.Zombie>.apply[3]);
        }
    }
}
