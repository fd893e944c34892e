using System;
using System.Linq;
using Common;
using Common.Debug;
using Common.Game;
using Common.Lobby;
using Common.Lobby.Protocol;
using ES;
using Xunit;

public class ProfileModelTests
{
	static UserTables Profile()
	{
		var u = new UserTables();
		u.account.Add(1, new Account { login = "Игрок", avatarUrl = "http://a/b.png", sessionNum = 4, freeNameChangesCount = 1 });
		u.loadout.Add(2, new Loadout { account = 1, name = "assault" });
		u.loadout.Add(3, new Loadout { account = 1, name = "sniper" });
		u.possession.Add(10, new Possession { account = 1, item = 100, amount = 1 });
		u.possession.Add(11, new Possession { account = 1, item = 101, amount = 1, kind = PossessionKind.Lease, expireTime = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc) });
		u.possession.Add(12, new Possession { account = 1, item = 102, amount = 7 });
		u.possessionHealth.Add(10, new PossessionHealth { health = 100 });
		u.rating.Add(1, new Rating { league = 300, score = 1500 });
		u.matchesCount.Add(1, new MatchesCount { startedMatchesCount = 9, wins = 5, losses = 3 });
		Functions.EquipPossession(u, 20, 2, 10, EquipmentSlot.RightHand);
		return u;
	}

	// The lobby sends the whole profile in GetProfileResult; the client's parser hands it on as the
	// same tables (LobbyNet copies them into Users).
	[Fact]
	public void ProfileFromTheLobbyArrivesWhole()
	{
		L2C.Init(false);
		var sent = Profile();
		var buf = new byte[8192];
		var p = new BitPacker(buf, 4, buf.Length - 4);
		var msg = new L2C.GetProfileResult { messageId = 3, result = L2C.TransactionResult.Result.Success, userTables = sent };
		Common.Lobby.Protocol.Utility.Pack(msg, p);
		Common.Lobby.Protocol.Utility.PackHeader(msg.Kind, (uint)p.Length, buf, 0);
		L2C.GetProfileResult got = null;
		var parser = new LobbyMessageParser((k, b) => L2C.unpackers[k](b), m => got = (L2C.GetProfileResult)m.message, 64);
		int available = p.Length + 4;
		parser.Parse(buf, 0, buf.Length, ref available, null);

		Assert.Equal(L2C.TransactionResult.Result.Success, got.result);
		foreach (var f in TableSet<UserTables>.TableFields)
		{
			dynamic a = f.GetValue(sent), b = f.GetValue(got.userTables);
			Assert.Equal(((ulong[])a.ids).Take((int)a.count), ((ulong[])b.ids).Take((int)b.count));
			for (int i = 0; i < a.count; i++)
				Assert.True(Equals(a.data[i], b.data[i]), f.Name);
		}
	}

	// Equipping fills one slot of one loadout; a modifier sits on one weapon per loadout.
	[Fact]
	public void EquipAndUnequipKeepToTheirSlotAndLoadout()
	{
		var u = Profile();
		Functions.EquipPossession(u, 21, 3, 10, EquipmentSlot.RightHand);
		Functions.EquipPossession(u, 22, 2, 12, EquipmentSlot.RightHand);
		Functions.EquipPossession(u, 23, 2, 11, EquipmentSlot.LeftHand);
		Assert.Equal(new ulong[] { 21, 22, 23 }, u.equipped.ids.Take(u.equipped.count));
		Assert.Equal(12UL, u.equipped.GetCopy(22).possession);
		Functions.UnequipPossession(u, 2, EquipmentSlot.RightHand);
		Assert.Equal(new ulong[] { 21, 23 }, u.equipped.ids.Take(u.equipped.count));

		Functions.EquipWeaponModifier(u, 30, 2, 10, 12);
		Functions.EquipWeaponModifier(u, 31, 3, 10, 12);
		Functions.EquipWeaponModifier(u, 32, 2, 11, 12);
		Assert.Equal(new ulong[] { 31, 32 }, u.fittedWeaponModifier.ids.Take(u.fittedWeaponModifier.count));
		Functions.UnequipWeaponModifier(u, 2, 10, 12);
		Assert.Equal(2, u.fittedWeaponModifier.count);
		Functions.UnequipWeaponModifier(u, 2, 11, 12);
		Assert.Equal(new ulong[] { 31 }, u.fittedWeaponModifier.ids.Take(u.fittedWeaponModifier.count));
	}

	// A chest's last minutes are free: one per level, the level being what the account owns of
	// the level item.
	[Fact]
	public void ChestFreeTimeIsAMinutePerOwnLevel()
	{
		var u = Profile();
		u.possession.Add(13, new Possession { account = 1, item = 500, amount = 6 });
		u.possession.Add(14, new Possession { account = 1, item = 500, amount = 2 });
		u.possession.Add(15, new Possession { account = 9, item = 500, amount = 40 });
		Assert.Equal(TimeSpan.FromMinutes(8), Functions.GetExtractFreeTime(u, 1, 500));
		Assert.Equal(TimeSpan.Zero, Functions.GetExtractFreeTime(u, 2, 500));
	}

	// In a match the profiles travel as diffs (generated DoDiff/DoApply), references as positions
	// in the referred tables, some of them in the item catalogue.
	[Fact]
	public void MatchProfileDiffCarriesAnEquipChange()
	{
		var items = new ItemTables();
		foreach (ulong id in new ulong[] { 100, 101, 102 }) items.item.Add(id, new Item { name = "i" + id });
		items.league.Add(300, new League { increaseRating = 10 });
		var server = new HistoryTableSet<UserTables>(4, new Logger(10), new TablePacker { columnPatcher = { items = items } });
		var client = new HistoryTableSet<UserTables>(4, new Logger(10), new TablePacker { columnPatcher = { items = items } });
		var buf = new byte[8192];

		var v2 = Profile();
		v2.Version = 2;
		server.PushRecordCopy(v2);
		server.PackDiff(0, 2, new BitPacker(buf));
		var got = new UserTables();
		Assert.True(client.ApplyDiff(0, new BitPacker(buf), got));
		got.Version = 2;
		client.PushRecordCopy(got);

		var v3 = Profile();
		v3.Version = 3;
		Functions.EquipPossession(v3, 21, 2, 12, EquipmentSlot.RightHand);
		v3.possessionHealth.AddReplace(10, new PossessionHealth { health = 35 });
		server.PushRecordCopy(v3);
		server.PackDiff(2, 3, new BitPacker(buf));
		got = new UserTables();
		Assert.True(client.ApplyDiff(2, new BitPacker(buf), got));

		Assert.Equal(v3.equipped.data.Take(v3.equipped.count), got.equipped.data.Take(got.equipped.count));
		Assert.Equal(new ulong[] { 21 }, got.equipped.ids.Take(got.equipped.count));
		Assert.Equal(35, got.possessionHealth.GetCopy(10).health);
		Assert.Equal(v3.rating.data.Take(v3.rating.count), got.rating.data.Take(got.rating.count));
		Assert.Equal(v3.loadout.data.Take(v3.loadout.count), got.loadout.data.Take(got.loadout.count));
		Assert.Equal(new ulong[] { 100, 101, 102 }, got.possession.data.Take(got.possession.count).Select(x => x.item));
	}
}
