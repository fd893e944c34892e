/*
 * Writes and reads one field of one game-state row at a time through a Common.ColumnPatcher, with
 * a Diff and an Apply method per field. Each Diff method packs the field of the row at curIndex in
 * currentTable. Its Apply twin unpacks that field into the same row, overwriting it in place. Most
 * fields branch on prevIndex: -1 packs the value alone, and any other index also passes the
 * previous row's value, which Apply hands to the matching Unpack overload. Fields packed with
 * PackBool, and wishDirection, ignore prevIndex. No call tags a value with its field, so Apply
 * calls must follow the Diff order and see the same prevIndex and previous values.
 */
using ES;
using Common.Game;

namespace ILGenerated
{
    public static partial class ILGenerated
    {
        /// <summary>
        /// Packs Aiming.normalizedTime for the row at curIndex in currentTable. With prevIndex -1
        /// only the one-argument PackSingle runs and previousTable is never indexed, so that table
        /// need not hold any particular row in that case. Any other prevIndex must be a valid row
        /// of previousTable.
        /// </summary>
        public static void DoCDiffAimingnormalizedTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Aiming> previousTable,
        int prevIndex,
        Table<Common.Game.Aiming> currentTable,
        int curIndex
        )
        {
            // These locals only rename the parameters. The Apply methods declare them in a
            // different order, which changes nothing about what is packed or read.
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            // Worked example: at prevIndex 3, with previousTable.data[3].normalizedTime 0.25f and
            // the current value 0.5f, the else branch calls PackSingle(0.25f, 0.5f). With
            // prevIndex -1 the call is PackSingle(0.5f).
            if (previousIndex == -1) p.PackSingle(currentValues.data[currentIndex].normalizedTime);
            else p.PackSingle(previousValues.data[previousIndex].normalizedTime
            , currentValues.data[currentIndex].normalizedTime);
        }

        /// <summary>
        /// Reads normalizedTime from the patcher into currentTable.data[curIndex], replacing the
        /// old value. It must run at the same position in the read sequence as
        /// DoCDiffAimingnormalizedTime did in the write sequence, because nothing in the call says
        /// which field the value belongs to.
        /// </summary>
        public static void DoCApplyAimingnormalizedTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Aiming> previousTable,
        int prevIndex,
        Table<Common.Game.Aiming> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            // Apply takes the same branch as Diff on prevIndex. When it is not -1, the previous
            // row must hold the value Diff saw, because that value goes into UnpackSingle. The
            // Single overloads here stay paired with PackSingle; the CharacterController floats
            // use the Full family instead.
            if (previousIndex == -1) currentValues.data[currentIndex].normalizedTime = p.UnpackSingle();
            else currentValues.data[currentIndex].normalizedTime = p.UnpackSingle(previousValues.data[previousIndex].normalizedTime);
        }

        /// <summary>
        /// Packs AllowRespawn.afterTime as a signed 32-bit value. Worked example: a previous
        /// afterTime of 300 and a current one of 360 give PackSInt32(300, 360). A row with
        /// prevIndex -1 and afterTime 360 gives PackSInt32(360).
        /// </summary>
        public static void DoCDiffAllowRespawnafterTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.AllowRespawn> previousTable,
        int prevIndex,
        Table<Common.Game.AllowRespawn> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSInt32(currentValues.data[currentIndex].afterTime);
            else p.PackSInt32(previousValues.data[previousIndex].afterTime
            , currentValues.data[currentIndex].afterTime);
        }

        /// <summary>
        /// Mirrors DoCDiffAllowRespawnafterTime. With prevIndex 5 it passes
        /// previousTable.data[5].afterTime to UnpackSInt32 and stores the returned int in
        /// currentTable's row. previousTable is only read here, never written.
        /// </summary>
        public static void DoCApplyAllowRespawnafterTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.AllowRespawn> previousTable,
        int prevIndex,
        Table<Common.Game.AllowRespawn> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].afterTime = p.UnpackSInt32();
            else currentValues.data[currentIndex].afterTime = p.UnpackSInt32(previousValues.data[previousIndex].afterTime);
        }

        /// <summary>
        /// Packs autoRespawnTime the same way afterTime is packed. The two fields of AllowRespawn
        /// use separate calls, so a caller that patches both must keep their relative order the
        /// same when writing and when reading.
        /// </summary>
        public static void DoCDiffAllowRespawnautoRespawnTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.AllowRespawn> previousTable,
        int prevIndex,
        Table<Common.Game.AllowRespawn> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSInt32(currentValues.data[currentIndex].autoRespawnTime);
            else p.PackSInt32(previousValues.data[previousIndex].autoRespawnTime
            , currentValues.data[currentIndex].autoRespawnTime);
        }

        /// <summary>
        /// Restores autoRespawnTime from the patcher. With prevIndex -1 it reads with
        /// UnpackSInt32(); otherwise it reads with the previous row's autoRespawnTime as the
        /// argument. It must use the same prevIndex that the matching Diff call used.
        /// </summary>
        public static void DoCApplyAllowRespawnautoRespawnTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.AllowRespawn> previousTable,
        int prevIndex,
        Table<Common.Game.AllowRespawn> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].autoRespawnTime = p.UnpackSInt32();
            else currentValues.data[currentIndex].autoRespawnTime = p.UnpackSInt32(previousValues.data[previousIndex].autoRespawnTime);
        }

        /// <summary>
        /// Packs isNpc whole on every call. prevIndex and previousTable play no part, so a row with
        /// a previous counterpart produces the same single PackBool call as a row without one.
        /// </summary>
        public static void DoCDiffAllowRespawnisNpc
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.AllowRespawn> previousTable,
        int prevIndex,
        Table<Common.Game.AllowRespawn> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            p.PackBool(currentValues.data[currentIndex].isNpc);
        }

        /// <summary>
        /// Reads one bool into isNpc. The Diff side never branched, so this method never looks at
        /// prevIndex or previousTable. It only has to be called in the same slot of the sequence.
        /// </summary>
        public static void DoCApplyAllowRespawnisNpc
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.AllowRespawn> previousTable,
        int prevIndex,
        Table<Common.Game.AllowRespawn> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            currentValues.data[currentIndex].isNpc = p.UnpackBool();
        }

        /// <summary>
        /// Packs Avatar.client with PackID. With a previous row, that row's client is passed first
        /// as the baseline and the current client second, matching the argument order of the other
        /// two-argument Pack calls.
        /// </summary>
        public static void DoCDiffAvatarclient
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Avatar> previousTable,
        int prevIndex,
        Table<Common.Game.Avatar> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackID(currentValues.data[currentIndex].client);
            else p.PackID(previousValues.data[previousIndex].client
            , currentValues.data[currentIndex].client);
        }

        /// <summary>
        /// Restores client through UnpackID. When prevIndex is not -1, the previous row's client is
        /// the baseline, so that row must still hold the ID it had when DoCDiffAvatarclient ran.
        /// </summary>
        public static void DoCApplyAvatarclient
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Avatar> previousTable,
        int prevIndex,
        Table<Common.Game.Avatar> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].client = p.UnpackID();
            else currentValues.data[currentIndex].client = p.UnpackID(previousValues.data[previousIndex].client);
        }

        /// <summary>
        /// Packs spawnTime as a signed 32-bit value. Worked example: previous 100 and current 130
        /// produce PackSInt32(100, 130), while prevIndex -1 produces PackSInt32(130).
        /// </summary>
        public static void DoCDiffAvatarspawnTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Avatar> previousTable,
        int prevIndex,
        Table<Common.Game.Avatar> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSInt32(currentValues.data[currentIndex].spawnTime);
            else p.PackSInt32(previousValues.data[previousIndex].spawnTime
            , currentValues.data[currentIndex].spawnTime);
        }

        /// <summary>
        /// Restores spawnTime. Continuing the example, Apply is called with a previous row holding
        /// 100, calls UnpackSInt32(100), and assigns the returned int to
        /// currentTable.data[curIndex].spawnTime.
        /// </summary>
        public static void DoCApplyAvatarspawnTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Avatar> previousTable,
        int prevIndex,
        Table<Common.Game.Avatar> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].spawnTime = p.UnpackSInt32();
            else currentValues.data[currentIndex].spawnTime = p.UnpackSInt32(previousValues.data[previousIndex].spawnTime);
        }

        /// <summary>
        /// Packs Avatar.team as an unsigned 64-bit value. The previous row's team is the baseline
        /// when prevIndex is not -1, and the value is passed without conversion.
        /// </summary>
        public static void DoCDiffAvatarteam
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Avatar> previousTable,
        int prevIndex,
        Table<Common.Game.Avatar> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackUInt64(currentValues.data[currentIndex].team);
            else p.PackUInt64(previousValues.data[previousIndex].team
            , currentValues.data[currentIndex].team);
        }

        /// <summary>
        /// Restores team with UnpackUInt64. The no-argument overload is used when prevIndex is -1,
        /// and the previous team is passed otherwise, mirroring DoCDiffAvatarteam.
        /// </summary>
        public static void DoCApplyAvatarteam
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Avatar> previousTable,
        int prevIndex,
        Table<Common.Game.Avatar> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].team = p.UnpackUInt64();
            else currentValues.data[currentIndex].team = p.UnpackUInt64(previousValues.data[previousIndex].team);
        }

        /// <summary>
        /// Packs AvatarLoadout.loadout with PackID, using the previous row's loadout as the first
        /// argument when prevIndex points at a row.
        /// </summary>
        public static void DoCDiffAvatarLoadoutloadout
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.AvatarLoadout> previousTable,
        int prevIndex,
        Table<Common.Game.AvatarLoadout> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackID(currentValues.data[currentIndex].loadout);
            else p.PackID(previousValues.data[previousIndex].loadout
            , currentValues.data[currentIndex].loadout);
        }

        /// <summary>
        /// Restores loadout with the matching UnpackID overload. prevIndex must name the same
        /// previous row, holding the same loadout, as it did when the value was packed.
        /// </summary>
        public static void DoCApplyAvatarLoadoutloadout
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.AvatarLoadout> previousTable,
        int prevIndex,
        Table<Common.Game.AvatarLoadout> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].loadout = p.UnpackID();
            else currentValues.data[currentIndex].loadout = p.UnpackID(previousValues.data[previousIndex].loadout);
        }

        /// <summary>
        /// Packs Beacon.owner with PackID. The rows come from Beacon tables, so prevIndex and
        /// curIndex index two Table&lt;Beacon&gt; instances, not the Avatar tables.
        /// </summary>
        public static void DoCDiffBeaconowner
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Beacon> previousTable,
        int prevIndex,
        Table<Common.Game.Beacon> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackID(currentValues.data[currentIndex].owner);
            else p.PackID(previousValues.data[previousIndex].owner
            , currentValues.data[currentIndex].owner);
        }

        /// <summary>
        /// Restores Beacon.owner into the current row. The previous owner is read only when
        /// prevIndex is not -1, so a -1 call never touches previousTable.
        /// </summary>
        public static void DoCApplyBeaconowner
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.Beacon> previousTable,
        int prevIndex,
        Table<Common.Game.Beacon> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].owner = p.UnpackID();
            else currentValues.data[currentIndex].owner = p.UnpackID(previousValues.data[previousIndex].owner);
        }

        /// <summary>
        /// Packs BeaconBag.amount as a signed 32-bit value. Worked example: an amount dropping from
        /// 5 to 3 gives PackSInt32(5, 3); a row with prevIndex -1 and amount 3 gives PackSInt32(3).
        /// </summary>
        public static void DoCDiffBeaconBagamount
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.BeaconBag> previousTable,
        int prevIndex,
        Table<Common.Game.BeaconBag> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSInt32(currentValues.data[currentIndex].amount);
            else p.PackSInt32(previousValues.data[previousIndex].amount
            , currentValues.data[currentIndex].amount);
        }

        /// <summary>
        /// Restores amount. In the example above it calls UnpackSInt32(5) with the previous row's 5
        /// and stores the result in the current row.
        /// </summary>
        public static void DoCApplyBeaconBagamount
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.BeaconBag> previousTable,
        int prevIndex,
        Table<Common.Game.BeaconBag> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].amount = p.UnpackSInt32();
            else currentValues.data[currentIndex].amount = p.UnpackSInt32(previousValues.data[previousIndex].amount);
        }

        /// <summary>
        /// Packs BodyVelocity.linearVelocity with PackVector3, not the PackVector3Full used for
        /// CharacterController position and velocity. The Apply side must keep to the same non-Full
        /// overload.
        /// </summary>
        public static void DoCDiffBodyVelocitylinearVelocity
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.BodyVelocity> previousTable,
        int prevIndex,
        Table<Common.Game.BodyVelocity> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackVector3(currentValues.data[currentIndex].linearVelocity);
            else p.PackVector3(previousValues.data[previousIndex].linearVelocity
            , currentValues.data[currentIndex].linearVelocity);
        }

        /// <summary>
        /// Restores linearVelocity with UnpackVector3, passing the previous row's vector when
        /// prevIndex is not -1. The whole vector is assigned at once to the row's field.
        /// </summary>
        public static void DoCApplyBodyVelocitylinearVelocity
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.BodyVelocity> previousTable,
        int prevIndex,
        Table<Common.Game.BodyVelocity> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].linearVelocity = p.UnpackVector3();
            else currentValues.data[currentIndex].linearVelocity = p.UnpackVector3(previousValues.data[previousIndex].linearVelocity);
        }

        /// <summary>
        /// Packs BurningState.endTime as a signed 32-bit value, with the previous row's endTime as
        /// the first argument when one is given.
        /// </summary>
        public static void DoCDiffBurningStateendTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.BurningState> previousTable,
        int prevIndex,
        Table<Common.Game.BurningState> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSInt32(currentValues.data[currentIndex].endTime);
            else p.PackSInt32(previousValues.data[previousIndex].endTime
            , currentValues.data[currentIndex].endTime);
        }

        /// <summary>
        /// Restores BurningState.endTime. This field is separate from ChangingWeapon.endTime
        /// further down, even though both pairs use the same SInt32 calls.
        /// </summary>
        public static void DoCApplyBurningStateendTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.BurningState> previousTable,
        int prevIndex,
        Table<Common.Game.BurningState> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].endTime = p.UnpackSInt32();
            else currentValues.data[currentIndex].endTime = p.UnpackSInt32(previousValues.data[previousIndex].endTime);
        }

        /// <summary>
        /// Packs CardToUse.card as an unsigned 64-bit value. When prevIndex is not -1,
        /// previousTable.data[prevIndex].card is passed before the current card.
        /// </summary>
        public static void DoCDiffCardToUsecard
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CardToUse> previousTable,
        int prevIndex,
        Table<Common.Game.CardToUse> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackUInt64(currentValues.data[currentIndex].card);
            else p.PackUInt64(previousValues.data[previousIndex].card
            , currentValues.data[currentIndex].card);
        }

        /// <summary>
        /// Restores card with UnpackUInt64, using the previous card as the argument unless
        /// prevIndex is -1.
        /// </summary>
        public static void DoCApplyCardToUsecard
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CardToUse> previousTable,
        int prevIndex,
        Table<Common.Game.CardToUse> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].card = p.UnpackUInt64();
            else currentValues.data[currentIndex].card = p.UnpackUInt64(previousValues.data[previousIndex].card);
        }

        /// <summary>
        /// Packs CardToUse.characterSheet with PackID. This is a second column of the same row as
        /// card, so the two Diff calls and their two Apply calls must run in the same relative
        /// order.
        /// </summary>
        public static void DoCDiffCardToUsecharacterSheet
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CardToUse> previousTable,
        int prevIndex,
        Table<Common.Game.CardToUse> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackID(currentValues.data[currentIndex].characterSheet);
            else p.PackID(previousValues.data[previousIndex].characterSheet
            , currentValues.data[currentIndex].characterSheet);
        }

        /// <summary>
        /// Restores characterSheet with UnpackID. The previous row's characterSheet is used when
        /// prevIndex is not -1.
        /// </summary>
        public static void DoCApplyCardToUsecharacterSheet
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CardToUse> previousTable,
        int prevIndex,
        Table<Common.Game.CardToUse> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].characterSheet = p.UnpackID();
            else currentValues.data[currentIndex].characterSheet = p.UnpackID(previousValues.data[previousIndex].characterSheet);
        }

        /// <summary>
        /// Packs ChangingWeapon.endTime as a signed 32-bit value. Worked example: previous 40 and
        /// current 55 give PackSInt32(40, 55).
        /// </summary>
        public static void DoCDiffChangingWeaponendTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.ChangingWeapon> previousTable,
        int prevIndex,
        Table<Common.Game.ChangingWeapon> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSInt32(currentValues.data[currentIndex].endTime);
            else p.PackSInt32(previousValues.data[previousIndex].endTime
            , currentValues.data[currentIndex].endTime);
        }

        /// <summary>
        /// Restores ChangingWeapon.endTime; with the example above it calls UnpackSInt32(40).
        /// prevIndex must be the same value the Diff call saw.
        /// </summary>
        public static void DoCApplyChangingWeaponendTime
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.ChangingWeapon> previousTable,
        int prevIndex,
        Table<Common.Game.ChangingWeapon> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].endTime = p.UnpackSInt32();
            else currentValues.data[currentIndex].endTime = p.UnpackSInt32(previousValues.data[previousIndex].endTime);
        }

        /// <summary>
        /// Packs the ChangingWeapon.State enum by casting it to uint, so it goes through PackUInt32
        /// like any other unsigned 32-bit value.
        /// </summary>
        public static void DoCDiffChangingWeaponstate
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.ChangingWeapon> previousTable,
        int prevIndex,
        Table<Common.Game.ChangingWeapon> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            // The cast is unchecked by default. If State's underlying values are signed ints, a
            // value of -1 would be packed as 4294967295u, and the cast in Apply turns it back into
            // -1. For example, a state value of 2 goes in as 2u.
            if (previousIndex == -1) p.PackUInt32((uint)currentValues.data[currentIndex].state);
            else p.PackUInt32((uint)previousValues.data[previousIndex].state
            , (uint)currentValues.data[currentIndex].state);
        }

        /// <summary>
        /// Restores state by unpacking a uint and casting it to Common.Game.ChangingWeapon.State.
        /// The result is not checked against the enum's defined members.
        /// </summary>
        public static void DoCApplyChangingWeaponstate
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.ChangingWeapon> previousTable,
        int prevIndex,
        Table<Common.Game.ChangingWeapon> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            // The previous state is cast to uint before being passed as the baseline, mirroring
            // the cast Diff applied to both arguments.
            if (previousIndex == -1) currentValues.data[currentIndex].state = (Common.Game.ChangingWeapon.State)p.UnpackUInt32();
            else currentValues.data[currentIndex].state = (Common.Game.ChangingWeapon.State)p.UnpackUInt32((uint)previousValues.data[previousIndex].state);
        }

        /// <summary>
        /// Packs canStand whole with PackBool on every call. prevIndex has no effect on what is
        /// written.
        /// </summary>
        public static void DoCDiffCharacterControllercanStand
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            p.PackBool(currentValues.data[currentIndex].canStand);
        }

        /// <summary>
        /// Reads canStand with UnpackBool. There is no branch, so this method never reads
        /// previousTable or prevIndex.
        /// </summary>
        public static void DoCApplyCharacterControllercanStand
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            currentValues.data[currentIndex].canStand = p.UnpackBool();
        }

        /// <summary>
        /// Packs CharacterController.fallSpeed with PackSingleFull, not the PackSingle used for
        /// Aiming.normalizedTime. The previous row's fallSpeed is the first argument when prevIndex
        /// is not -1.
        /// </summary>
        public static void DoCDiffCharacterControllerfallSpeed
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSingleFull(currentValues.data[currentIndex].fallSpeed);
            else p.PackSingleFull(previousValues.data[previousIndex].fallSpeed
            , currentValues.data[currentIndex].fallSpeed);
        }

        /// <summary>
        /// Restores fallSpeed with UnpackSingleFull. The previous fallSpeed is passed when a
        /// previous row is given, so Apply must pair with the Full overload used in Diff.
        /// </summary>
        public static void DoCApplyCharacterControllerfallSpeed
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].fallSpeed = p.UnpackSingleFull();
            else currentValues.data[currentIndex].fallSpeed = p.UnpackSingleFull(previousValues.data[previousIndex].fallSpeed);
        }

        /// <summary>
        /// Packs fixedSpeed whole, the same way as the other bool columns of CharacterController.
        /// </summary>
        public static void DoCDiffCharacterControllerfixedSpeed
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            p.PackBool(currentValues.data[currentIndex].fixedSpeed);
        }

        /// <summary>
        /// Reads fixedSpeed from the patcher into the current row, with no dependence on prevIndex.
        /// </summary>
        public static void DoCApplyCharacterControllerfixedSpeed
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            currentValues.data[currentIndex].fixedSpeed = p.UnpackBool();
        }

        /// <summary>
        /// Packs freeze with PackBool. Like every PackBool column in this code, it has no
        /// previous-row branch.
        /// </summary>
        public static void DoCDiffCharacterControllerfreeze
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            p.PackBool(currentValues.data[currentIndex].freeze);
        }

        /// <summary>
        /// Restores freeze with one UnpackBool call.
        /// </summary>
        public static void DoCApplyCharacterControllerfreeze
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            currentValues.data[currentIndex].freeze = p.UnpackBool();
        }

        /// <summary>
        /// Packs isOnGround whole on every call.
        /// </summary>
        public static void DoCDiffCharacterControllerisOnGround
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            p.PackBool(currentValues.data[currentIndex].isOnGround);
        }

        /// <summary>
        /// Restores isOnGround with UnpackBool; prevIndex and previousTable are not read.
        /// </summary>
        public static void DoCApplyCharacterControllerisOnGround
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            currentValues.data[currentIndex].isOnGround = p.UnpackBool();
        }

        /// <summary>
        /// Packs jump whole with PackBool.
        /// </summary>
        public static void DoCDiffCharacterControllerjump
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            p.PackBool(currentValues.data[currentIndex].jump);
        }

        /// <summary>
        /// Restores jump with a single UnpackBool.
        /// </summary>
        public static void DoCApplyCharacterControllerjump
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            currentValues.data[currentIndex].jump = p.UnpackBool();
        }

        /// <summary>
        /// Packs landingFrictionMutiplier, spelled as the field is declared, with PackSingleFull.
        /// The previous row's value is the baseline when prevIndex is not -1.
        /// </summary>
        public static void DoCDiffCharacterControllerlandingFrictionMutiplier
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSingleFull(currentValues.data[currentIndex].landingFrictionMutiplier);
            else p.PackSingleFull(previousValues.data[previousIndex].landingFrictionMutiplier
            , currentValues.data[currentIndex].landingFrictionMutiplier);
        }

        /// <summary>
        /// Restores landingFrictionMutiplier with UnpackSingleFull. prevIndex selects the same
        /// overload that was chosen on the Diff side.
        /// </summary>
        public static void DoCApplyCharacterControllerlandingFrictionMutiplier
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].landingFrictionMutiplier = p.UnpackSingleFull();
            else currentValues.data[currentIndex].landingFrictionMutiplier = p.UnpackSingleFull(previousValues.data[previousIndex].landingFrictionMutiplier);
        }

        /// <summary>
        /// Packs lookRotation with PackQuaternionFull. With a previous row, the previous rotation
        /// goes first and the current rotation second.
        /// </summary>
        public static void DoCDiffCharacterControllerlookRotation
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackQuaternionFull(currentValues.data[currentIndex].lookRotation);
            else p.PackQuaternionFull(previousValues.data[previousIndex].lookRotation
            , currentValues.data[currentIndex].lookRotation);
        }

        /// <summary>
        /// Restores lookRotation with UnpackQuaternionFull. The previous row's rotation is passed
        /// as the baseline when prevIndex is not -1, and the whole quaternion is assigned to the
        /// field.
        /// </summary>
        public static void DoCApplyCharacterControllerlookRotation
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].lookRotation = p.UnpackQuaternionFull();
            else currentValues.data[currentIndex].lookRotation = p.UnpackQuaternionFull(previousValues.data[previousIndex].lookRotation);
        }

        /// <summary>
        /// Packs maxAirSpeed with PackSingleFull, with the previous row's maxAirSpeed first when
        /// prevIndex points at a row.
        /// </summary>
        public static void DoCDiffCharacterControllermaxAirSpeed
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSingleFull(currentValues.data[currentIndex].maxAirSpeed);
            else p.PackSingleFull(previousValues.data[previousIndex].maxAirSpeed
            , currentValues.data[currentIndex].maxAirSpeed);
        }

        /// <summary>
        /// Restores maxAirSpeed. The branch on prevIndex mirrors
        /// DoCDiffCharacterControllermaxAirSpeed.
        /// </summary>
        public static void DoCApplyCharacterControllermaxAirSpeed
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].maxAirSpeed = p.UnpackSingleFull();
            else currentValues.data[currentIndex].maxAirSpeed = p.UnpackSingleFull(previousValues.data[previousIndex].maxAirSpeed);
        }

        /// <summary>
        /// Packs CharacterController.npc whole. This is a different column from AllowRespawn.isNpc
        /// and has its own pair of calls.
        /// </summary>
        public static void DoCDiffCharacterControllernpc
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            p.PackBool(currentValues.data[currentIndex].npc);
        }

        /// <summary>
        /// Reads npc with UnpackBool into the current row.
        /// </summary>
        public static void DoCApplyCharacterControllernpc
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            currentValues.data[currentIndex].npc = p.UnpackBool();
        }

        /// <summary>
        /// Packs position with PackVector3Full. When prevIndex is not -1, the previous position is
        /// passed first and the current position second.
        /// </summary>
        public static void DoCDiffCharacterControllerposition
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackVector3Full(currentValues.data[currentIndex].position);
            else p.PackVector3Full(previousValues.data[previousIndex].position
            , currentValues.data[currentIndex].position);
        }

        /// <summary>
        /// Restores position with UnpackVector3Full. It uses the previous row's position when one
        /// is given, so that row must be unchanged since DoCDiffCharacterControllerposition ran.
        /// </summary>
        public static void DoCApplyCharacterControllerposition
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].position = p.UnpackVector3Full();
            else currentValues.data[currentIndex].position = p.UnpackVector3Full(previousValues.data[previousIndex].position);
        }

        /// <summary>
        /// Packs shockSpeedDamping with PackSingleFull, using the previous row's value as the first
        /// argument unless prevIndex is -1.
        /// </summary>
        public static void DoCDiffCharacterControllershockSpeedDamping
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSingleFull(currentValues.data[currentIndex].shockSpeedDamping);
            else p.PackSingleFull(previousValues.data[previousIndex].shockSpeedDamping
            , currentValues.data[currentIndex].shockSpeedDamping);
        }

        /// <summary>
        /// Restores shockSpeedDamping with the matching UnpackSingleFull overload.
        /// </summary>
        public static void DoCApplyCharacterControllershockSpeedDamping
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].shockSpeedDamping = p.UnpackSingleFull();
            else currentValues.data[currentIndex].shockSpeedDamping = p.UnpackSingleFull(previousValues.data[previousIndex].shockSpeedDamping);
        }

        /// <summary>
        /// Packs speedLimitBackward with PackSingleFull. The Forward and Side limits that follow
        /// are separate calls in their own slots.
        /// </summary>
        public static void DoCDiffCharacterControllerspeedLimitBackward
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSingleFull(currentValues.data[currentIndex].speedLimitBackward);
            else p.PackSingleFull(previousValues.data[previousIndex].speedLimitBackward
            , currentValues.data[currentIndex].speedLimitBackward);
        }

        /// <summary>
        /// Restores speedLimitBackward. The previous row's value is passed only when prevIndex is
        /// not -1.
        /// </summary>
        public static void DoCApplyCharacterControllerspeedLimitBackward
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].speedLimitBackward = p.UnpackSingleFull();
            else currentValues.data[currentIndex].speedLimitBackward = p.UnpackSingleFull(previousValues.data[previousIndex].speedLimitBackward);
        }

        /// <summary>
        /// Packs speedLimitForward with PackSingleFull. With a previous row, that row's
        /// speedLimitForward goes in first.
        /// </summary>
        public static void DoCDiffCharacterControllerspeedLimitForward
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSingleFull(currentValues.data[currentIndex].speedLimitForward);
            else p.PackSingleFull(previousValues.data[previousIndex].speedLimitForward
            , currentValues.data[currentIndex].speedLimitForward);
        }

        /// <summary>
        /// Restores speedLimitForward with UnpackSingleFull, following the same prevIndex branch as
        /// Diff.
        /// </summary>
        public static void DoCApplyCharacterControllerspeedLimitForward
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].speedLimitForward = p.UnpackSingleFull();
            else currentValues.data[currentIndex].speedLimitForward = p.UnpackSingleFull(previousValues.data[previousIndex].speedLimitForward);
        }

        /// <summary>
        /// Packs speedLimitSide with PackSingleFull, using the previous row's value as the baseline
        /// when one is given.
        /// </summary>
        public static void DoCDiffCharacterControllerspeedLimitSide
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSingleFull(currentValues.data[currentIndex].speedLimitSide);
            else p.PackSingleFull(previousValues.data[previousIndex].speedLimitSide
            , currentValues.data[currentIndex].speedLimitSide);
        }

        /// <summary>
        /// Restores speedLimitSide from the patcher into the current row.
        /// </summary>
        public static void DoCApplyCharacterControllerspeedLimitSide
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].speedLimitSide = p.UnpackSingleFull();
            else currentValues.data[currentIndex].speedLimitSide = p.UnpackSingleFull(previousValues.data[previousIndex].speedLimitSide);
        }

        /// <summary>
        /// Packs stepOffset with PackSingleFull. With prevIndex -1 previousTable is not indexed.
        /// </summary>
        public static void DoCDiffCharacterControllerstepOffset
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSingleFull(currentValues.data[currentIndex].stepOffset);
            else p.PackSingleFull(previousValues.data[previousIndex].stepOffset
            , currentValues.data[currentIndex].stepOffset);
        }

        /// <summary>
        /// Restores stepOffset. The previous row's stepOffset is passed when prevIndex is not -1.
        /// </summary>
        public static void DoCApplyCharacterControllerstepOffset
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].stepOffset = p.UnpackSingleFull();
            else currentValues.data[currentIndex].stepOffset = p.UnpackSingleFull(previousValues.data[previousIndex].stepOffset);
        }

        /// <summary>
        /// Packs stopSpeed with PackSingleFull, with the previous stopSpeed first when a previous
        /// row is given.
        /// </summary>
        public static void DoCDiffCharacterControllerstopSpeed
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackSingleFull(currentValues.data[currentIndex].stopSpeed);
            else p.PackSingleFull(previousValues.data[previousIndex].stopSpeed
            , currentValues.data[currentIndex].stopSpeed);
        }

        /// <summary>
        /// Restores stopSpeed with UnpackSingleFull, branching on prevIndex exactly as Diff did.
        /// </summary>
        public static void DoCApplyCharacterControllerstopSpeed
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].stopSpeed = p.UnpackSingleFull();
            else currentValues.data[currentIndex].stopSpeed = p.UnpackSingleFull(previousValues.data[previousIndex].stopSpeed);
        }

        /// <summary>
        /// Packs velocity with PackVector3Full, as position is packed. BodyVelocity.linearVelocity
        /// uses the non-Full PackVector3 instead.
        /// </summary>
        public static void DoCDiffCharacterControllervelocity
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackVector3Full(currentValues.data[currentIndex].velocity);
            else p.PackVector3Full(previousValues.data[previousIndex].velocity
            , currentValues.data[currentIndex].velocity);
        }

        /// <summary>
        /// Restores velocity with UnpackVector3Full. The previous row's velocity is the argument
        /// when prevIndex is not -1.
        /// </summary>
        public static void DoCApplyCharacterControllervelocity
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].velocity = p.UnpackVector3Full();
            else currentValues.data[currentIndex].velocity = p.UnpackVector3Full(previousValues.data[previousIndex].velocity);
        }

        /// <summary>
        /// Unlike position and velocity in the same table, wishDirection is packed whole with
        /// PackVector2Full regardless of prevIndex.
        /// </summary>
        public static void DoCDiffCharacterControllerwishDirection
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            p.PackVector2Full(currentValues.data[currentIndex].wishDirection);
        }

        /// <summary>
        /// Reads wishDirection with UnpackVector2Full. There is no branch, so previousTable is not
        /// read.
        /// </summary>
        public static void DoCApplyCharacterControllerwishDirection
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterController> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterController> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            currentValues.data[currentIndex].wishDirection = p.UnpackVector2Full();
        }

        /// <summary>
        /// Packs CharacterControllerDesc.controller as an unsigned 64-bit value. The previous row's
        /// controller is the first argument when prevIndex is not -1.
        /// </summary>
        public static void DoCDiffCharacterControllerDesccontroller
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterControllerDesc> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterControllerDesc> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackUInt64(currentValues.data[currentIndex].controller);
            else p.PackUInt64(previousValues.data[previousIndex].controller
            , currentValues.data[currentIndex].controller);
        }

        /// <summary>
        /// Restores controller with UnpackUInt64, passing the previous controller only when
        /// prevIndex is not -1.
        /// </summary>
        public static void DoCApplyCharacterControllerDesccontroller
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterControllerDesc> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterControllerDesc> currentTable,
        int curIndex
        )
        {
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var p = patcher;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) currentValues.data[currentIndex].controller = p.UnpackUInt64();
            else currentValues.data[currentIndex].controller = p.UnpackUInt64(previousValues.data[previousIndex].controller);
        }

        /// <summary>
        /// Packs CharacterSheet.baseCharacterSheet as an unsigned 64-bit value. Worked example:
        /// with prevIndex -1 only the current value goes to PackUInt64; otherwise the previous
        /// row's value is passed first.
        /// </summary>
        public static void DoCDiffCharacterSheetbaseCharacterSheet
        (
        Common.ColumnPatcher patcher,
        Table<Common.Game.CharacterSheet> previousTable,
        int prevIndex,
        Table<Common.Game.CharacterSheet> currentTable,
        int curIndex
        )
        {
            var p = patcher;
            var previousValues = previousTable;
            var previousIndex = prevIndex;
            var currentValues = currentTable;
            var currentIndex = curIndex;
            if (previousIndex == -1) p.PackUInt64(currentValues.data[currentIndex].baseCharacterSheet);
            else p.PackUInt64(previousValues.data[previousIndex].baseCharacterSheet
            , currentValues.data[currentIndex].baseCharacterSheet);
        }

    }
}
