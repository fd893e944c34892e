/*
 * Passes each before/after pair of tables in a CardTables set to a TablePacker, in two passes. The
 * first pass calls Apply once for each of the ten tables, numbered 0 to 9. The second pass walks
 * the same tables in the same order and calls ProcessPatch once per column, passing that column's
 * entry from TableColumnsPatcher<T>.apply. Between column calls the method writes state on the
 * packer's columnPatcher: a bit width in size.bits and, for reference columns, the array and count
 * of IDs the column points into. That state is never reset between calls, so each step runs with
 * whatever was last assigned, and the order of assignments and calls is part of the behaviour.
 */
#pragma warning disable
using System;
using ES;
using Common;
namespace ILGenerated
{
	public static partial class ILGenerated
	{
		/// <summary>
		/// Reads every table field of both before and after. It also reads ids and count from
		/// after.card and after.charSheetParamName for the ModifierValue steps, so those two tables
		/// must be populated when this runs.
		/// </summary>
		public static void DoApply(TablePacker tablePacker,System.Int32 tag,CardTables before,CardTables after)
		{
			// cp is where the referred IDs for the reference columns are assigned. size is
			// read once here, and its bits are reassigned before each group of columns below.
			var cp = tablePacker.columnPatcher;
			// cp and size are fetched once and reused by every column step. Apart from
			// cp.items.weapon and cp.referredIDCount, which feed the reference setup, the method
			// only writes to them.
			var size = cp.size;
			// First pass: one Apply per table, numbered 0 through 9 in a fixed order. In the
			// second pass the same table gets the same number, so a new table needs its number in
			// both passes.
			tablePacker.Apply<BaseCharacterSheetName>(0,before.baseCharacterSheetName,after.baseCharacterSheetName);
			// The field baseCharacterSheetParams is paired with the type CharacterSheetParams at
			// number 1. Field and type names differ here, so the pairing comes from this line, not
			// from a naming rule.
			tablePacker.Apply<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams);
			tablePacker.Apply<Card>(2,before.card,after.card);
			tablePacker.Apply<CardAimState>(3,before.cardAimState,after.cardAimState);
			tablePacker.Apply<CardBodyState>(4,before.cardBodyState,after.cardBodyState);
			tablePacker.Apply<CardMoveState>(5,before.cardMoveState,after.cardMoveState);
			// CardWeaponLevel is number 6. In the second pass it is the only table here with both
			// a fixed-width column and a reference column.
			tablePacker.Apply<CardWeaponLevel>(6,before.cardWeaponLevel,after.cardWeaponLevel);
			tablePacker.Apply<CharSheetParamName>(7,before.charSheetParamName,after.charSheetParamName);
			tablePacker.Apply<CharSheetParamOperator>(8,before.charSheetParamOperator,after.charSheetParamOperator);
			// ModifierValue is applied last, after Card and CharSheetParamName, the two tables its
			// columns take referred IDs from in the second pass.
			tablePacker.Apply<ModifierValue>(9,before.modifierValue,after.modifierValue);
			// The second pass starts only once all ten Apply calls have returned. This width of
			// 256 stays in force for BaseCharacterSheetName column 0 and for all 112
			// CharacterSheetParams columns, because nothing assigns size.bits again until Card.
			size.bits = 256;
			// Only column 0 of BaseCharacterSheetName is processed, under the same table number 0
			// used in the first pass.
			tablePacker.ProcessPatch<BaseCharacterSheetName>(0,before.baseCharacterSheetName,after.baseCharacterSheetName, TableColumnsPatcher<BaseCharacterSheetName>.apply[(int)0]);
			// CharacterSheetParams is patched one column at a time, indices 0 through 111 in
			// order, always with table number 1 and the same before/after pair. Only the index
			// into TableColumnsPatcher<CharacterSheetParams>.apply changes, so that collection
			// must hold at least 112 entries.
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)0]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)1]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)2]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)3]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)4]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)5]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)6]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)7]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)8]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)9]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)10]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)11]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)12]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)13]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)14]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)15]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)16]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)17]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)18]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)19]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)20]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)21]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)22]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)23]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)24]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)25]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)26]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)27]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)28]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)29]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)30]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)31]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)32]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)33]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)34]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)35]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)36]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)37]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)38]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)39]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)40]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)41]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)42]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)43]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)44]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)45]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)46]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)47]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)48]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)49]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)50]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)51]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)52]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)53]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)54]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)55]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)56]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)57]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)58]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)59]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)60]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)61]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)62]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)63]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)64]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)65]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)66]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)67]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)68]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)69]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)70]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)71]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)72]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)73]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)74]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)75]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)76]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)77]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)78]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)79]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)80]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)81]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)82]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)83]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)84]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)85]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)86]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)87]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)88]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)89]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)90]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)91]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)92]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)93]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)94]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)95]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)96]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)97]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)98]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)99]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)100]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)101]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)102]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)103]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)104]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)105]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)106]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)107]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)108]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)109]);
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)110]);
			// Index 111 is the last sheet column. A column added after it would run under the 256
			// width set above unless a new size.bits assignment comes first.
			tablePacker.ProcessPatch<CharacterSheetParams>(1,before.baseCharacterSheetParams,after.baseCharacterSheetParams, TableColumnsPatcher<CharacterSheetParams>.apply[(int)111]);
			// Card's column uses the same 256 width as the sheet columns. Setting it again means
			// this step does not depend on what the previous block left in size.bits.
			size.bits = 256;
			// Only Card column 0 is processed, at number 2. It runs before any referred IDs have
			// been set in this method.
			tablePacker.ProcessPatch<Card>(2,before.card,after.card, TableColumnsPatcher<Card>.apply[(int)0]);
			// CardAimState, CardBodyState, CardMoveState and CardWeaponLevel column 0 each get a
			// literal width just before their call. The reference columns further down instead get
			// a width computed from the size of the table they point into.
			size.bits = 1;
			tablePacker.ProcessPatch<CardAimState>(3,before.cardAimState,after.cardAimState, TableColumnsPatcher<CardAimState>.apply[(int)0]);
			// The value is already 1, but setting it again keeps the CardBodyState step at its own
			// width if the line above changes.
			size.bits = 1;
			tablePacker.ProcessPatch<CardBodyState>(4,before.cardBodyState,after.cardBodyState, TableColumnsPatcher<CardBodyState>.apply[(int)0]);
			// CardMoveState column 0 is the only step in this method given 2 bits.
			size.bits = 2;
			tablePacker.ProcessPatch<CardMoveState>(5,before.cardMoveState,after.cardMoveState, TableColumnsPatcher<CardMoveState>.apply[(int)0]);
			// 32 bits for CardWeaponLevel column 0. Its column 1, patched next, is a reference
			// column and gets a computed width instead.
			size.bits = 32;
			tablePacker.ProcessPatch<CardWeaponLevel>(6,before.cardWeaponLevel,after.cardWeaponLevel, TableColumnsPatcher<CardWeaponLevel>.apply[(int)0]);
			// The weapon IDs come from cp.items, not from before or after. This reference column
			// therefore points into data the patcher holds, not into one of the ten tables handled
			// here.
			cp.referredIDs = cp.items.weapon.ids;
			// The width below is computed from this count alone, not from the length of the
			// referredIDs array.
			cp.referredIDCount = cp.items.weapon.count;
			// The width follows the number of referable weapon IDs, so it can change from one call
			// of DoApply to the next, unlike the literal widths above. It must come after the
			// count assignment, since it reads cp.referredIDCount.
			size.bits = Utility.CalcUsedBits(cp.referredIDCount);
			// CardWeaponLevel column 1 is the first step to run with referredIDs set.
			// cp.referredIDs and cp.referredIDCount are not cleared afterwards, so the
			// CharSheetParamName and CharSheetParamOperator steps still run with the weapon IDs in
			// place; only size.bits is reset for them.
			tablePacker.ProcessPatch<CardWeaponLevel>(6,before.cardWeaponLevel,after.cardWeaponLevel, TableColumnsPatcher<CardWeaponLevel>.apply[(int)1]);
			// A fixed width again for CharSheetParamName column 0. This overwrites the width
			// computed from the weapon count.
			size.bits = 256;
			tablePacker.ProcessPatch<CharSheetParamName>(7,before.charSheetParamName,after.charSheetParamName, TableColumnsPatcher<CharSheetParamName>.apply[(int)0]);
			// CharSheetParamOperator column 0 gets 1 bit, the last literal width in this method.
			// Every later step runs with a width computed from a referred-ID count.
			size.bits = 1;
			tablePacker.ProcessPatch<CharSheetParamOperator>(8,before.charSheetParamOperator,after.charSheetParamOperator, TableColumnsPatcher<CharSheetParamOperator>.apply[(int)0]);
			// ModifierValue column 0 refers to Card rows in their after state, so the IDs come
			// from after.card, not before.card. Because all Apply calls ran first, this read
			// happens only after the first pass is complete.
			cp.referredIDs = after.card.ids;
			cp.referredIDCount = after.card.count;
			// Same derivation as for the weapon column, now from the Card count. If the number of
			// cards changes, this width can change with it.
			size.bits = Utility.CalcUsedBits(cp.referredIDCount);
			// Runs with the Card IDs. The next two ModifierValue steps switch to
			// CharSheetParamName IDs.
			tablePacker.ProcessPatch<ModifierValue>(9,before.modifierValue,after.modifierValue, TableColumnsPatcher<ModifierValue>.apply[(int)0]);
			// Switches the referred list to the after state of CharSheetParamName, whose own
			// column 0 was already patched above at number 7.
			cp.referredIDs = after.charSheetParamName.ids;
			cp.referredIDCount = after.charSheetParamName.count;
			// Recomputed from the CharSheetParamName count. This width and the IDs set above also
			// carry over to ModifierValue column 2, since nothing is reassigned between the last
			// two calls.
			size.bits = Utility.CalcUsedBits(cp.referredIDCount);
			tablePacker.ProcessPatch<ModifierValue>(9,before.modifierValue,after.modifierValue, TableColumnsPatcher<ModifierValue>.apply[(int)1]);
			// Column 2 reuses the CharSheetParamName IDs, count and width from column 1. To point
			// it at another table, assign referredIDs, referredIDCount and then size.bits before
			// this call. That order matters because the width is computed from referredIDCount.
			tablePacker.ProcessPatch<ModifierValue>(9,before.modifierValue,after.modifierValue, TableColumnsPatcher<ModifierValue>.apply[(int)2]);
		}
	}
}
