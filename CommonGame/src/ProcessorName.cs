using System;

namespace Common.Game
{
	/// <summary>Where a processor runs: Update is the client predicting its own avatar (GameMatchWorker),
	/// Match is a whole simulated match (single player, game server).</summary>
	[Flags]
	public enum ProcessorFlags
	{
		Update = 1,
		Match = 2,
	}

	/// <summary>
	/// Processors&lt;S&gt; runs the makers in the order of these values. The client names 4, 6 and 74 by
	/// number (GameMatchWorker), so those values are fixed; the rest follows what each step reads:
	/// input, spawning, states and character sheets, movement and physics, weapons, hits, damage and
	/// death, scoring. A name given after another with "= X" is the same processor under a second name.
	/// </summary>
	public enum ProcessorName
	{
		// 0-5 read nothing this tick makes.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] PrepareRandom = 0, // reseeds each avatar's RNG before any draw
		[ProcessorCondition(ProcessorFlags.Update)] UpdateLocalMegaCards = 1,
		[ProcessorCondition(ProcessorFlags.Match)] Corpse = 2,
		[ProcessorCondition(ProcessorFlags.Match)] DamageMarker = 3,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ProcessMatchInput = 4,
		// Without an avatar the client runs only this step, so that its command (and respawn) is still made.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] EndTick = ProcessMatchInput,
		[ProcessorCondition(ProcessorFlags.Match)] HitIndicator = 5,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ProduceInputActions = 6,
		// Spawn requests made this tick become avatars in the same tick: auto respawn queues, respawn
		// picks a point, create builds the avatar, PostCreateAvatars fills it once its sheet is computed.
		[ProcessorCondition(ProcessorFlags.Match)] AutoRespawnAvatars = 7,
		[ProcessorCondition(ProcessorFlags.Match)] RespawnAvatars = 8,
		[ProcessorCondition(ProcessorFlags.Match)] CreateAvatars = 9,
		[ProcessorCondition(ProcessorFlags.Match)] CreateZombies = 10, // requests of SpawnZombies, built a tick later
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ChangeBodyState = 11,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ChangeMoveState = 12,
		// The state and weapon cards pick the cards; the sheet is then rebuilt from the base sheet.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] CharacterStateCards = 13,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] WeaponCards = 14,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] AllWeaponUpgrades = 15,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] PrepareMegaCardsWeapon = AllWeaponUpgrades,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] UpdateMegaCards = 16,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] CopyFromBaseCharacterSheetValues = 17,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ComputeCharacterSheet = 18,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ApplyCards = ComputeCharacterSheet,
		[ProcessorCondition(ProcessorFlags.Match)] PostCreateAvatars = 19,
		// The weapon change takes its durations from the sheet just built (a new avatar's too), so
		// the aim card follows an aim change one tick later; aiming starts on the tick the weapon is ready.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] StartChangingWeapon = 20,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] SwitchWeapon = 21,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ShowWeapon = 22,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ChangeAimState = 23,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] AvatarMovement = 24,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] Endurance = 25,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] JumpCooldown = 26,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] Aiming = 27,
		// Reads this tick's aim progress and endurance.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] SniperSway = 28,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] Hands = 29,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ShootCooldown = 30,
		// Shock damping is set before the controllers read it.
		[ProcessorCondition(ProcessorFlags.Match)] InitShock = 31,
		[ProcessorCondition(ProcessorFlags.Match)] UpdateShock = 32,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] SetControllers = 33,
		// Single player runs it once more when its avatar appears, to line the controller up with the spawn.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ControlCorrection = SetControllers,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] UpdateCharacterControllers = 34,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] SyncControllers = 35,
		[ProcessorCondition(ProcessorFlags.Match)] UpdatePhysics = 36,
		[ProcessorCondition(ProcessorFlags.Match)] SyncPhysics = 37,
		[ProcessorCondition(ProcessorFlags.Match)] FallDamage = 38, // reads the fall speed SyncControllers wrote
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] StartReloadingWeapon = 39,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] CancelReloadingWeapon = 40,
		// The round count comes before the progress step, which ends a cycle once the clip is full.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] LogicalReloading = 41,
		// The client re-runs the count after rebuilding received sheets; a done count has countTime = MaxTime.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] UpdateReloadingMaxAmmo = LogicalReloading,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] Reloading = 42,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] WeaponTriggers = 43, // also drops last tick's shots
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] WeaponDirection = 44,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] WeaponShooting = 45,
		// Spread and kicks react to the shot effects stamped this tick; their rotations aim the next shot.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] Spread = 46,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] GunKick = 47,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] ViewKick = 48,
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] Knife = 49,
		[ProcessorCondition(ProcessorFlags.Match)] ThrowGrenade = 50,
		[ProcessorCondition(ProcessorFlags.Match)] PlaceMine = 51,
		[ProcessorCondition(ProcessorFlags.Match)] PlaceBeacon = 52,
		[ProcessorCondition(ProcessorFlags.Match)] BeaconDetection = 53,
		[ProcessorCondition(ProcessorFlags.Match)] TakeDrop = 54,
		// Everything that makes Damage rows runs before ScoreShots and ApplyDamage, which consume them.
		[ProcessorCondition(ProcessorFlags.Match)] CheckMine = 55,
		[ProcessorCondition(ProcessorFlags.Match)] KillMine = 56,
		[ProcessorCondition(ProcessorFlags.Match)] CheckGrenade = 57,
		[ProcessorCondition(ProcessorFlags.Match)] ProcessShotRaycasts = 58,
		[ProcessorCondition(ProcessorFlags.Match)] Explosion = 59,
		[ProcessorCondition(ProcessorFlags.Match)] Suicide = 60,
		[ProcessorCondition(ProcessorFlags.Match)] ScoreShots = 61,
		// Damage records who attacked whom (OnKill's rescues read it); ApplyDamage then spends the
		// rows on health, makes Death rows and clears them.
		[ProcessorCondition(ProcessorFlags.Match)] Damage = 62,
		[ProcessorCondition(ProcessorFlags.Match)] ApplyDamage = 63,
		// OnKill scores the Death rows before Death handles and clears them.
		[ProcessorCondition(ProcessorFlags.Match)] OnKill = 64,
		[ProcessorCondition(ProcessorFlags.Match)] Death = 65,
		[ProcessorCondition(ProcessorFlags.Match)] DestroyAvatar = 66, // the avatars Death marked
		[ProcessorCondition(ProcessorFlags.Match)] Regeneration = 67,
		[ProcessorCondition(ProcessorFlags.Match)] SpawnZones = 68,
		[ProcessorCondition(ProcessorFlags.Match)] StoreScoreInfo = 69,
		[ProcessorCondition(ProcessorFlags.Match)] UpdateTotalScore = 70,
		[ProcessorCondition(ProcessorFlags.Match)] UpdateKickWarning = 71,
		[ProcessorCondition(ProcessorFlags.Match)] SpawnZombies = 72,
		[ProcessorCondition(ProcessorFlags.Match)] ProduceCards = 73,
		// The last two read the tick's final state: camera offsets and the saved prediction.
		[ProcessorCondition(ProcessorFlags.Update | ProcessorFlags.Match)] CharacterController = 74,
		[ProcessorCondition(ProcessorFlags.Update)] SaveLocalAvatar = 75,
	}
}
