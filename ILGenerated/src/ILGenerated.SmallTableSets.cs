/*
 * Resets, clears, copies, merges, fully packs and delta-encodes four table sets: mega card forge,
 * debug, waypoint and match state. Full packing writes whole tables to a BitPacker. Delta encoding
 * goes through an ES.TablePacker in two stages. First, one Diff or Apply call per table, keyed by
 * the table's index within its set. Then one ProcessPatch call per column, with the shared
 * ColumnPatcher's size.bits set before it. The per-column DoCDiff and DoCApply helpers encode and
 * decode one field of one row, either on its own or relative to a baseline row. For each set, the
 * write side and read side must keep the same table order, column order and bit widths so the
 * stream lines up.
 */
namespace ILGenerated {
	public static partial class ILGenerated {
		/// <summary>
		/// The forge set holds only megaCardParameter, so merging the set is merging that one
		/// table.
		/// </summary>
		public static void DoMergeTableSet(Common.Game.MegaCardForgeTables target, Common.Game.MegaCardForgeTables source) {
			target.megaCardParameter.Merge(source.megaCardParameter);
		}
		/// <summary>
		/// The TableSet is cast to the concrete MegaCardForgeTables to reach its table field.
		/// UnpackFull below must read the same tables in the same order as they are packed here.
		/// </summary>
		public static void DoPackFull(ES.TableSet<Common.Game.MegaCardForgeTables> tableSet, Common.BitPacker packer) {
			ES.TablePacker.PackFull<Common.Game.MegaCardParameter>(((Common.Game.MegaCardForgeTables)tableSet).megaCardParameter, packer);
		}
		public static void DoUnpackFull(ES.TableSet<Common.Game.MegaCardForgeTables> tableSet, Common.BitPacker packer) {
			ES.TablePacker.UnpackFull<Common.Game.MegaCardParameter>(((Common.Game.MegaCardForgeTables)tableSet).megaCardParameter, packer);
		}
		/// <summary>
		/// megaCardParameter is table 0, the only table in this set, so both the row-level Diff and
		/// the single column pass use index 0. No size.bits value is assigned before the column
		/// pass here.
		/// </summary>
		public static void DoDiff(ES.TablePacker tablePacker, int tableIndex, ES.TableSet<Common.Game.MegaCardForgeTables> baseline, ES.TableSet<Common.Game.MegaCardForgeTables> current) {
			Common.ColumnPatcher columnPatcher = tablePacker.columnPatcher;
			Common.SizeAttribute size = columnPatcher.size;
			tablePacker.Diff<Common.Game.MegaCardParameter>(0, ((Common.Game.MegaCardForgeTables)baseline).megaCardParameter, ((Common.Game.MegaCardForgeTables)current).megaCardParameter);
			tablePacker.ProcessPatch<Common.Game.MegaCardParameter>(0, ((Common.Game.MegaCardForgeTables)baseline).megaCardParameter, ((Common.Game.MegaCardForgeTables)current).megaCardParameter, ES.TableColumnsPatcher<Common.Game.MegaCardParameter>.diff[0]);
		}
		/// <summary>
		/// Mirror of DoDiff for the forge set: the same index 0 and column 0 are used, but with the
		/// apply patcher instead of diff.
		/// </summary>
		public static void DoApply(ES.TablePacker tablePacker, int tableIndex, ES.TableSet<Common.Game.MegaCardForgeTables> baseline, ES.TableSet<Common.Game.MegaCardForgeTables> current) {
			Common.ColumnPatcher columnPatcher = tablePacker.columnPatcher;
			Common.SizeAttribute size = columnPatcher.size;
			tablePacker.Apply<Common.Game.MegaCardParameter>(0, ((Common.Game.MegaCardForgeTables)baseline).megaCardParameter, ((Common.Game.MegaCardForgeTables)current).megaCardParameter);
			tablePacker.ProcessPatch<Common.Game.MegaCardParameter>(0, ((Common.Game.MegaCardForgeTables)baseline).megaCardParameter, ((Common.Game.MegaCardForgeTables)current).megaCardParameter, ES.TableColumnsPatcher<Common.Game.MegaCardParameter>.apply[0]);
		}
		/// <summary>
		/// The body is empty, so start and end are left untouched and no column of this set is
		/// blended by fraction.
		/// </summary>
		public static void DoInterpolate(ES.TableSet<Common.Game.MegaCardForgeTables> start, ES.TableSet<Common.Game.MegaCardForgeTables> end, float fraction) {
		}
		/// <summary>
		/// A baseIndex of -1 means the row has no counterpart in the baseline. In that case the
		/// value is packed on its own; otherwise it is packed together with the baseline row's
		/// value.
		/// </summary>
		public static void DoCDiffMegaCardParametervalue(Common.ColumnPatcher patcher, ES.Table<Common.Game.MegaCardParameter> baseTable, int baseIndex, ES.Table<Common.Game.MegaCardParameter> table, int index) {
			Common.ColumnPatcher writer = patcher;
			if (baseIndex == -1) {
				writer.PackSingleFull(table.data[index].value);
				return;
			}
			writer.PackSingleFull(baseTable.data[baseIndex].value, table.data[index].value);
		}
		/// <summary>
		/// Takes a ref to the row so the decoded value is stored in the table's element rather than
		/// in a copy. It must branch on baseIndex exactly as the diff helper did, or the reader
		/// will consume the wrong bits.
		/// </summary>
		public static void DoCApplyMegaCardParametervalue(Common.ColumnPatcher patcher, ES.Table<Common.Game.MegaCardParameter> baseTable, int baseIndex, ES.Table<Common.Game.MegaCardParameter> table, int index) {
			ref Common.Game.MegaCardParameter row = ref table.data[index];
			Common.ColumnPatcher reader = patcher;
			if (baseIndex == -1) {
				row.value = reader.UnpackSingleFull();
				return;
			}
			row.value = reader.UnpackSingleFull(baseTable.data[baseIndex].value);
		}
		/// <summary>
		/// Reset swaps in new table instances and a new entity range built from 1ul. Any outside
		/// references to the old tables keep seeing the old data.
		/// </summary>
		public static void DoResetTableSet(Common.Game.DebugTables tableSet) {
			tableSet.entity = new ES.EIDRange(1ul);
			tableSet.hitbox = new ES.Table<Common.Game.HitBox>();
			tableSet.shot = new ES.Table<Common.Game.ShotRay>();
		}
		/// <summary>
		/// Clear empties the existing hitbox and shot tables in place. It leaves the entity range
		/// as it is, unlike DoResetTableSet.
		/// </summary>
		public static void DoClearTableSet(Common.Game.DebugTables tableSet) {
			tableSet.hitbox.Clear();
			tableSet.shot.Clear();
		}
		/// <summary>
		/// The entity range is assigned directly, while the two tables are filled through Copy on
		/// the target's existing instances.
		/// </summary>
		public static void DoCopyTableSet(Common.Game.DebugTables target, Common.Game.DebugTables source) {
			target.entity = source.entity;
			target.hitbox.Copy(source.hitbox);
			target.shot.Copy(source.shot);
		}
		/// <summary>
		/// Of the two entity ranges, the target keeps the one with the smaller nextID. For example,
		/// with target nextID 10 and source nextID 5, the target takes the source range; with 5 and
		/// 10, it keeps its own.
		/// </summary>
		public static void DoMergeTableSet(Common.Game.DebugTables target, Common.Game.DebugTables source) {
			if (target.entity.nextID > source.entity.nextID) {
				target.entity = source.entity;
			}
			target.hitbox.Merge(source.hitbox);
			target.shot.Merge(source.shot);
		}
		/// <summary>
		/// The hitbox table is packed before the shot table, and DoUnpackFull reads them in that
		/// same order.
		/// </summary>
		public static void DoPackFull(ES.TableSet<Common.Game.DebugTables> tableSet, Common.BitPacker packer) {
			ES.TablePacker.PackFull<Common.Game.HitBox>(((Common.Game.DebugTables)tableSet).hitbox, packer);
			ES.TablePacker.PackFull<Common.Game.ShotRay>(((Common.Game.DebugTables)tableSet).shot, packer);
		}
		public static void DoUnpackFull(ES.TableSet<Common.Game.DebugTables> tableSet, Common.BitPacker packer) {
			ES.TablePacker.UnpackFull<Common.Game.HitBox>(((Common.Game.DebugTables)tableSet).hitbox, packer);
			ES.TablePacker.UnpackFull<Common.Game.ShotRay>(((Common.Game.DebugTables)tableSet).shot, packer);
		}
		/// <summary>
		/// hitbox is table 0 and shot is table 1, and these indexes must match between the Diff
		/// calls and the ProcessPatch calls. The row-level Diffs for both tables run before any
		/// column pass.
		/// </summary>
		public static void DoDiff(ES.TablePacker tablePacker, int tableIndex, ES.TableSet<Common.Game.DebugTables> baseline, ES.TableSet<Common.Game.DebugTables> current) {
			Common.ColumnPatcher columnPatcher = tablePacker.columnPatcher;
			Common.SizeAttribute size = columnPatcher.size;
			tablePacker.Diff<Common.Game.HitBox>(0, ((Common.Game.DebugTables)baseline).hitbox, ((Common.Game.DebugTables)current).hitbox);
			tablePacker.Diff<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot);
			// Widths for hitbox columns 0, 1 and 2 are 64, 32 and 64 bits. Widths for shot columns
			// 0 to 4 are 3, 64, 64, 64 and 32. DoApply sets the same widths in the same sequence.
			size.bits = 64;
			tablePacker.ProcessPatch<Common.Game.HitBox>(0, ((Common.Game.DebugTables)baseline).hitbox, ((Common.Game.DebugTables)current).hitbox, ES.TableColumnsPatcher<Common.Game.HitBox>.diff[0]);
			size.bits = 32;
			tablePacker.ProcessPatch<Common.Game.HitBox>(0, ((Common.Game.DebugTables)baseline).hitbox, ((Common.Game.DebugTables)current).hitbox, ES.TableColumnsPatcher<Common.Game.HitBox>.diff[1]);
			size.bits = 64;
			tablePacker.ProcessPatch<Common.Game.HitBox>(0, ((Common.Game.DebugTables)baseline).hitbox, ((Common.Game.DebugTables)current).hitbox, ES.TableColumnsPatcher<Common.Game.HitBox>.diff[2]);
			// Shot column 0 is the only pass here at 3 bits. Columns 1, 2 and 3 then share the
			// 64-bit setting made just below, until column 4 switches to 32.
			size.bits = 3;
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.diff[0]);
			size.bits = 64;
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.diff[1]);
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.diff[2]);
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.diff[3]);
			size.bits = 32;
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.diff[4]);
		}
		/// <summary>
		/// Read-side counterpart of DoDiff for the debug set: the same table indexes, the same
		/// column order and the same size.bits sequence, but using the apply patchers. Changing one
		/// method without the other desynchronizes the stream.
		/// </summary>
		public static void DoApply(ES.TablePacker tablePacker, int tableIndex, ES.TableSet<Common.Game.DebugTables> baseline, ES.TableSet<Common.Game.DebugTables> current) {
			Common.ColumnPatcher columnPatcher = tablePacker.columnPatcher;
			Common.SizeAttribute size = columnPatcher.size;
			tablePacker.Apply<Common.Game.HitBox>(0, ((Common.Game.DebugTables)baseline).hitbox, ((Common.Game.DebugTables)current).hitbox);
			tablePacker.Apply<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot);
			// These widths must equal the ones DoDiff set for each column, since the reader
			// decodes with whatever width is current.
			size.bits = 64;
			tablePacker.ProcessPatch<Common.Game.HitBox>(0, ((Common.Game.DebugTables)baseline).hitbox, ((Common.Game.DebugTables)current).hitbox, ES.TableColumnsPatcher<Common.Game.HitBox>.apply[0]);
			size.bits = 32;
			tablePacker.ProcessPatch<Common.Game.HitBox>(0, ((Common.Game.DebugTables)baseline).hitbox, ((Common.Game.DebugTables)current).hitbox, ES.TableColumnsPatcher<Common.Game.HitBox>.apply[1]);
			size.bits = 64;
			tablePacker.ProcessPatch<Common.Game.HitBox>(0, ((Common.Game.DebugTables)baseline).hitbox, ((Common.Game.DebugTables)current).hitbox, ES.TableColumnsPatcher<Common.Game.HitBox>.apply[2]);
			size.bits = 3;
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.apply[0]);
			size.bits = 64;
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.apply[1]);
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.apply[2]);
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.apply[3]);
			size.bits = 32;
			tablePacker.ProcessPatch<Common.Game.ShotRay>(1, ((Common.Game.DebugTables)baseline).shot, ((Common.Game.DebugTables)current).shot, ES.TableColumnsPatcher<Common.Game.ShotRay>.apply[4]);
		}
		/// <summary>
		/// The body is empty, so debug tables are not interpolated between start and end.
		/// </summary>
		public static void DoInterpolate(ES.TableSet<Common.Game.DebugTables> start, ES.TableSet<Common.Game.DebugTables> end, float fraction) {
		}
		/// <summary>
		/// hitBoxDesc is packed with PackUInt64, either alone when baseIndex is -1 or paired with
		/// the baseline row's value.
		/// </summary>
		public static void DoCDiffHitBoxhitBoxDesc(Common.ColumnPatcher patcher, ES.Table<Common.Game.HitBox> baseTable, int baseIndex, ES.Table<Common.Game.HitBox> table, int index) {
			Common.ColumnPatcher writer = patcher;
			if (baseIndex == -1) {
				writer.PackUInt64(table.data[index].hitBoxDesc);
				return;
			}
			writer.PackUInt64(baseTable.data[baseIndex].hitBoxDesc, table.data[index].hitBoxDesc);
		}
		/// <summary>
		/// Decodes hitBoxDesc into the row by ref, passing the baseline value only when a baseline
		/// row exists, to mirror the diff helper.
		/// </summary>
		public static void DoCApplyHitBoxhitBoxDesc(Common.ColumnPatcher patcher, ES.Table<Common.Game.HitBox> baseTable, int baseIndex, ES.Table<Common.Game.HitBox> table, int index) {
			ref Common.Game.HitBox row = ref table.data[index];
			Common.ColumnPatcher reader = patcher;
			if (baseIndex == -1) {
				row.hitBoxDesc = reader.UnpackUInt64();
				return;
			}
			row.hitBoxDesc = reader.UnpackUInt64(baseTable.data[baseIndex].hitBoxDesc);
		}
		/// <summary>
		/// time is written as a signed 32-bit value, alone or against the baseline row's time.
		/// </summary>
		public static void DoCDiffHitBoxtime(Common.ColumnPatcher patcher, ES.Table<Common.Game.HitBox> baseTable, int baseIndex, ES.Table<Common.Game.HitBox> table, int index) {
			Common.ColumnPatcher writer = patcher;
			if (baseIndex == -1) {
				writer.PackSInt32(table.data[index].time);
				return;
			}
			writer.PackSInt32(baseTable.data[baseIndex].time, table.data[index].time);
		}
		/// <summary>
		/// Reads time with UnpackSInt32, taking the same with-baseline or no-baseline branch that
		/// the writer took for this row.
		/// </summary>
		public static void DoCApplyHitBoxtime(Common.ColumnPatcher patcher, ES.Table<Common.Game.HitBox> baseTable, int baseIndex, ES.Table<Common.Game.HitBox> table, int index) {
			ref Common.Game.HitBox row = ref table.data[index];
			Common.ColumnPatcher reader = patcher;
			if (baseIndex == -1) {
				row.time = reader.UnpackSInt32();
				return;
			}
			row.time = reader.UnpackSInt32(baseTable.data[baseIndex].time);
		}
		/// <summary>
		/// victim uses the same 64-bit unsigned packing as hitBoxDesc, with baseIndex -1 again
		/// selecting the no-baseline form.
		/// </summary>
		public static void DoCDiffHitBoxvictim(Common.ColumnPatcher patcher, ES.Table<Common.Game.HitBox> baseTable, int baseIndex, ES.Table<Common.Game.HitBox> table, int index) {
			Common.ColumnPatcher writer = patcher;
			if (baseIndex == -1) {
				writer.PackUInt64(table.data[index].victim);
				return;
			}
			writer.PackUInt64(baseTable.data[baseIndex].victim, table.data[index].victim);
		}
		/// <summary>
		/// Restores victim in place through the ref row, decoding against the baseline value when
		/// baseIndex is not -1.
		/// </summary>
		public static void DoCApplyHitBoxvictim(Common.ColumnPatcher patcher, ES.Table<Common.Game.HitBox> baseTable, int baseIndex, ES.Table<Common.Game.HitBox> table, int index) {
			ref Common.Game.HitBox row = ref table.data[index];
			Common.ColumnPatcher reader = patcher;
			if (baseIndex == -1) {
				row.victim = reader.UnpackUInt64();
				return;
			}
			row.victim = reader.UnpackUInt64(baseTable.data[baseIndex].victim);
		}
		/// <summary>
		/// clientHitBoxType is cast to uint for packing on both the current and baseline sides. The
		/// apply helper casts it back to HitBoxType.
		/// </summary>
		public static void DoCDiffShotRayclientHitBoxType(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			Common.ColumnPatcher writer = patcher;
			if (baseIndex == -1) {
				writer.PackUInt32((uint)table.data[index].clientHitBoxType);
				return;
			}
			writer.PackUInt32((uint)baseTable.data[baseIndex].clientHitBoxType, (uint)table.data[index].clientHitBoxType);
		}
		/// <summary>
		/// The unpacked uint is cast back to Common.Game.Physics.HitBoxType. When a baseline row
		/// exists, the baseline enum is passed in as a uint, matching how the writer packed it.
		/// </summary>
		public static void DoCApplyShotRayclientHitBoxType(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			ref Common.Game.ShotRay row = ref table.data[index];
			Common.ColumnPatcher reader = patcher;
			if (baseIndex == -1) {
				row.clientHitBoxType = (Common.Game.Physics.HitBoxType)reader.UnpackUInt32();
				return;
			}
			row.clientHitBoxType = (Common.Game.Physics.HitBoxType)reader.UnpackUInt32((uint)baseTable.data[baseIndex].clientHitBoxType);
		}
		/// <summary>
		/// clientHitMannequin is packed as UInt64, alone or against the baseline row's value.
		/// </summary>
		public static void DoCDiffShotRayclientHitMannequin(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			Common.ColumnPatcher writer = patcher;
			if (baseIndex == -1) {
				writer.PackUInt64(table.data[index].clientHitMannequin);
				return;
			}
			writer.PackUInt64(baseTable.data[baseIndex].clientHitMannequin, table.data[index].clientHitMannequin);
		}
		/// <summary>
		/// Decodes clientHitMannequin into the stored row, with the baseline value only when
		/// baseIndex is not -1.
		/// </summary>
		public static void DoCApplyShotRayclientHitMannequin(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			ref Common.Game.ShotRay row = ref table.data[index];
			Common.ColumnPatcher reader = patcher;
			if (baseIndex == -1) {
				row.clientHitMannequin = reader.UnpackUInt64();
				return;
			}
			row.clientHitMannequin = reader.UnpackUInt64(baseTable.data[baseIndex].clientHitMannequin);
		}
		/// <summary>
		/// origin is packed whole with PackVector3Full. With a baseline row, the baseline origin is
		/// passed first and the current origin second.
		/// </summary>
		public static void DoCDiffShotRayorigin(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			Common.ColumnPatcher writer = patcher;
			if (baseIndex == -1) {
				writer.PackVector3Full(table.data[index].origin);
				return;
			}
			writer.PackVector3Full(baseTable.data[baseIndex].origin, table.data[index].origin);
		}
		/// <summary>
		/// Reads origin back with UnpackVector3Full, supplying the baseline origin only when the
		/// writer also had one.
		/// </summary>
		public static void DoCApplyShotRayorigin(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			ref Common.Game.ShotRay row = ref table.data[index];
			Common.ColumnPatcher reader = patcher;
			if (baseIndex == -1) {
				row.origin = reader.UnpackVector3Full();
				return;
			}
			row.origin = reader.UnpackVector3Full(baseTable.data[baseIndex].origin);
		}
		/// <summary>
		/// target follows the same Vector3 packing as origin, with baseIndex -1 meaning no baseline
		/// row.
		/// </summary>
		public static void DoCDiffShotRaytarget(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			Common.ColumnPatcher writer = patcher;
			if (baseIndex == -1) {
				writer.PackVector3Full(table.data[index].target);
				return;
			}
			writer.PackVector3Full(baseTable.data[baseIndex].target, table.data[index].target);
		}
		/// <summary>
		/// Writes the decoded target vector into the ref row so the table element itself changes.
		/// </summary>
		public static void DoCApplyShotRaytarget(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			ref Common.Game.ShotRay row = ref table.data[index];
			Common.ColumnPatcher reader = patcher;
			if (baseIndex == -1) {
				row.target = reader.UnpackVector3Full();
				return;
			}
			row.target = reader.UnpackVector3Full(baseTable.data[baseIndex].target);
		}
		/// <summary>
		/// ShotRay time uses the same signed 32-bit packing as HitBox time.
		/// </summary>
		public static void DoCDiffShotRaytime(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			Common.ColumnPatcher writer = patcher;
			if (baseIndex == -1) {
				writer.PackSInt32(table.data[index].time);
				return;
			}
			writer.PackSInt32(baseTable.data[baseIndex].time, table.data[index].time);
		}
		/// <summary>
		/// Decodes ShotRay time, taking the same branch as DoCDiffShotRaytime for this row.
		/// </summary>
		public static void DoCApplyShotRaytime(Common.ColumnPatcher patcher, ES.Table<Common.Game.ShotRay> baseTable, int baseIndex, ES.Table<Common.Game.ShotRay> table, int index) {
			ref Common.Game.ShotRay row = ref table.data[index];
			Common.ColumnPatcher reader = patcher;
			if (baseIndex == -1) {
				row.time = reader.UnpackSInt32();
				return;
			}
			row.time = reader.UnpackSInt32(baseTable.data[baseIndex].time);
		}
		/// <summary>
		/// The waypoint table is replaced with a new instance, and wayPointEntity is replaced with
		/// a new range built from 1000000ul.
		/// </summary>
		public static void DoResetTableSet(Common.Game.WayPointTables tableSet) {
			tableSet.wayPoint = new ES.Table<Common.Game.WayPoint>();
			tableSet.wayPointEntity = new ES.EIDRange(1000000ul);
		}
		/// <summary>
		/// Only the waypoint table is emptied; wayPointEntity keeps its current range.
		/// </summary>
		public static void DoClearTableSet(Common.Game.WayPointTables tableSet) {
			tableSet.wayPoint.Clear();
		}
		public static void DoCopyTableSet(Common.Game.WayPointTables target, Common.Game.WayPointTables source) {
			target.wayPoint.Copy(source.wayPoint);
			target.wayPointEntity = source.wayPointEntity;
		}
		/// <summary>
		/// The tables are merged first. Then the target keeps whichever wayPointEntity range has
		/// the smaller nextID, using the same rule as the debug set's entity range.
		/// </summary>
		public static void DoMergeTableSet(Common.Game.WayPointTables target, Common.Game.WayPointTables source) {
			target.wayPoint.Merge(source.wayPoint);
			if (target.wayPointEntity.nextID > source.wayPointEntity.nextID) {
				target.wayPointEntity = source.wayPointEntity;
			}
		}
		/// <summary>
		/// Both full-pack methods for this set have empty bodies, so no waypoint data is written to
		/// or read from the packer.
		/// </summary>
		public static void DoPackFull(ES.TableSet<Common.Game.WayPointTables> tableSet, Common.BitPacker packer) {
		}
		public static void DoUnpackFull(ES.TableSet<Common.Game.WayPointTables> tableSet, Common.BitPacker packer) {
		}
		/// <summary>
		/// No table of this set is diffed; the method only reads the patcher and size and then
		/// returns.
		/// </summary>
		public static void DoDiff(ES.TablePacker tablePacker, int tableIndex, ES.TableSet<Common.Game.WayPointTables> baseline, ES.TableSet<Common.Game.WayPointTables> current) {
			Common.ColumnPatcher columnPatcher = tablePacker.columnPatcher;
			Common.SizeAttribute size = columnPatcher.size;
		}
		/// <summary>
		/// As in DoDiff for this set, nothing is applied, so the current waypoint tables stay as
		/// they were.
		/// </summary>
		public static void DoApply(ES.TablePacker tablePacker, int tableIndex, ES.TableSet<Common.Game.WayPointTables> baseline, ES.TableSet<Common.Game.WayPointTables> current) {
			Common.ColumnPatcher columnPatcher = tablePacker.columnPatcher;
			Common.SizeAttribute size = columnPatcher.size;
		}
		public static void DoInterpolate(ES.TableSet<Common.Game.WayPointTables> start, ES.TableSet<Common.Game.WayPointTables> end, float fraction) {
		}
		/// <summary>
		/// All ten tables are replaced with new, empty instances. bestScore, liveScore and
		/// totalScore are separate tables that share the ClientScore row type.
		/// </summary>
		public static void DoResetTableSet(Common.Game.MatchStateTables tableSet) {
			tableSet.bestScore = new ES.Table<Common.Game.ClientScore>();
			tableSet.clientMetaData = new ES.Table<Common.Game.ClientMetaData>();
			tableSet.liveScore = new ES.Table<Common.Game.ClientScore>();
			tableSet.matchSettings = new ES.Table<Common.Game.MatchSettings>();
			tableSet.matchState = new ES.Table<Common.Game.MatchState>();
			tableSet.scoringSettings = new ES.Table<Common.Game.ScoringSettings>();
			tableSet.team = new ES.Table<Common.Game.Team>();
			tableSet.teamScore = new ES.Table<Common.Game.TeamScore>();
			tableSet.totalScore = new ES.Table<Common.Game.ClientScore>();
			tableSet.updateTotalAndBestScore = new ES.Table<Common.Game.UpdateTotalAndBestScore>();
		}
		/// <summary>
		/// Clear empties the ten existing instances in place, so references to them stay valid.
		/// </summary>
		public static void DoClearTableSet(Common.Game.MatchStateTables tableSet) {
			tableSet.bestScore.Clear();
			tableSet.clientMetaData.Clear();
			tableSet.liveScore.Clear();
			tableSet.matchSettings.Clear();
			tableSet.matchState.Clear();
			tableSet.scoringSettings.Clear();
			tableSet.team.Clear();
			tableSet.teamScore.Clear();
			tableSet.totalScore.Clear();
			tableSet.updateTotalAndBestScore.Clear();
		}
		/// <summary>
		/// Each target table is filled from the source table of the same name through Copy; no
		/// table instance is replaced.
		/// </summary>
		public static void DoCopyTableSet(Common.Game.MatchStateTables target, Common.Game.MatchStateTables source) {
			target.bestScore.Copy(source.bestScore);
			target.clientMetaData.Copy(source.clientMetaData);
			target.liveScore.Copy(source.liveScore);
			target.matchSettings.Copy(source.matchSettings);
			target.matchState.Copy(source.matchState);
			target.scoringSettings.Copy(source.scoringSettings);
			target.team.Copy(source.team);
			target.teamScore.Copy(source.teamScore);
			target.totalScore.Copy(source.totalScore);
			target.updateTotalAndBestScore.Copy(source.updateTotalAndBestScore);
		}
		/// <summary>
		/// Merge is applied table by table in the same order as Copy. This set has no entity range
		/// to reconcile.
		/// </summary>
		public static void DoMergeTableSet(Common.Game.MatchStateTables target, Common.Game.MatchStateTables source) {
			target.bestScore.Merge(source.bestScore);
			target.clientMetaData.Merge(source.clientMetaData);
			target.liveScore.Merge(source.liveScore);
			target.matchSettings.Merge(source.matchSettings);
			target.matchState.Merge(source.matchState);
			target.scoringSettings.Merge(source.scoringSettings);
			target.team.Merge(source.team);
			target.teamScore.Merge(source.teamScore);
			target.totalScore.Merge(source.totalScore);
			target.updateTotalAndBestScore.Merge(source.updateTotalAndBestScore);
		}
		/// <summary>
		/// Only eight of the ten tables are packed; clientMetaData and updateTotalAndBestScore are
		/// not written. DoUnpackFull must read exactly these eight tables in this order, with
		/// bestScore first and totalScore last.
		/// </summary>
		public static void DoPackFull(ES.TableSet<Common.Game.MatchStateTables> tableSet, Common.BitPacker packer) {
			ES.TablePacker.PackFull<Common.Game.ClientScore>(((Common.Game.MatchStateTables)tableSet).bestScore, packer);
			ES.TablePacker.PackFull<Common.Game.ClientScore>(((Common.Game.MatchStateTables)tableSet).liveScore, packer);
			ES.TablePacker.PackFull<Common.Game.MatchSettings>(((Common.Game.MatchStateTables)tableSet).matchSettings, packer);
			ES.TablePacker.PackFull<Common.Game.MatchState>(((Common.Game.MatchStateTables)tableSet).matchState, packer);
			ES.TablePacker.PackFull<Common.Game.ScoringSettings>(((Common.Game.MatchStateTables)tableSet).scoringSettings, packer);
			ES.TablePacker.PackFull<Common.Game.Team>(((Common.Game.MatchStateTables)tableSet).team, packer);
			ES.TablePacker.PackFull<Common.Game.TeamScore>(((Common.Game.MatchStateTables)tableSet).teamScore, packer);
			ES.TablePacker.PackFull<Common.Game.ClientScore>(((Common.Game.MatchStateTables)tableSet).totalScore, packer);
		}
		/// <summary>
		/// Reads the same eight tables in the same order DoPackFull wrote them. clientMetaData and
		/// updateTotalAndBestScore are left unchanged by a full unpack.
		/// </summary>
		public static void DoUnpackFull(ES.TableSet<Common.Game.MatchStateTables> tableSet, Common.BitPacker packer) {
			ES.TablePacker.UnpackFull<Common.Game.ClientScore>(((Common.Game.MatchStateTables)tableSet).bestScore, packer);
			ES.TablePacker.UnpackFull<Common.Game.ClientScore>(((Common.Game.MatchStateTables)tableSet).liveScore, packer);
			ES.TablePacker.UnpackFull<Common.Game.MatchSettings>(((Common.Game.MatchStateTables)tableSet).matchSettings, packer);
			ES.TablePacker.UnpackFull<Common.Game.MatchState>(((Common.Game.MatchStateTables)tableSet).matchState, packer);
			ES.TablePacker.UnpackFull<Common.Game.ScoringSettings>(((Common.Game.MatchStateTables)tableSet).scoringSettings, packer);
			ES.TablePacker.UnpackFull<Common.Game.Team>(((Common.Game.MatchStateTables)tableSet).team, packer);
			ES.TablePacker.UnpackFull<Common.Game.TeamScore>(((Common.Game.MatchStateTables)tableSet).teamScore, packer);
			ES.TablePacker.UnpackFull<Common.Game.ClientScore>(((Common.Game.MatchStateTables)tableSet).totalScore, packer);
		}
	}
}
