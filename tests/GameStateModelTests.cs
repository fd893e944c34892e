using System.Linq;
using BEPUutilities;
using Common;
using Common.Debug;
using Common.Game;
using ES;
using Xunit;
using Mine = Common.Game.Mine;
using Weapon = Common.Game.Weapon;

public class GameStateModelTests
{
	static GameStateTables Match()
	{
		var t = new GameStateTables();
		t.client.Add(10, new Client { team = 2, user = 77 });
		t.avatar.Add(20, new Avatar { client = 10, spawnTime = 300, team = 2 });
		t.avatarLoadout.Add(20, new AvatarLoadout { loadout = 5 });
		t.health.Add(20, new Health { ap = 50, hp = 100, lastDamageTime = 280, maxAp = 100, maxHp = 100 });
		t.characterState.Add(20, new CharacterState { body = CharacterState.Body.Crouch, move = CharacterState.Move.Run, ground = CharacterState.Ground.InAir });
		t.transformation.Add(20, new Transformation { position = new Vector3(12.5f, -3.25f, 0.5f), rotationAngle = 1.5f });
		t.weapon.Add(30, new Weapon { owner = 20, isBurst = true, timeOfNextBurst = 310 });
		t.equippedItem.Add(31, new EquippedItem { avatar = 20, item = 40, slot = EquipmentSlot.RightHand | EquipmentSlot.LeftHand });
		t.weaponAmmo.Add(30, new WeaponAmmo { ammoInClip = 30, ammoInInventory = 900 });
		t.mine.Add(32, new Mine { owner = 20, detectionRangeSq = 6.25f });
		t.mineBag.Add(20, new MineBag { amount = 2 });
		t.startDeferredAiming.Add(20, new InputAction { character = 20 });
		t.startDeferredReloading.Add(30, new InputAction { character = 21 });
		return t;
	}

	// The server sends each state as a diff against one the client has (HistoryTableSet,
	// through the generated DoDiff/DoApply); the client rebuilds it row for row. Columns go in
	// field-name order, so a model whose names sort unlike the generated columns (Mine) breaks it.
	[Fact]
	public void HistoryDiffRebuildsTheStateOnTheClient()
	{
		var users = new UserTables();
		users.loadout.Add(5, new Loadout { account = 77, name = "l" });
		var items = new ItemTables();
		items.item.Add(40, new Item { name = "rifle" });
		var server = new HistoryTableSet<GameStateTables>(8, new Logger(10), new TablePacker { columnPatcher = { users = users, items = items } });
		var client = new HistoryTableSet<GameStateTables>(8, new Logger(10), new TablePacker { columnPatcher = { users = users, items = items } });
		var buffer = new byte[1 << 16];

		var v2 = Match();
		v2.Version = 2;
		server.PushRecordCopy(v2);
		server.PackDiff(0, 2, new BitPacker(buffer));
		var got2 = new GameStateTables();
		Assert.True(client.ApplyDiff(0, new BitPacker(buffer), got2));
		AssertSame(v2, got2);
		got2.Version = 2;
		client.PushRecordCopy(got2);

		var v3 = Match();
		v3.Version = 3;
		v3.health.AddReplace(20, new Health { ap = 0, hp = 35, lastDamageTime = 305, maxAp = 100, maxHp = 100 });
		v3.weapon.Delete(30);
		v3.weaponAmmo.Delete(30);
		v3.client.Add(11, new Client { team = 1, user = 78 });
		v3.avatar.Add(21, new Avatar { client = 11, spawnTime = 304, team = 1 });
		server.PushRecordCopy(v3);
		server.PackDiff(2, 3, new BitPacker(buffer));
		var got3 = new GameStateTables();
		Assert.True(client.ApplyDiff(2, new BitPacker(buffer), got3));
		AssertSame(v3, got3);

		// A diff against a version the client no longer holds is refused, not misread.
		Assert.False(client.ApplyDiff(1234, new BitPacker(buffer), new GameStateTables()));
	}

	// Prediction and rollback copy whole states (GameState.Copy, ApplyFullState) and merge them
	// through the generated DoCopyTableSet/DoMergeTableSet: every table must follow, the ones
	// only the game code uses (character, endurance, marker, sniperSway) too.
	[Fact]
	public void CopyAndMergeReachEveryTable()
	{
		var a = new GameStateTables();
		var b = new GameStateTables();
		foreach (var f in TableSet<GameStateTables>.TableFields)
		{
			((dynamic)f.GetValue(a)).Add(8UL);
			((dynamic)f.GetValue(b)).Add(7UL);
		}
		var c = new GameStateTables();
		c.Copy(a);
		c.Merge(b);
		foreach (var f in TableSet<GameStateTables>.TableFields)
			Assert.True(((ulong[])((dynamic)f.GetValue(c)).ids).Take(((ITable)f.GetValue(c)).Count).SequenceEqual(new ulong[] { 7, 8 }), f.Name);
		c.Copy(b);
		foreach (var f in TableSet<GameStateTables>.TableFields)
			Assert.True(((ulong[])((dynamic)f.GetValue(c)).ids).Take(((ITable)f.GetValue(c)).Count).SequenceEqual(new ulong[] { 7 }), f.Name);
	}

	// The match result is the match state packed whole (generated DoPackFull/DoUnpackFull), then
	// the possessions' health (GameMatchBase reads both from one stream). The three score tables
	// share a row type, so only their order keeps them apart.
	[Fact]
	public void MatchResultStreamKeepsEachTable()
	{
		var sent = new MatchStateTables();
		sent.liveScore.Add(10, new ClientScore { kills = 3, runDistance = 12.5f });
		sent.totalScore.Add(10, new ClientScore { kills = 40, score = 900 });
		sent.bestScore.Add(10, new ClientScore { kills = 7, headshots = 2 });
		sent.matchState.Add(1, new MatchState { matchMode = MatchMode.Finished, matchModeSwitchTime = 9000 });
		sent.clientMetaData.Add(10, new ClientMetaData { killSequence = 2 });
		var health = new Table<PossessionHealth>();
		health.Add(55, new PossessionHealth { health = 97 });
		var buffer = new byte[4096];
		var w = new BitPacker(buffer);
		TableSetPacker.PackFull(sent, w);
		TablePacker.PackFull(health, w);

		var got = new MatchStateTables();
		var gotHealth = new Table<PossessionHealth>();
		var r = new BitPacker(buffer);
		TableSetPacker.UnpackFull(got, r);
		TablePacker.UnpackFull(gotHealth, r);
		Assert.Equal(sent.liveScore.data.Take(sent.liveScore.count), got.liveScore.data.Take(got.liveScore.count));
		Assert.Equal(sent.totalScore.data.Take(sent.totalScore.count), got.totalScore.data.Take(got.totalScore.count));
		Assert.Equal(sent.bestScore.data.Take(sent.bestScore.count), got.bestScore.data.Take(got.bestScore.count));
		Assert.Equal(sent.matchState.data.Take(sent.matchState.count), got.matchState.data.Take(got.matchState.count));
		Assert.Equal(0, got.clientMetaData.count);
		Assert.Equal(97, gotHealth.GetCopy(55).health);
	}

	static void AssertSame(GameStateTables want, GameStateTables got)
	{
		foreach (var f in TableSetPackerFunctions<GameStateTables>.GetTableFields())
		{
			dynamic w = f.GetValue(want), g = f.GetValue(got);
			Assert.Equal(((ulong[])w.ids).Take((int)w.count), ((ulong[])g.ids).Take((int)g.count));
			for (int i = 0; i < w.count; i++)
				Assert.True(Equals(w.data[i], g.data[i]), f.Name);
		}
	}
}
