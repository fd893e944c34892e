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
	internal static UserTables Profile()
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

	// Equipping fills one slot of one loadout; a modifier sits on one weapon per loadout.
	[Fact]
	public void EquipAndUnequipKeepToTheirSlotAndLoadout()
	{
		var u = Profile();
		Functions.EquipPossession(u, 21, 3, 10, EquipmentSlot.RightHand);
		Functions.EquipPossession(u, 22, 2, 12, EquipmentSlot.RightHand);
		Functions.EquipPossession(u, 23, 2, 11, EquipmentSlot.LeftHand);
		Assert.Equal(new ulong[] { 21, 22, 23 }, u.equipped.ids);
		Assert.Equal(12UL, u.equipped.GetCopy(22).possession);
		Functions.UnequipPossession(u, 2, EquipmentSlot.RightHand);
		Assert.Equal(new ulong[] { 21, 23 }, u.equipped.ids);

		Functions.EquipWeaponModifier(u, 30, 2, 10, 12);
		Functions.EquipWeaponModifier(u, 31, 3, 10, 12);
		Functions.EquipWeaponModifier(u, 32, 2, 11, 12);
		Assert.Equal(new ulong[] { 31, 32 }, u.fittedWeaponModifier.ids);
		Functions.UnequipWeaponModifier(u, 2, 10, 12);
		Assert.Equal(2, u.fittedWeaponModifier.count);
		Functions.UnequipWeaponModifier(u, 2, 11, 12);
		Assert.Equal(new ulong[] { 31 }, u.fittedWeaponModifier.ids);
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
}
