/*
 * Converts table rows to and from bit streams one column at a time, manages one
 * constraint-recording table set, and checks many row types for equality field by field. Each
 * column diff routine writes one field of one row through a ColumnPatcher, and its matching apply
 * routine reads that field back into the same row. A baseIndex of -1 means the row has no
 * counterpart in the base table, so the value is handled on its own; otherwise the base row's
 * value is passed as well. For the violation-record set, DoDiff and DoApply run a table-level step
 * and then seven column passes in a fixed order, setting a bit size before each. The DoCompare
 * overloads return true only when every field they list is equal, and a few list no fields at all.
 */
using Common;
using ES;
using ES.Constraints;
namespace ILGenerated
{
    public static partial class ILGenerated
    {
        /// <summary>
        /// Reads one slotMask value from the patcher into row index of table. When baseIndex is -1
        /// a standalone signed 32-bit value is unpacked; otherwise the base row's slotMask is
        /// handed to UnpackSInt32 so the read has that value to work against. Whatever wrote the
        /// stream must have made the same choice for this row, or every later read from the same
        /// patcher starts at the wrong place.
        /// </summary>
        public static void DoCApplyQuestSlotslotMask(Common.ColumnPatcher patcher, ES.Table<Common.QuestSlot> baseTable, int baseIndex, ES.Table<Common.QuestSlot> table, int index)
        {
            // The ref local aliases the element stored in table.data, so the assignment below
            // changes the row held by the table; if the row type is a struct, a plain local would
            // receive a copy and the unpacked value would never reach the table.
            ref Common.QuestSlot row = ref table.data[index];
            Common.ColumnPatcher @this = patcher;
            
            // -1 is the only sentinel for "no base row"; any other value is used directly as an
            // index into baseTable.data, so it must be within that array's bounds.
            if (baseIndex == -1)
            {
                row.slotMask = @this.UnpackSInt32();
            }
            else
            {
                row.slotMask = @this.UnpackSInt32(baseTable.data[baseIndex].slotMask);
            }
        }

        /// <summary>
        /// Writes the league field of row index of table into the patcher. With no base row only
        /// the current ID is packed; otherwise both the base row's league and the current one are
        /// passed, giving PackID the earlier value as well. DoCApplyRatingleague takes the same
        /// branch on baseIndex, so both sides must see the same baseIndex for a given row.
        /// </summary>
        public static void DoCDiffRatingleague(Common.ColumnPatcher patcher, ES.Table<Common.Rating> baseTable, int baseIndex, ES.Table<Common.Rating> table, int index)
        {
            Common.ColumnPatcher @this = patcher;

            if (baseIndex == -1)
            {
                @this.PackID(table.data[index].league);
            }
            else
            {
                // Example: with baseIndex 3 and index 7 this calls
                // PackID(baseTable.data[3].league, table.data[7].league); the reader then needs
                // the same row 3 in its own base table, because the apply routine passes
                // baseTable.data[3].league to UnpackID.
                @this.PackID(baseTable.data[baseIndex].league, table.data[index].league);
            }
        }

        /// <summary>
        /// Inverse of DoCDiffRatingleague: reads a league ID for row index, using the
        /// single-argument UnpackID when there is no base row and the base row's league otherwise.
        /// The value read depends on the base table the caller supplies, so it must hold the same
        /// rows the writer diffed against.
        /// </summary>
        public static void DoCApplyRatingleague(Common.ColumnPatcher patcher, ES.Table<Common.Rating> baseTable, int baseIndex, ES.Table<Common.Rating> table, int index)
        {
            // Writes go through this alias into table.data rather than into a copy of the row.
            ref Common.Rating row = ref table.data[index];
            Common.ColumnPatcher @this = patcher;

            if (baseIndex == -1)
            {
                row.league = @this.UnpackID();
            }
            else
            {
                row.league = @this.UnpackID(baseTable.data[baseIndex].league);
            }
        }

        /// <summary>
        /// Writes the score field of row index with signed 32-bit packing, following the same
        /// base-or-no-base rule as the league column. A base row's score is supplied only when
        /// baseIndex is not -1.
        /// </summary>
        public static void DoCDiffRatingscore(Common.ColumnPatcher patcher, ES.Table<Common.Rating> baseTable, int baseIndex, ES.Table<Common.Rating> table, int index)
        {
            Common.ColumnPatcher @this = patcher;

            if (baseIndex == -1)
            {
                @this.PackSInt32(table.data[index].score);
            }
            else
            {
                @this.PackSInt32(baseTable.data[baseIndex].score, table.data[index].score);
            }
        }

        /// <summary>
        /// Reads a score back into row index, mirroring DoCDiffRatingscore: the single-argument
        /// UnpackSInt32 for a row with no base, the base row's score otherwise. Mixing the branches
        /// between writer and reader shifts every later field read from this patcher.
        /// </summary>
        public static void DoCApplyRatingscore(Common.ColumnPatcher patcher, ES.Table<Common.Rating> baseTable, int baseIndex, ES.Table<Common.Rating> table, int index)
        {
            ref Common.Rating row = ref table.data[index];
            Common.ColumnPatcher @this = patcher;

            if (baseIndex == -1)
            {
                row.score = @this.UnpackSInt32();
            }
            else
            {
                row.score = @this.UnpackSInt32(baseTable.data[baseIndex].score);
            }
        }

        /// <summary>
        /// Installs a brand-new violationRecord table instead of emptying the existing one, so any
        /// other code still holding the previous table instance keeps it unchanged and no longer
        /// shares it with this set.
        /// </summary>
        public static void DoResetTableSet(ES.Constraints.SchemaRecorder.Tableset tableset)
        {
            tableset.violationRecord = new ES.Table<ES.Constraints.ViloationRecord>();
        }

        /// <summary>
        /// Unlike DoResetTableSet, keeps the same table object and calls Clear on it, so every
        /// holder of this instance is affected.
        /// </summary>
        public static void DoClearTableSet(ES.Constraints.SchemaRecorder.Tableset tableset)
        {
            tableset.violationRecord.Clear();
        }

        /// <summary>
        /// Target comes first: data flows from source.violationRecord into target.violationRecord,
        /// and swapping the arguments overwrites the source instead.
        /// </summary>
        public static void DoCopyTableSet(ES.Constraints.SchemaRecorder.Tableset target, ES.Constraints.SchemaRecorder.Tableset source)
        {
            target.violationRecord.Copy(source.violationRecord);
        }

        /// <summary>
        /// Argument order matters as in DoCopyTableSet: target.violationRecord is the table that
        /// receives the merge and source is the one merged in.
        /// </summary>
        public static void DoMergeTableSet(ES.Constraints.SchemaRecorder.Tableset target, ES.Constraints.SchemaRecorder.Tableset source)
        {
            target.violationRecord.Merge(source.violationRecord);
        }

        /// <summary>
        /// Writes the whole violationRecord table into packer with no base to compare against. The
        /// cast assumes the set passed in is the Tableset; DoUnpackFull must read the same packer
        /// content to rebuild the table.
        /// </summary>
        public static void DoPackFull(ES.TableSet<ES.Constraints.SchemaRecorder.Tableset> tableSet, Common.BitPacker packer)
        {
            ES.TablePacker.PackFull<ES.Constraints.ViloationRecord>(((ES.Constraints.SchemaRecorder.Tableset)tableSet).violationRecord, packer);
        }

        /// <summary>
        /// Reads a full violationRecord table from packer into the set's existing table object,
        /// which is the counterpart of DoPackFull, so the packer must hold exactly what that method
        /// wrote.
        /// </summary>
        public static void DoUnpackFull(ES.TableSet<ES.Constraints.SchemaRecorder.Tableset> tableSet, Common.BitPacker packer)
        {
            ES.TablePacker.UnpackFull<ES.Constraints.ViloationRecord>(((ES.Constraints.SchemaRecorder.Tableset)tableSet).violationRecord, packer);
        }

        /// <summary>
        /// Produces a patch that takes the violation-record table from baseSet to targetSet. The
        /// table-level Diff runs first, then seven ProcessPatch passes apply the column handlers
        /// diff[0] through diff[6] in order, each preceded by a bit-size assignment. DoApply
        /// performs the same steps in the same order with Apply and apply[0] through apply[6], and
        /// the two methods must stay step-for-step aligned for the reader to consume what the
        /// writer produced.
        /// </summary>
        public static void DoDiff(TablePacker @this, int index, ES.TableSet<ES.Constraints.SchemaRecorder.Tableset> baseSet, ES.TableSet<ES.Constraints.SchemaRecorder.Tableset> targetSet)
        {
            ColumnPatcher columnPacker = @this.columnPatcher;
            // The size object taken from the patcher is what each pass below adjusts through its
            // bits field before its ProcessPatch call.
            SizeAttribute size = columnPacker.size;
            ES.Table<ES.Constraints.ViloationRecord> baseRecords = ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord;
            ES.Table<ES.Constraints.ViloationRecord> targetRecords = ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord;
            // The table-level step comes before any column pass, so the stream opens with whatever
            // Diff writes; DoApply calls Apply at the same point to consume it before reading any
            // column.
            @this.Diff<ES.Constraints.ViloationRecord>(0, baseRecords, targetRecords);
            // The size sequence is 512, 64, 32, 32, 512, 512, 512 for passes 0 to 6, and DoApply
            // repeats exactly the same sequence; changing a size or reordering a pass on only one
            // side leaves the two out of step.
            size.bits = 512;
            // Every pass passes table id 0, the base and target violationRecord tables, and one
            // handler from the static diff array; the handler at each position decides which
            // column the pass writes.
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.diff[0]);
            size.bits = 64;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.diff[1]);
            size.bits = 32;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.diff[2]);
            // The fourth pass repeats the 32-bit size instead of relying on the previous
            // assignment, so each pass sets its own size and can be moved together with its
            // assignment line.
            size.bits = 32;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.diff[3]);
            size.bits = 512;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.diff[4]);
            size.bits = 512;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.diff[5]);
            size.bits = 512;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.diff[6]);
        }

        /// <summary>
        /// Reverse of DoDiff: consumes a patch and rebuilds the target violation-record table
        /// against baseSet. Apply handles the table-level part first, then the seven column passes
        /// run with the same sizes and in the same order as DoDiff, using apply[0] through
        /// apply[6].
        /// </summary>
        public static void DoApply(TablePacker @this, int index, ES.TableSet<ES.Constraints.SchemaRecorder.Tableset> baseSet, ES.TableSet<ES.Constraints.SchemaRecorder.Tableset> targetSet)
        {
            ColumnPatcher columnPacker = @this.columnPatcher;
            SizeAttribute size = columnPacker.size;
            // Must match the Diff call in DoDiff in position, because it reads the part of the
            // stream that Diff wrote before any column data.
            @this.Apply<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord);
            // Sizes here have to equal those DoDiff set for the same pass index; 512, 64, 32, 32,
            // 512, 512, 512 on both sides.
            size.bits = 512;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.apply[0]);
            size.bits = 64;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.apply[1]);
            size.bits = 32;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.apply[2]);
            size.bits = 32;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.apply[3]);
            size.bits = 512;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.apply[4]);
            size.bits = 512;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.apply[5]);
            size.bits = 512;
            @this.ProcessPatch<ES.Constraints.ViloationRecord>(0, ((ES.Constraints.SchemaRecorder.Tableset)baseSet).violationRecord, ((ES.Constraints.SchemaRecorder.Tableset)targetSet).violationRecord, ES.TableColumnsPatcher<ES.Constraints.ViloationRecord>.apply[6]);
        }

        /// <summary>
        /// Interpolating between two states of this table set leaves both sets and the factor t
        /// unused, so callers get no blended values from it.
        /// </summary>
        public static void DoInterpolate(ES.TableSet<ES.Constraints.SchemaRecorder.Tableset> from, ES.TableSet<ES.Constraints.SchemaRecorder.Tableset> to, float t)
        {
        }

        /// <summary>
        /// Writes the constraint string of row index in full, ignoring baseIndex and baseTable, so
        /// an unchanged string is written again and a row with a base row costs the same as a new
        /// one.
        /// </summary>
        public static void DoCDiffViloationRecordconstraint(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            patcher.PackString(table.data[index].constraint);
        }

        /// <summary>
        /// Reads the string unconditionally, matching the diff routine, which also never branches
        /// on baseIndex; both sides must treat this column the same way.
        /// </summary>
        public static void DoCApplyViloationRecordconstraint(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            table.data[index].constraint = patcher.UnpackString();
        }

        /// <summary>
        /// Writes the entity field as an unsigned 64-bit value, alone when baseIndex is -1 and
        /// together with the base row's entity otherwise.
        /// </summary>
        public static void DoCDiffViloationRecordentity(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            Common.ColumnPatcher @this = patcher;

            if (baseIndex == -1)
            {
                @this.PackUInt64(table.data[index].entity);
            }
            else
            {
                @this.PackUInt64(baseTable.data[baseIndex].entity, table.data[index].entity);
            }
        }

        /// <summary>
        /// Reads entity back into row index through the ref alias, picking the single-argument
        /// UnpackUInt64 for a row with no base and the base row's entity otherwise, mirroring
        /// DoCDiffViloationRecordentity.
        /// </summary>
        public static void DoCApplyViloationRecordentity(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            ref ES.Constraints.ViloationRecord row = ref table.data[index];
            Common.ColumnPatcher @this = patcher;
            
            if (baseIndex == -1)
            {
                row.entity = @this.UnpackUInt64();
            }
            else
            {
                row.entity = @this.UnpackUInt64(baseTable.data[baseIndex].entity);
            }
        }

        /// <summary>
        /// Writes firstTime with signed 32-bit packing; the base row's firstTime is passed only
        /// when a base row exists.
        /// </summary>
        public static void DoCDiffViloationRecordfirstTime(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            Common.ColumnPatcher @this = patcher;

            if (baseIndex == -1)
            {
                @this.PackSInt32(table.data[index].firstTime);
            }
            else
            {
                @this.PackSInt32(baseTable.data[baseIndex].firstTime, table.data[index].firstTime);
            }
        }

        /// <summary>
        /// Reads firstTime back into row index, using the base row's value exactly when the diff
        /// routine did, so a stream written with a base row must be read with one at the same
        /// index.
        /// </summary>
        public static void DoCApplyViloationRecordfirstTime(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            ref ES.Constraints.ViloationRecord row = ref table.data[index];
            Common.ColumnPatcher @this = patcher;
            
            if (baseIndex == -1)
            {
                row.firstTime = @this.UnpackSInt32();
            }
            else
            {
                row.firstTime = @this.UnpackSInt32(baseTable.data[baseIndex].firstTime);
            }
        }

        /// <summary>
        /// Writes lastTime the same way firstTime is written: alone for a row with no base, paired
        /// with the base row's lastTime otherwise.
        /// </summary>
        public static void DoCDiffViloationRecordlastTime(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            Common.ColumnPatcher @this = patcher;

            if (baseIndex == -1)
            {
                @this.PackSInt32(table.data[index].lastTime);
            }
            else
            {
                @this.PackSInt32(baseTable.data[baseIndex].lastTime, table.data[index].lastTime);
            }
        }

        /// <summary>
        /// Reads lastTime back into row index through the ref alias, branching on baseIndex in the
        /// same way as the writer.
        /// </summary>
        public static void DoCApplyViloationRecordlastTime(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            ref ES.Constraints.ViloationRecord row = ref table.data[index];
            Common.ColumnPatcher @this = patcher;
            
            if (baseIndex == -1)
            {
                row.lastTime = @this.UnpackSInt32();
            }
            else
            {
                row.lastTime = @this.UnpackSInt32(baseTable.data[baseIndex].lastTime);
            }
        }

        /// <summary>
        /// The stacktrace string is always written in full, whatever baseIndex is, in the same way
        /// as the constraint column.
        /// </summary>
        public static void DoCDiffViloationRecordstacktrace(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            patcher.PackString(table.data[index].stacktrace);
        }

        /// <summary>
        /// Unconditional read that pairs with DoCDiffViloationRecordstacktrace; baseTable is not
        /// consulted.
        /// </summary>
        public static void DoCApplyViloationRecordstacktrace(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            table.data[index].stacktrace = patcher.UnpackString();
        }

        /// <summary>
        /// Writes the table string of row index in full; base rows play no part for this column.
        /// </summary>
        public static void DoCDiffViloationRecordtable(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            patcher.PackString(table.data[index].table);
        }

        /// <summary>
        /// Reads the table string back without looking at baseIndex, matching its diff routine.
        /// </summary>
        public static void DoCApplyViloationRecordtable(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            table.data[index].table = patcher.UnpackString();
        }

        /// <summary>
        /// Writes the tableset string of row index in full, ignoring the base row like the other
        /// string columns.
        /// </summary>
        public static void DoCDiffViloationRecordtableset(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            patcher.PackString(table.data[index].tableset);
        }

        /// <summary>
        /// Reads the tableset string back unconditionally, the counterpart of
        /// DoCDiffViloationRecordtableset.
        /// </summary>
        public static void DoCApplyViloationRecordtableset(Common.ColumnPatcher patcher, ES.Table<ES.Constraints.ViloationRecord> baseTable, int baseIndex, ES.Table<ES.Constraints.ViloationRecord> table, int index)
        {
            table.data[index].tableset = patcher.UnpackString();
        }

        /// <summary>
        /// No fields are compared, so any two values of this type count as equal.
        /// </summary>
        public static bool DoCompare(ref ES.EmptyIdComponent a, ref ES.EmptyIdComponent b)
        {
            return true;
        }

        /// <summary>
        /// Compares no fields, so every pair of these components is reported equal.
        /// </summary>
        public static bool DoCompare(ref ES.CompareComponent a, ref ES.CompareComponent b)
        {
            return true;
        }

        /// <summary>
        /// Compares all seven fields that the column handlers above move: firstTime, lastTime,
        /// tableset, table, entity, constraint and stacktrace. The &amp;&amp; chain stops at the
        /// first mismatch, so two records that differ only in stacktrace pass six checks and fail
        /// the last. Each field uses ==, with whatever equality that operator defines for the
        /// field's type.
        /// </summary>
        public static bool DoCompare(ref ES.Constraints.ViloationRecord a, ref ES.Constraints.ViloationRecord b)
        {
            if (a.firstTime == b.firstTime
            &&  a.lastTime == b.lastTime
            &&  a.tableset == b.tableset
            &&  a.table == b.table
            &&  a.entity == b.entity
            &&  a.constraint == b.constraint
            &&  a.stacktrace == b.stacktrace
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only name takes part, so two cards with equal names are equal here.
        /// </summary>
        public static bool DoCompare(ref Common.Card a, ref Common.Card b)
        {
            if (a.name == b.name
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Equal only when card, charSheetParamName and value all match under ==.
        /// </summary>
        public static bool DoCompare(ref Common.ModifierValue a, ref Common.ModifierValue b)
        {
            if (a.card == b.card
            &&  a.charSheetParamName == b.charSheetParamName
            &&  a.value == b.value
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both the megaCard and pieceCard references must match; swapping them between two pieces
        /// makes them unequal.
        /// </summary>
        public static bool DoCompare(ref Common.MegaCardPiece a, ref Common.MegaCardPiece b)
        {
            if (a.megaCard == b.megaCard
            &&  a.pieceCard == b.pieceCard
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the state field is compared.
        /// </summary>
        public static bool DoCompare(ref Common.CardMoveState a, ref Common.CardMoveState b)
        {
            if (a.state == b.state
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.CardBodyState a, ref Common.CardBodyState b)
        {
            if (a.state == b.state
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.CardAimState a, ref Common.CardAimState b)
        {
            if (a.state == b.state
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.CardWeaponLevel a, ref Common.CardWeaponLevel b)
        {
            if (a.weapon == b.weapon
            &&  a.level == b.level
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares every listed character-sheet parameter in order with ==, stopping at the first
        /// difference; only the fields named in this chain affect the result, and if any of them
        /// are floating-point a NaN value makes the sheets unequal even to themselves.
        /// </summary>
        public static bool DoCompare(ref Common.CharacterSheetParams a, ref Common.CharacterSheetParams b)
        {
            if (a.health == b.health
            &&  a.armour == b.armour
            &&  a.avatarHeight == b.avatarHeight
            &&  a.avatarHeightChangeSpeed == b.avatarHeightChangeSpeed
            &&  a.seeEnemyTraps == b.seeEnemyTraps
            &&  a.seeAllyTraps == b.seeAllyTraps
            &&  a.seeMarkedEnemyThroughTheWalls == b.seeMarkedEnemyThroughTheWalls
            &&  a.markEnemyTime == b.markEnemyTime
            &&  a.speedLimitForward == b.speedLimitForward
            &&  a.speedLimitBackward == b.speedLimitBackward
            &&  a.speedLimitSide == b.speedLimitSide
            &&  a.speedLimitForwardAim == b.speedLimitForwardAim
            &&  a.speedLimitBackwardAim == b.speedLimitBackwardAim
            &&  a.speedLimitSideAim == b.speedLimitSideAim
            &&  a.maxAirSpeed == b.maxAirSpeed
            &&  a.landingFrictionMultiplier == b.landingFrictionMultiplier
            &&  a.shockFrictionMultiplier == b.shockFrictionMultiplier
            &&  a.shockDecayTime == b.shockDecayTime
            &&  a.enableToShootChangeSpeed == b.enableToShootChangeSpeed
            &&  a.aimingSpeed == b.aimingSpeed
            &&  a.defaultWorldCameraFov == b.defaultWorldCameraFov
            &&  a.aimWorldCameraFov == b.aimWorldCameraFov
            &&  a.weaponAmmoInClip == b.weaponAmmoInClip
            &&  a.weaponAmmoInInventory == b.weaponAmmoInInventory
            &&  a.weaponReloadDuration == b.weaponReloadDuration
            &&  a.weaponReloadFullDuration == b.weaponReloadFullDuration
            &&  a.weaponReloadBeginDuration == b.weaponReloadBeginDuration
            &&  a.weaponReloadEndDuration == b.weaponReloadEndDuration
            &&  a.weaponReloadCancelDuration == b.weaponReloadCancelDuration
            &&  a.weaponReloadActualPercent == b.weaponReloadActualPercent
            &&  a.weaponShowDuration == b.weaponShowDuration
            &&  a.weaponHideDuration == b.weaponHideDuration
            &&  a.weaponMinDistance == b.weaponMinDistance
            &&  a.weaponMaxDistance == b.weaponMaxDistance
            &&  a.weaponDamageOnMinDistance == b.weaponDamageOnMinDistance
            &&  a.weaponDamageOnMaxDistance == b.weaponDamageOnMaxDistance
            &&  a.weaponDamageHead == b.weaponDamageHead
            &&  a.weaponDamageBody == b.weaponDamageBody
            &&  a.weaponDamageArm == b.weaponDamageArm
            &&  a.weaponDamageLeg == b.weaponDamageLeg
            &&  a.weaponArmourPenetration == b.weaponArmourPenetration
            &&  a.weaponFireBurstLength == b.weaponFireBurstLength
            &&  a.weaponFireBurstInterval == b.weaponFireBurstInterval
            &&  a.weaponFireRate == b.weaponFireRate
            &&  a.bulletsPerShot == b.bulletsPerShot
            &&  a.viewKickReducedKickBullets == b.viewKickReducedKickBullets
            &&  a.viewKickReducedKickPercent == b.viewKickReducedKickPercent
            &&  a.viewKickVMinX == b.viewKickVMinX
            &&  a.viewKickVMaxX == b.viewKickVMaxX
            &&  a.viewKickVMinY == b.viewKickVMinY
            &&  a.viewKickVMaxY == b.viewKickVMaxY
            &&  a.viewKickCenterAccMagnitude == b.viewKickCenterAccMagnitude
            &&  a.viewKickPitchLimit == b.viewKickPitchLimit
            &&  a.viewKickYawLimit == b.viewKickYawLimit
            &&  a.flinchAmountPerDamageUnit == b.flinchAmountPerDamageUnit
            &&  a.flinchSpeed == b.flinchSpeed
            &&  a.flinchLimit == b.flinchLimit
            &&  a.gunKickReducedKickBullets == b.gunKickReducedKickBullets
            &&  a.gunKickReducedKickPercent == b.gunKickReducedKickPercent
            &&  a.gunKickVMinX == b.gunKickVMinX
            &&  a.gunKickVMaxX == b.gunKickVMaxX
            &&  a.gunKickVMinY == b.gunKickVMinY
            &&  a.gunKickVMaxY == b.gunKickVMaxY
            &&  a.gunKickCenterAccMagnitude == b.gunKickCenterAccMagnitude
            &&  a.gunKickSpeedMax == b.gunKickSpeedMax
            &&  a.gunKickSpeedDecay == b.gunKickSpeedDecay
            &&  a.gunKickStaticDecay == b.gunKickStaticDecay
            &&  a.gunKickLimitX == b.gunKickLimitX
            &&  a.gunKickLimitY == b.gunKickLimitY
            &&  a.gunKickDeadZone == b.gunKickDeadZone
            &&  a.gunKickVelocityDeadZone == b.gunKickVelocityDeadZone
            &&  a.spreadMoveAddRate == b.spreadMoveAddRate
            &&  a.spreadDecayRate == b.spreadDecayRate
            &&  a.spreadFireAdd == b.spreadFireAdd
            &&  a.spreadADS == b.spreadADS
            &&  a.spreadMin == b.spreadMin
            &&  a.spreadMax == b.spreadMax
            &&  a.maxEnemyVisibleDistanceOnMap == b.maxEnemyVisibleDistanceOnMap
            &&  a.sniper == b.sniper
            &&  a.reloadOneByOne == b.reloadOneByOne
            &&  a.regenerationCooldown == b.regenerationCooldown
            &&  a.regenerationThreshold == b.regenerationThreshold
            &&  a.regenerationAmount == b.regenerationAmount
            &&  a.regenerationTickTime == b.regenerationTickTime
            &&  a.fallDamageSpeedMinimum == b.fallDamageSpeedMinimum
            &&  a.fallDamageSpeedMedium == b.fallDamageSpeedMedium
            &&  a.fallDamageSpeedMaximum == b.fallDamageSpeedMaximum
            &&  a.fallDamageMinimum == b.fallDamageMinimum
            &&  a.fallDamageMedium == b.fallDamageMedium
            &&  a.fallDamageMaximum == b.fallDamageMaximum
            &&  a.jumpCDRegainSpeed == b.jumpCDRegainSpeed
            &&  a.jumpCDMinToJump == b.jumpCDMinToJump
            &&  a.mineMinDamage == b.mineMinDamage
            &&  a.mineMaxDamage == b.mineMaxDamage
            &&  a.mineMinDamageDistance == b.mineMinDamageDistance
            &&  a.mineMaxDamageDistance == b.mineMaxDamageDistance
            &&  a.mineCount == b.mineCount
            &&  a.mineExplosionDelay == b.mineExplosionDelay
            &&  a.grenadeMinDamage == b.grenadeMinDamage
            &&  a.grenadeMaxDamage == b.grenadeMaxDamage
            &&  a.grenadeMinDamageDistance == b.grenadeMinDamageDistance
            &&  a.grenadeMaxDamageDistance == b.grenadeMaxDamageDistance
            &&  a.grenadeCount == b.grenadeCount
            &&  a.beaconDetectionRange == b.beaconDetectionRange
            &&  a.beaconCount == b.beaconCount
            &&  a.knifeRange == b.knifeRange
            &&  a.knifeRadius == b.knifeRadius
            &&  a.knifeDamagePercent == b.knifeDamagePercent
            &&  a.knifeDamageMin == b.knifeDamageMin
            &&  a.knifeDuration == b.knifeDuration
            &&  a.pickupAmmo == b.pickupAmmo
            &&  a.pickupHealth == b.pickupHealth
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.CharSheetParamName a, ref Common.CharSheetParamName b)
        {
            if (a.name == b.name
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.CharSheetParamOperator a, ref Common.CharSheetParamOperator b)
        {
            if (a.oper == b.oper
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.BaseCharacterSheetName a, ref Common.BaseCharacterSheetName b)
        {
            if (a.name == b.name
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// All six state fields — body, move, aim, breath, ground and whyInAir — must match for two
        /// character states to be equal.
        /// </summary>
        public static bool DoCompare(ref Common.CharacterState a, ref Common.CharacterState b)
        {
            if (a.body == b.body
            &&  a.move == b.move
            &&  a.aim == b.aim
            &&  a.breath == b.breath
            &&  a.ground == b.ground
            &&  a.whyInAir == b.whyInAir
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.Map a, ref Common.Map b)
        {
            if (a.name == b.name
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.MapRequiredPlayerLevel a, ref Common.MapRequiredPlayerLevel b)
        {
            if (a.level == b.level
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.MapMaxPlayers a, ref Common.MapMaxPlayers b)
        {
            if (a.count == b.count
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An item is equal only when its name, possessionLimit and slotMask all match.
        /// </summary>
        public static bool DoCompare(ref Common.Item a, ref Common.Item b)
        {
            if (a.name == b.name
            &&  a.possessionLimit == b.possessionLimit
            &&  a.slotMask == b.slotMask
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.Bundle a, ref Common.Bundle b)
        {
            if (a.name == b.name
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// All four fields must match, so the same item in the same bundle with a different amount
        /// or leaseDuration is a different entry.
        /// </summary>
        public static bool DoCompare(ref Common.BundleContent a, ref Common.BundleContent b)
        {
            if (a.bundle == b.bundle
            &&  a.item == b.item
            &&  a.amount == b.amount
            &&  a.leaseDuration == b.leaseDuration
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.BundleRatingContent a, ref Common.BundleRatingContent b)
        {
            if (a.bundle == b.bundle
            &&  a.rating == b.rating
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.BundleUnit a, ref Common.BundleUnit b)
        {
            if (a.bundle == b.bundle
            &&  a.minimumCount == b.minimumCount
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.BundleUnitContent a, ref Common.BundleUnitContent b)
        {
            if (a.bundleUnit == b.bundleUnit
            &&  a.bundle == b.bundle
            &&  a.value == b.value
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Equality requires matching bundle, itemName, level and amount.
        /// </summary>
        public static bool DoCompare(ref Common.BundleItemPool a, ref Common.BundleItemPool b)
        {
            if (a.bundle == b.bundle
            &&  a.itemName == b.itemName
            &&  a.level == b.level
            &&  a.amount == b.amount
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.BundleItemPoolAmount a, ref Common.BundleItemPoolAmount b)
        {
            if (a.amount == b.amount
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.BundleUpgrade a, ref Common.BundleUpgrade b)
        {
            if (a.bundle == b.bundle
            &&  a.item == b.item
            &&  a.level == b.level
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// comparisonOperator is part of equality, so the same bundle, item and amount with a
        /// different operator compare unequal.
        /// </summary>
        public static bool DoCompare(ref Common.BundleRequirement a, ref Common.BundleRequirement b)
        {
            if (a.bundle == b.bundle
            &&  a.item == b.item
            &&  a.amount == b.amount
            &&  a.comparisonOperator == b.comparisonOperator
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.BundleRequirementUpgrade a, ref Common.BundleRequirementUpgrade b)
        {
            if (a.level == b.level
            &&  a.comparisonOperator == b.comparisonOperator
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.EquipRequirement a, ref Common.EquipRequirement b)
        {
            if (a.item == b.item
            &&  a.requirement == b.requirement
            &&  a.amount == b.amount
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.Price a, ref Common.Price b)
        {
            if (a.bundle == b.bundle
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.PriceContent a, ref Common.PriceContent b)
        {
            if (a.price == b.price
            &&  a.currency == b.currency
            &&  a.amount == b.amount
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both name and price must match.
        /// </summary>
        public static bool DoCompare(ref Common.ProductVk a, ref Common.ProductVk b)
        {
            if (a.name == b.name
            &&  a.price == b.price
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares no fields; any two values are equal.
        /// </summary>
        public static bool DoCompare(ref Common.ProductGoogle a, ref Common.ProductGoogle b)
        {
            return true;
        }

        public static bool DoCompare(ref Common.Category a, ref Common.Category b)
        {
            if (a.name == b.name
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.CategoryMembership a, ref Common.CategoryMembership b)
        {
            if (a.item == b.item
            &&  a.category == b.category
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.BundleCategory a, ref Common.BundleCategory b)
        {
            if (a.name == b.name
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.BundleCategoryMembership a, ref Common.BundleCategoryMembership b)
        {
            if (a.bundle == b.bundle
            &&  a.category == b.category
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With no fields compared, every pair of values is reported equal.
        /// </summary>
        public static bool DoCompare(ref Common.Clothes a, ref Common.Clothes b)
        {
            return true;
        }

        /// <summary>
        /// No fields are compared, so this always returns true.
        /// </summary>
        public static bool DoCompare(ref Common.Upgrade a, ref Common.Upgrade b)
        {
            return true;
        }

        public static bool DoCompare(ref Common.Mine a, ref Common.Mine b)
        {
            if (a.detectionRange == b.detectionRange
            &&  a.activationTime == b.activationTime
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always true, because no fields take part.
        /// </summary>
        public static bool DoCompare(ref Common.Beacon a, ref Common.Beacon b)
        {
            return true;
        }

        public static bool DoCompare(ref Common.Grenade a, ref Common.Grenade b)
        {
            if (a.activationTime == b.activationTime
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.Weapon a, ref Common.Weapon b)
        {
            if (a.slotMask == b.slotMask
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.Extract a, ref Common.Extract b)
        {
            if (a.duration == b.duration
            &&  a.bundle == b.bundle
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.Extractor a, ref Common.Extractor b)
        {
            if (a.slot == b.slot
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares item, level, all ten characteristic fields and power; a difference in any one
        /// of the twelve stops the chain and returns false.
        /// </summary>
        public static bool DoCompare(ref Common.ItemDisplayStats a, ref Common.ItemDisplayStats b)
        {
            if (a.item == b.item
            &&  a.level == b.level
            &&  a.characteristic0 == b.characteristic0
            &&  a.characteristic1 == b.characteristic1
            &&  a.characteristic2 == b.characteristic2
            &&  a.characteristic3 == b.characteristic3
            &&  a.characteristic4 == b.characteristic4
            &&  a.characteristic5 == b.characteristic5
            &&  a.characteristic6 == b.characteristic6
            &&  a.characteristic7 == b.characteristic7
            &&  a.characteristic8 == b.characteristic8
            &&  a.characteristic9 == b.characteristic9
            &&  a.power == b.power
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.WeaponModifier a, ref Common.WeaponModifier b)
        {
            if (a.slot == b.slot
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.WeaponModifierFit a, ref Common.WeaponModifierFit b)
        {
            if (a.weapon == b.weapon
            &&  a.modifier == b.modifier
            )
            {
                return true;
            }
            return false;
        }

        public static bool DoCompare(ref Common.DefaultItemSet a, ref Common.DefaultItemSet b)
        {
            if (a.item == b.item
            &&  a.amount == b.amount
            &&  a.equip == b.equip
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Extends the field set of DefaultItemSet with matchStrength and variant, so entries that
        /// differ only in those two are unequal here.
        /// </summary>
        public static bool DoCompare(ref Common.BotItemSet a, ref Common.BotItemSet b)
        {
            if (a.item == b.item
            &&  a.amount == b.amount
            &&  a.equip == b.equip
            &&  a.matchStrength == b.matchStrength
            &&  a.variant == b.variant
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the two rating fields decide equality.
        /// </summary>
        public static bool DoCompare(ref Common.League a, ref Common.League b)
        {
            if (a.decreaseRating == b.decreaseRating
            &&  a.increaseRating == b.increaseRating
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// winBundle, loseBundle and extract must all match.
        /// </summary>
        public static bool DoCompare(ref Common.LeagueAward a, ref Common.LeagueAward b)
        {
            if (a.winBundle == b.winBundle
            &&  a.loseBundle == b.loseBundle
            &&  a.extract == b.extract
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the bundle field is compared.
        /// </summary>
        public static bool DoCompare(ref Common.LeagueIncreaseAward a, ref Common.LeagueIncreaseAward b)
        {
            if (a.bundle == b.bundle
            )
            {
                return true;
            }
            return false;
        }
    }
}
