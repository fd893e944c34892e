/*
 * Compares two item-table sets, adata and bdata, through the packer passed as self, in two passes.
 * The first pass hands each of the 45 item tables to Diff with a fixed table index from 0 to 44.
 * The second pass walks selected columns of those tables with ProcessPatch, taking each column's
 * entry from the static TableColumnsPatcher<T>.diff array of that row type. Before a column, the
 * code writes the packer's columnPatcher settings: a bit width into size.bits and, for columns
 * that point into another table, that table's ids and count taken from bdata. Each setting stays
 * in place until the next write to it, so the order of the statements decides which width and
 * referred table every column is processed with.
 */
namespace ILGenerated {
  public static partial class ILGenerated {
    /// <summary>
    /// The two sets go to every Diff and ProcessPatch call in the same order, adata first and bdata
    /// second. Referred-ID tables are read from bdata alone, so reference widths follow the row
    /// counts of the b side and never those of adata.
    /// </summary>
    public static void DoDiff(ES.TablePacker self, int strings, ES.TableSet<global::Common.ItemTables> adata, ES.TableSet<global::Common.ItemTables> bdata) {
      // columnPatcher is fetched once from self and then written before many ProcessPatch calls.
      // Its referredIDs and referredIDCount fields are the only reference settings this method
      // changes, and they are written only in the three-line blocks that precede reference
      // columns.
      global::Common.ColumnPatcher columnPatcher = self.columnPatcher;
      // size is taken once from columnPatcher, and every width in this method is written through
      // this local as size.bits. The width written last above a ProcessPatch call is the one in
      // effect for it.
      global::Common.SizeAttribute size = columnPatcher.size;
      // First pass: one Diff call per table, with indices 0 to 44 running in the order of the
      // table fields. The index given here for a type is the same index given with that type to
      // ProcessPatch below, for example 27 for Item in both places, so renumbering one pass
      // without the other would pair a table's column work with a different index than its Diff.
      self.Diff<global::Common.Achievement>(((int) 0), ((global::Common.ItemTables) adata).achievement, ((global::Common.ItemTables) bdata).achievement);
      self.Diff<global::Common.AchievementAward>(((int) 1), ((global::Common.ItemTables) adata).achievementAward, ((global::Common.ItemTables) bdata).achievementAward);
      self.Diff<global::Common.AchievementQuest>(((int) 2), ((global::Common.ItemTables) adata).achievementQuest, ((global::Common.ItemTables) bdata).achievementQuest);
      // Beacon, index 3, goes through Diff here but has no ProcessPatch call in the second pass.
      // The same holds for BundleAward at 6, Clothes at 21, ProductGoogle at 36 and Upgrade at 41;
      // those five tables are handled by Diff alone.
      self.Diff<global::Common.Beacon>(((int) 3), ((global::Common.ItemTables) adata).beacon, ((global::Common.ItemTables) bdata).beacon);
      self.Diff<global::Common.BotItemSet>(((int) 4), ((global::Common.ItemTables) adata).botItemSet, ((global::Common.ItemTables) bdata).botItemSet);
      // Bundle is index 5. In the second pass bdata.bundle is the table referred to most often,
      // fifteen times, against eleven times for item.
      self.Diff<global::Common.Bundle>(((int) 5), ((global::Common.ItemTables) adata).bundle, ((global::Common.ItemTables) bdata).bundle);
      self.Diff<global::Common.BundleAward>(((int) 6), ((global::Common.ItemTables) adata).bundleAward, ((global::Common.ItemTables) bdata).bundleAward);
      self.Diff<global::Common.BundleCategory>(((int) 7), ((global::Common.ItemTables) adata).bundleCategory, ((global::Common.ItemTables) bdata).bundleCategory);
      self.Diff<global::Common.BundleCategoryMembership>(((int) 8), ((global::Common.ItemTables) adata).bundleCategoryMembership, ((global::Common.ItemTables) bdata).bundleCategoryMembership);
      self.Diff<global::Common.BundleContent>(((int) 9), ((global::Common.ItemTables) adata).bundleContent, ((global::Common.ItemTables) bdata).bundleContent);
      self.Diff<global::Common.BundleItemPool>(((int) 10), ((global::Common.ItemTables) adata).bundleItemPool, ((global::Common.ItemTables) bdata).bundleItemPool);
      self.Diff<global::Common.BundleItemPoolAmount>(((int) 11), ((global::Common.ItemTables) adata).bundleItemPoolAmount, ((global::Common.ItemTables) bdata).bundleItemPoolAmount);
      self.Diff<global::Common.BundleRatingContent>(((int) 12), ((global::Common.ItemTables) adata).bundleRatingContent, ((global::Common.ItemTables) bdata).bundleRatingContent);
      self.Diff<global::Common.BundleRequirement>(((int) 13), ((global::Common.ItemTables) adata).bundleRequirement, ((global::Common.ItemTables) bdata).bundleRequirement);
      self.Diff<global::Common.BundleRequirementUpgrade>(((int) 14), ((global::Common.ItemTables) adata).bundleRequirementUpgrade, ((global::Common.ItemTables) bdata).bundleRequirementUpgrade);
      self.Diff<global::Common.BundleSubscriptionStatusContent>(((int) 15), ((global::Common.ItemTables) adata).bundleSubscriptionStatusContent, ((global::Common.ItemTables) bdata).bundleSubscriptionStatusContent);
      self.Diff<global::Common.BundleUnit>(((int) 16), ((global::Common.ItemTables) adata).bundleUnit, ((global::Common.ItemTables) bdata).bundleUnit);
      self.Diff<global::Common.BundleUnitContent>(((int) 17), ((global::Common.ItemTables) adata).bundleUnitContent, ((global::Common.ItemTables) bdata).bundleUnitContent);
      self.Diff<global::Common.BundleUpgrade>(((int) 18), ((global::Common.ItemTables) adata).bundleUpgrade, ((global::Common.ItemTables) bdata).bundleUpgrade);
      self.Diff<global::Common.Category>(((int) 19), ((global::Common.ItemTables) adata).category, ((global::Common.ItemTables) bdata).category);
      self.Diff<global::Common.CategoryMembership>(((int) 20), ((global::Common.ItemTables) adata).categoryMembership, ((global::Common.ItemTables) bdata).categoryMembership);
      self.Diff<global::Common.Clothes>(((int) 21), ((global::Common.ItemTables) adata).clothes, ((global::Common.ItemTables) bdata).clothes);
      self.Diff<global::Common.DefaultItemSet>(((int) 22), ((global::Common.ItemTables) adata).defaultItemSet, ((global::Common.ItemTables) bdata).defaultItemSet);
      self.Diff<global::Common.EquipRequirement>(((int) 23), ((global::Common.ItemTables) adata).equipRequirement, ((global::Common.ItemTables) bdata).equipRequirement);
      self.Diff<global::Common.Extract>(((int) 24), ((global::Common.ItemTables) adata).extract, ((global::Common.ItemTables) bdata).extract);
      self.Diff<global::Common.Extractor>(((int) 25), ((global::Common.ItemTables) adata).extractor, ((global::Common.ItemTables) bdata).extractor);
      self.Diff<global::Common.Grenade>(((int) 26), ((global::Common.ItemTables) adata).grenade, ((global::Common.ItemTables) bdata).grenade);
      // Item is index 27, in the middle of the order, while its bdata ids are the second most
      // common referred table below.
      self.Diff<global::Common.Item>(((int) 27), ((global::Common.ItemTables) adata).item, ((global::Common.ItemTables) bdata).item);
      self.Diff<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats);
      self.Diff<global::Common.KillReward>(((int) 29), ((global::Common.ItemTables) adata).killReward, ((global::Common.ItemTables) bdata).killReward);
      self.Diff<global::Common.League>(((int) 30), ((global::Common.ItemTables) adata).league, ((global::Common.ItemTables) bdata).league);
      self.Diff<global::Common.LeagueAward>(((int) 31), ((global::Common.ItemTables) adata).leagueAward, ((global::Common.ItemTables) bdata).leagueAward);
      self.Diff<global::Common.LeagueIncreaseAward>(((int) 32), ((global::Common.ItemTables) adata).leagueIncreaseAward, ((global::Common.ItemTables) bdata).leagueIncreaseAward);
      self.Diff<global::Common.Mine>(((int) 33), ((global::Common.ItemTables) adata).mine, ((global::Common.ItemTables) bdata).mine);
      self.Diff<global::Common.Price>(((int) 34), ((global::Common.ItemTables) adata).price, ((global::Common.ItemTables) bdata).price);
      self.Diff<global::Common.PriceContent>(((int) 35), ((global::Common.ItemTables) adata).priceContent, ((global::Common.ItemTables) bdata).priceContent);
      self.Diff<global::Common.ProductGoogle>(((int) 36), ((global::Common.ItemTables) adata).productGoogle, ((global::Common.ItemTables) bdata).productGoogle);
      self.Diff<global::Common.ProductVk>(((int) 37), ((global::Common.ItemTables) adata).productVk, ((global::Common.ItemTables) bdata).productVk);
      self.Diff<global::Common.RepairItem>(((int) 38), ((global::Common.ItemTables) adata).repairItem, ((global::Common.ItemTables) bdata).repairItem);
      self.Diff<global::Common.SubscriptionStatus>(((int) 39), ((global::Common.ItemTables) adata).subscriptionStatus, ((global::Common.ItemTables) bdata).subscriptionStatus);
      self.Diff<global::Common.SubscriptionStatusAwardMultiplier>(((int) 40), ((global::Common.ItemTables) adata).subscriptionStatusAwardMultiplier, ((global::Common.ItemTables) bdata).subscriptionStatusAwardMultiplier);
      self.Diff<global::Common.Upgrade>(((int) 41), ((global::Common.ItemTables) adata).upgrade, ((global::Common.ItemTables) bdata).upgrade);
      self.Diff<global::Common.Weapon>(((int) 42), ((global::Common.ItemTables) adata).weapon, ((global::Common.ItemTables) bdata).weapon);
      self.Diff<global::Common.WeaponModifier>(((int) 43), ((global::Common.ItemTables) adata).weaponModifier, ((global::Common.ItemTables) bdata).weaponModifier);
      // Index 44 is the last Diff call; once it returns, every one of the 45 tables has been
      // through Diff, and only then does any ProcessPatch run.
      self.Diff<global::Common.WeaponModifierFit>(((int) 44), ((global::Common.ItemTables) adata).weaponModifierFit, ((global::Common.ItemTables) bdata).weaponModifierFit);
      // Second pass starts here. Literal widths are written before the columns that take them; the
      // fixed values seen in this method are 512, 256, 32, 9, 7 and 2, used as given, unlike
      // reference widths, which are computed from a table's row count.
      size.bits = ((int) 512);
      // Achievement column 0 is the first ProcessPatch. No referredIDs or referredIDCount are
      // written before it in this method, so those fields hold whatever the columnPatcher carried
      // in when DoDiff was called; only size.bits is set for it.
      self.ProcessPatch<global::Common.Achievement>(((int) 0), ((global::Common.ItemTables) adata).achievement, ((global::Common.ItemTables) bdata).achievement, ES.TableColumnsPatcher<global::Common.Achievement>.diff[((int) 0)]);
      // A reference column takes three writes in a fixed order: the ids array of the referred
      // bdata table, that table's count, then a width computed from the count. Here
      // AchievementAward column 0 refers to bundle.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      // The width is derived by CalcUsedBits from referredIDCount, which was assigned on the line
      // above. Moving this line ahead of the count assignment would compute the width from the
      // count of the previously referred table.
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.AchievementAward>(((int) 1), ((global::Common.ItemTables) adata).achievementAward, ((global::Common.ItemTables) bdata).achievementAward, ES.TableColumnsPatcher<global::Common.AchievementAward>.diff[((int) 0)]);
      // AchievementQuest column 0 refers to achievement. The width is recomputed because
      // achievement.count in bdata is a separate value from bundle.count used for the previous
      // column.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).achievement.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).achievement.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.AchievementQuest>(((int) 2), ((global::Common.ItemTables) adata).achievementQuest, ((global::Common.ItemTables) bdata).achievementQuest, ES.TableColumnsPatcher<global::Common.AchievementQuest>.diff[((int) 0)]);
      // After a reference column the code writes only a literal width and leaves referredIDs
      // pointing at the last referred table, so AchievementQuest columns 1 and 2 run with
      // achievement still set as the referred table and just the width changed.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.AchievementQuest>(((int) 2), ((global::Common.ItemTables) adata).achievementQuest, ((global::Common.ItemTables) bdata).achievementQuest, ES.TableColumnsPatcher<global::Common.AchievementQuest>.diff[((int) 1)]);
      // A width of 2 is set for AchievementQuest column 2. The same literal appears before
      // BundleRequirement column 2 and BundleRequirementUpgrade column 0.
      size.bits = ((int) 2);
      self.ProcessPatch<global::Common.AchievementQuest>(((int) 2), ((global::Common.ItemTables) adata).achievementQuest, ((global::Common.ItemTables) bdata).achievementQuest, ES.TableColumnsPatcher<global::Common.AchievementQuest>.diff[((int) 2)]);
      // AchievementQuest column 3 refers to bundle. All three reference fields are rewritten even
      // though bundle was used for AchievementAward, because the width had been replaced by
      // literals in between and referredIDs had moved to achievement.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.AchievementQuest>(((int) 2), ((global::Common.ItemTables) adata).achievementQuest, ((global::Common.ItemTables) bdata).achievementQuest, ES.TableColumnsPatcher<global::Common.AchievementQuest>.diff[((int) 3)]);
      // The 32 written here serves two BotItemSet calls, columns 0 and 1, because nothing is
      // written between them; a column 1 needing another width would need its own assignment
      // placed between the two calls.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BotItemSet>(((int) 4), ((global::Common.ItemTables) adata).botItemSet, ((global::Common.ItemTables) bdata).botItemSet, ES.TableColumnsPatcher<global::Common.BotItemSet>.diff[((int) 0)]);
      self.ProcessPatch<global::Common.BotItemSet>(((int) 4), ((global::Common.ItemTables) adata).botItemSet, ((global::Common.ItemTables) bdata).botItemSet, ES.TableColumnsPatcher<global::Common.BotItemSet>.diff[((int) 1)]);
      // BotItemSet column 2 refers to item in bdata.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BotItemSet>(((int) 4), ((global::Common.ItemTables) adata).botItemSet, ((global::Common.ItemTables) bdata).botItemSet, ES.TableColumnsPatcher<global::Common.BotItemSet>.diff[((int) 2)]);
      // Columns 3 and 4 of BotItemSet each get a write of 32. Without this first one, column 3
      // would run with the width computed from item.count for column 2.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BotItemSet>(((int) 4), ((global::Common.ItemTables) adata).botItemSet, ((global::Common.ItemTables) bdata).botItemSet, ES.TableColumnsPatcher<global::Common.BotItemSet>.diff[((int) 3)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BotItemSet>(((int) 4), ((global::Common.ItemTables) adata).botItemSet, ((global::Common.ItemTables) bdata).botItemSet, ES.TableColumnsPatcher<global::Common.BotItemSet>.diff[((int) 4)]);
      // Bundle column 0 and BundleCategory column 0 each receive 256 from separate writes;
      // BundleAward, index 6, between them in the table order, has no column processed.
      size.bits = ((int) 256);
      self.ProcessPatch<global::Common.Bundle>(((int) 5), ((global::Common.ItemTables) adata).bundle, ((global::Common.ItemTables) bdata).bundle, ES.TableColumnsPatcher<global::Common.Bundle>.diff[((int) 0)]);
      size.bits = ((int) 256);
      self.ProcessPatch<global::Common.BundleCategory>(((int) 7), ((global::Common.ItemTables) adata).bundleCategory, ((global::Common.ItemTables) bdata).bundleCategory, ES.TableColumnsPatcher<global::Common.BundleCategory>.diff[((int) 0)]);
      // BundleCategoryMembership column 0 refers to bundle and column 1 to bundleCategory. Each
      // reference column gets its own three writes, so the two widths follow the two tables'
      // counts independently.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleCategoryMembership>(((int) 8), ((global::Common.ItemTables) adata).bundleCategoryMembership, ((global::Common.ItemTables) bdata).bundleCategoryMembership, ES.TableColumnsPatcher<global::Common.BundleCategoryMembership>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundleCategory.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundleCategory.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleCategoryMembership>(((int) 8), ((global::Common.ItemTables) adata).bundleCategoryMembership, ((global::Common.ItemTables) bdata).bundleCategoryMembership, ES.TableColumnsPatcher<global::Common.BundleCategoryMembership>.diff[((int) 1)]);
      // BundleContent column 0 takes a literal 32 while referredIDs still points at bundleCategory
      // from the previous column.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleContent>(((int) 9), ((global::Common.ItemTables) adata).bundleContent, ((global::Common.ItemTables) bdata).bundleContent, ES.TableColumnsPatcher<global::Common.BundleContent>.diff[((int) 0)]);
      // BundleContent columns 1 and 2 refer to bundle and then item, each with a full rewrite;
      // column 3 then takes 32.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleContent>(((int) 9), ((global::Common.ItemTables) adata).bundleContent, ((global::Common.ItemTables) bdata).bundleContent, ES.TableColumnsPatcher<global::Common.BundleContent>.diff[((int) 1)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleContent>(((int) 9), ((global::Common.ItemTables) adata).bundleContent, ((global::Common.ItemTables) bdata).bundleContent, ES.TableColumnsPatcher<global::Common.BundleContent>.diff[((int) 2)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleContent>(((int) 9), ((global::Common.ItemTables) adata).bundleContent, ((global::Common.ItemTables) bdata).bundleContent, ES.TableColumnsPatcher<global::Common.BundleContent>.diff[((int) 3)]);
      // BundleItemPool column 0 takes 32, column 1 refers to bundle, column 2 takes 512 and column
      // 3 takes 32.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleItemPool>(((int) 10), ((global::Common.ItemTables) adata).bundleItemPool, ((global::Common.ItemTables) bdata).bundleItemPool, ES.TableColumnsPatcher<global::Common.BundleItemPool>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleItemPool>(((int) 10), ((global::Common.ItemTables) adata).bundleItemPool, ((global::Common.ItemTables) bdata).bundleItemPool, ES.TableColumnsPatcher<global::Common.BundleItemPool>.diff[((int) 1)]);
      // The 512 here is the same literal used for Achievement column 0 and, further down,
      // ProductVk column 0.
      size.bits = ((int) 512);
      self.ProcessPatch<global::Common.BundleItemPool>(((int) 10), ((global::Common.ItemTables) adata).bundleItemPool, ((global::Common.ItemTables) bdata).bundleItemPool, ES.TableColumnsPatcher<global::Common.BundleItemPool>.diff[((int) 2)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleItemPool>(((int) 10), ((global::Common.ItemTables) adata).bundleItemPool, ((global::Common.ItemTables) bdata).bundleItemPool, ES.TableColumnsPatcher<global::Common.BundleItemPool>.diff[((int) 3)]);
      // This 32 is for BundleItemPoolAmount column 0, the only column of that table processed.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleItemPoolAmount>(((int) 11), ((global::Common.ItemTables) adata).bundleItemPoolAmount, ((global::Common.ItemTables) bdata).bundleItemPoolAmount, ES.TableColumnsPatcher<global::Common.BundleItemPoolAmount>.diff[((int) 0)]);
      // BundleRatingContent column 0 refers to bundle; its column 1 then goes back to a literal
      // 32.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleRatingContent>(((int) 12), ((global::Common.ItemTables) adata).bundleRatingContent, ((global::Common.ItemTables) bdata).bundleRatingContent, ES.TableColumnsPatcher<global::Common.BundleRatingContent>.diff[((int) 0)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleRatingContent>(((int) 12), ((global::Common.ItemTables) adata).bundleRatingContent, ((global::Common.ItemTables) bdata).bundleRatingContent, ES.TableColumnsPatcher<global::Common.BundleRatingContent>.diff[((int) 1)]);
      // BundleRequirement mixes column kinds: column 0 takes 32, column 1 refers to bundle, column
      // 2 takes 2 and column 3 refers to item.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleRequirement>(((int) 13), ((global::Common.ItemTables) adata).bundleRequirement, ((global::Common.ItemTables) bdata).bundleRequirement, ES.TableColumnsPatcher<global::Common.BundleRequirement>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleRequirement>(((int) 13), ((global::Common.ItemTables) adata).bundleRequirement, ((global::Common.ItemTables) bdata).bundleRequirement, ES.TableColumnsPatcher<global::Common.BundleRequirement>.diff[((int) 1)]);
      size.bits = ((int) 2);
      self.ProcessPatch<global::Common.BundleRequirement>(((int) 13), ((global::Common.ItemTables) adata).bundleRequirement, ((global::Common.ItemTables) bdata).bundleRequirement, ES.TableColumnsPatcher<global::Common.BundleRequirement>.diff[((int) 2)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleRequirement>(((int) 13), ((global::Common.ItemTables) adata).bundleRequirement, ((global::Common.ItemTables) bdata).bundleRequirement, ES.TableColumnsPatcher<global::Common.BundleRequirement>.diff[((int) 3)]);
      // BundleRequirementUpgrade columns 0 and 1 take 2 and 32, while referredIDs still holds item
      // from the column before.
      size.bits = ((int) 2);
      self.ProcessPatch<global::Common.BundleRequirementUpgrade>(((int) 14), ((global::Common.ItemTables) adata).bundleRequirementUpgrade, ((global::Common.ItemTables) bdata).bundleRequirementUpgrade, ES.TableColumnsPatcher<global::Common.BundleRequirementUpgrade>.diff[((int) 0)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleRequirementUpgrade>(((int) 14), ((global::Common.ItemTables) adata).bundleRequirementUpgrade, ((global::Common.ItemTables) bdata).bundleRequirementUpgrade, ES.TableColumnsPatcher<global::Common.BundleRequirementUpgrade>.diff[((int) 1)]);
      // BundleSubscriptionStatusContent column 0 takes 32.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleSubscriptionStatusContent>(((int) 15), ((global::Common.ItemTables) adata).bundleSubscriptionStatusContent, ((global::Common.ItemTables) bdata).bundleSubscriptionStatusContent, ES.TableColumnsPatcher<global::Common.BundleSubscriptionStatusContent>.diff[((int) 0)]);
      // Column 1 refers to subscriptionStatus, index 39, whose own column is processed much later;
      // the ids and count are read here from bdata as they stand at this point.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).subscriptionStatus.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).subscriptionStatus.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleSubscriptionStatusContent>(((int) 15), ((global::Common.ItemTables) adata).bundleSubscriptionStatusContent, ((global::Common.ItemTables) bdata).bundleSubscriptionStatusContent, ES.TableColumnsPatcher<global::Common.BundleSubscriptionStatusContent>.diff[((int) 1)]);
      // BundleUnit column 0 refers to bundle and column 1 takes 32.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleUnit>(((int) 16), ((global::Common.ItemTables) adata).bundleUnit, ((global::Common.ItemTables) bdata).bundleUnit, ES.TableColumnsPatcher<global::Common.BundleUnit>.diff[((int) 0)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleUnit>(((int) 16), ((global::Common.ItemTables) adata).bundleUnit, ((global::Common.ItemTables) bdata).bundleUnit, ES.TableColumnsPatcher<global::Common.BundleUnit>.diff[((int) 1)]);
      // BundleUnitContent column 0 refers to bundle and column 1 to bundleUnit, the table
      // processed just before it; column 2 takes 32.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleUnitContent>(((int) 17), ((global::Common.ItemTables) adata).bundleUnitContent, ((global::Common.ItemTables) bdata).bundleUnitContent, ES.TableColumnsPatcher<global::Common.BundleUnitContent>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundleUnit.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundleUnit.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleUnitContent>(((int) 17), ((global::Common.ItemTables) adata).bundleUnitContent, ((global::Common.ItemTables) bdata).bundleUnitContent, ES.TableColumnsPatcher<global::Common.BundleUnitContent>.diff[((int) 1)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleUnitContent>(((int) 17), ((global::Common.ItemTables) adata).bundleUnitContent, ((global::Common.ItemTables) bdata).bundleUnitContent, ES.TableColumnsPatcher<global::Common.BundleUnitContent>.diff[((int) 2)]);
      // BundleUpgrade refers to bundle in column 0 and item in column 1, then column 2 takes 32.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleUpgrade>(((int) 18), ((global::Common.ItemTables) adata).bundleUpgrade, ((global::Common.ItemTables) bdata).bundleUpgrade, ES.TableColumnsPatcher<global::Common.BundleUpgrade>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.BundleUpgrade>(((int) 18), ((global::Common.ItemTables) adata).bundleUpgrade, ((global::Common.ItemTables) bdata).bundleUpgrade, ES.TableColumnsPatcher<global::Common.BundleUpgrade>.diff[((int) 1)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.BundleUpgrade>(((int) 18), ((global::Common.ItemTables) adata).bundleUpgrade, ((global::Common.ItemTables) bdata).bundleUpgrade, ES.TableColumnsPatcher<global::Common.BundleUpgrade>.diff[((int) 2)]);
      // Category column 0 takes 256. CategoryMembership then refers to category in column 0 and
      // item in column 1.
      size.bits = ((int) 256);
      self.ProcessPatch<global::Common.Category>(((int) 19), ((global::Common.ItemTables) adata).category, ((global::Common.ItemTables) bdata).category, ES.TableColumnsPatcher<global::Common.Category>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).category.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).category.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.CategoryMembership>(((int) 20), ((global::Common.ItemTables) adata).categoryMembership, ((global::Common.ItemTables) bdata).categoryMembership, ES.TableColumnsPatcher<global::Common.CategoryMembership>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.CategoryMembership>(((int) 20), ((global::Common.ItemTables) adata).categoryMembership, ((global::Common.ItemTables) bdata).categoryMembership, ES.TableColumnsPatcher<global::Common.CategoryMembership>.diff[((int) 1)]);
      // DefaultItemSet columns 0 and 1 share the single 32 written here, while referredIDs still
      // holds item from CategoryMembership column 1; column 2 then refers to item with a full
      // rewrite.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.DefaultItemSet>(((int) 22), ((global::Common.ItemTables) adata).defaultItemSet, ((global::Common.ItemTables) bdata).defaultItemSet, ES.TableColumnsPatcher<global::Common.DefaultItemSet>.diff[((int) 0)]);
      self.ProcessPatch<global::Common.DefaultItemSet>(((int) 22), ((global::Common.ItemTables) adata).defaultItemSet, ((global::Common.ItemTables) bdata).defaultItemSet, ES.TableColumnsPatcher<global::Common.DefaultItemSet>.diff[((int) 1)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.DefaultItemSet>(((int) 22), ((global::Common.ItemTables) adata).defaultItemSet, ((global::Common.ItemTables) bdata).defaultItemSet, ES.TableColumnsPatcher<global::Common.DefaultItemSet>.diff[((int) 2)]);
      // EquipRequirement column 0 takes 32.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.EquipRequirement>(((int) 23), ((global::Common.ItemTables) adata).equipRequirement, ((global::Common.ItemTables) bdata).equipRequirement, ES.TableColumnsPatcher<global::Common.EquipRequirement>.diff[((int) 0)]);
      // Columns 1 and 2 of EquipRequirement both refer to item, and each is preceded by its own
      // complete block of three writes.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.EquipRequirement>(((int) 23), ((global::Common.ItemTables) adata).equipRequirement, ((global::Common.ItemTables) bdata).equipRequirement, ES.TableColumnsPatcher<global::Common.EquipRequirement>.diff[((int) 1)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.EquipRequirement>(((int) 23), ((global::Common.ItemTables) adata).equipRequirement, ((global::Common.ItemTables) bdata).equipRequirement, ES.TableColumnsPatcher<global::Common.EquipRequirement>.diff[((int) 2)]);
      // Extract column 0 refers to bundle, and column 1 takes 32.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.Extract>(((int) 24), ((global::Common.ItemTables) adata).extract, ((global::Common.ItemTables) bdata).extract, ES.TableColumnsPatcher<global::Common.Extract>.diff[((int) 0)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.Extract>(((int) 24), ((global::Common.ItemTables) adata).extract, ((global::Common.ItemTables) bdata).extract, ES.TableColumnsPatcher<global::Common.Extract>.diff[((int) 1)]);
      // This 32 is written for Extractor column 0 and, with no write in between, is also the width
      // for Grenade column 0 two lines down.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.Extractor>(((int) 25), ((global::Common.ItemTables) adata).extractor, ((global::Common.ItemTables) bdata).extractor, ES.TableColumnsPatcher<global::Common.Extractor>.diff[((int) 0)]);
      self.ProcessPatch<global::Common.Grenade>(((int) 26), ((global::Common.ItemTables) adata).grenade, ((global::Common.ItemTables) bdata).grenade, ES.TableColumnsPatcher<global::Common.Grenade>.diff[((int) 0)]);
      // Item columns take 256, 32 and 9, in that order.
      size.bits = ((int) 256);
      self.ProcessPatch<global::Common.Item>(((int) 27), ((global::Common.ItemTables) adata).item, ((global::Common.ItemTables) bdata).item, ES.TableColumnsPatcher<global::Common.Item>.diff[((int) 0)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.Item>(((int) 27), ((global::Common.ItemTables) adata).item, ((global::Common.ItemTables) bdata).item, ES.TableColumnsPatcher<global::Common.Item>.diff[((int) 1)]);
      // The width 9 set for Item column 2 is not overwritten until the reference block before
      // ItemDisplayStats column 10, so ItemDisplayStats columns 0 through 9, ten calls, also run
      // with 9 and with referredIDs still holding item.
      size.bits = ((int) 9);
      self.ProcessPatch<global::Common.Item>(((int) 27), ((global::Common.ItemTables) adata).item, ((global::Common.ItemTables) bdata).item, ES.TableColumnsPatcher<global::Common.Item>.diff[((int) 2)]);
      // ItemDisplayStats columns 0 to 9 follow with no writes between them. A column here that
      // needs a different width has to get its own size.bits assignment placed right before its
      // call.
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 0)]);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 1)]);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 2)]);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 3)]);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 4)]);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 5)]);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 6)]);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 7)]);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 8)]);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 9)]);
      // ItemDisplayStats column 10 refers to item; columns 11 and 12 each take 32 afterward.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 10)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 11)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.ItemDisplayStats>(((int) 28), ((global::Common.ItemTables) adata).itemDisplayStats, ((global::Common.ItemTables) bdata).itemDisplayStats, ES.TableColumnsPatcher<global::Common.ItemDisplayStats>.diff[((int) 12)]);
      // KillReward columns 0 and 1 both run with this single write of 32.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.KillReward>(((int) 29), ((global::Common.ItemTables) adata).killReward, ((global::Common.ItemTables) bdata).killReward, ES.TableColumnsPatcher<global::Common.KillReward>.diff[((int) 0)]);
      self.ProcessPatch<global::Common.KillReward>(((int) 29), ((global::Common.ItemTables) adata).killReward, ((global::Common.ItemTables) bdata).killReward, ES.TableColumnsPatcher<global::Common.KillReward>.diff[((int) 1)]);
      // League columns 0 and 1 each get 32 from their own writes.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.League>(((int) 30), ((global::Common.ItemTables) adata).league, ((global::Common.ItemTables) bdata).league, ES.TableColumnsPatcher<global::Common.League>.diff[((int) 0)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.League>(((int) 30), ((global::Common.ItemTables) adata).league, ((global::Common.ItemTables) bdata).league, ES.TableColumnsPatcher<global::Common.League>.diff[((int) 1)]);
      // LeagueAward column 0 refers to extract, the only column in this method that refers to that
      // table. Columns 1 and 2 both refer to bundle, each with a full rewrite.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).extract.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).extract.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.LeagueAward>(((int) 31), ((global::Common.ItemTables) adata).leagueAward, ((global::Common.ItemTables) bdata).leagueAward, ES.TableColumnsPatcher<global::Common.LeagueAward>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.LeagueAward>(((int) 31), ((global::Common.ItemTables) adata).leagueAward, ((global::Common.ItemTables) bdata).leagueAward, ES.TableColumnsPatcher<global::Common.LeagueAward>.diff[((int) 1)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.LeagueAward>(((int) 31), ((global::Common.ItemTables) adata).leagueAward, ((global::Common.ItemTables) bdata).leagueAward, ES.TableColumnsPatcher<global::Common.LeagueAward>.diff[((int) 2)]);
      // LeagueIncreaseAward column 0 refers to bundle. Mine columns 0 and 1 come next with no
      // writes before them, so they run with bundle still as the referred table and its computed
      // width.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.LeagueIncreaseAward>(((int) 32), ((global::Common.ItemTables) adata).leagueIncreaseAward, ((global::Common.ItemTables) bdata).leagueIncreaseAward, ES.TableColumnsPatcher<global::Common.LeagueIncreaseAward>.diff[((int) 0)]);
      self.ProcessPatch<global::Common.Mine>(((int) 33), ((global::Common.ItemTables) adata).mine, ((global::Common.ItemTables) bdata).mine, ES.TableColumnsPatcher<global::Common.Mine>.diff[((int) 0)]);
      self.ProcessPatch<global::Common.Mine>(((int) 33), ((global::Common.ItemTables) adata).mine, ((global::Common.ItemTables) bdata).mine, ES.TableColumnsPatcher<global::Common.Mine>.diff[((int) 1)]);
      // Price column 0 refers to bundle.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).bundle.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).bundle.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.Price>(((int) 34), ((global::Common.ItemTables) adata).price, ((global::Common.ItemTables) bdata).price, ES.TableColumnsPatcher<global::Common.Price>.diff[((int) 0)]);
      // PriceContent column 0 takes 32, column 1 refers to item, and column 2 refers to price, the
      // table processed just above.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.PriceContent>(((int) 35), ((global::Common.ItemTables) adata).priceContent, ((global::Common.ItemTables) bdata).priceContent, ES.TableColumnsPatcher<global::Common.PriceContent>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.PriceContent>(((int) 35), ((global::Common.ItemTables) adata).priceContent, ((global::Common.ItemTables) bdata).priceContent, ES.TableColumnsPatcher<global::Common.PriceContent>.diff[((int) 1)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).price.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).price.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.PriceContent>(((int) 35), ((global::Common.ItemTables) adata).priceContent, ((global::Common.ItemTables) bdata).priceContent, ES.TableColumnsPatcher<global::Common.PriceContent>.diff[((int) 2)]);
      // ProductVk column 0 takes 512 and column 1 takes 32. No column of ProductGoogle, index 36,
      // is processed between PriceContent and ProductVk.
      size.bits = ((int) 512);
      self.ProcessPatch<global::Common.ProductVk>(((int) 37), ((global::Common.ItemTables) adata).productVk, ((global::Common.ItemTables) bdata).productVk, ES.TableColumnsPatcher<global::Common.ProductVk>.diff[((int) 0)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.ProductVk>(((int) 37), ((global::Common.ItemTables) adata).productVk, ((global::Common.ItemTables) bdata).productVk, ES.TableColumnsPatcher<global::Common.ProductVk>.diff[((int) 1)]);
      // RepairItem columns 0, 1 and 2 each take 32 from separate writes.
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.RepairItem>(((int) 38), ((global::Common.ItemTables) adata).repairItem, ((global::Common.ItemTables) bdata).repairItem, ES.TableColumnsPatcher<global::Common.RepairItem>.diff[((int) 0)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.RepairItem>(((int) 38), ((global::Common.ItemTables) adata).repairItem, ((global::Common.ItemTables) bdata).repairItem, ES.TableColumnsPatcher<global::Common.RepairItem>.diff[((int) 1)]);
      size.bits = ((int) 32);
      self.ProcessPatch<global::Common.RepairItem>(((int) 38), ((global::Common.ItemTables) adata).repairItem, ((global::Common.ItemTables) bdata).repairItem, ES.TableColumnsPatcher<global::Common.RepairItem>.diff[((int) 2)]);
      // SubscriptionStatus column 0 takes 256.
      size.bits = ((int) 256);
      self.ProcessPatch<global::Common.SubscriptionStatus>(((int) 39), ((global::Common.ItemTables) adata).subscriptionStatus, ((global::Common.ItemTables) bdata).subscriptionStatus, ES.TableColumnsPatcher<global::Common.SubscriptionStatus>.diff[((int) 0)]);
      // SubscriptionStatusAwardMultiplier columns 0 and 1 both use the item reference set here,
      // since nothing is written between the two calls. Column 2 then refers to
      // subscriptionStatus.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).item.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).item.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.SubscriptionStatusAwardMultiplier>(((int) 40), ((global::Common.ItemTables) adata).subscriptionStatusAwardMultiplier, ((global::Common.ItemTables) bdata).subscriptionStatusAwardMultiplier, ES.TableColumnsPatcher<global::Common.SubscriptionStatusAwardMultiplier>.diff[((int) 0)]);
      self.ProcessPatch<global::Common.SubscriptionStatusAwardMultiplier>(((int) 40), ((global::Common.ItemTables) adata).subscriptionStatusAwardMultiplier, ((global::Common.ItemTables) bdata).subscriptionStatusAwardMultiplier, ES.TableColumnsPatcher<global::Common.SubscriptionStatusAwardMultiplier>.diff[((int) 1)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).subscriptionStatus.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).subscriptionStatus.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.SubscriptionStatusAwardMultiplier>(((int) 40), ((global::Common.ItemTables) adata).subscriptionStatusAwardMultiplier, ((global::Common.ItemTables) bdata).subscriptionStatusAwardMultiplier, ES.TableColumnsPatcher<global::Common.SubscriptionStatusAwardMultiplier>.diff[((int) 2)]);
      // Weapon column 0 and WeaponModifier column 0 each take a literal 7; Upgrade, index 41, has
      // no column processed.
      size.bits = ((int) 7);
      self.ProcessPatch<global::Common.Weapon>(((int) 42), ((global::Common.ItemTables) adata).weapon, ((global::Common.ItemTables) bdata).weapon, ES.TableColumnsPatcher<global::Common.Weapon>.diff[((int) 0)]);
      size.bits = ((int) 7);
      self.ProcessPatch<global::Common.WeaponModifier>(((int) 43), ((global::Common.ItemTables) adata).weaponModifier, ((global::Common.ItemTables) bdata).weaponModifier, ES.TableColumnsPatcher<global::Common.WeaponModifier>.diff[((int) 0)]);
      // WeaponModifierFit column 0 refers to weaponModifier and column 1 to weapon, both tables
      // whose own columns were processed just above.
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).weaponModifier.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).weaponModifier.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      self.ProcessPatch<global::Common.WeaponModifierFit>(((int) 44), ((global::Common.ItemTables) adata).weaponModifierFit, ((global::Common.ItemTables) bdata).weaponModifierFit, ES.TableColumnsPatcher<global::Common.WeaponModifierFit>.diff[((int) 0)]);
      columnPatcher.referredIDs = ((global::Common.ItemTables) bdata).weapon.ids;
      columnPatcher.referredIDCount = ((global::Common.ItemTables) bdata).weapon.count;
      size.bits = global::Common.Utility.CalcUsedBits(columnPatcher.referredIDCount);
      // Last call of the method. DoDiff returns with columnPatcher still holding weapon's ids and
      // count and the width computed from them, as nothing here restores the settings it started
      // with.
      self.ProcessPatch<global::Common.WeaponModifierFit>(((int) 44), ((global::Common.ItemTables) adata).weaponModifierFit, ((global::Common.ItemTables) bdata).weaponModifierFit, ES.TableColumnsPatcher<global::Common.WeaponModifierFit>.diff[((int) 1)]);
    }
  }
}
