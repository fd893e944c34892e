/*
 * Carries single columns of table rows through a ColumnPatcher. Each Diff method writes one field
 * of a target row into the patcher, and the matching Apply method reads that field back into a
 * target row. For rows with an original counterpart (originalIndex not -1), both sides also hand
 * the original's value to the patcher. Pack and Unpack take no position, so Apply calls must run
 * in the same column and row order as the Diff calls, with the same originalIndex per row. The
 * last four methods reset, clear, copy or merge a MapTables set's three tables together.
 */
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using Common;
using ES;

namespace ILGenerated {
    public static partial class ILGenerated {
        /// <summary>
        /// Reads weaponAmmoInInventory for one target row from the patcher. It must be called where
        /// the matching Diff wrote this column for the same row pair, and with the same
        /// originalIndex, so the one-value or two-value unpack matches what was packed.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponAmmoInInventory(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            // A ref local, so the assignment below lands in the element held in target.data, not
            // in a copy. targetIndex must already be a valid slot, because Apply only overwrites
            // existing rows and never adds one.
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            // -1 marks a target row with no counterpart in the original table. Any other value is
            // used directly as an index into original.data, so it must be in range.
            if (originalIndex == -1) {
                // No base value: the float comes from the patcher alone. This matches a Diff that
                // called PackSingleFull with only the target's value.
                targetRow.weaponAmmoInInventory = patcher.UnpackSingleFull();
            } else {
                // The original's current value is passed as the base, mirroring the two-argument
                // PackSingleFull on the Diff side. Example: original holds 30, Diff packed (30,
                // 45), and the same 30 is handed back here; the returned float becomes the
                // target's value.
                targetRow.weaponAmmoInInventory = patcher.UnpackSingleFull(original.data[originalIndex].weaponAmmoInInventory);
            }
        }

        /// <summary>
        /// Writes weaponArmourPenetration of one target row into the patcher. The original table is
        /// read only when originalIndex names a matching row, and neither table is modified.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponArmourPenetration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            // The branch has to match the one the Apply side takes for this row, since the two
            // branches pack a different number of values.
            if (originalIndex == -1) {
                // New row: only the target value is packed, so the reader must take the no-base
                // UnpackSingleFull branch.
                patcher.PackSingleFull(target.data[targetIndex].weaponArmourPenetration);
            } else {
                // Existing row: the original value goes first and the target value second. Apply
                // later supplies only the first of these as its base, so swapping them would hand
                // the reader the wrong base.
                patcher.PackSingleFull(original.data[originalIndex].weaponArmourPenetration, target.data[targetIndex].weaponArmourPenetration);
            }
        }

        /// <summary>
        /// Reads back the weaponArmourPenetration value written by the Diff above. It must run at
        /// the same point in the sequence and for the same row pair; otherwise it consumes an entry
        /// that belongs to another column or row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponArmourPenetration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            // Taking the ref once keeps the write below pointed at the stored row in both
            // branches.
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponArmourPenetration = patcher.UnpackSingleFull();
            } else {
                // The base is read from original.data at apply time. If the original row has
                // changed since the Diff ran, the patcher gets a different base from the one that
                // was packed against.
                targetRow.weaponArmourPenetration = patcher.UnpackSingleFull(original.data[originalIndex].weaponArmourPenetration);
            }
        }

        /// <summary>
        /// Packs weaponDamageArm. Each call packs exactly one entry, so every row passed through
        /// contributes one value for this column.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponDamageArm(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponDamageArm);
            } else {
                // Example: original 20 and target 25 pack as (20, 25). An unchanged row packs (20,
                // 20); it still takes up one entry, because this method never skips a row.
                patcher.PackSingleFull(original.data[originalIndex].weaponDamageArm, target.data[targetIndex].weaponDamageArm);
            }
        }

        /// <summary>
        /// Reads weaponDamageArm back with one UnpackSingleFull call per invocation, consuming
        /// exactly the entry the matching Diff call produced.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponDamageArm(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponDamageArm = patcher.UnpackSingleFull();
            } else {
                // Only the original row's field is read; original.data itself is left untouched,
                // and the only write goes to target.data[targetIndex].
                targetRow.weaponDamageArm = patcher.UnpackSingleFull(original.data[originalIndex].weaponDamageArm);
            }
        }

        /// <summary>
        /// Packs weaponDamageBody. Diff reads the element straight from the array and takes no ref,
        /// because it writes nothing back to either table.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponDamageBody(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                // Used when the row exists only in target. The value then stands alone, with
                // nothing to be relative to.
                patcher.PackSingleFull(target.data[targetIndex].weaponDamageBody);
            } else {
                patcher.PackSingleFull(original.data[originalIndex].weaponDamageBody, target.data[targetIndex].weaponDamageBody);
            }
        }

        /// <summary>
        /// Writes only weaponDamageBody. The other fields of the target row keep whatever they
        /// held, so a row is fully updated only after the Apply method for each of its columns has
        /// run.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponDamageBody(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponDamageBody = patcher.UnpackSingleFull();
            } else {
                // The cast-free assignment relies on UnpackSingleFull returning a value assignable
                // to this field.
                targetRow.weaponDamageBody = patcher.UnpackSingleFull(original.data[originalIndex].weaponDamageBody);
            }
        }

        /// <summary>
        /// Packs weaponDamageHead. Example: a row added in target with value 12 and originalIndex
        /// -1 packs only 12, and the receiving Apply must also be called with -1.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponDamageHead(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponDamageHead);
            } else {
                patcher.PackSingleFull(original.data[originalIndex].weaponDamageHead, target.data[targetIndex].weaponDamageHead);
            }
        }

        /// <summary>
        /// Reads weaponDamageHead back. If originalIndex were -1 here but a real index on the Diff
        /// side, the one-value UnpackSingleFull would be reading an entry packed in the two-value
        /// form.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponDamageHead(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponDamageHead = patcher.UnpackSingleFull();
            } else {
                // Same base as the Diff used, as long as original.data[originalIndex] has not
                // changed between the two calls.
                targetRow.weaponDamageHead = patcher.UnpackSingleFull(original.data[originalIndex].weaponDamageHead);
            }
        }

        /// <summary>
        /// Packs weaponDamageLeg, using the same float path as the other damage columns.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponDamageLeg(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponDamageLeg);
            } else {
                // The original row is found only through originalIndex; no lookup by key happens
                // here, so the caller must already have paired the rows.
                patcher.PackSingleFull(original.data[originalIndex].weaponDamageLeg, target.data[targetIndex].weaponDamageLeg);
            }
        }

        /// <summary>
        /// Reads weaponDamageLeg back into the existing target slot.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponDamageLeg(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponDamageLeg = patcher.UnpackSingleFull();
            } else {
                // The target's previous value of this field is ignored; the new value depends only
                // on the patcher and the original's value.
                targetRow.weaponDamageLeg = patcher.UnpackSingleFull(original.data[originalIndex].weaponDamageLeg);
            }
        }

        /// <summary>
        /// Packs weaponDamageOnMaxDistance. This column and weaponDamageOnMinDistance are separate
        /// columns with separate method pairs, and neither method compares one with the other.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponDamageOnMaxDistance(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponDamageOnMaxDistance);
            } else {
                // Any float, including NaN or infinity, is passed straight to PackSingleFull; this
                // method applies no range check.
                patcher.PackSingleFull(original.data[originalIndex].weaponDamageOnMaxDistance, target.data[targetIndex].weaponDamageOnMaxDistance);
            }
        }

        /// <summary>
        /// Reads weaponDamageOnMaxDistance back and stores it with no clamping or validation.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponDamageOnMaxDistance(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponDamageOnMaxDistance = patcher.UnpackSingleFull();
            } else {
                // Result is assigned as returned; nothing here relates it to the min-distance
                // column.
                targetRow.weaponDamageOnMaxDistance = patcher.UnpackSingleFull(original.data[originalIndex].weaponDamageOnMaxDistance);
            }
        }

        /// <summary>
        /// Packs weaponDamageOnMinDistance. Example: original 1.0 and target 0.8 become
        /// PackSingleFull(1.0, 0.8).
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponDamageOnMinDistance(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponDamageOnMinDistance);
            } else {
                // The original value comes from the original table's row, and the target value
                // from the target table's row at its own index; the two indices can differ.
                patcher.PackSingleFull(original.data[originalIndex].weaponDamageOnMinDistance, target.data[targetIndex].weaponDamageOnMinDistance);
            }
        }

        /// <summary>
        /// Reads weaponDamageOnMinDistance back. In the example above, 1.0 is handed back as the
        /// base and the returned float is stored.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponDamageOnMinDistance(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponDamageOnMinDistance = patcher.UnpackSingleFull();
            } else {
                // originalIndex refers to the original table, not the target, which is why it is
                // looked up in original.data here.
                targetRow.weaponDamageOnMinDistance = patcher.UnpackSingleFull(original.data[originalIndex].weaponDamageOnMinDistance);
            }
        }

        /// <summary>
        /// Packs weaponFireBurstInterval for one row.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponFireBurstInterval(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                // A row with no counterpart packs the whole value, whatever it is, with no
                // comparison.
                patcher.PackSingleFull(target.data[targetIndex].weaponFireBurstInterval);
            } else {
                patcher.PackSingleFull(original.data[originalIndex].weaponFireBurstInterval, target.data[targetIndex].weaponFireBurstInterval);
            }
        }

        /// <summary>
        /// Reads weaponFireBurstInterval back into target.data[targetIndex].
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponFireBurstInterval(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponFireBurstInterval = patcher.UnpackSingleFull();
            } else {
                // The original row supplies the base but is not written.
                targetRow.weaponFireBurstInterval = patcher.UnpackSingleFull(original.data[originalIndex].weaponFireBurstInterval);
            }
        }

        /// <summary>
        /// Packs weaponFireBurstLength through the same float path as the other columns in this
        /// set.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponFireBurstLength(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponFireBurstLength);
            } else {
                // The argument order is original first, then target, as in every two-value pack in
                // these methods.
                patcher.PackSingleFull(original.data[originalIndex].weaponFireBurstLength, target.data[targetIndex].weaponFireBurstLength);
            }
        }

        /// <summary>
        /// Reads weaponFireBurstLength back into the row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponFireBurstLength(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponFireBurstLength = patcher.UnpackSingleFull();
            } else {
                // Assigned as the patcher returns it, with no rounding or other change.
                targetRow.weaponFireBurstLength = patcher.UnpackSingleFull(original.data[originalIndex].weaponFireBurstLength);
            }
        }

        /// <summary>
        /// Packs weaponFireRate for one row.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponFireRate(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponFireRate);
            } else {
                // Both values are read fresh from the tables on each call; nothing is cached
                // between rows.
                patcher.PackSingleFull(original.data[originalIndex].weaponFireRate, target.data[targetIndex].weaponFireRate);
            }
        }

        /// <summary>
        /// Reads weaponFireRate back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponFireRate(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponFireRate = patcher.UnpackSingleFull();
            } else {
                // Must use the same originalIndex the Diff used for this row.
                targetRow.weaponFireRate = patcher.UnpackSingleFull(original.data[originalIndex].weaponFireRate);
            }
        }

        /// <summary>
        /// Packs weaponHideDuration. weaponShowDuration is handled by its own pair further down,
        /// and the two are never compared here.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponHideDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponHideDuration);
            } else {
                // The two-value form is used even when the values are equal.
                patcher.PackSingleFull(original.data[originalIndex].weaponHideDuration, target.data[targetIndex].weaponHideDuration);
            }
        }

        /// <summary>
        /// Reads weaponHideDuration back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponHideDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponHideDuration = patcher.UnpackSingleFull();
            } else {
                // The base comes from the original table at the moment this runs.
                targetRow.weaponHideDuration = patcher.UnpackSingleFull(original.data[originalIndex].weaponHideDuration);
            }
        }

        /// <summary>
        /// Packs weaponMaxDistance. No ordering is checked against weaponMinDistance.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponMaxDistance(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponMaxDistance);
            } else {
                // Values are read as stored in each table and passed on unchanged.
                patcher.PackSingleFull(original.data[originalIndex].weaponMaxDistance, target.data[targetIndex].weaponMaxDistance);
            }
        }

        /// <summary>
        /// Reads weaponMaxDistance back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponMaxDistance(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponMaxDistance = patcher.UnpackSingleFull();
            } else {
                // Nothing prevents the stored maximum from ending up below the stored minimum;
                // each column is applied independently.
                targetRow.weaponMaxDistance = patcher.UnpackSingleFull(original.data[originalIndex].weaponMaxDistance);
            }
        }

        /// <summary>
        /// Packs weaponMinDistance for one row.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponMinDistance(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponMinDistance);
            } else {
                // Uses the original value as the first argument, as the other two-value packs do.
                patcher.PackSingleFull(original.data[originalIndex].weaponMinDistance, target.data[targetIndex].weaponMinDistance);
            }
        }

        /// <summary>
        /// Reads weaponMinDistance back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponMinDistance(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponMinDistance = patcher.UnpackSingleFull();
            } else {
                // Only this one field of the target row changes.
                targetRow.weaponMinDistance = patcher.UnpackSingleFull(original.data[originalIndex].weaponMinDistance);
            }
        }

        /// <summary>
        /// Packs weaponReloadActualPercent. The value is carried as stored; nothing here scales it
        /// to or from a percentage.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponReloadActualPercent(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponReloadActualPercent);
            } else {
                // Any out-of-range percentage is passed through as is.
                patcher.PackSingleFull(original.data[originalIndex].weaponReloadActualPercent, target.data[targetIndex].weaponReloadActualPercent);
            }
        }

        /// <summary>
        /// Reads weaponReloadActualPercent back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponReloadActualPercent(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponReloadActualPercent = patcher.UnpackSingleFull();
            } else {
                // Stored exactly as returned, with no bounds applied.
                targetRow.weaponReloadActualPercent = patcher.UnpackSingleFull(original.data[originalIndex].weaponReloadActualPercent);
            }
        }

        /// <summary>
        /// Packs weaponReloadBeginDuration. It is one of five reload-related duration columns, each
        /// with its own independent Diff/Apply pair.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponReloadBeginDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponReloadBeginDuration);
            } else {
                // The five reload columns are not summed or checked against each other anywhere in
                // these methods.
                patcher.PackSingleFull(original.data[originalIndex].weaponReloadBeginDuration, target.data[targetIndex].weaponReloadBeginDuration);
            }
        }

        /// <summary>
        /// Reads weaponReloadBeginDuration back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponReloadBeginDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponReloadBeginDuration = patcher.UnpackSingleFull();
            } else {
                // Independent of the other reload columns; their Apply calls can run before or
                // after this one, as long as the Diff order is matched.
                targetRow.weaponReloadBeginDuration = patcher.UnpackSingleFull(original.data[originalIndex].weaponReloadBeginDuration);
            }
        }

        /// <summary>
        /// Packs weaponReloadCancelDuration for one row.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponReloadCancelDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponReloadCancelDuration);
            } else {
                // Reads both rows by index with no existence check beyond the -1 test above.
                patcher.PackSingleFull(original.data[originalIndex].weaponReloadCancelDuration, target.data[targetIndex].weaponReloadCancelDuration);
            }
        }

        /// <summary>
        /// Reads weaponReloadCancelDuration back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponReloadCancelDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponReloadCancelDuration = patcher.UnpackSingleFull();
            } else {
                // The original row must still sit at originalIndex when this runs.
                targetRow.weaponReloadCancelDuration = patcher.UnpackSingleFull(original.data[originalIndex].weaponReloadCancelDuration);
            }
        }

        /// <summary>
        /// Packs weaponReloadDuration for one row.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponReloadDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponReloadDuration);
            } else {
                // Original value first, target value second.
                patcher.PackSingleFull(original.data[originalIndex].weaponReloadDuration, target.data[targetIndex].weaponReloadDuration);
            }
        }

        /// <summary>
        /// Reads weaponReloadDuration back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponReloadDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponReloadDuration = patcher.UnpackSingleFull();
            } else {
                // Same base convention as every float Apply in this set.
                targetRow.weaponReloadDuration = patcher.UnpackSingleFull(original.data[originalIndex].weaponReloadDuration);
            }
        }

        /// <summary>
        /// Packs weaponReloadEndDuration for one row.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponReloadEndDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponReloadEndDuration);
            } else {
                // Packs both values even when the original and target are equal.
                patcher.PackSingleFull(original.data[originalIndex].weaponReloadEndDuration, target.data[targetIndex].weaponReloadEndDuration);
            }
        }

        /// <summary>
        /// Reads weaponReloadEndDuration back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponReloadEndDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponReloadEndDuration = patcher.UnpackSingleFull();
            } else {
                // The target's earlier value of this field is overwritten.
                targetRow.weaponReloadEndDuration = patcher.UnpackSingleFull(original.data[originalIndex].weaponReloadEndDuration);
            }
        }

        /// <summary>
        /// Packs weaponReloadFullDuration for one row.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponReloadFullDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponReloadFullDuration);
            } else {
                // Reads both tables but modifies neither.
                patcher.PackSingleFull(original.data[originalIndex].weaponReloadFullDuration, target.data[targetIndex].weaponReloadFullDuration);
            }
        }

        /// <summary>
        /// Reads weaponReloadFullDuration back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponReloadFullDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponReloadFullDuration = patcher.UnpackSingleFull();
            } else {
                // Result is written through the ref into the stored row.
                targetRow.weaponReloadFullDuration = patcher.UnpackSingleFull(original.data[originalIndex].weaponReloadFullDuration);
            }
        }

        /// <summary>
        /// Packs weaponShowDuration, which is separate from weaponHideDuration above.
        /// </summary>
        public static void DoCDiffCharacterSheetParamsweaponShowDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].weaponShowDuration);
            } else {
                // The two-value form follows the same ordering rule as the other float columns.
                patcher.PackSingleFull(original.data[originalIndex].weaponShowDuration, target.data[targetIndex].weaponShowDuration);
            }
        }

        /// <summary>
        /// Reads weaponShowDuration back into the target row.
        /// </summary>
        public static void DoCApplyCharacterSheetParamsweaponShowDuration(ColumnPatcher column, Table<CharacterSheetParams> original, int originalIndex, Table<CharacterSheetParams> target, int targetIndex) {
            ref CharacterSheetParams targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weaponShowDuration = patcher.UnpackSingleFull();
            } else {
                // The base is taken from the original row at the index the caller pairs with this
                // target row.
                targetRow.weaponShowDuration = patcher.UnpackSingleFull(original.data[originalIndex].weaponShowDuration);
            }
        }

        /// <summary>
        /// String columns ignore original and originalIndex entirely: the target's name is packed
        /// in full for every row passed in, including unchanged ones and rows that have a
        /// counterpart.
        /// </summary>
        public static void DoCDiffCardname(ColumnPatcher column, Table<Card> original, int originalIndex, Table<Card> target, int targetIndex) {
            column.PackString(target.data[targetIndex].name);
        }

        /// <summary>
        /// Reads the full string regardless of originalIndex. It still has to be called at the same
        /// point in the sequence as the Diff, so that later unpacks read the right entries.
        /// </summary>
        public static void DoCApplyCardname(ColumnPatcher column, Table<Card> original, int originalIndex, Table<Card> target, int targetIndex) {
            target.data[targetIndex].name = column.UnpackString();
        }

        /// <summary>
        /// state is an enum carried through the unsigned 32-bit path as its numeric value.
        /// </summary>
        public static void DoCDiffCardAimStatestate(ColumnPatcher column, Table<CardAimState> original, int originalIndex, Table<CardAimState> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackUInt32((uint) target.data[targetIndex].state);
            } else {
                // Both values are cast to uint so the enum goes through the same two-value pack as
                // plain integers.
                patcher.PackUInt32((uint) original.data[originalIndex].state, (uint) target.data[targetIndex].state);
            }
        }

        /// <summary>
        /// Reads an Aim state back and converts the number to the enum.
        /// </summary>
        public static void DoCApplyCardAimStatestate(ColumnPatcher column, Table<CardAimState> original, int originalIndex, Table<CardAimState> target, int targetIndex) {
            ref CardAimState targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                // A cast to an enum does not check that the number is a defined member, so an
                // unknown value is stored as is.
                targetRow.state = (CharacterState.Aim) patcher.UnpackUInt32();
            } else {
                // The original's enum is cast to uint to serve as the base, matching the cast used
                // when packing.
                targetRow.state = (CharacterState.Aim) patcher.UnpackUInt32((uint) original.data[originalIndex].state);
            }
        }

        /// <summary>
        /// Same as the Aim-state column, but for CharacterState.Body values in CardBodyState rows.
        /// </summary>
        public static void DoCDiffCardBodyStatestate(ColumnPatcher column, Table<CardBodyState> original, int originalIndex, Table<CardBodyState> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackUInt32((uint) target.data[targetIndex].state);
            } else {
                patcher.PackUInt32((uint) original.data[originalIndex].state, (uint) target.data[targetIndex].state);
            }
        }

        /// <summary>
        /// Reads a Body state back. The numbering of CharacterState.Body must be the same on the
        /// writing and reading sides for the value to map back to the same member.
        /// </summary>
        public static void DoCApplyCardBodyStatestate(ColumnPatcher column, Table<CardBodyState> original, int originalIndex, Table<CardBodyState> target, int targetIndex) {
            ref CardBodyState targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.state = (CharacterState.Body) patcher.UnpackUInt32();
            } else {
                targetRow.state = (CharacterState.Body) patcher.UnpackUInt32((uint) original.data[originalIndex].state);
            }
        }

        /// <summary>
        /// Same numeric enum path for CardMoveState.state.
        /// </summary>
        public static void DoCDiffCardMoveStatestate(ColumnPatcher column, Table<CardMoveState> original, int originalIndex, Table<CardMoveState> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackUInt32((uint) target.data[targetIndex].state);
            } else {
                patcher.PackUInt32((uint) original.data[originalIndex].state, (uint) target.data[targetIndex].state);
            }
        }

        /// <summary>
        /// Reads a Move state back into CardMoveState, using the same unchecked enum cast as the
        /// other state columns.
        /// </summary>
        public static void DoCApplyCardMoveStatestate(ColumnPatcher column, Table<CardMoveState> original, int originalIndex, Table<CardMoveState> target, int targetIndex) {
            ref CardMoveState targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.state = (CharacterState.Move) patcher.UnpackUInt32();
            } else {
                targetRow.state = (CharacterState.Move) patcher.UnpackUInt32((uint) original.data[originalIndex].state);
            }
        }

        /// <summary>
        /// level goes through the signed 32-bit pack with no cast, unlike the enum columns, which
        /// are cast to uint.
        /// </summary>
        public static void DoCDiffCardWeaponLevellevel(ColumnPatcher column, Table<CardWeaponLevel> original, int originalIndex, Table<CardWeaponLevel> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSInt32(target.data[targetIndex].level);
            } else {
                // Example: original level 3 and target level 5 pack as (3, 5).
                patcher.PackSInt32(original.data[originalIndex].level, target.data[targetIndex].level);
            }
        }

        /// <summary>
        /// Reads level back; with the example above, 3 is passed as the base and the result is
        /// stored as the new level.
        /// </summary>
        public static void DoCApplyCardWeaponLevellevel(ColumnPatcher column, Table<CardWeaponLevel> original, int originalIndex, Table<CardWeaponLevel> target, int targetIndex) {
            ref CardWeaponLevel targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.level = patcher.UnpackSInt32();
            } else {
                targetRow.level = patcher.UnpackSInt32(original.data[originalIndex].level);
            }
        }

        /// <summary>
        /// weapon is packed with PackID rather than a numeric pack, using the same one-value and
        /// two-value pattern.
        /// </summary>
        public static void DoCDiffCardWeaponLevelweapon(ColumnPatcher column, Table<CardWeaponLevel> original, int originalIndex, Table<CardWeaponLevel> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackID(target.data[targetIndex].weapon);
            } else {
                patcher.PackID(original.data[originalIndex].weapon, target.data[targetIndex].weapon);
            }
        }

        /// <summary>
        /// Reads the weapon ID back. The value is stored without checking that any row with that ID
        /// exists.
        /// </summary>
        public static void DoCApplyCardWeaponLevelweapon(ColumnPatcher column, Table<CardWeaponLevel> original, int originalIndex, Table<CardWeaponLevel> target, int targetIndex) {
            ref CardWeaponLevel targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.weapon = patcher.UnpackID();
            } else {
                targetRow.weapon = patcher.UnpackID(original.data[originalIndex].weapon);
            }
        }

        /// <summary>
        /// Like the Card name column, this string is packed in full with no reference to the
        /// original row.
        /// </summary>
        public static void DoCDiffCharSheetParamNamename(ColumnPatcher column, Table<CharSheetParamName> original, int originalIndex, Table<CharSheetParamName> target, int targetIndex) {
            column.PackString(target.data[targetIndex].name);
        }

        /// <summary>
        /// Reads the name back without a base; originalIndex is not consulted.
        /// </summary>
        public static void DoCApplyCharSheetParamNamename(ColumnPatcher column, Table<CharSheetParamName> original, int originalIndex, Table<CharSheetParamName> target, int targetIndex) {
            target.data[targetIndex].name = column.UnpackString();
        }

        /// <summary>
        /// oper is an enum of type CharSheetParamModifierOperator, carried as a uint like the state
        /// columns.
        /// </summary>
        public static void DoCDiffCharSheetParamOperatoroper(ColumnPatcher column, Table<CharSheetParamOperator> original, int originalIndex, Table<CharSheetParamOperator> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackUInt32((uint) target.data[targetIndex].oper);
            } else {
                patcher.PackUInt32((uint) original.data[originalIndex].oper, (uint) target.data[targetIndex].oper);
            }
        }

        /// <summary>
        /// Casts the unpacked uint back to CharSheetParamModifierOperator; undefined numbers are
        /// kept as is.
        /// </summary>
        public static void DoCApplyCharSheetParamOperatoroper(ColumnPatcher column, Table<CharSheetParamOperator> original, int originalIndex, Table<CharSheetParamOperator> target, int targetIndex) {
            ref CharSheetParamOperator targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.oper = (CharSheetParamModifierOperator) patcher.UnpackUInt32();
            } else {
                targetRow.oper = (CharSheetParamModifierOperator) patcher.UnpackUInt32((uint) original.data[originalIndex].oper);
            }
        }

        /// <summary>
        /// A ModifierValue row is spread over three columns (card, charSheetParamName and value),
        /// each with its own Diff/Apply pair that must be called in the same order on both sides.
        /// </summary>
        public static void DoCDiffModifierValuecard(ColumnPatcher column, Table<ModifierValue> original, int originalIndex, Table<ModifierValue> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackID(target.data[targetIndex].card);
            } else {
                patcher.PackID(original.data[originalIndex].card, target.data[targetIndex].card);
            }
        }

        /// <summary>
        /// Reads the card ID back into the ModifierValue row.
        /// </summary>
        public static void DoCApplyModifierValuecard(ColumnPatcher column, Table<ModifierValue> original, int originalIndex, Table<ModifierValue> target, int targetIndex) {
            ref ModifierValue targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.card = patcher.UnpackID();
            } else {
                targetRow.card = patcher.UnpackID(original.data[originalIndex].card);
            }
        }

        /// <summary>
        /// Packs the charSheetParamName ID of a ModifierValue row.
        /// </summary>
        public static void DoCDiffModifierValuecharSheetParamName(ColumnPatcher column, Table<ModifierValue> original, int originalIndex, Table<ModifierValue> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackID(target.data[targetIndex].charSheetParamName);
            } else {
                patcher.PackID(original.data[originalIndex].charSheetParamName, target.data[targetIndex].charSheetParamName);
            }
        }

        /// <summary>
        /// Reads the charSheetParamName ID back. No check is made that it matches a
        /// CharSheetParamName row.
        /// </summary>
        public static void DoCApplyModifierValuecharSheetParamName(ColumnPatcher column, Table<ModifierValue> original, int originalIndex, Table<ModifierValue> target, int targetIndex) {
            ref ModifierValue targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.charSheetParamName = patcher.UnpackID();
            } else {
                targetRow.charSheetParamName = patcher.UnpackID(original.data[originalIndex].charSheetParamName);
            }
        }

        /// <summary>
        /// Packs the float value column of a ModifierValue row.
        /// </summary>
        public static void DoCDiffModifierValuevalue(ColumnPatcher column, Table<ModifierValue> original, int originalIndex, Table<ModifierValue> target, int targetIndex) {
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                patcher.PackSingleFull(target.data[targetIndex].value);
            } else {
                patcher.PackSingleFull(original.data[originalIndex].value, target.data[targetIndex].value);
            }
        }

        /// <summary>
        /// Reads the value back. After all three ModifierValue Apply calls for a row have run,
        /// every packed field of that row has been replaced.
        /// </summary>
        public static void DoCApplyModifierValuevalue(ColumnPatcher column, Table<ModifierValue> original, int originalIndex, Table<ModifierValue> target, int targetIndex) {
            ref ModifierValue targetRow = ref target.data[targetIndex];
            ColumnPatcher patcher = column;
            if (originalIndex == -1) {
                targetRow.value = patcher.UnpackSingleFull();
            } else {
                targetRow.value = patcher.UnpackSingleFull(original.data[originalIndex].value);
            }
        }

        /// <summary>
        /// Replaces all three tables with new, empty instances. Code that still holds the old Table
        /// objects keeps seeing their old contents, unlike DoClearTableSet, which empties the
        /// existing objects in place.
        /// </summary>
        public static void DoResetTableSet(MapTables tableSet) {
            tableSet.map = new Table<Map>();
            tableSet.mapMaxPlayers = new Table<MapMaxPlayers>();
            tableSet.mapRequiredPlayerLevel = new Table<MapRequiredPlayerLevel>();
        }

        /// <summary>
        /// Empties the existing three tables without replacing them, so references held elsewhere
        /// see the cleared tables. All three must already have been created, for example by
        /// DoResetTableSet.
        /// </summary>
        public static void DoClearTableSet(MapTables tableSet) {
            tableSet.map.Clear();
            tableSet.mapMaxPlayers.Clear();
            tableSet.mapRequiredPlayerLevel.Clear();
        }

        /// <summary>
        /// Calls Copy on each of this set's tables with the matching source table, one after
        /// another. If any of tableSet's three tables has never been created, the call on it
        /// throws.
        /// </summary>
        public static void DoCopyTableSet(MapTables tableSet, MapTables sourceTableSet) {
            tableSet.map.Copy(sourceTableSet.map);
            tableSet.mapMaxPlayers.Copy(sourceTableSet.mapMaxPlayers);
            tableSet.mapRequiredPlayerLevel.Copy(sourceTableSet.mapRequiredPlayerLevel);
        }

        /// <summary>
        /// Merges each source table into the matching table of this set in the same fixed order.
        /// How rows are combined is left entirely to Table&lt;T&gt;.Merge.
        /// </summary>
        public static void DoMergeTableSet(MapTables tableSet, MapTables sourceTableSet) {
            tableSet.map.Merge(sourceTableSet.map);
            tableSet.mapMaxPlayers.Merge(sourceTableSet.mapMaxPlayers);
            tableSet.mapRequiredPlayerLevel.Merge(sourceTableSet.mapRequiredPlayerLevel);
        }
    }
}
