/*
 * Compares two versions of a card table set and drives a table packer through them in a fixed
 * order. It first calls Diff on each of the ten tables, numbered 0 to 9. It then walks every
 * column of those tables in the same order and calls ProcessPatch with that column's entry from
 * TableColumnsPatcher<T>.diff. Before a column it sets a bit width in size and, for some columns,
 * a list of referred IDs and their count on the shared column patcher. These values stay in force
 * for later columns until they are overwritten, so the order of assignments and calls carries
 * meaning.
 */
using Common;
using ES;

namespace ILGenerated
{
    public static partial class ILGenerated
    {
        /// <summary>
        /// Takes the packer whose columnPatcher fields it changes, and the left and right sets,
        /// which are cast to CardTables at each use to reach their typed tables. Nothing is
        /// returned, so the results of Diff and ProcessPatch stay inside tablePacker. The packer's
        /// columnPatcher fields are also left holding the last referred IDs, count and width set
        /// below.
        /// </summary>
        public static void DoDiff(TablePacker tablePacker, int tableSetID, TableSet<CardTables> lhsSet, TableSet<CardTables> rhsSet)
        {
            // Kept in a local because the reference steps below write its referredIDs and
            // referredIDCount directly. The ProcessPatch calls take no reference list as an
            // argument, so the target IDs for a column are placed on this object before that
            // column's call.
            var columnPatcher = tablePacker.columnPatcher;
            // size is read once, and only its bits field is reassigned below. Each assignment
            // holds until the next one, so a column with no assignment just before it runs with
            // the width left by the previous group.
            var size = columnPatcher.size;

            // Diff runs for all ten tables before any ProcessPatch call, so every table comparison
            // has been made by the time column patching starts. The number passed for a table here
            // is the same one used for its columns below, for example 6 for cardWeaponLevel in
            // both places, so the two sequences have to stay in step.
            tablePacker.Diff(0, ((CardTables)lhsSet).baseCharacterSheetName, ((CardTables)rhsSet).baseCharacterSheetName);
            tablePacker.Diff(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams);
            tablePacker.Diff(2, ((CardTables)lhsSet).card, ((CardTables)rhsSet).card);
            tablePacker.Diff(3, ((CardTables)lhsSet).cardAimState, ((CardTables)rhsSet).cardAimState);
            tablePacker.Diff(4, ((CardTables)lhsSet).cardBodyState, ((CardTables)rhsSet).cardBodyState);
            tablePacker.Diff(5, ((CardTables)lhsSet).cardMoveState, ((CardTables)rhsSet).cardMoveState);
            tablePacker.Diff(6, ((CardTables)lhsSet).cardWeaponLevel, ((CardTables)rhsSet).cardWeaponLevel);
            tablePacker.Diff(7, ((CardTables)lhsSet).charSheetParamName, ((CardTables)rhsSet).charSheetParamName);
            tablePacker.Diff(8, ((CardTables)lhsSet).charSheetParamOperator, ((CardTables)rhsSet).charSheetParamOperator);
            // modifierValue is diffed last, at 9. This comes after card at 2 and
            // charSheetParamName at 7, the two tables whose right-hand IDs its columns later point
            // to.
            tablePacker.Diff(9, ((CardTables)lhsSet).modifierValue, ((CardTables)rhsSet).modifierValue);
            // BaseCharacterSheetName
            size.bits = 256;
            // Table 0 has one column, patched with diff[0] at width 256. This is the same fixed
            // width later used for the Card and CharSheetParamName columns.
            tablePacker.ProcessPatch(0, ((CardTables)lhsSet).baseCharacterSheetName, ((CardTables)rhsSet).baseCharacterSheetName, TableColumnsPatcher<BaseCharacterSheetName>.diff[0]);
            // BaseCharacterSheetParams
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[0]);
            // Together with the diff[0] call above, table 1 is patched column by column from
            // diff[0] to diff[111], 112 calls in index order. No width is assigned anywhere in
            // this run, so every one of these calls happens with size.bits still at 256, set
            // before table 0's column. No referred IDs are set for this table either.
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[1]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[2]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[3]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[4]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[5]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[6]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[7]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[8]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[9]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[10]);
            // Each diff index appears exactly once and in ascending order. A column added to or
            // removed from CharacterSheetParams' diff therefore needs a matching call added or
            // removed in this run, or that column is skipped or mismatched.
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[11]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[12]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[13]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[14]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[15]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[16]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[17]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[18]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[19]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[20]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[21]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[22]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[23]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[24]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[25]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[26]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[27]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[28]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[29]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[30]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[31]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[32]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[33]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[34]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[35]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[36]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[37]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[38]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[39]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[40]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[41]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[42]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[43]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[44]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[45]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[46]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[47]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[48]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[49]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[50]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[51]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[52]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[53]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[54]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[55]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[56]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[57]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[58]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[59]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[60]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[61]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[62]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[63]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[64]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[65]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[66]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[67]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[68]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[69]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[70]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[71]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[72]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[73]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[74]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[75]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[76]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[77]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[78]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[79]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[80]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[81]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[82]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[83]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[84]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[85]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[86]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[87]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[88]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[89]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[90]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[91]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[92]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[93]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[94]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[95]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[96]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[97]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[98]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[99]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[100]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[101]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[102]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[103]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[104]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[105]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[106]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[107]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[108]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[109]);
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[110]);
            // diff[111] is the last column of table 1. After it the width is set again,
            // explicitly, for the Card table, even though the value stays 256.
            tablePacker.ProcessPatch(1, ((CardTables)lhsSet).baseCharacterSheetParams, ((CardTables)rhsSet).baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.diff[111]);
            // Card
            size.bits = 256;
            // Card's single column is patched at width 256. At this point referredIDs and
            // referredIDCount still hold whatever the patcher carried before this method ran,
            // because the first assignment to them in this method comes later, in the
            // CardWeaponLevel step.
            tablePacker.ProcessPatch(2, ((CardTables)lhsSet).card, ((CardTables)rhsSet).card, TableColumnsPatcher<Card>.diff[0]);
            // CardAimState
            size.bits = 1;
            // CardAimState's only column is patched at width 1. One bit can hold two values, 0 and
            // 1.
            tablePacker.ProcessPatch(3, ((CardTables)lhsSet).cardAimState, ((CardTables)rhsSet).cardAimState, TableColumnsPatcher<CardAimState>.diff[0]);
            // CardBodyState
            size.bits = 1;
            // CardBodyState also uses width 1, set again here rather than carried over from the
            // step above.
            tablePacker.ProcessPatch(4, ((CardTables)lhsSet).cardBodyState, ((CardTables)rhsSet).cardBodyState, TableColumnsPatcher<CardBodyState>.diff[0]);
            // CardMoveState
            size.bits = 2;
            // Width 2 for CardMoveState's only column covers four values, 0 to 3.
            tablePacker.ProcessPatch(5, ((CardTables)lhsSet).cardMoveState, ((CardTables)rhsSet).cardMoveState, TableColumnsPatcher<CardMoveState>.diff[0]);
            // CardWeaponLevel
            size.bits = 32;
            // CardWeaponLevel has two columns handled differently. The first uses a fixed 32-bit
            // width. The second takes its width from a count, as set up by the lines that follow.
            tablePacker.ProcessPatch(6, ((CardTables)lhsSet).cardWeaponLevel, ((CardTables)rhsSet).cardWeaponLevel, TableColumnsPatcher<CardWeaponLevel>.diff[0]);
            // The reference targets for the second column come from columnPatcher.items.weapon,
            // not from either table set. This differs from the ModifierValue columns below, which
            // take their targets from the right-hand set.
            columnPatcher.referredIDs = columnPatcher.items.weapon.ids;
            columnPatcher.referredIDCount = columnPatcher.items.weapon.count;
            // The width is computed by Utility.CalcUsedBits from the count just stored, so it
            // follows the number of weapon IDs rather than a constant. It must come after the
            // count assignment, because it reads that field.
            size.bits = Utility.CalcUsedBits(columnPatcher.referredIDCount);
            // This call runs with the weapon IDs, count and width just set. These stay on the
            // patcher through the CharSheetParamName and CharSheetParamOperator columns, until the
            // ModifierValue step replaces them.
            tablePacker.ProcessPatch(6, ((CardTables)lhsSet).cardWeaponLevel, ((CardTables)rhsSet).cardWeaponLevel, TableColumnsPatcher<CardWeaponLevel>.diff[1]);
            // CharSheetParamName
            size.bits = 256;
            // The fixed width 256 replaces the computed weapon width before this single column.
            // Leaving it out would run the column at the weapon-derived width.
            tablePacker.ProcessPatch(7, ((CardTables)lhsSet).charSheetParamName, ((CardTables)rhsSet).charSheetParamName, TableColumnsPatcher<CharSheetParamName>.diff[0]);
            // CharSheetParamOperator
            size.bits = 1;
            // CharSheetParamOperator's only column is patched at width 1.
            tablePacker.ProcessPatch(8, ((CardTables)lhsSet).charSheetParamOperator, ((CardTables)rhsSet).charSheetParamOperator, TableColumnsPatcher<CharSheetParamOperator>.diff[0]);
            // ModifierValue
            columnPatcher.referredIDs = ((CardTables)rhsSet).card.ids;
            // The count is taken from the same right-hand card table as the ids above, so the list
            // and its length describe one table.
            columnPatcher.referredIDCount = ((CardTables)rhsSet).card.count;
            // As with the weapon column, the width is derived from the stored count. Only the
            // right-hand card count feeds it, so the left-hand set's size has no effect on this
            // width.
            size.bits = Utility.CalcUsedBits(columnPatcher.referredIDCount);
            // ProcessPatch for diff[0] reads the card targets and width set just above. If the
            // param-name assignments below were moved above this call, this column would be
            // patched against the wrong table.
            tablePacker.ProcessPatch(9, ((CardTables)lhsSet).modifierValue, ((CardTables)rhsSet).modifierValue, TableColumnsPatcher<ModifierValue>.diff[0]);
            // Before the second column the targets switch to the right-hand charSheetParamName ids
            // and count. This replaces the card list for every later call.
            columnPatcher.referredIDs = ((CardTables)rhsSet).charSheetParamName.ids;
            columnPatcher.referredIDCount = ((CardTables)rhsSet).charSheetParamName.count;
            // The width is recomputed from the param-name count, so it can differ from the
            // card-derived width used for diff[0].
            size.bits = Utility.CalcUsedBits(columnPatcher.referredIDCount);
            // diff[1] runs with the param-name targets and their width.
            tablePacker.ProcessPatch(9, ((CardTables)lhsSet).modifierValue, ((CardTables)rhsSet).modifierValue, TableColumnsPatcher<ModifierValue>.diff[1]);
            // diff[2] runs with the same targets and width as diff[1], because nothing is
            // reassigned between the two calls. The patcher keeps these values after the method
            // returns.
            tablePacker.ProcessPatch(9, ((CardTables)lhsSet).modifierValue, ((CardTables)rhsSet).modifierValue, TableColumnsPatcher<ModifierValue>.diff[2]);
        }
    }
}
