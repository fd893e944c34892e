/*
 * Compares two versions of a fixed set of 45 item tables by handing each table pair to an
 * ES.TablePacker. The first pass calls packer.Apply for every table, with indices 0 to 44 in
 * order. The second pass calls packer.ProcessPatch once per column, passing that type's entry from
 * ES.TableColumnsPatcher<T>.apply. Before each column call the shared column patcher is prepared
 * in one of two ways: size.bits gets a fixed width, or referredIDs, referredIDCount and a width
 * from Common.Utility.CalcUsedBits are loaded from the referred table in current. Nothing resets
 * these settings between calls, so each call runs with whatever was written last, and the order of
 * the lines is part of the behaviour.
 */
using System.Runtime.InteropServices;

namespace ILGenerated {
[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
public static partial class ILGenerated {

/// <summary>
/// Both previous and current must convert to Common.ItemTables. Every Apply and ProcessPatch call
/// receives the same named field from both sides, so a table is always compared with its own
/// counterpart and never with a different table.
/// </summary>
public static void DoApply ( ES.TablePacker packer, int tableIndex, ES.TableSet<Common.ItemTables> previous, ES.TableSet<Common.ItemTables> current )
{
		// The patcher is fetched once and held in a local. All later setup writes (referredIDs,
		// referredIDCount and the width through size) go through this local and the size local
		// below, rather than reading packer.columnPatcher again.
		var patcher = packer . columnPatcher;
		// The lone semicolons scattered through the method are empty statements and have no
		// effect; removing them changes nothing.
		;
		// size.bits holds the width that later lines keep overwriting. It is never cleared between
		// calls, so a column call with no setup of its own runs with the last width written.
		var size = patcher . size;
		;
		// First pass: every table goes through Apply before any column work starts. A table's
		// index here is the same number its ProcessPatch calls use below, so a new table must get
		// one index and use it in both places.
		packer . Apply < Common.Achievement > ( (int) 0, ( ( ( Common.ItemTables ) previous ) ) . achievement, ( ( ( Common.ItemTables ) current ) ) . achievement );
		packer . Apply < Common.AchievementAward > ( (int) 1, ( ( ( Common.ItemTables ) previous ) ) . achievementAward, ( ( ( Common.ItemTables ) current ) ) . achievementAward );
		packer . Apply < Common.AchievementQuest > ( (int) 2, ( ( ( Common.ItemTables ) previous ) ) . achievementQuest, ( ( ( Common.ItemTables ) current ) ) . achievementQuest );
		// Beacon (3), BundleAward (6), Clothes (21), ProductGoogle (36) and Upgrade (41) appear in
		// this Apply pass and have no ProcessPatch call in the column pass below.
		packer . Apply < Common.Beacon > ( (int) 3, ( ( ( Common.ItemTables ) previous ) ) . beacon, ( ( ( Common.ItemTables ) current ) ) . beacon );
		packer . Apply < Common.BotItemSet > ( (int) 4, ( ( ( Common.ItemTables ) previous ) ) . botItemSet, ( ( ( Common.ItemTables ) current ) ) . botItemSet );
		packer . Apply < Common.Bundle > ( (int) 5, ( ( ( Common.ItemTables ) previous ) ) . bundle, ( ( ( Common.ItemTables ) current ) ) . bundle );
		packer . Apply < Common.BundleAward > ( (int) 6, ( ( ( Common.ItemTables ) previous ) ) . bundleAward, ( ( ( Common.ItemTables ) current ) ) . bundleAward );
		packer . Apply < Common.BundleCategory > ( (int) 7, ( ( ( Common.ItemTables ) previous ) ) . bundleCategory, ( ( ( Common.ItemTables ) current ) ) . bundleCategory );
		packer . Apply < Common.BundleCategoryMembership > ( (int) 8, ( ( ( Common.ItemTables ) previous ) ) . bundleCategoryMembership, ( ( ( Common.ItemTables ) current ) ) . bundleCategoryMembership );
		packer . Apply < Common.BundleContent > ( (int) 9, ( ( ( Common.ItemTables ) previous ) ) . bundleContent, ( ( ( Common.ItemTables ) current ) ) . bundleContent );
		packer . Apply < Common.BundleItemPool > ( (int) 10, ( ( ( Common.ItemTables ) previous ) ) . bundleItemPool, ( ( ( Common.ItemTables ) current ) ) . bundleItemPool );
		packer . Apply < Common.BundleItemPoolAmount > ( (int) 11, ( ( ( Common.ItemTables ) previous ) ) . bundleItemPoolAmount, ( ( ( Common.ItemTables ) current ) ) . bundleItemPoolAmount );
		packer . Apply < Common.BundleRatingContent > ( (int) 12, ( ( ( Common.ItemTables ) previous ) ) . bundleRatingContent, ( ( ( Common.ItemTables ) current ) ) . bundleRatingContent );
		packer . Apply < Common.BundleRequirement > ( (int) 13, ( ( ( Common.ItemTables ) previous ) ) . bundleRequirement, ( ( ( Common.ItemTables ) current ) ) . bundleRequirement );
		packer . Apply < Common.BundleRequirementUpgrade > ( (int) 14, ( ( ( Common.ItemTables ) previous ) ) . bundleRequirementUpgrade, ( ( ( Common.ItemTables ) current ) ) . bundleRequirementUpgrade );
		packer . Apply < Common.BundleSubscriptionStatusContent > ( (int) 15, ( ( ( Common.ItemTables ) previous ) ) . bundleSubscriptionStatusContent, ( ( ( Common.ItemTables ) current ) ) . bundleSubscriptionStatusContent );
		packer . Apply < Common.BundleUnit > ( (int) 16, ( ( ( Common.ItemTables ) previous ) ) . bundleUnit, ( ( ( Common.ItemTables ) current ) ) . bundleUnit );
		packer . Apply < Common.BundleUnitContent > ( (int) 17, ( ( ( Common.ItemTables ) previous ) ) . bundleUnitContent, ( ( ( Common.ItemTables ) current ) ) . bundleUnitContent );
		packer . Apply < Common.BundleUpgrade > ( (int) 18, ( ( ( Common.ItemTables ) previous ) ) . bundleUpgrade, ( ( ( Common.ItemTables ) current ) ) . bundleUpgrade );
		packer . Apply < Common.Category > ( (int) 19, ( ( ( Common.ItemTables ) previous ) ) . category, ( ( ( Common.ItemTables ) current ) ) . category );
		packer . Apply < Common.CategoryMembership > ( (int) 20, ( ( ( Common.ItemTables ) previous ) ) . categoryMembership, ( ( ( Common.ItemTables ) current ) ) . categoryMembership );
		packer . Apply < Common.Clothes > ( (int) 21, ( ( ( Common.ItemTables ) previous ) ) . clothes, ( ( ( Common.ItemTables ) current ) ) . clothes );
		packer . Apply < Common.DefaultItemSet > ( (int) 22, ( ( ( Common.ItemTables ) previous ) ) . defaultItemSet, ( ( ( Common.ItemTables ) current ) ) . defaultItemSet );
		packer . Apply < Common.EquipRequirement > ( (int) 23, ( ( ( Common.ItemTables ) previous ) ) . equipRequirement, ( ( ( Common.ItemTables ) current ) ) . equipRequirement );
		packer . Apply < Common.Extract > ( (int) 24, ( ( ( Common.ItemTables ) previous ) ) . extract, ( ( ( Common.ItemTables ) current ) ) . extract );
		packer . Apply < Common.Extractor > ( (int) 25, ( ( ( Common.ItemTables ) previous ) ) . extractor, ( ( ( Common.ItemTables ) current ) ) . extractor );
		packer . Apply < Common.Grenade > ( (int) 26, ( ( ( Common.ItemTables ) previous ) ) . grenade, ( ( ( Common.ItemTables ) current ) ) . grenade );
		packer . Apply < Common.Item > ( (int) 27, ( ( ( Common.ItemTables ) previous ) ) . item, ( ( ( Common.ItemTables ) current ) ) . item );
		packer . Apply < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats );
		packer . Apply < Common.KillReward > ( (int) 29, ( ( ( Common.ItemTables ) previous ) ) . killReward, ( ( ( Common.ItemTables ) current ) ) . killReward );
		packer . Apply < Common.League > ( (int) 30, ( ( ( Common.ItemTables ) previous ) ) . league, ( ( ( Common.ItemTables ) current ) ) . league );
		packer . Apply < Common.LeagueAward > ( (int) 31, ( ( ( Common.ItemTables ) previous ) ) . leagueAward, ( ( ( Common.ItemTables ) current ) ) . leagueAward );
		packer . Apply < Common.LeagueIncreaseAward > ( (int) 32, ( ( ( Common.ItemTables ) previous ) ) . leagueIncreaseAward, ( ( ( Common.ItemTables ) current ) ) . leagueIncreaseAward );
		packer . Apply < Common.Mine > ( (int) 33, ( ( ( Common.ItemTables ) previous ) ) . mine, ( ( ( Common.ItemTables ) current ) ) . mine );
		packer . Apply < Common.Price > ( (int) 34, ( ( ( Common.ItemTables ) previous ) ) . price, ( ( ( Common.ItemTables ) current ) ) . price );
		packer . Apply < Common.PriceContent > ( (int) 35, ( ( ( Common.ItemTables ) previous ) ) . priceContent, ( ( ( Common.ItemTables ) current ) ) . priceContent );
		packer . Apply < Common.ProductGoogle > ( (int) 36, ( ( ( Common.ItemTables ) previous ) ) . productGoogle, ( ( ( Common.ItemTables ) current ) ) . productGoogle );
		packer . Apply < Common.ProductVk > ( (int) 37, ( ( ( Common.ItemTables ) previous ) ) . productVk, ( ( ( Common.ItemTables ) current ) ) . productVk );
		packer . Apply < Common.RepairItem > ( (int) 38, ( ( ( Common.ItemTables ) previous ) ) . repairItem, ( ( ( Common.ItemTables ) current ) ) . repairItem );
		packer . Apply < Common.SubscriptionStatus > ( (int) 39, ( ( ( Common.ItemTables ) previous ) ) . subscriptionStatus, ( ( ( Common.ItemTables ) current ) ) . subscriptionStatus );
		packer . Apply < Common.SubscriptionStatusAwardMultiplier > ( (int) 40, ( ( ( Common.ItemTables ) previous ) ) . subscriptionStatusAwardMultiplier, ( ( ( Common.ItemTables ) current ) ) . subscriptionStatusAwardMultiplier );
		packer . Apply < Common.Upgrade > ( (int) 41, ( ( ( Common.ItemTables ) previous ) ) . upgrade, ( ( ( Common.ItemTables ) current ) ) . upgrade );
		packer . Apply < Common.Weapon > ( (int) 42, ( ( ( Common.ItemTables ) previous ) ) . weapon, ( ( ( Common.ItemTables ) current ) ) . weapon );
		packer . Apply < Common.WeaponModifier > ( (int) 43, ( ( ( Common.ItemTables ) previous ) ) . weaponModifier, ( ( ( Common.ItemTables ) current ) ) . weaponModifier );
		packer . Apply < Common.WeaponModifierFit > ( (int) 44, ( ( ( Common.ItemTables ) previous ) ) . weaponModifierFit, ( ( ( Common.ItemTables ) current ) ) . weaponModifierFit );
		// Setup for Achievement column 0: a fixed width of 512 bits. Nothing before this point in
		// the method sets referredIDs or referredIDCount, so this first column call sees whatever
		// the patcher already held when DoApply was entered.
		size . bits = (int) 512;
		;
		// Column calls go in ascending table index and, within a table, in ascending apply[]
		// index. Each call uses the settings written directly above it, plus any earlier settings
		// that have not been overwritten.
		packer . ProcessPatch < Common.Achievement > ( (int) 0, ( ( ( Common.ItemTables ) previous ) ) . achievement, ( ( ( Common.ItemTables ) current ) ) . achievement, ES . TableColumnsPatcher < Common.Achievement > . apply [ 0 ] );
		// Reference setup: the referred table's ids and count are always taken from current, never
		// from previous, so the width tracks the new row count. Every reference setup in this
		// method writes all three values (ids, count and width) together. Here they are for
		// AchievementAward column 0, which refers to Bundle.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		// This width is derived from data rather than fixed. It is recomputed from the referred
		// table's current count each time the setup appears, so two columns referring to the same
		// table get the same width within one run.
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.AchievementAward > ( (int) 1, ( ( ( Common.ItemTables ) previous ) ) . achievementAward, ( ( ( Common.ItemTables ) current ) ) . achievementAward, ES . TableColumnsPatcher < Common.AchievementAward > . apply [ 0 ] );
		// Traced, AchievementQuest's four columns get: column 0 the Achievement reference and its
		// width, column 1 32 bits, column 2 2 bits, and column 3 the Bundle reference and its
		// width.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . achievement ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . achievement ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.AchievementQuest > ( (int) 2, ( ( ( Common.ItemTables ) previous ) ) . achievementQuest, ( ( ( Common.ItemTables ) current ) ) . achievementQuest, ES . TableColumnsPatcher < Common.AchievementQuest > . apply [ 0 ] );
		// Only size.bits is written here, so referredIDs and referredIDCount still describe
		// Achievement when column 1 runs. A fixed-width column does not clear the reference state
		// left by the column before it.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.AchievementQuest > ( (int) 2, ( ( ( Common.ItemTables ) previous ) ) . achievementQuest, ( ( ( Common.ItemTables ) current ) ) . achievementQuest, ES . TableColumnsPatcher < Common.AchievementQuest > . apply [ 1 ] );
		size . bits = (int) 2;
		;
		packer . ProcessPatch < Common.AchievementQuest > ( (int) 2, ( ( ( Common.ItemTables ) previous ) ) . achievementQuest, ( ( ( Common.ItemTables ) current ) ) . achievementQuest, ES . TableColumnsPatcher < Common.AchievementQuest > . apply [ 2 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.AchievementQuest > ( (int) 2, ( ( ( Common.ItemTables ) previous ) ) . achievementQuest, ( ( ( Common.ItemTables ) current ) ) . achievementQuest, ES . TableColumnsPatcher < Common.AchievementQuest > . apply [ 3 ] );
		// BotItemSet column 0 gets 32 bits. Column 1 follows with no setup of its own, so it also
		// runs at 32 bits, with the Bundle reference from AchievementQuest still loaded.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BotItemSet > ( (int) 4, ( ( ( Common.ItemTables ) previous ) ) . botItemSet, ( ( ( Common.ItemTables ) current ) ) . botItemSet, ES . TableColumnsPatcher < Common.BotItemSet > . apply [ 0 ] );
		packer . ProcessPatch < Common.BotItemSet > ( (int) 4, ( ( ( Common.ItemTables ) previous ) ) . botItemSet, ( ( ( Common.ItemTables ) current ) ) . botItemSet, ES . TableColumnsPatcher < Common.BotItemSet > . apply [ 1 ] );
		// BotItemSet column 2 refers to Item rows. Columns 3 and 4 then each get their own fixed
		// 32-bit line.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BotItemSet > ( (int) 4, ( ( ( Common.ItemTables ) previous ) ) . botItemSet, ( ( ( Common.ItemTables ) current ) ) . botItemSet, ES . TableColumnsPatcher < Common.BotItemSet > . apply [ 2 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BotItemSet > ( (int) 4, ( ( ( Common.ItemTables ) previous ) ) . botItemSet, ( ( ( Common.ItemTables ) current ) ) . botItemSet, ES . TableColumnsPatcher < Common.BotItemSet > . apply [ 3 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BotItemSet > ( (int) 4, ( ( ( Common.ItemTables ) previous ) ) . botItemSet, ( ( ( Common.ItemTables ) current ) ) . botItemSet, ES . TableColumnsPatcher < Common.BotItemSet > . apply [ 4 ] );
		// Bundle column 0 gets 256 bits, and BundleCategory column 0 gets 256 bits again from its
		// own line. Because each has its own line, changing one of these widths does not change
		// the other.
		size . bits = (int) 256;
		;
		packer . ProcessPatch < Common.Bundle > ( (int) 5, ( ( ( Common.ItemTables ) previous ) ) . bundle, ( ( ( Common.ItemTables ) current ) ) . bundle, ES . TableColumnsPatcher < Common.Bundle > . apply [ 0 ] );
		size . bits = (int) 256;
		;
		packer . ProcessPatch < Common.BundleCategory > ( (int) 7, ( ( ( Common.ItemTables ) previous ) ) . bundleCategory, ( ( ( Common.ItemTables ) current ) ) . bundleCategory, ES . TableColumnsPatcher < Common.BundleCategory > . apply [ 0 ] );
		// BundleCategoryMembership has two reference columns: column 0 refers to Bundle and column
		// 1 to BundleCategory. The ids, count and width are all replaced between the two calls.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleCategoryMembership > ( (int) 8, ( ( ( Common.ItemTables ) previous ) ) . bundleCategoryMembership, ( ( ( Common.ItemTables ) current ) ) . bundleCategoryMembership, ES . TableColumnsPatcher < Common.BundleCategoryMembership > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundleCategory ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundleCategory ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleCategoryMembership > ( (int) 8, ( ( ( Common.ItemTables ) previous ) ) . bundleCategoryMembership, ( ( ( Common.ItemTables ) current ) ) . bundleCategoryMembership, ES . TableColumnsPatcher < Common.BundleCategoryMembership > . apply [ 1 ] );
		// BundleContent: column 0 at 32 bits, column 1 refers to Bundle, column 2 refers to Item,
		// and column 3 is back at 32 bits through the line after column 2.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleContent > ( (int) 9, ( ( ( Common.ItemTables ) previous ) ) . bundleContent, ( ( ( Common.ItemTables ) current ) ) . bundleContent, ES . TableColumnsPatcher < Common.BundleContent > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleContent > ( (int) 9, ( ( ( Common.ItemTables ) previous ) ) . bundleContent, ( ( ( Common.ItemTables ) current ) ) . bundleContent, ES . TableColumnsPatcher < Common.BundleContent > . apply [ 1 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleContent > ( (int) 9, ( ( ( Common.ItemTables ) previous ) ) . bundleContent, ( ( ( Common.ItemTables ) current ) ) . bundleContent, ES . TableColumnsPatcher < Common.BundleContent > . apply [ 2 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleContent > ( (int) 9, ( ( ( Common.ItemTables ) previous ) ) . bundleContent, ( ( ( Common.ItemTables ) current ) ) . bundleContent, ES . TableColumnsPatcher < Common.BundleContent > . apply [ 3 ] );
		// BundleItemPool: column 0 at 32 bits, column 1 refers to Bundle, column 2 at 512 bits and
		// column 3 at 32 bits. BundleItemPoolAmount column 0 then takes the 32 bits written after
		// BundleItemPool column 3.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleItemPool > ( (int) 10, ( ( ( Common.ItemTables ) previous ) ) . bundleItemPool, ( ( ( Common.ItemTables ) current ) ) . bundleItemPool, ES . TableColumnsPatcher < Common.BundleItemPool > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleItemPool > ( (int) 10, ( ( ( Common.ItemTables ) previous ) ) . bundleItemPool, ( ( ( Common.ItemTables ) current ) ) . bundleItemPool, ES . TableColumnsPatcher < Common.BundleItemPool > . apply [ 1 ] );
		size . bits = (int) 512;
		;
		packer . ProcessPatch < Common.BundleItemPool > ( (int) 10, ( ( ( Common.ItemTables ) previous ) ) . bundleItemPool, ( ( ( Common.ItemTables ) current ) ) . bundleItemPool, ES . TableColumnsPatcher < Common.BundleItemPool > . apply [ 2 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleItemPool > ( (int) 10, ( ( ( Common.ItemTables ) previous ) ) . bundleItemPool, ( ( ( Common.ItemTables ) current ) ) . bundleItemPool, ES . TableColumnsPatcher < Common.BundleItemPool > . apply [ 3 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleItemPoolAmount > ( (int) 11, ( ( ( Common.ItemTables ) previous ) ) . bundleItemPoolAmount, ( ( ( Common.ItemTables ) current ) ) . bundleItemPoolAmount, ES . TableColumnsPatcher < Common.BundleItemPoolAmount > . apply [ 0 ] );
		// This Bundle reference is set up for BundleRatingContent column 0, not for
		// BundleItemPoolAmount above it. A setup block always belongs to the call that follows it,
		// whichever table that call is for.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleRatingContent > ( (int) 12, ( ( ( Common.ItemTables ) previous ) ) . bundleRatingContent, ( ( ( Common.ItemTables ) current ) ) . bundleRatingContent, ES . TableColumnsPatcher < Common.BundleRatingContent > . apply [ 0 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleRatingContent > ( (int) 12, ( ( ( Common.ItemTables ) previous ) ) . bundleRatingContent, ( ( ( Common.ItemTables ) current ) ) . bundleRatingContent, ES . TableColumnsPatcher < Common.BundleRatingContent > . apply [ 1 ] );
		// BundleRequirement: column 0 at 32 bits, column 1 refers to Bundle, column 2 at 2 bits,
		// and column 3 refers to Item.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleRequirement > ( (int) 13, ( ( ( Common.ItemTables ) previous ) ) . bundleRequirement, ( ( ( Common.ItemTables ) current ) ) . bundleRequirement, ES . TableColumnsPatcher < Common.BundleRequirement > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleRequirement > ( (int) 13, ( ( ( Common.ItemTables ) previous ) ) . bundleRequirement, ( ( ( Common.ItemTables ) current ) ) . bundleRequirement, ES . TableColumnsPatcher < Common.BundleRequirement > . apply [ 1 ] );
		size . bits = (int) 2;
		;
		packer . ProcessPatch < Common.BundleRequirement > ( (int) 13, ( ( ( Common.ItemTables ) previous ) ) . bundleRequirement, ( ( ( Common.ItemTables ) current ) ) . bundleRequirement, ES . TableColumnsPatcher < Common.BundleRequirement > . apply [ 2 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleRequirement > ( (int) 13, ( ( ( Common.ItemTables ) previous ) ) . bundleRequirement, ( ( ( Common.ItemTables ) current ) ) . bundleRequirement, ES . TableColumnsPatcher < Common.BundleRequirement > . apply [ 3 ] );
		// BundleRequirementUpgrade column 0 gets 2 bits and column 1 gets 32 bits. The 32 bits
		// written after that also cover BundleSubscriptionStatusContent column 0.
		size . bits = (int) 2;
		;
		packer . ProcessPatch < Common.BundleRequirementUpgrade > ( (int) 14, ( ( ( Common.ItemTables ) previous ) ) . bundleRequirementUpgrade, ( ( ( Common.ItemTables ) current ) ) . bundleRequirementUpgrade, ES . TableColumnsPatcher < Common.BundleRequirementUpgrade > . apply [ 0 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleRequirementUpgrade > ( (int) 14, ( ( ( Common.ItemTables ) previous ) ) . bundleRequirementUpgrade, ( ( ( Common.ItemTables ) current ) ) . bundleRequirementUpgrade, ES . TableColumnsPatcher < Common.BundleRequirementUpgrade > . apply [ 1 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleSubscriptionStatusContent > ( (int) 15, ( ( ( Common.ItemTables ) previous ) ) . bundleSubscriptionStatusContent, ( ( ( Common.ItemTables ) current ) ) . bundleSubscriptionStatusContent, ES . TableColumnsPatcher < Common.BundleSubscriptionStatusContent > . apply [ 0 ] );
		// BundleSubscriptionStatusContent column 1 refers to SubscriptionStatus rows, so its width
		// comes from SubscriptionStatus's current count.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . subscriptionStatus ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . subscriptionStatus ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleSubscriptionStatusContent > ( (int) 15, ( ( ( Common.ItemTables ) previous ) ) . bundleSubscriptionStatusContent, ( ( ( Common.ItemTables ) current ) ) . bundleSubscriptionStatusContent, ES . TableColumnsPatcher < Common.BundleSubscriptionStatusContent > . apply [ 1 ] );
		// This Bundle reference belongs to BundleUnit column 0. BundleUnit column 1 then takes 32
		// bits.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleUnit > ( (int) 16, ( ( ( Common.ItemTables ) previous ) ) . bundleUnit, ( ( ( Common.ItemTables ) current ) ) . bundleUnit, ES . TableColumnsPatcher < Common.BundleUnit > . apply [ 0 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleUnit > ( (int) 16, ( ( ( Common.ItemTables ) previous ) ) . bundleUnit, ( ( ( Common.ItemTables ) current ) ) . bundleUnit, ES . TableColumnsPatcher < Common.BundleUnit > . apply [ 1 ] );
		// BundleUnitContent: column 0 refers to Bundle, column 1 refers to BundleUnit, and column
		// 2 runs at 32 bits.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleUnitContent > ( (int) 17, ( ( ( Common.ItemTables ) previous ) ) . bundleUnitContent, ( ( ( Common.ItemTables ) current ) ) . bundleUnitContent, ES . TableColumnsPatcher < Common.BundleUnitContent > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundleUnit ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundleUnit ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleUnitContent > ( (int) 17, ( ( ( Common.ItemTables ) previous ) ) . bundleUnitContent, ( ( ( Common.ItemTables ) current ) ) . bundleUnitContent, ES . TableColumnsPatcher < Common.BundleUnitContent > . apply [ 1 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleUnitContent > ( (int) 17, ( ( ( Common.ItemTables ) previous ) ) . bundleUnitContent, ( ( ( Common.ItemTables ) current ) ) . bundleUnitContent, ES . TableColumnsPatcher < Common.BundleUnitContent > . apply [ 2 ] );
		// BundleUpgrade: column 0 refers to Bundle, column 1 refers to Item, and column 2 runs at
		// 32 bits.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleUpgrade > ( (int) 18, ( ( ( Common.ItemTables ) previous ) ) . bundleUpgrade, ( ( ( Common.ItemTables ) current ) ) . bundleUpgrade, ES . TableColumnsPatcher < Common.BundleUpgrade > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.BundleUpgrade > ( (int) 18, ( ( ( Common.ItemTables ) previous ) ) . bundleUpgrade, ( ( ( Common.ItemTables ) current ) ) . bundleUpgrade, ES . TableColumnsPatcher < Common.BundleUpgrade > . apply [ 1 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.BundleUpgrade > ( (int) 18, ( ( ( Common.ItemTables ) previous ) ) . bundleUpgrade, ( ( ( Common.ItemTables ) current ) ) . bundleUpgrade, ES . TableColumnsPatcher < Common.BundleUpgrade > . apply [ 2 ] );
		// Category column 0 gets a fixed 256 bits.
		size . bits = (int) 256;
		;
		packer . ProcessPatch < Common.Category > ( (int) 19, ( ( ( Common.ItemTables ) previous ) ) . category, ( ( ( Common.ItemTables ) current ) ) . category, ES . TableColumnsPatcher < Common.Category > . apply [ 0 ] );
		// CategoryMembership column 0 refers to Category rows, so Category's current count sets
		// this width. Column 1 then refers to Item.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . category ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . category ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.CategoryMembership > ( (int) 20, ( ( ( Common.ItemTables ) previous ) ) . categoryMembership, ( ( ( Common.ItemTables ) current ) ) . categoryMembership, ES . TableColumnsPatcher < Common.CategoryMembership > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.CategoryMembership > ( (int) 20, ( ( ( Common.ItemTables ) previous ) ) . categoryMembership, ( ( ( Common.ItemTables ) current ) ) . categoryMembership, ES . TableColumnsPatcher < Common.CategoryMembership > . apply [ 1 ] );
		// DefaultItemSet columns 0 and 1 both run at these 32 bits, since nothing is written
		// between the two calls. Column 2 refers to Item.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.DefaultItemSet > ( (int) 22, ( ( ( Common.ItemTables ) previous ) ) . defaultItemSet, ( ( ( Common.ItemTables ) current ) ) . defaultItemSet, ES . TableColumnsPatcher < Common.DefaultItemSet > . apply [ 0 ] );
		packer . ProcessPatch < Common.DefaultItemSet > ( (int) 22, ( ( ( Common.ItemTables ) previous ) ) . defaultItemSet, ( ( ( Common.ItemTables ) current ) ) . defaultItemSet, ES . TableColumnsPatcher < Common.DefaultItemSet > . apply [ 1 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.DefaultItemSet > ( (int) 22, ( ( ( Common.ItemTables ) previous ) ) . defaultItemSet, ( ( ( Common.ItemTables ) current ) ) . defaultItemSet, ES . TableColumnsPatcher < Common.DefaultItemSet > . apply [ 2 ] );
		// EquipRequirement: column 0 at 32 bits, then columns 1 and 2 each refer to Item, with the
		// full reference setup written again before each of them.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.EquipRequirement > ( (int) 23, ( ( ( Common.ItemTables ) previous ) ) . equipRequirement, ( ( ( Common.ItemTables ) current ) ) . equipRequirement, ES . TableColumnsPatcher < Common.EquipRequirement > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.EquipRequirement > ( (int) 23, ( ( ( Common.ItemTables ) previous ) ) . equipRequirement, ( ( ( Common.ItemTables ) current ) ) . equipRequirement, ES . TableColumnsPatcher < Common.EquipRequirement > . apply [ 1 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.EquipRequirement > ( (int) 23, ( ( ( Common.ItemTables ) previous ) ) . equipRequirement, ( ( ( Common.ItemTables ) current ) ) . equipRequirement, ES . TableColumnsPatcher < Common.EquipRequirement > . apply [ 2 ] );
		// Extract column 0 refers to Bundle. Extract column 1 then takes 32 bits.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.Extract > ( (int) 24, ( ( ( Common.ItemTables ) previous ) ) . extract, ( ( ( Common.ItemTables ) current ) ) . extract, ES . TableColumnsPatcher < Common.Extract > . apply [ 0 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.Extract > ( (int) 24, ( ( ( Common.ItemTables ) previous ) ) . extract, ( ( ( Common.ItemTables ) current ) ) . extract, ES . TableColumnsPatcher < Common.Extract > . apply [ 1 ] );
		// Extractor column 0 gets 32 bits. Grenade column 0 follows with no setup in between, so
		// it runs at the same 32 bits with the Bundle reference still loaded.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.Extractor > ( (int) 25, ( ( ( Common.ItemTables ) previous ) ) . extractor, ( ( ( Common.ItemTables ) current ) ) . extractor, ES . TableColumnsPatcher < Common.Extractor > . apply [ 0 ] );
		packer . ProcessPatch < Common.Grenade > ( (int) 26, ( ( ( Common.ItemTables ) previous ) ) . grenade, ( ( ( Common.ItemTables ) current ) ) . grenade, ES . TableColumnsPatcher < Common.Grenade > . apply [ 0 ] );
		// Item's own columns: column 0 at 256 bits, column 1 at 32 bits, and column 2 at 9 bits.
		size . bits = (int) 256;
		;
		packer . ProcessPatch < Common.Item > ( (int) 27, ( ( ( Common.ItemTables ) previous ) ) . item, ( ( ( Common.ItemTables ) current ) ) . item, ES . TableColumnsPatcher < Common.Item > . apply [ 0 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.Item > ( (int) 27, ( ( ( Common.ItemTables ) previous ) ) . item, ( ( ( Common.ItemTables ) current ) ) . item, ES . TableColumnsPatcher < Common.Item > . apply [ 1 ] );
		// No setup lines come between Item column 2 and ItemDisplayStats columns 0 to 9. This
		// single 9-bit assignment therefore covers eleven column calls, and changing it changes
		// all of them.
		size . bits = (int) 9;
		;
		packer . ProcessPatch < Common.Item > ( (int) 27, ( ( ( Common.ItemTables ) previous ) ) . item, ( ( ( Common.ItemTables ) current ) ) . item, ES . TableColumnsPatcher < Common.Item > . apply [ 2 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 0 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 1 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 2 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 3 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 4 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 5 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 6 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 7 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 8 ] );
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 9 ] );
		// ItemDisplayStats column 10 refers to Item rows. Columns 11 and 12 then each get their
		// own 32-bit line.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 10 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 11 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.ItemDisplayStats > ( (int) 28, ( ( ( Common.ItemTables ) previous ) ) . itemDisplayStats, ( ( ( Common.ItemTables ) current ) ) . itemDisplayStats, ES . TableColumnsPatcher < Common.ItemDisplayStats > . apply [ 12 ] );
		// KillReward columns 0 and 1 share this one 32-bit width. League columns 0 and 1 then each
		// get their own 32-bit line.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.KillReward > ( (int) 29, ( ( ( Common.ItemTables ) previous ) ) . killReward, ( ( ( Common.ItemTables ) current ) ) . killReward, ES . TableColumnsPatcher < Common.KillReward > . apply [ 0 ] );
		packer . ProcessPatch < Common.KillReward > ( (int) 29, ( ( ( Common.ItemTables ) previous ) ) . killReward, ( ( ( Common.ItemTables ) current ) ) . killReward, ES . TableColumnsPatcher < Common.KillReward > . apply [ 1 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.League > ( (int) 30, ( ( ( Common.ItemTables ) previous ) ) . league, ( ( ( Common.ItemTables ) current ) ) . league, ES . TableColumnsPatcher < Common.League > . apply [ 0 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.League > ( (int) 30, ( ( ( Common.ItemTables ) previous ) ) . league, ( ( ( Common.ItemTables ) current ) ) . league, ES . TableColumnsPatcher < Common.League > . apply [ 1 ] );
		// LeagueAward column 0 refers to Extract rows. Columns 1 and 2 each refer to Bundle, with
		// the setup repeated before each.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . extract ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . extract ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.LeagueAward > ( (int) 31, ( ( ( Common.ItemTables ) previous ) ) . leagueAward, ( ( ( Common.ItemTables ) current ) ) . leagueAward, ES . TableColumnsPatcher < Common.LeagueAward > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.LeagueAward > ( (int) 31, ( ( ( Common.ItemTables ) previous ) ) . leagueAward, ( ( ( Common.ItemTables ) current ) ) . leagueAward, ES . TableColumnsPatcher < Common.LeagueAward > . apply [ 1 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.LeagueAward > ( (int) 31, ( ( ( Common.ItemTables ) previous ) ) . leagueAward, ( ( ( Common.ItemTables ) current ) ) . leagueAward, ES . TableColumnsPatcher < Common.LeagueAward > . apply [ 2 ] );
		// This Bundle reference is the last setup before LeagueIncreaseAward column 0 and both
		// Mine columns. All three calls run with it and share one width computed from Bundle's
		// current count.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.LeagueIncreaseAward > ( (int) 32, ( ( ( Common.ItemTables ) previous ) ) . leagueIncreaseAward, ( ( ( Common.ItemTables ) current ) ) . leagueIncreaseAward, ES . TableColumnsPatcher < Common.LeagueIncreaseAward > . apply [ 0 ] );
		packer . ProcessPatch < Common.Mine > ( (int) 33, ( ( ( Common.ItemTables ) previous ) ) . mine, ( ( ( Common.ItemTables ) current ) ) . mine, ES . TableColumnsPatcher < Common.Mine > . apply [ 0 ] );
		packer . ProcessPatch < Common.Mine > ( (int) 33, ( ( ( Common.ItemTables ) previous ) ) . mine, ( ( ( Common.ItemTables ) current ) ) . mine, ES . TableColumnsPatcher < Common.Mine > . apply [ 1 ] );
		// Price column 0 refers to Bundle.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . bundle ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.Price > ( (int) 34, ( ( ( Common.ItemTables ) previous ) ) . price, ( ( ( Common.ItemTables ) current ) ) . price, ES . TableColumnsPatcher < Common.Price > . apply [ 0 ] );
		// PriceContent: column 0 at 32 bits, column 1 refers to Item, and column 2 refers to
		// Price, whose current row count sets that width.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.PriceContent > ( (int) 35, ( ( ( Common.ItemTables ) previous ) ) . priceContent, ( ( ( Common.ItemTables ) current ) ) . priceContent, ES . TableColumnsPatcher < Common.PriceContent > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.PriceContent > ( (int) 35, ( ( ( Common.ItemTables ) previous ) ) . priceContent, ( ( ( Common.ItemTables ) current ) ) . priceContent, ES . TableColumnsPatcher < Common.PriceContent > . apply [ 1 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . price ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . price ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.PriceContent > ( (int) 35, ( ( ( Common.ItemTables ) previous ) ) . priceContent, ( ( ( Common.ItemTables ) current ) ) . priceContent, ES . TableColumnsPatcher < Common.PriceContent > . apply [ 2 ] );
		// ProductVk column 0 gets 512 bits and column 1 gets 32 bits.
		size . bits = (int) 512;
		;
		packer . ProcessPatch < Common.ProductVk > ( (int) 37, ( ( ( Common.ItemTables ) previous ) ) . productVk, ( ( ( Common.ItemTables ) current ) ) . productVk, ES . TableColumnsPatcher < Common.ProductVk > . apply [ 0 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.ProductVk > ( (int) 37, ( ( ( Common.ItemTables ) previous ) ) . productVk, ( ( ( Common.ItemTables ) current ) ) . productVk, ES . TableColumnsPatcher < Common.ProductVk > . apply [ 1 ] );
		// RepairItem's three columns each get their own 32-bit line.
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.RepairItem > ( (int) 38, ( ( ( Common.ItemTables ) previous ) ) . repairItem, ( ( ( Common.ItemTables ) current ) ) . repairItem, ES . TableColumnsPatcher < Common.RepairItem > . apply [ 0 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.RepairItem > ( (int) 38, ( ( ( Common.ItemTables ) previous ) ) . repairItem, ( ( ( Common.ItemTables ) current ) ) . repairItem, ES . TableColumnsPatcher < Common.RepairItem > . apply [ 1 ] );
		size . bits = (int) 32;
		;
		packer . ProcessPatch < Common.RepairItem > ( (int) 38, ( ( ( Common.ItemTables ) previous ) ) . repairItem, ( ( ( Common.ItemTables ) current ) ) . repairItem, ES . TableColumnsPatcher < Common.RepairItem > . apply [ 2 ] );
		// SubscriptionStatus column 0 gets a fixed 256 bits.
		size . bits = (int) 256;
		;
		packer . ProcessPatch < Common.SubscriptionStatus > ( (int) 39, ( ( ( Common.ItemTables ) previous ) ) . subscriptionStatus, ( ( ( Common.ItemTables ) current ) ) . subscriptionStatus, ES . TableColumnsPatcher < Common.SubscriptionStatus > . apply [ 0 ] );
		// SubscriptionStatusAwardMultiplier columns 0 and 1 both run with this Item reference,
		// since nothing is written between them. Column 2 refers to SubscriptionStatus.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . item ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . item ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.SubscriptionStatusAwardMultiplier > ( (int) 40, ( ( ( Common.ItemTables ) previous ) ) . subscriptionStatusAwardMultiplier, ( ( ( Common.ItemTables ) current ) ) . subscriptionStatusAwardMultiplier, ES . TableColumnsPatcher < Common.SubscriptionStatusAwardMultiplier > . apply [ 0 ] );
		packer . ProcessPatch < Common.SubscriptionStatusAwardMultiplier > ( (int) 40, ( ( ( Common.ItemTables ) previous ) ) . subscriptionStatusAwardMultiplier, ( ( ( Common.ItemTables ) current ) ) . subscriptionStatusAwardMultiplier, ES . TableColumnsPatcher < Common.SubscriptionStatusAwardMultiplier > . apply [ 1 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . subscriptionStatus ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . subscriptionStatus ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.SubscriptionStatusAwardMultiplier > ( (int) 40, ( ( ( Common.ItemTables ) previous ) ) . subscriptionStatusAwardMultiplier, ( ( ( Common.ItemTables ) current ) ) . subscriptionStatusAwardMultiplier, ES . TableColumnsPatcher < Common.SubscriptionStatusAwardMultiplier > . apply [ 2 ] );
		// Weapon column 0 and WeaponModifier column 0 each get 7 bits from their own lines.
		size . bits = (int) 7;
		;
		packer . ProcessPatch < Common.Weapon > ( (int) 42, ( ( ( Common.ItemTables ) previous ) ) . weapon, ( ( ( Common.ItemTables ) current ) ) . weapon, ES . TableColumnsPatcher < Common.Weapon > . apply [ 0 ] );
		size . bits = (int) 7;
		;
		packer . ProcessPatch < Common.WeaponModifier > ( (int) 43, ( ( ( Common.ItemTables ) previous ) ) . weaponModifier, ( ( ( Common.ItemTables ) current ) ) . weaponModifier, ES . TableColumnsPatcher < Common.WeaponModifier > . apply [ 0 ] );
		// WeaponModifierFit column 0 refers to WeaponModifier rows and column 1 to Weapon rows.
		// These are the last writes in the method, so when DoApply returns the patcher is left
		// holding the Weapon ids, count and width.
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . weaponModifier ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . weaponModifier ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.WeaponModifierFit > ( (int) 44, ( ( ( Common.ItemTables ) previous ) ) . weaponModifierFit, ( ( ( Common.ItemTables ) current ) ) . weaponModifierFit, ES . TableColumnsPatcher < Common.WeaponModifierFit > . apply [ 0 ] );
		patcher . referredIDs = ( ( ( ( Common.ItemTables ) current ) ) . weapon ) . ids;
		;
		patcher . referredIDCount = ( ( ( ( Common.ItemTables ) current ) ) . weapon ) . count;
		;
		size . bits = Common . Utility . CalcUsedBits ( patcher . referredIDCount );
		;
		packer . ProcessPatch < Common.WeaponModifierFit > ( (int) 44, ( ( ( Common.ItemTables ) previous ) ) . weaponModifierFit, ( ( ( Common.ItemTables ) current ) ) . weaponModifierFit, ES . TableColumnsPatcher < Common.WeaponModifierFit > . apply [ 1 ] );
}
}
}
