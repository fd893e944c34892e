using System.Linq;
using BEPUutilities;
using Common;
using Common.Debug;
using Common.Game;
using Common.Lobby;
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
	// References go as positions in the referred tables; the profiles' ones in the item catalogue.
	[Fact]
	public void HistoryDiffRebuildsTheStateOnTheClient()
	{
		var users = new UserTables();
		users.loadout.Add(5, new Loadout { account = 77, name = "l" });
		var items = new ItemTables();
		foreach (ulong id in new ulong[] { 40, 100, 101, 102 }) items.item.Add(id, new Item { name = "i" + id });
		items.league.Add(300, new League { increaseRating = 10 });
		var server = new HistoryTableSet<GameStateTables>(8, new Logger(10), new TablePacker { columnPatcher = { users = users, items = items } });
		var client = new HistoryTableSet<GameStateTables>(8, new Logger(10), new TablePacker { columnPatcher = { users = users, items = items } });
		var buffer = new byte[1 << 16];

		var v2 = Match();
		v2.Version = 2;
		Send(server, client, 0, v2, buffer);

		var v3 = Match();
		v3.Version = 3;
		v3.health.AddReplace(20, new Health { ap = 0, hp = 35, lastDamageTime = 305, maxAp = 100, maxHp = 100 });
		v3.weapon.Delete(30);
		v3.weaponAmmo.Delete(30);
		v3.client.Add(11, new Client { team = 1, user = 78 });
		v3.avatar.Add(21, new Avatar { client = 11, spawnTime = 304, team = 1 });
		Send(server, client, 2, v3, buffer);

		// A diff against a version the client no longer holds is refused, not misread.
		Assert.False(client.ApplyDiff(1234, new BitPacker(buffer), new GameStateTables()));

		// In a match the profiles travel the same way: here an equip change and a repaired possession.
		var profiles = new HistoryTableSet<UserTables>(4, new Logger(10), new TablePacker { columnPatcher = { items = items } });
		var clientProfiles = new HistoryTableSet<UserTables>(4, new Logger(10), new TablePacker { columnPatcher = { items = items } });
		var p2 = ProfileModelTests.Profile();
		p2.Version = 2;
		Send(profiles, clientProfiles, 0, p2, buffer);
		var p3 = ProfileModelTests.Profile();
		p3.Version = 3;
		Functions.EquipPossession(p3, 21, 2, 12, EquipmentSlot.RightHand);
		p3.possessionHealth.AddReplace(10, new PossessionHealth { health = 35 });
		Send(profiles, clientProfiles, 2, p3, buffer);
	}

	static void Send<T>(HistoryTableSet<T> server, HistoryTableSet<T> client, int from, T sent, byte[] buffer) where T : TableSet<T>, new()
	{
		server.PushRecordCopy(sent);
		server.PackDiff(from, sent.Version, new BitPacker(buffer));
		var got = new T();
		Assert.True(client.ApplyDiff(from, new BitPacker(buffer), got));
		AssertSame(sent, got);
		got.Version = sent.Version;
		client.PushRecordCopy(got);
	}

	internal static void AssertSame<T>(T want, T got) where T : TableSet<T>, new()
	{
		foreach (var f in TableSetPackerFunctions<T>.GetTableFields())
		{
			dynamic w = f.GetValue(want), g = f.GetValue(got);
			Assert.Equal(((ulong[])w.ids).Take((int)w.count), ((ulong[])g.ids).Take((int)g.count));
			for (int i = 0; i < w.count; i++)
				Assert.True(Equals(w.data[i], g.data[i]), f.Name);
		}
	}
}
