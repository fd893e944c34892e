/*
 * Compares an earlier and a later snapshot of eight match tables by handing both to a table
 * packer: first one Diff call per table, then one ProcessPatch call per column of each table. Each
 * ProcessPatch call takes its column entry from the static diff array of the table's row type, so
 * the generic type argument decides which column list is used. Between calls the method writes a
 * bit width into one size object reached through the packer's column patcher, which makes call
 * order part of the result. Three of the eight tables use ClientScore, so they share one column
 * list and one width pattern.
 */
namespace ILGenerated {
    using System.Runtime.InteropServices;

    public static partial class ILGenerated {
        /// <summary>
        /// Encodes the changes between two snapshots of the eight match tables. The work runs in
        /// two passes: first every table is compared with Diff, then every column of every table
        /// goes through ProcessPatch. Each pass walks the tables in the same order, and each table
        /// keeps the same index in both passes (0 bestScore, 1 liveScore, 2 matchSettings, 3
        /// matchState, 4 scoringSettings, 5 team, 6 teamScore, 7 totalScore). Any index renumbered
        /// here must also change in the ProcessPatch calls for that table.
        /// </summary>
        public static void DoDiff(ES.TablePacker packer, int tableIndex, global::Common.Game.MatchStateTables previous, global::Common.Game.MatchStateTables current) {
            // Used only to reach its size object on the next line. Nothing else in the method
            // touches the column patcher.
            global::Common.ColumnPatcher columnPatcher;
            // Bits is the only field this method writes, and every value written is 3, 24 or 32.
            global::Common.SizeAttribute size;
            // One size object is fetched from the packer's column patcher and then rewritten
            // before most columns. Each column is therefore encoded with whatever width was last
            // written here. The calls are not independent: moving or deleting a line changes the
            // width that later columns see.
            columnPatcher = packer.columnPatcher;
            // Read once at the start, so every later width write goes to the same object. No width
            // is written during the Diff pass that follows. The first write is the 32 set just
            // before bestScore column 0.
            size = columnPatcher.size;
            // bestScore, liveScore and totalScore all use the ClientScore column list, so they
            // share the same 26 columns and the same width pattern.
            packer.Diff<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore);
            // In both passes every call passes the previous snapshot's table before the current
            // one's. Keep that argument order when a table is added.
            packer.Diff<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore);
            // MatchSettings is the table whose patch run leans most on inherited widths: three of
            // its four columns have no width line of their own.
            packer.Diff<global::Common.Game.MatchSettings>(2, previous.matchSettings, current.matchSettings);
            // MatchState is the only row type given a 3-bit width, which the patch pass uses for
            // its column 0.
            packer.Diff<global::Common.Game.MatchState>(3, previous.matchState, current.matchState);
            // The patch pass gives ScoringSettings five columns, Team one and TeamScore two. With
            // MatchSettings' four and MatchState's two, the non-ClientScore tables account for 4 +
            // 2 + 5 + 1 + 2 = 14 ProcessPatch calls.
            packer.Diff<global::Common.Game.ScoringSettings>(4, previous.scoringSettings, current.scoringSettings);
            packer.Diff<global::Common.Game.Team>(5, previous.team, current.team);
            packer.Diff<global::Common.Game.TeamScore>(6, previous.teamScore, current.teamScore);
            // totalScore is the last table in both passes. With three 26-column ClientScore
            // tables, the patch pass after these eight Diff calls makes 78 + 14 = 92 ProcessPatch
            // calls.
            packer.Diff<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore);
            // ClientScore widths, column by column. Columns 1 and 15 are 24 bits; every other
            // column is 32 bits. Column 1 holds 2^24 = 16,777,216 distinct values.
            size.bits = 32;
            // Columns are patched in index order, 0 through 25. The widths written for one
            // ClientScore row add up to 24 × 32 + 2 × 24 = 816 bits.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[0]);
            size.bits = 24;
            // Column 1 is the first column narrowed to 24 bits. The 32 written right after this
            // call is what widens column 2 back.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[1]);
            size.bits = 32;
            // If the 32 above were deleted, only column 2 would change, to 24 bits. Column 3 has
            // its own 32 on the next write, so the narrowing would stop there.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[2]);
            size.bits = 32;
            // Columns 3 to 7 each get a 32 even though the previous write already left 32. Because
            // of those repeated writes, any one of them can be changed without altering its
            // neighbours, except column 7's, which column 8 also uses.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[3]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[4]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[5]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[6]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[7]);
            // No width is written for this column, so it takes the 32 left by the line before
            // column 7. Columns 21 and 24 get their width the same way. If a new width were
            // inserted above one of these calls, it would silently change that column as well.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[8]);
            size.bits = 32;
            // From column 9 to column 19, each width line is followed by exactly one call, so
            // changing one of those widths affects that column alone. The width written before
            // column 20 also reaches column 21.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[9]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[10]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[11]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[12]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[13]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[14]);
            size.bits = 24;
            // Column 15 is the second and last 24-bit ClientScore column. Its width is written
            // right before it, so it does not depend on column 1's 24 still being in place.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[15]);
            size.bits = 32;
            // If this 32 were removed, column 16 would run at the 24 set for column 15. Column 17
            // would return to 32 through its own line.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[16]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[17]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[18]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[19]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[20]);
            // Its width is the 32 written before column 20. Writing 24 there would narrow columns
            // 20 and 21 together.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[21]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[22]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[23]);
            // Takes the 32 written before column 23, so as written here, columns 23 and 24 share
            // one width.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[24]);
            size.bits = 32;
            // Column 25 closes bestScore. Across columns 0 to 25 the table receives 23 width
            // writes for 26 calls, because columns 8, 21 and 24 have none.
            packer.ProcessPatch<global::Common.Game.ClientScore>(0, previous.bestScore, current.bestScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[25]);
            // This rewrites the width for liveScore column 0. Without it, column 0 would take the
            // 32 left over from bestScore column 25, so the result would be the same. The explicit
            // write keeps each table's first column from depending on the table before it.
            size.bits = 32;
            // The same 26 columns and widths as bestScore, now applied to table index 1.
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[0]);
            size.bits = 24;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[1]);
            size.bits = 32;
            // This write, not the one before column 3, is what ends column 1's 24 for liveScore.
            // Without it, column 2 would also be 24 bits.
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[2]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[3]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[4]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[5]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[6]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[7]);
            // liveScore column 8 borrows the 32 written before column 7, just as in bestScore.
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[8]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[9]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[10]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[11]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[12]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[13]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[14]);
            size.bits = 24;
            // liveScore column 15 is 24 bits. Only column 16 depends on the 32 written right after
            // it, because column 17 sets its own.
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[15]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[16]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[17]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[18]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[19]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[20]);
            // Column 21 runs with the 32 from before column 20, as in bestScore. A change to that
            // earlier line would carry over to this call.
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[21]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[22]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[23]);
            // liveScore column 24 shares the 32 written before column 23.
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[24]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(1, previous.liveScore, current.liveScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[25]);
            // MatchSettings columns 0 to 2 have no width written. They run with the 32 last
            // written before liveScore column 25. Only column 3 gets its own explicit 32.
            packer.ProcessPatch<global::Common.Game.MatchSettings>(2, previous.matchSettings, current.matchSettings, global::ES.TableColumnsPatcher<global::Common.Game.MatchSettings>.diff[0]);
            packer.ProcessPatch<global::Common.Game.MatchSettings>(2, previous.matchSettings, current.matchSettings, global::ES.TableColumnsPatcher<global::Common.Game.MatchSettings>.diff[1]);
            // If MatchSettings were moved after MatchState in this pass, columns 0 to 2 would
            // inherit the 24 left by MatchState column 1 instead of 32.
            packer.ProcessPatch<global::Common.Game.MatchSettings>(2, previous.matchSettings, current.matchSettings, global::ES.TableColumnsPatcher<global::Common.Game.MatchSettings>.diff[2]);
            size.bits = 32;
            // With four columns at 32 bits, MatchSettings is set up for 4 × 32 = 128 bits per row,
            // though only this last column writes its width here.
            packer.ProcessPatch<global::Common.Game.MatchSettings>(2, previous.matchSettings, current.matchSettings, global::ES.TableColumnsPatcher<global::Common.Game.MatchSettings>.diff[3]);
            // MatchState column 0 is encoded in 3 bits, which gives room for 8 values (0 to 7). A
            // value of this column that needs a fourth bit does not fit this width. The 24 bits
            // written next apply only to column 1.
            size.bits = 3;
            // If the 3-bit write above were left out, column 0 would run with the 32 written
            // before MatchSettings column 3.
            packer.ProcessPatch<global::Common.Game.MatchState>(3, previous.matchState, current.matchState, global::ES.TableColumnsPatcher<global::Common.Game.MatchState>.diff[0]);
            // MatchState column 1 uses the same 24-bit width as ClientScore columns 1 and 15.
            size.bits = 24;
            // The two MatchState widths add up to 3 + 24 = 27 bits, the narrowest total of the
            // eight tables.
            packer.ProcessPatch<global::Common.Game.MatchState>(3, previous.matchState, current.matchState, global::ES.TableColumnsPatcher<global::Common.Game.MatchState>.diff[1]);
            // The five ScoringSettings columns each get an explicit 32 bits before their call.
            size.bits = 32;
            // Five columns at 32 bits set ScoringSettings up for 5 × 32 = 160 bits. This first
            // write also ends the 24 left by MatchState column 1, which would otherwise reach
            // column 0.
            packer.ProcessPatch<global::Common.Game.ScoringSettings>(4, previous.scoringSettings, current.scoringSettings, global::ES.TableColumnsPatcher<global::Common.Game.ScoringSettings>.diff[0]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ScoringSettings>(4, previous.scoringSettings, current.scoringSettings, global::ES.TableColumnsPatcher<global::Common.Game.ScoringSettings>.diff[1]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ScoringSettings>(4, previous.scoringSettings, current.scoringSettings, global::ES.TableColumnsPatcher<global::Common.Game.ScoringSettings>.diff[2]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ScoringSettings>(4, previous.scoringSettings, current.scoringSettings, global::ES.TableColumnsPatcher<global::Common.Game.ScoringSettings>.diff[3]);
            size.bits = 32;
            // This is the last ScoringSettings column. Its 32 would also cover Team column 0 if
            // the next width line were removed.
            packer.ProcessPatch<global::Common.Game.ScoringSettings>(4, previous.scoringSettings, current.scoringSettings, global::ES.TableColumnsPatcher<global::Common.Game.ScoringSettings>.diff[4]);
            // Team has a single column at 32 bits.
            size.bits = 32;
            // Team at 32 bits and TeamScore at 2 × 32 = 64 bring the widths set across all eight
            // tables to 816 × 3 + 128 + 27 + 160 + 32 + 64 = 2,859 bits, one row each.
            packer.ProcessPatch<global::Common.Game.Team>(5, previous.team, current.team, global::ES.TableColumnsPatcher<global::Common.Game.Team>.diff[0]);
            // The two TeamScore columns are each 32 bits.
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.TeamScore>(6, previous.teamScore, current.teamScore, global::ES.TableColumnsPatcher<global::Common.Game.TeamScore>.diff[0]);
            size.bits = 32;
            // This is TeamScore column 1. Its own 32 keeps the two TeamScore widths independent,
            // so either can change without touching the other.
            packer.ProcessPatch<global::Common.Game.TeamScore>(6, previous.teamScore, current.teamScore, global::ES.TableColumnsPatcher<global::Common.Game.TeamScore>.diff[1]);
            // totalScore repeats the bestScore column list under table index 7. The explicit 32
            // here keeps column 0 from inheriting the 32 left over from TeamScore.
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[0]);
            // totalScore columns 1 and 15 are 24 bits, as in bestScore and liveScore.
            size.bits = 24;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[1]);
            size.bits = 32;
            // This restores 32 after the 24 used by totalScore column 1. Without it, column 2
            // alone would be 24 bits, since column 3 writes its own 32.
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[2]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[3]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[4]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[5]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[6]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[7]);
            // Like columns 21 and 24 below, this column has no width of its own and takes the 32
            // written before column 7.
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[8]);
            size.bits = 32;
            // Explicit widths resume at totalScore column 9, after column 8 borrowed column 7's
            // 32.
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[9]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[10]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[11]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[12]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[13]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[14]);
            size.bits = 24;
            // totalScore column 15 gets the last 24-bit width written in DoDiff. Every width write
            // after it sets 32.
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[15]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[16]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[17]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[18]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[19]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[20]);
            // totalScore column 21 borrows the 32 written before column 20, so the two columns
            // move together if that width changes.
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[21]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[22]);
            size.bits = 32;
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[23]);
            // totalScore column 24 shares the width written before column 23.
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[24]);
            size.bits = 32;
            // This is the last call of DoDiff. The final width write leaves the size object
            // holding 32 when the method returns, whatever it held on entry.
            packer.ProcessPatch<global::Common.Game.ClientScore>(7, previous.totalScore, current.totalScore, global::ES.TableColumnsPatcher<global::Common.Game.ClientScore>.diff[25]);
        }
    }
}
