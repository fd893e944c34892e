/*
 * The fourteen user tables are numbered 0 to 13 in the alphabetical order of their field names,
 * from account to rating; the same number identifies a table in its table-level call and in every
 * one of its column calls.
 */
namespace ILGenerated {
	public static partial class ILGenerated {
		/// <summary>
		/// Works in two passes over the previous and current table sets. First, Diff runs on every
		/// table in index order. Then, column by column, ProcessPatch runs with that column's
		/// delegate from TableColumnsPatcher&lt;T&gt;.diff. Before each column, the bit width and,
		/// for reference columns, the referred ID list are set on the shared patcher. The order of
		/// the column calls and the state set before each one together define what each column is
		/// processed with.
		/// </summary>
		public static void DoDiff(ES.TablePacker _packer, int _flags, ES.TableSet<Common.UserTables> _previous, ES.TableSet<Common.UserTables> _current) {
			// One patcher is shared by every column call below. Its referredIDs, referredIDCount
			// and size fields are not reset between calls, so a value set for one column is still
			// in place for each later column until it is assigned again.
			Common.ColumnPatcher _patcher = _packer.columnPatcher;
			// Every width below is written through this one local. Each ProcessPatch call runs
			// with whatever bits value was assigned last, even if that assignment belongs to an
			// earlier column or table.
			Common.SizeAttribute _size = _patcher.size;
			// The table-level pass covers all fourteen tables before any column is processed, so
			// no column call runs until every table has gone through Diff.
			_packer.Diff(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account);
			_packer.Diff(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest);
			_packer.Diff(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor);
			_packer.Diff(3, ((Common.UserTables)_previous).currentSubscriptionStatus, ((Common.UserTables)_current).currentSubscriptionStatus);
			_packer.Diff(4, ((Common.UserTables)_previous).equipped, ((Common.UserTables)_current).equipped);
			_packer.Diff(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier);
			_packer.Diff(6, ((Common.UserTables)_previous).grantedAchievement, ((Common.UserTables)_current).grantedAchievement);
			_packer.Diff(7, ((Common.UserTables)_previous).loadout, ((Common.UserTables)_current).loadout);
			_packer.Diff(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount);
			_packer.Diff(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession);
			_packer.Diff(10, ((Common.UserTables)_previous).possessionHealth, ((Common.UserTables)_current).possessionHealth);
			_packer.Diff(11, ((Common.UserTables)_previous).possessionUpgrade, ((Common.UserTables)_current).possessionUpgrade);
			_packer.Diff(12, ((Common.UserTables)_previous).questSlot, ((Common.UserTables)_current).questSlot);
			_packer.Diff(13, ((Common.UserTables)_previous).rating, ((Common.UserTables)_current).rating);
			// Fixed widths are assigned just before the column they size. A column with no
			// assignment of its own takes the last width set; for example, account column 3 on the
			// next lines but one runs at 512 bits, left over from column 2.
			_size.bits = 2048;
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.diff[0]);
			_size.bits = 32;
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.diff[1]);
			_size.bits = 512;
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.diff[2]);
			// There is no width assignment here, so this column is processed at the 512 bits set
			// for column 2. Inserting a column between the two, or changing the line above,
			// changes this column's width too.
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.diff[3]);
			_size.bits = 32;
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.diff[4]);
			// This is a reference column. The referred ID list is pointed at the current set's
			// account ids, and the width is computed from that table's row count instead of being
			// fixed. The width therefore follows the size of the referenced table, and these three
			// assignments must come before the column that uses them.
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			// accountAchievementQuest column 0 is processed with the account ids and the
			// count-derived width set just above.
			_packer.ProcessPatch(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest, ES.TableColumnsPatcher<Common.AccountAchievementQuest>.diff[0]);
			// The referred IDs here come from the patcher's items collections, not from the
			// previous or current user tables. The width for this column depends on that
			// collection's count, not on any user table.
			_patcher.referredIDs = _patcher.items.achievementQuest.ids;
			_patcher.referredIDCount = _patcher.items.achievementQuest.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest, ES.TableColumnsPatcher<Common.AccountAchievementQuest>.diff[1]);
			// The two columns that follow are 32 bits wide. Each sets its width explicitly after
			// the count-derived width used by column 1.
			_size.bits = 32;
			_packer.ProcessPatch(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest, ES.TableColumnsPatcher<Common.AccountAchievementQuest>.diff[2]);
			_size.bits = 32;
			_packer.ProcessPatch(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest, ES.TableColumnsPatcher<Common.AccountAchievementQuest>.diff[3]);
			// activeExtractor columns 0 and 1 both reference the current account table. Only
			// column 0 is preceded by the setup, and column 1 reuses the same ids and width.
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor, ES.TableColumnsPatcher<Common.ActiveExtractor>.diff[0]);
			// There is no setup of its own here, so this column inherits the account ids and the
			// width computed from account.count on the lines above column 0.
			_packer.ProcessPatch(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor, ES.TableColumnsPatcher<Common.ActiveExtractor>.diff[1]);
			// Column 2 switches the reference target to the items.extract collection, and the
			// width is recomputed from that collection's count.
			_patcher.referredIDs = _patcher.items.extract.ids;
			_patcher.referredIDCount = _patcher.items.extract.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor, ES.TableColumnsPatcher<Common.ActiveExtractor>.diff[2]);
			_size.bits = 32;
			_packer.ProcessPatch(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor, ES.TableColumnsPatcher<Common.ActiveExtractor>.diff[3]);
			// currentSubscriptionStatus column 0 has no assignment before it, so it runs with the
			// 32 bits set for activeExtractor column 3. It also still has referredIDs pointing at
			// items.extract. Moving either call changes what this column is processed with.
			_packer.ProcessPatch(3, ((Common.UserTables)_previous).currentSubscriptionStatus, ((Common.UserTables)_current).currentSubscriptionStatus, ES.TableColumnsPatcher<Common.CurrentSubscriptionStatus>.diff[0]);
			// Column 1 of this table references the items.subscriptionStatus collection, sized
			// from its count.
			_patcher.referredIDs = _patcher.items.subscriptionStatus.ids;
			_patcher.referredIDCount = _patcher.items.subscriptionStatus.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(3, ((Common.UserTables)_previous).currentSubscriptionStatus, ((Common.UserTables)_current).currentSubscriptionStatus, ES.TableColumnsPatcher<Common.CurrentSubscriptionStatus>.diff[1]);
			// equipped column 0 references the current loadout table. Its ids and count are taken
			// from the current set directly, so the fact that loadout is table 7 and is patched
			// later does not affect this column.
			_patcher.referredIDs = ((Common.UserTables)_current).loadout.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).loadout.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(4, ((Common.UserTables)_previous).equipped, ((Common.UserTables)_current).equipped, ES.TableColumnsPatcher<Common.Equipped>.diff[0]);
			// equipped column 1 references the current possession table, sized from
			// possession.count.
			_patcher.referredIDs = ((Common.UserTables)_current).possession.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).possession.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(4, ((Common.UserTables)_previous).equipped, ((Common.UserTables)_current).equipped, ES.TableColumnsPatcher<Common.Equipped>.diff[1]);
			// This is a fixed 9-bit column. It replaces the count-derived width but leaves
			// referredIDs pointing at possession.
			_size.bits = 9;
			_packer.ProcessPatch(4, ((Common.UserTables)_previous).equipped, ((Common.UserTables)_current).equipped, ES.TableColumnsPatcher<Common.Equipped>.diff[2]);
			// fittedWeaponModifier follows the same pattern as equipped: column 0 references
			// loadout and column 1 references possession, each with its width computed from that
			// table's current count.
			_patcher.referredIDs = ((Common.UserTables)_current).loadout.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).loadout.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier, ES.TableColumnsPatcher<Common.FittedWeaponModifier>.diff[0]);
			_patcher.referredIDs = ((Common.UserTables)_current).possession.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).possession.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier, ES.TableColumnsPatcher<Common.FittedWeaponModifier>.diff[1]);
			// A 32-bit column, set after the possession-derived width used by column 1.
			_size.bits = 32;
			_packer.ProcessPatch(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier, ES.TableColumnsPatcher<Common.FittedWeaponModifier>.diff[2]);
			// Column 3 references possession again. The ids were already pointing there, but the
			// width had been overwritten to 32 for column 2, so recomputing it from
			// possession.count restores the reference width.
			_patcher.referredIDs = ((Common.UserTables)_current).possession.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).possession.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier, ES.TableColumnsPatcher<Common.FittedWeaponModifier>.diff[3]);
			// grantedAchievement column 0 references the current account table.
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(6, ((Common.UserTables)_previous).grantedAchievement, ((Common.UserTables)_current).grantedAchievement, ES.TableColumnsPatcher<Common.GrantedAchievement>.diff[0]);
			// Column 1 references the items.achievement collection, with its width taken from that
			// collection's count.
			_patcher.referredIDs = _patcher.items.achievement.ids;
			_patcher.referredIDCount = _patcher.items.achievement.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(6, ((Common.UserTables)_previous).grantedAchievement, ((Common.UserTables)_current).grantedAchievement, ES.TableColumnsPatcher<Common.GrantedAchievement>.diff[1]);
			_size.bits = 32;
			_packer.ProcessPatch(6, ((Common.UserTables)_previous).grantedAchievement, ((Common.UserTables)_current).grantedAchievement, ES.TableColumnsPatcher<Common.GrantedAchievement>.diff[2]);
			// loadout column 0 references the current account table.
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(7, ((Common.UserTables)_previous).loadout, ((Common.UserTables)_current).loadout, ES.TableColumnsPatcher<Common.Loadout>.diff[0]);
			// This is a fixed 256-bit column in the loadout table.
			_size.bits = 256;
			_packer.ProcessPatch(7, ((Common.UserTables)_previous).loadout, ((Common.UserTables)_current).loadout, ES.TableColumnsPatcher<Common.Loadout>.diff[1]);
			// matchesCount has six columns, 0 through 5. Each one is preceded by its own 32-bit
			// assignment, so none of them depends on the state left by the table before it.
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.diff[0]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.diff[1]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.diff[2]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.diff[3]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.diff[4]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.diff[5]);
			// possession column 0 references the current account table.
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.diff[0]);
			// Columns 1 and 2 are both 32 bits wide. Column 2 has no assignment of its own and
			// relies on this one, while referredIDs still points at account.
			_size.bits = 32;
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.diff[1]);
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.diff[2]);
			// Column 3 references the items.item collection, with its width computed from that
			// collection's count.
			_patcher.referredIDs = _patcher.items.item.ids;
			_patcher.referredIDCount = _patcher.items.item.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.diff[3]);
			// This is a one-bit field, set explicitly after the count-derived width of column 3.
			_size.bits = 1;
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.diff[4]);
			// possessionHealth has a single 8-bit column.
			_size.bits = 8;
			_packer.ProcessPatch(10, ((Common.UserTables)_previous).possessionHealth, ((Common.UserTables)_current).possessionHealth, ES.TableColumnsPatcher<Common.PossessionHealth>.diff[0]);
			// possessionUpgrade and questSlot each have one 32-bit column. Each sets its width
			// explicitly.
			_size.bits = 32;
			_packer.ProcessPatch(11, ((Common.UserTables)_previous).possessionUpgrade, ((Common.UserTables)_current).possessionUpgrade, ES.TableColumnsPatcher<Common.PossessionUpgrade>.diff[0]);
			_size.bits = 32;
			_packer.ProcessPatch(12, ((Common.UserTables)_previous).questSlot, ((Common.UserTables)_current).questSlot, ES.TableColumnsPatcher<Common.QuestSlot>.diff[0]);
			// rating column 0 references the items.league collection, sized from its count. Column
			// 1 is a plain 32-bit column.
			_patcher.referredIDs = _patcher.items.league.ids;
			_patcher.referredIDCount = _patcher.items.league.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(13, ((Common.UserTables)_previous).rating, ((Common.UserTables)_current).rating, ES.TableColumnsPatcher<Common.Rating>.diff[0]);
			_size.bits = 32;
			_packer.ProcessPatch(13, ((Common.UserTables)_previous).rating, ((Common.UserTables)_current).rating, ES.TableColumnsPatcher<Common.Rating>.diff[1]);
		}
		/// <summary>
		/// Mirrors DoDiff, but calls Apply per table and runs the delegates from
		/// TableColumnsPatcher&lt;T&gt;.apply. It uses the same table order, the same column order,
		/// the same fixed widths and the same reference targets, in the same places. An edit to
		/// either method has to be made in the other as well, or the two will process a column with
		/// different widths or ID lists.
		/// </summary>
		public static void DoApply(ES.TablePacker _packer, int _flags, ES.TableSet<Common.UserTables> _previous, ES.TableSet<Common.UserTables> _current) {
			Common.ColumnPatcher _patcher = _packer.columnPatcher;
			Common.SizeAttribute _size = _patcher.size;
			// Every table goes through Apply in index order before any column is processed, just
			// as every table goes through Diff first in DoDiff.
			_packer.Apply(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account);
			_packer.Apply(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest);
			_packer.Apply(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor);
			_packer.Apply(3, ((Common.UserTables)_previous).currentSubscriptionStatus, ((Common.UserTables)_current).currentSubscriptionStatus);
			_packer.Apply(4, ((Common.UserTables)_previous).equipped, ((Common.UserTables)_current).equipped);
			_packer.Apply(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier);
			_packer.Apply(6, ((Common.UserTables)_previous).grantedAchievement, ((Common.UserTables)_current).grantedAchievement);
			_packer.Apply(7, ((Common.UserTables)_previous).loadout, ((Common.UserTables)_current).loadout);
			_packer.Apply(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount);
			_packer.Apply(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession);
			_packer.Apply(10, ((Common.UserTables)_previous).possessionHealth, ((Common.UserTables)_current).possessionHealth);
			_packer.Apply(11, ((Common.UserTables)_previous).possessionUpgrade, ((Common.UserTables)_current).possessionUpgrade);
			_packer.Apply(12, ((Common.UserTables)_previous).questSlot, ((Common.UserTables)_current).questSlot);
			_packer.Apply(13, ((Common.UserTables)_previous).rating, ((Common.UserTables)_current).rating);
			// From here on, the sequence of width assignments and reference setups matches DoDiff
			// one for one. Account columns 2 and 3 again share the 512-bit width.
			_size.bits = 2048;
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.apply[0]);
			_size.bits = 32;
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.apply[1]);
			_size.bits = 512;
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.apply[2]);
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.apply[3]);
			_size.bits = 32;
			_packer.ProcessPatch(0, ((Common.UserTables)_previous).account, ((Common.UserTables)_current).account, ES.TableColumnsPatcher<Common.Account>.apply[4]);
			// Reference widths here are computed from the current set's counts, read after every
			// table-level Apply call above has run.
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest, ES.TableColumnsPatcher<Common.AccountAchievementQuest>.apply[0]);
			// This column references the items.achievementQuest collection, which the patcher
			// holds apart from the user tables.
			_patcher.referredIDs = _patcher.items.achievementQuest.ids;
			_patcher.referredIDCount = _patcher.items.achievementQuest.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest, ES.TableColumnsPatcher<Common.AccountAchievementQuest>.apply[1]);
			_size.bits = 32;
			_packer.ProcessPatch(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest, ES.TableColumnsPatcher<Common.AccountAchievementQuest>.apply[2]);
			_size.bits = 32;
			_packer.ProcessPatch(1, ((Common.UserTables)_previous).accountAchievementQuest, ((Common.UserTables)_current).accountAchievementQuest, ES.TableColumnsPatcher<Common.AccountAchievementQuest>.apply[3]);
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor, ES.TableColumnsPatcher<Common.ActiveExtractor>.apply[0]);
			// As in DoDiff, activeExtractor column 1 inherits the account ids and width set for
			// column 0.
			_packer.ProcessPatch(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor, ES.TableColumnsPatcher<Common.ActiveExtractor>.apply[1]);
			_patcher.referredIDs = _patcher.items.extract.ids;
			_patcher.referredIDCount = _patcher.items.extract.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor, ES.TableColumnsPatcher<Common.ActiveExtractor>.apply[2]);
			_size.bits = 32;
			_packer.ProcessPatch(2, ((Common.UserTables)_previous).activeExtractor, ((Common.UserTables)_current).activeExtractor, ES.TableColumnsPatcher<Common.ActiveExtractor>.apply[3]);
			// There is no assignment before this column, so it runs with the 32 bits set for
			// activeExtractor column 3, exactly as its counterpart in DoDiff does.
			_packer.ProcessPatch(3, ((Common.UserTables)_previous).currentSubscriptionStatus, ((Common.UserTables)_current).currentSubscriptionStatus, ES.TableColumnsPatcher<Common.CurrentSubscriptionStatus>.apply[0]);
			_patcher.referredIDs = _patcher.items.subscriptionStatus.ids;
			_patcher.referredIDCount = _patcher.items.subscriptionStatus.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(3, ((Common.UserTables)_previous).currentSubscriptionStatus, ((Common.UserTables)_current).currentSubscriptionStatus, ES.TableColumnsPatcher<Common.CurrentSubscriptionStatus>.apply[1]);
			// equipped and fittedWeaponModifier reference the current loadout and possession
			// tables, with each width recomputed before use.
			_patcher.referredIDs = ((Common.UserTables)_current).loadout.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).loadout.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(4, ((Common.UserTables)_previous).equipped, ((Common.UserTables)_current).equipped, ES.TableColumnsPatcher<Common.Equipped>.apply[0]);
			_patcher.referredIDs = ((Common.UserTables)_current).possession.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).possession.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(4, ((Common.UserTables)_previous).equipped, ((Common.UserTables)_current).equipped, ES.TableColumnsPatcher<Common.Equipped>.apply[1]);
			// This is the fixed 9-bit equipped column, matching DoDiff.
			_size.bits = 9;
			_packer.ProcessPatch(4, ((Common.UserTables)_previous).equipped, ((Common.UserTables)_current).equipped, ES.TableColumnsPatcher<Common.Equipped>.apply[2]);
			_patcher.referredIDs = ((Common.UserTables)_current).loadout.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).loadout.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier, ES.TableColumnsPatcher<Common.FittedWeaponModifier>.apply[0]);
			_patcher.referredIDs = ((Common.UserTables)_current).possession.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).possession.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier, ES.TableColumnsPatcher<Common.FittedWeaponModifier>.apply[1]);
			_size.bits = 32;
			_packer.ProcessPatch(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier, ES.TableColumnsPatcher<Common.FittedWeaponModifier>.apply[2]);
			// As in DoDiff, the possession-derived width is recomputed here because the column
			// before it set the width to 32.
			_patcher.referredIDs = ((Common.UserTables)_current).possession.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).possession.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(5, ((Common.UserTables)_previous).fittedWeaponModifier, ((Common.UserTables)_current).fittedWeaponModifier, ES.TableColumnsPatcher<Common.FittedWeaponModifier>.apply[3]);
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(6, ((Common.UserTables)_previous).grantedAchievement, ((Common.UserTables)_current).grantedAchievement, ES.TableColumnsPatcher<Common.GrantedAchievement>.apply[0]);
			// This column references the items.achievement collection, as in DoDiff.
			_patcher.referredIDs = _patcher.items.achievement.ids;
			_patcher.referredIDCount = _patcher.items.achievement.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(6, ((Common.UserTables)_previous).grantedAchievement, ((Common.UserTables)_current).grantedAchievement, ES.TableColumnsPatcher<Common.GrantedAchievement>.apply[1]);
			_size.bits = 32;
			_packer.ProcessPatch(6, ((Common.UserTables)_previous).grantedAchievement, ((Common.UserTables)_current).grantedAchievement, ES.TableColumnsPatcher<Common.GrantedAchievement>.apply[2]);
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(7, ((Common.UserTables)_previous).loadout, ((Common.UserTables)_current).loadout, ES.TableColumnsPatcher<Common.Loadout>.apply[0]);
			// This is the 256-bit loadout column.
			_size.bits = 256;
			_packer.ProcessPatch(7, ((Common.UserTables)_previous).loadout, ((Common.UserTables)_current).loadout, ES.TableColumnsPatcher<Common.Loadout>.apply[1]);
			_size.bits = 32;
			// These are the six 32-bit matchesCount columns.
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.apply[0]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.apply[1]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.apply[2]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.apply[3]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.apply[4]);
			_size.bits = 32;
			_packer.ProcessPatch(8, ((Common.UserTables)_previous).matchesCount, ((Common.UserTables)_current).matchesCount, ES.TableColumnsPatcher<Common.MatchesCount>.apply[5]);
			_patcher.referredIDs = ((Common.UserTables)_current).account.ids;
			_patcher.referredIDCount = ((Common.UserTables)_current).account.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.apply[0]);
			_size.bits = 32;
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.apply[1]);
			// This possession column inherits 32 bits from the column before it.
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.apply[2]);
			// This column references the items.item collection.
			_patcher.referredIDs = _patcher.items.item.ids;
			_patcher.referredIDCount = _patcher.items.item.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.apply[3]);
			// This is the one-bit possession column.
			_size.bits = 1;
			_packer.ProcessPatch(9, ((Common.UserTables)_previous).possession, ((Common.UserTables)_current).possession, ES.TableColumnsPatcher<Common.Possession>.apply[4]);
			// possessionHealth is 8 bits wide; possessionUpgrade and questSlot, on the lines
			// below, are 32 bits each.
			_size.bits = 8;
			_packer.ProcessPatch(10, ((Common.UserTables)_previous).possessionHealth, ((Common.UserTables)_current).possessionHealth, ES.TableColumnsPatcher<Common.PossessionHealth>.apply[0]);
			_size.bits = 32;
			_packer.ProcessPatch(11, ((Common.UserTables)_previous).possessionUpgrade, ((Common.UserTables)_current).possessionUpgrade, ES.TableColumnsPatcher<Common.PossessionUpgrade>.apply[0]);
			_size.bits = 32;
			_packer.ProcessPatch(12, ((Common.UserTables)_previous).questSlot, ((Common.UserTables)_current).questSlot, ES.TableColumnsPatcher<Common.QuestSlot>.apply[0]);
			// rating column 0 references the items.league collection, and column 1 is 32 bits
			// wide.
			_patcher.referredIDs = _patcher.items.league.ids;
			_patcher.referredIDCount = _patcher.items.league.count;
			_size.bits = Common.Utility.CalcUsedBits(_patcher.referredIDCount);
			_packer.ProcessPatch(13, ((Common.UserTables)_previous).rating, ((Common.UserTables)_current).rating, ES.TableColumnsPatcher<Common.Rating>.apply[0]);
			_size.bits = 32;
			_packer.ProcessPatch(13, ((Common.UserTables)_previous).rating, ((Common.UserTables)_current).rating, ES.TableColumnsPatcher<Common.Rating>.apply[1]);
		}
		public static void DoInterpolate(ES.TableSet<Common.UserTables> _from, ES.TableSet<Common.UserTables> _to, float _factor) {
		}
		/// <summary>
		/// Only the current row is read. The full avatarUrl string at _currentIndex is handed to
		/// PackString, not a difference from the previous table's row.
		/// </summary>
		public static void DoCDiffAccountavatarUrl(Common.ColumnPatcher _patcher, ES.Table<Common.Account> _previousTable, int _previousIndex, ES.Table<Common.Account> _currentTable, int _currentIndex) {
			_patcher.PackString(_currentTable.data[_currentIndex].avatarUrl);
		}
	}
}
