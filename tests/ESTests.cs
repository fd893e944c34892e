using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Game;
using ES;
using Xunit;
using static ES.Query;
using GWeapon = Common.Game.Weapon;
using Grenade = Common.Game.Grenade;

public class ESTests
{
	static readonly QueryExecutor qe = new QueryExecutor();

	[Fact]
	public void GameStateTablesCopyMergeClearReset()
	{
		var a = new GameStateTables();
		ulong x = a.gameEntity.Next(), y = a.gameEntity.Next();
		a.health.Add(x, new Health { hp = 5 });
		a.health.Add(y, new Health { hp = 6 });
		var b = new GameStateTables();
		b.Copy(a);
		Assert.Equal(new[] { x, y }, b.health.ids.Take(b.health.count));
		Assert.Equal(2000002UL, b.gameEntity.nextID);

		var c = new GameStateTables();
		c.health.Add(7, new Health { hp = 1 });
		c.health.Add(y, new Health { hp = 9 });
		c.mapEntity.Next();
		c.Merge(a);
		Assert.Equal(new[] { 7UL, x, y }, c.health.ids.Take(c.health.count));
		Assert.Equal(new[] { 1, 5, 6 }, c.health.data.Take(c.health.count).Select(h => h.hp));
		Assert.Equal(2000000UL, c.gameEntity.nextID);
		Assert.Equal(1UL, c.mapEntity.nextID);

		var cards = new CardTables();
		cards.megaCardEntity.Next();
		cards.Merge(new CardTables());
		Assert.Equal(1UL, cards.megaCardEntity.nextID);

		b.Clear();
		Assert.Equal(0, b.health.count);
		Assert.Equal(2000002UL, b.gameEntity.nextID);
		b.mapEntity.Next();
		b.Reset();
		Assert.Equal(2000000UL, b.gameEntity.nextID);
		Assert.Equal(1UL, b.mapEntity.nextID);
	}

	[Fact]
	public void TableKeepsRowsInIdOrder()
	{
		var t = new Table<Health>();
		t.Add(30, new Health { hp = 3 });
		t.Add(10, new Health { hp = 1 });
		t.Add(20, new Health { hp = 2 });
		Assert.Equal(new ulong[] { 10, 20, 30 }, t.ids.Take(t.count));
		Assert.Equal(new[] { 1, 2, 3 }, t.data.Take(t.count).Select(h => h.hp));
		Assert.Throws<ArgumentException>(() => t.Add(20));
		t.AddReplace(20, new Health { hp = 9 });
		t.AddReplace(15, new Health { hp = 4 });
		Assert.Equal(new ulong[] { 10, 15, 20, 30 }, t.ids.Take(t.count));
		Assert.Equal(9, t.GetCopy(20).hp);
		Assert.Equal(20UL, t.First(h => h.hp > 5));
		Assert.Equal(0UL, t.First(h => h.hp > 100));
		t.Delete(15);
		Assert.Equal(new ulong[] { 10, 20, 30 }, t.ids.Take(t.count));
	}

	[Fact]
	public void GrenadeQueryFiltersByTimeAndDeletesAtCommit()
	{
		var gs = new GameStateTables();
		Entity1JoinTo0By0<GameStateTables>.E1Components2tc<Grenade, Transformation>.Prepared q = new Query().Join<GameStateTables>()
			.Components(ts => ts.grenade, (c, t) => c.explosionTime <= t, ts => ts.transformation).Prepare(qe);
		foreach (var g in new[] { 1, 2, 3, 4 }.Zip(new[] { 5, 10, 20, 8 }, (id, time) => new { id, time }))
		{
			gs.grenade.Add((ulong)g.id, new Grenade { explosionTime = g.time });
			if (g.id != 2) gs.transformation.Add((ulong)g.id);
		}
		var deleter = gs.GetDeferredDeleter(gs.grenade);
		var seen = new List<ulong>();
		q.Exec(gs, 10, (ulong id, ref Grenade g, ref Transformation tr) => { seen.Add(id); deleter.Delete(id); });
		Assert.Equal(new ulong[] { 1, 4 }, seen);
		Assert.Equal(4, gs.grenade.count);
		gs.Commit();
		Assert.Equal(new ulong[] { 2, 3 }, gs.grenade.ids.Take(gs.grenade.count));
	}

	[Fact]
	public void WeaponQueryJoinsByKeyAndFilters()
	{
		var gs = new GameStateTables();
		var items = new ItemTables();
		var q = new Query().Join<GameStateTables>().Components(ts => ts.weapon, ts => ts.weaponAmmo, ts => ts.equippedItem)
			.Join<ItemTables>(ts => ts.equippedItem, c => c.item).Components(ts => ts.item, c => (c.slotMask & (EquipmentSlot.RightHand | EquipmentSlot.LeftHand)) != 0).Prepare(qe);
		items.item.Add(100, new Item { slotMask = EquipmentSlot.RightHand });
		items.item.Add(101, new Item { slotMask = EquipmentSlot.Head });
		foreach (var w in new[] { new { id = 1UL, item = 100UL }, new { id = 2UL, item = 101UL }, new { id = 3UL, item = 102UL }, new { id = 4UL, item = 100UL } })
		{
			gs.weapon.Add(w.id);
			gs.equippedItem.Add(w.id, new EquippedItem { item = w.item });
			if (w.id != 4) gs.weaponAmmo.Add(w.id);
		}
		var seen = new List<Tuple<ulong, ulong>>();
		q.Exec(gs, items, (ulong id, ref GWeapon w, ref WeaponAmmo a, ref EquippedItem e, ulong itemId, ref Item item) => seen.Add(Tuple.Create(id, itemId)));
		Assert.Equal(new[] { Tuple.Create(1UL, 100UL) }, seen);
	}

	[Fact]
	public void ComparerFindsAddedAndDeletedAndFeedsJoinById()
	{
		var view = new Table<Health>();
		var gs = new GameStateTables();
		foreach (ulong id in new ulong[] { 1, 2, 3 }) view.Add(id);
		foreach (ulong id in new ulong[] { 2, 4, 5 }) gs.health.Add(id, new Health { hp = (int)id });
		gs.avatar.Add(5);
		var comparer = new TableComparer();
		comparer.Compare(view, gs.health);
		Assert.Equal(new ulong[] { 4, 5 }, comparer.tables.added.ids.Take(comparer.tables.added.count));
		Assert.Equal(new ulong[] { 1, 3 }, comparer.tables.deleted.ids.Take(comparer.tables.deleted.count));

		var q = new Query().Join<CompareTables>().Components(ts => ts.added).Join<GameStateTables>().Components(ts => ts.avatar).Prepare(qe);
		var seen = new List<ulong>();
		q.Exec(comparer.tables, gs, (ulong addId, ref CompareComponent add, ulong id, ref Avatar av) => seen.Add(id));
		Assert.Equal(new ulong[] { 5 }, seen);

		// AvatarManager compares with the flag off and reads the added rows next.
		comparer.Compare(view, gs.health, false);
		Assert.Equal(new ulong[] { 4, 5 }, comparer.tables.added.ids.Take(comparer.tables.added.count));
		Assert.Equal(new ulong[] { 1, 3 }, comparer.tables.deleted.ids.Take(comparer.tables.deleted.count));
	}
}
