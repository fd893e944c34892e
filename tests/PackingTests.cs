/*
 * Round-trips data through the packing layers. TableSetPacker.Diff writes the change from an acked
 * table set to a current one into a BitPacker, and Apply replays it against the same acked
 * baseline into a target set. PackFull and UnpackFull move whole sets one after another on a
 * single stream. RLE0 compresses and restores the raw bytes, BitPacker windows bound what is
 * written and read, and lobby messages travel through Pack, PackHeader and LobbyMessageParser.
 * Same compares only the live part of two tables.
 */
using System;
using System.Linq;
using Common;
using Common.Game;
using Common.Lobby;
using Common.Lobby.Protocol;
using Compressor;
using ES;
using Xunit;
using LobbyMessage = Common.Lobby.Protocol.Message;
using ProtocolUtility = Common.Lobby.Protocol.Utility;
using Beacon = Common.Game.Beacon;

public class PackingTests
{
	/// <summary>
	/// Only the first count ids and rows are compared, so whatever the arrays hold past count is
	/// ignored.
	/// </summary>
	static void Same<T>(Table<T> a, Table<T> b) where T : IComponent, new()
	{
		Assert.Equal(a.ids.Take(a.count), b.ids.Take(b.count));
		Assert.Equal(a.data.Take(a.count), b.data.Take(b.count));
	}

	/// <summary>
	/// Game-state tables are diffed and applied with a TablePacker whose column patcher holds user,
	/// item and card tables; they are empty here.
	/// </summary>
	static TablePacker GamePacker()
	{
		var tp = new TablePacker();
		tp.columnPatcher.users = new UserTables();
		tp.columnPatcher.items = new ItemTables();
		tp.columnPatcher.cards = new CardTables();
		return tp;
	}

	[Fact]
	public void MatchStateDiffTravelsCompressedAndApplies()
	{
		var acked = new MatchStateTables();
		acked.liveScore.Add(1, new ClientScore { kills = 3, flyDistance = 1.5f });
		acked.liveScore.Add(2, new ClientScore { kills = 5 });
		acked.matchState.Add(1, new MatchState { matchMode = MatchMode.Frozen, matchModeSwitchTime = 100 });
		var now = new MatchStateTables();
		now.Copy(acked);
		// The diff has to carry a deleted row, a new row and two replaced rows.
		now.liveScore.Delete(2);
		now.liveScore.Add(3, new ClientScore { kills = 1, aimTime = 77, runDistance = 2.25f });
		now.liveScore.AddReplace(1, new ClientScore { kills = 4, flyDistance = 1.5f });
		now.matchState.AddReplace(1, new MatchState { matchMode = MatchMode.Finished, matchModeSwitchTime = 200 });
		// This row exists only in now, yet into ends with none, so clientMetaData does not travel
		// in this diff.
		now.clientMetaData.Add(9, new ClientMetaData { killSequence = 2 });

		byte[] raw = new byte[4096], packed = new byte[4096];
		var p = new BitPacker(raw);
		TableSetPacker.Diff(new TablePacker(), acked, now, p);
		var rle = new RLE0();
		// Only the p.Length bytes the diff actually used are compressed.
		rle.Compress(raw, p.Length, new BitPacker(packed));
		// Sized to the uncompressed length, because Decompress is told exactly how many bytes to
		// fill.
		var received = new byte[p.Length];
		rle.Decompress(received, received.Length, new BitPacker(packed));
		var into = new MatchStateTables();
		// The diff carries only changes, so the target starts as a copy of the acked state.
		into.Copy(acked);
		TableSetPacker.Apply(new TablePacker(), acked, into, new BitPacker(received));
		Same(now.liveScore, into.liveScore);
		Same(now.matchState, into.matchState);
		Assert.Equal(0, into.clientMetaData.count);
	}

	[Fact]
	public void AchievementDiffAppliesByReflection()
	{
		var acked = new AchievementTables();
		acked.awardedClient.Add(1, new AwardedClient { client = 5, endTime = 10 });
		acked.awardedClient.Add(2, new AwardedClient { client = 6, endTime = 20 });
		acked.headShot.Add(1);
		var now = new AchievementTables();
		now.Copy(acked);
		now.awardedClient.Delete(1);
		now.headShot.Delete(1);
		// The negative endTime and the maximal client id test signed values and the full unsigned
		// range.
		now.awardedClient.AddReplace(2, new AwardedClient { client = 6, endTime = -20 });
		now.awardedClient.Add(3, new AwardedClient { client = ulong.MaxValue, endTime = 30 });
		now.kill.Add(3, new Kill { index = 2, victimPrimaryWeapon = 77 });
		var buf = new byte[1024];
		TableSetPacker.Diff(new TablePacker(), acked, now, new BitPacker(buf));
		// The target starts empty rather than as a copy of acked; it still ends equal to now
		// because every row left in now was either changed or added.
		var into = new AchievementTables();
		TableSetPacker.Apply(new TablePacker(), acked, into, new BitPacker(buf));
		Same(now.awardedClient, into.awardedClient);
		Same(now.kill, into.kill);
		Assert.Equal(0, into.headShot.count);
	}

	[Fact]
	public void GameStateReferencesTravelAsIndexIntoReferredIds()
	{
		var acked = new GameStateTables();
		acked.avatar.Add(2000000);
		acked.avatar.Add(2000001);
		acked.beacon.Add(2000005, new Beacon { owner = 2000001 });
		var now = new GameStateTables();
		now.Copy(acked);
		now.avatar.Add(2000002, new Avatar { spawnTime = 50 });
		now.beacon.AddReplace(2000005, new Beacon { owner = 2000002 });
		now.beacon.Add(2000006, new Beacon { owner = 2000000 });
		// Owners are sent as indexes into the avatar ids: 2000002 and 2000000 come back as
		// themselves, while 42 is no avatar and arrives as 0.
		now.beacon.Add(2000007, new Beacon { owner = 42 });

		var buf = new byte[4096];
		var p = new BitPacker(buf);
		TableSetPacker.Diff(GamePacker(), acked, now, p);
		var into = new GameStateTables();
		into.Copy(acked);
		TableSetPacker.Apply(GamePacker(), acked, into, new BitPacker(buf));
		Same(now.avatar, into.avatar);
		Assert.Equal(new ulong[] { 2000002, 2000000, 0 }, into.beacon.data.Take(into.beacon.count).Select(b => b.owner));

		var moved = new GameStateTables();
		moved.Copy(now);
		moved.beacon.AddReplace(2000005, new Beacon { owner = 2000000 });
		var same = new BitPacker(new byte[4096]);
		TableSetPacker.Diff(GamePacker(), now, now, same);
		var changed = new BitPacker(new byte[4096]);
		TableSetPacker.Diff(GamePacker(), now, moved, changed);
		// Moving one beacon to another existing avatar costs, over a diff with no changes, exactly
		// CalcUsedBits of the avatar count, the width of one index.
		Assert.Equal(Common.Utility.CalcUsedBits(now.avatar.count), changed.BitLength - same.BitLength);
	}

	// Table sets travel whole (generated DoPackFull/DoUnpackFull): the lobby's item catalogue, and the match
	// result, which is the match state then the possessions' health in one stream (GameMatchBase reads both).
	// The three score tables share a row type, so only their order keeps them apart.
	[Fact]
	public void FullPackRoundTripKeepsEachTable()
	{
		var items = new ItemTables();
		// A non-ASCII name, a null name, a negative limit and combined slot flags each have to
		// survive the trip.
		items.item.Add(5, new Item { name = "нож", possessionLimit = -1, slotMask = EquipmentSlot.RightHand | EquipmentSlot.Beacon });
		items.item.Add(9, new Item { name = null, possessionLimit = 3 });
		items.category.Add(2, new Category { name = "melee" });
		items.categoryMembership.Add(11, new CategoryMembership { item = 5, category = 2 });
		items.itemDisplayStats.Add(5, new ItemDisplayStats { item = 5, level = 2, characteristic3 = -0.1f });
		var sent = new MatchStateTables();
		sent.liveScore.Add(10, new ClientScore { kills = 3, runDistance = 12.5f });
		sent.totalScore.Add(10, new ClientScore { kills = 40, score = 900 });
		sent.bestScore.Add(10, new ClientScore { kills = 7, headshots = 2 });
		sent.matchState.Add(1, new MatchState { matchMode = MatchMode.Finished, matchModeSwitchTime = 9000 });
		sent.clientMetaData.Add(10, new ClientMetaData { killSequence = 2 });
		var health = new Table<PossessionHealth>();
		health.Add(55, new PossessionHealth { health = 97 });
		var buf = new byte[8192];
		var w = new BitPacker(buf);
		// Nothing in the stream marks where a set ends, so the reads below must follow the same
		// order as these writes.
		TableSetPacker.PackFull(items, w);
		TableSetPacker.PackFull(sent, w);
		TablePacker.PackFull(health, w);

		var got = new ItemTables();
		var gotMatch = new MatchStateTables();
		var gotHealth = new Table<PossessionHealth>();
		var r = new BitPacker(buf);
		TableSetPacker.UnpackFull(got, r);
		TableSetPacker.UnpackFull(gotMatch, r);
		TablePacker.UnpackFull(gotHealth, r);
		Same(items.item, got.item);
		Same(items.category, got.category);
		Same(items.categoryMembership, got.categoryMembership);
		Same(items.itemDisplayStats, got.itemDisplayStats);
		// A table left empty on the sending side arrives empty.
		Assert.Equal(0, got.weapon.count);
		Same(sent.liveScore, gotMatch.liveScore);
		Same(sent.totalScore, gotMatch.totalScore);
		Same(sent.bestScore, gotMatch.bestScore);
		Same(sent.matchState, gotMatch.matchState);
		// As in the diff, clientMetaData is not part of the full pack either.
		Assert.Equal(0, gotMatch.clientMetaData.count);
		Assert.Equal(97, gotHealth.GetCopy(55).health);
	}

	[Fact]
	public void RLE0RoundTripsZeroRunsAndRejectsOverlongRun()
	{
		var rle = new RLE0();
		// Sizes sit around the 255 and 256 boundaries, plus a large run; each size is tried as all
		// zeros and as two zero runs around two nonzero bytes.
		foreach (int n in new[] { 0, 1, 2, 3, 4, 255, 256, 257, 70000 })
			foreach (var src in new[] { new byte[n], new byte[n].Concat(new byte[] { 9, 0x80 }).Concat(new byte[n]).ToArray() })
			{
				var buf = new byte[src.Length * 2 + 16];
				var packed = new BitPacker(buf);
				rle.Compress(src, src.Length, packed);
				// A source of nothing but zeros, however long, must compress to at most 36 bits.
				if (src.Length == n && n > 0) Assert.True(packed.BitLength <= 2 * 17 + 2);
				// Filled with ones so the test fails unless decompression writes every zero
				// itself.
				var back = Enumerable.Repeat((byte)1, src.Length).ToArray();
				rle.Decompress(back, back.Length, new BitPacker(buf));
				Assert.Equal(src, back);
			}
		var run = new byte[8];
		rle.Compress(new byte[300], 300, new BitPacker(run));
		// A 300-zero run decoded into only 299 bytes overflows the output and must raise
		// FormatException.
		Assert.Throws<FormatException>(() => rle.Decompress(new byte[299], 299, new BitPacker(run)));
	}

	[Fact]
	public void BitPackerStaysInsideItsWindow()
	{
		var buf = new byte[] { 0xAA, 0, 0, 0xBB };
		// The window covers bytes 1 and 2 only; bytes 0 and 3 hold marker values that must stay
		// untouched.
		var w = new BitPacker(buf, 1, 2);
		w.PackSInt32(-3, 5);
		// Five bits plus eleven bits fill the window's sixteen bits exactly, so the next single
		// bit must throw.
		w.PackUInt32(0x7FF, 11);
		Assert.ThrowsAny<Exception>(() => w.PackByte(1, 1));
		Assert.Equal(0xAA, buf[0]);
		Assert.Equal(0xBB, buf[3]);
		var r = new BitPacker(buf, 1, 2);
		Assert.Equal(-3, r.UnpackSInt32(5));
		Assert.Equal(0x7FFu, r.UnpackUInt32(11));
		Assert.ThrowsAny<Exception>(() => r.UnpackByte(1));
	}

	[Fact]
	public void LobbyMessagesRoundTripThroughParser()
	{
		C2L.Init(false);
		L2C.Init(false);
		var toBattle = new C2L.ToBattle { messageId = 7, map = "dust", matchId = 1234567890123, pingAddr = new ulong[] { 0xC0A80001 }, pingMs = new[] { 42 } };
		var c = (C2L.ToBattle)RoundTrip(toBattle, (k, p) => C2L.unpackers[k](p));
		Assert.Equal(new object[] { 7UL, "dust", 1234567890123UL, 0xC0A80001UL, 42 }, new object[] { c.messageId, c.map, c.matchId, c.pingAddr.Single(), c.pingMs.Single() });

		// An enum, a true flag, a negative session number and long.MinValue test each field type
		// at an edge.
		var auth = new L2C.AuthorizationResult { messageId = 8, result = L2C.TransactionResult.Result.AuthenticationError, isNewUser = true, userId = 99,
			singupDate = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), sessionNum = -1, restoreSessionKey = long.MinValue };
		var a = (L2C.AuthorizationResult)RoundTrip(auth, (k, p) => L2C.unpackers[k](p));
		Assert.Equal(new object[] { 8UL, auth.result, true, 99UL, auth.singupDate, -1, long.MinValue },
			new object[] { a.messageId, a.result, a.isNewUser, a.userId, a.singupDate, a.sessionNum, a.restoreSessionKey });

		// The whole profile arrives in GetProfileResult as the same tables (LobbyNet copies them into Users).
		var profile = new L2C.GetProfileResult { messageId = 3, result = L2C.TransactionResult.Result.Success, userTables = ProfileModelTests.Profile() };
		var g = (L2C.GetProfileResult)RoundTrip(profile, (k, p) => L2C.unpackers[k](p));
		Assert.Equal(profile.result, g.result);
		GameStateModelTests.AssertSame(profile.userTables, g.userTables);
	}

	/// <summary>
	/// Packs the body after room left for the header, then writes the header at offset 0 with the
	/// kind and body length. The parser receives the total byte count, and available reaching 0
	/// shows it consumed exactly one whole message.
	/// </summary>
	static LobbyMessage RoundTrip<T>(T msg, Func<byte, BitPacker, LobbyMessage> unpacker) where T : LobbyMessage
	{
		var buf = new byte[8192];
		var p = new BitPacker(buf, MessageParser.MessageHeaderSize, buf.Length - MessageParser.MessageHeaderSize);
		ProtocolUtility.Pack(msg, p);
		ProtocolUtility.PackHeader(msg.Kind, (uint)p.Length, buf, 0);
		LobbyMessage got = null;
		var parser = new LobbyMessageParser(unpacker, m => got = m.message, 64);
		int available = p.Length + MessageParser.MessageHeaderSize;
		parser.Parse(buf, 0, buf.Length, ref available, null);
		Assert.Equal(0, available);
		return got;
	}
}
