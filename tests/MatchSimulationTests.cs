/*
 * Runs whole match ticks in tests without a server or client. Sim builds the physics scene from
 * Floor, fills the description tables with Describe and the card, item and profile tables with
 * Catalogue, and seeds a spawn zone, client 1 and one zombie spawn. It then builds the processor
 * list from the maker methods found on GameState, on itself and on the scene. Its input and action
 * makers share the cmd field, so the command written in the input step is the one that action
 * production reads. Each test presses buttons through Tick and checks table rows after a counted
 * number of ticks.
 */
using System;
using System.Linq;
using BEPUutilities;
using Common;
using Common.Game;
using Common.Game.Input;
using Common.Game.Physics;
using ES;
using Xunit;
using Command = Common.Game.Commands.Command;
using P = Common.Game.ProcessorName;

public class MatchSimulationTests
{
	// A TDM match on a floor with a wall 3 m behind the spawn and a pillar off to the right, one client
	// (team 1) with a rifle and a pistol, one zombie 6 m ahead. Its makers are what the worker supplies:
	// the client's command, its input actions, the shot raycasts.
	class Sim
	{
		public GameState gs;
		public GameModeTDM mode;
		public PhyBepuScene scene;
		public QueryExecutor qe = new QueryExecutor();
		public Processors<GameState> processors;
		/// <summary>
		/// Entity id written into every command as the mannequin it hit; the raycast processor runs
		/// the shot against it.
		/// </summary>
		public ulong aimAt;
		/// <summary>
		/// Counts calls of the restart callback handed to GameModeTDM.
		/// </summary>
		public int restarts;
		/// <summary>
		/// Buttons held down on every tick until reset, unlike the one-tick press given to Tick.
		/// </summary>
		public Buttons hold;
		/// <summary>
		/// Written by MakeInput's processor and read by MakeActions' processor within the same
		/// tick.
		/// </summary>
		Command cmd;
		Buttons buttons;

		public Sim(MatchMode matchMode = MatchMode.Gameplay)
		{
			var monitor = new MatchMonitor();
			var boss = new PhyBoss(monitor);
			boss.SetBackend(b => new PhyBepuBackend(b));
			var floor = Floor();
			scene = boss.backend.CreateScene(floor);
			scene.GeneratePhysicsProcessors(qe);
			gs = new GameState(monitor, new TableComparer(), boss.tables, new UserTables(), new ItemTables(), new CardTables(), new MatchStateTables(),
				new InputActionTables(), new NavAgentTables(), new AchievementTables(), null);
			// Moves ids drawn from Next up by ten million, clear of the small fixed ids (1001,
			// 1002, 92–94) this file adds by hand.
			gs.tables.gameEntity.nextID += 10000000;
			gs.MakeProcessorProduceCardsActions(qe);
			mode = new GameModeTDM(gs, qe, () => restarts++);
			mode.InitMatchState(gs.matchState);
			// The row is changed in a local and written back with AddReplace, which puts the
			// chosen mode into the table.
			var ms = gs.matchState.matchState.GetCopy(1); ms.matchMode = matchMode; gs.matchState.matchState.AddReplace(1, ref ms);

			var pd = gs.phyDescTables;
			Describe(pd);
			// Takes the description tables that Describe has just filled.
			scene.CreateShootSpace(floor, pd, qe);

			Catalogue(gs.items, gs.cards, gs.profiles, 1);
			// Runs after Catalogue so it sees the state cards added there.
			gs.ProduceCardsActions();

			T.spawnZone.Add(1001, new SpawnZone { team = 1, radius = 3, deathTime = -1000 });
			T.spawnPoint.Add(1002, new SpawnPoint { position = new Vector3(0, 0.1f, 0), rotation = Quaternion.Identity, spawnZone = 1001 });
			T.client.Add(1, new Client { user = 1, team = 1, mask = 1 });
			// Client 1 gets rows in both live and total score before AddClient registers it with
			// the mode.
			foreach (var t in new[] { gs.matchState.liveScore, gs.matchState.totalScore }) t.Add(1);
			gs.matchState.clientMetaData.Add(1);
			mode.AddClient(gs.matchState, 1);
			T.zombieDesc.Add(1, new ZombieDesc { maxHp = 100, height = 1.8f });
			// Spawns 6 m ahead of the spawn point, facing back along −Z toward it.
			T.spawnZombie.Add(T.gameEntity.Next(), new SpawnZombie { position = new Vector3(0, 0.1f, 6), direction = new Vector3(0, 0, -1), desc = 1 });
			// Builds one action per processor name that is active under the Match flags, taken
			// from the makers on GameState, this Sim and the scene.
			processors = new Processors<GameState>(new[] { typeof(GameState) }, new object[] { this, scene }, qe, ProcessorFlags.Match);
		}

		public GameStateTables T => gs.tables;
		/// <summary>
		/// The tests rely on this giving 0 while client 1 has no avatar.
		/// </summary>
		public ulong Avatar => T.avatar.First(a => a.client == 1);
		public ulong Weapon => T.currentWeapon.GetCopy(Avatar).weapon;
		public Reloading.State Reload => T.reloading.GetCopy(Weapon).state;
		public WeaponAmmo Ammo { get => T.weaponAmmo.GetCopy(Weapon); set => T.weaponAmmo.AddReplace(Weapon, ref value); }
		public Vector3 Pos(ulong id) => T.transformation.GetCopy(id).position;
		public int Hp(ulong id) => T.health.GetCopy(id).hp;
		/// <summary>
		/// Entry i is sampled after i + 1 ticks, because each entry ticks before it reads the
		/// state.
		/// </summary>
		public string[] Log(int n, Func<string> state) => Enumerable.Range(0, n).Select(i => { Tick(); return state(); }).ToArray();

		public void Tick(int n = 1, Buttons b = 0)
		{
			// The pressed buttons count only on the first of the n ticks, while held buttons count
			// on every tick.
			for (int i = 0; i < n; i++) { buttons = (i == 0 ? b : 0) | hold; gs.StartTick(); gs.RunProcessors(processors.actions); }
		}

		/// <summary>
		/// Advances time without running processors, so the mode's UpdateMatch and isMatchOver can
		/// be driven directly.
		/// </summary>
		public void Wait(int n) { for (int i = 0; i < n; i++) gs.StartTick(); }

		/// <summary>
		/// Respawn is refused for the first 3 s. The 20 ticks after the press let the new avatar
		/// settle.
		/// </summary>
		public void Spawn() { Tick(3.ToTicks()); Tick(1, Buttons.Respawn); Tick(20); }

		public void ShootDead(ulong zombie)
		{
			aimAt = zombie;
			// Stops at 20 shots or as soon as the zombie row is gone, whichever comes first.
			for (int i = 0; i < 20 && T.zombie.Exists(zombie); i++) Tick(1, Buttons.Shoot);
			Tick();
		}

		[ProcessorMaker(P.ProcessMatchInput)]
		public Action<GameState> MakeInput(QueryExecutor q) => g => cmd = new Command { client = 1, time = g.Time, observeTime = g.Time, buttons = buttons, hitMannequinID = aimAt, hitBoxType = HitBoxType.Head };
		[ProcessorMaker(P.ProduceInputActions)]
		public Action<GameState> MakeActions(QueryExecutor q)
		{
			var clear = GameState.MakeProcessorClearActions(q);
			var produce = GameState.MakeProducerInputActions(q);
			var respawn = GameState.MakeProcessorRespawnCommands(q);
			Buttons prev = 0;
			// prev holds the last tick's buttons, so the producer can tell a new press from a held
			// one.
			return g => { clear(g); produce(g, cmd, prev); respawn(g, cmd); prev = cmd.buttons; };
		}
		[ProcessorMaker(P.ProcessShotRaycasts)]
		public Action<GameState> MakeRaycasts(QueryExecutor q) => g => scene.processRaycastQuery(g, g.phyDescTables, new DebugTables(), t => g.tables);
		[ProcessorMaker(P.ProduceCards)]
		public Action<GameState> MakeCards(QueryExecutor q) => g => { };
		[ProcessorMaker(P.CharacterController)]
		public Action<GameState> MakeController(QueryExecutor q) => g => { };
	}

	// The client's own makers in GameMatchBase.
	class ClientMakers
	{
		/// <summary>
		/// These supply the two names that the Update flags need and the Match flags leave out.
		/// </summary>
		[ProcessorMaker(P.SaveLocalAvatar)] public Action<GameState> Save(QueryExecutor q) => g => { };
		[ProcessorMaker(P.UpdateLocalMegaCards)] public Action<GameState> Cards(QueryExecutor q) => g => { };
	}

	[Fact]
	public void TdmMatch_AvatarSpawnsOnRespawn_ShootsZombieDead_KillIsScored()
	{
		var m = new Sim();
		m.Tick(1, Buttons.Respawn);
		ulong zombie = m.T.zombie.First();
		Assert.NotEqual(0UL, zombie);
		// This press came before the 3 s had passed, so no avatar was made.
		Assert.Equal(0UL, m.Avatar); // no respawn in the first 3 s
		m.Tick(3.ToTicks() - 1);
		m.Tick(1, Buttons.Respawn);
		Assert.NotEqual(0UL, m.Avatar); // made on the tick of the command

		m.Tick(20);
		var at = m.T.transformation.GetCopy(zombie);
		var aside = at;
		// Moving the zombie 3 m along X takes its head box off the ray, so the claimed head hit
		// finds nothing.
		aside.position.X += 3;
		m.T.transformation.AddReplace(zombie, ref aside);
		m.aimAt = zombie;
		m.Tick(1, Buttons.Shoot);
		Assert.Equal(100, m.Hp(zombie)); // the ray passes the named hit box
		m.T.transformation.AddReplace(zombie, ref at);
		m.Tick(10);
		m.Tick(1, Buttons.Shoot);
		// At 6 m the zombie is inside weaponMinDistance 10, so a hit does 30; times
		// weaponDamageHead 2 gives 60, and 100 − 60 = 40.
		Assert.Equal(40, m.T.health.GetCopy(zombie).hp); // 30 within 10 m, double in the head
		m.ShootDead(zombie);
		Assert.False(m.T.zombie.Exists(zombie));
		Assert.True(m.T.corpse.Exists(zombie));
		var score = m.gs.matchState.liveScore.GetCopy(1);
		// One kill scores 10 for both the client and its team, with one death-log row.
		Assert.Equal((1, 10, 10, 1), (score.zombieKills, score.score, m.gs.matchState.teamScore.GetCopy(1).score, m.T.deathLog.count));
	}

	[Fact]
	public void Movement_MoveButtonsWalkTheAvatar_TheWallBehindStopsIt()
	{
		var m = new Sim();
		m.Spawn();
		var a = m.Avatar;
		m.hold = Buttons.Forward;
		m.Tick(30);
		var p = m.Pos(a);
		Assert.Equal(CharacterState.Move.Walk, m.T.characterState.GetCopy(a).move);
		// 30 ticks of walking forward are held under speedLimitForward 4.
		Assert.InRange(p.Z, 3f, 4f); // toward the zombie at up to 4 m/s
		Assert.InRange(p.X, -0.01f, 0.01f);
		m.hold = 0;
		m.Tick(15);
		Assert.Equal(CharacterState.Move.Idle, m.T.characterState.GetCopy(a).move);
		p = m.Pos(a);
		m.Tick(5);
		Assert.Equal(p, m.Pos(a));
		m.hold = Buttons.Backward;
		m.Tick(90);
		// The wall box spans z −4 to −3, so the 0.4 m capsule stops with its centre at −2.6.
		Assert.InRange(m.Pos(a).Z, -2.65f, -2.55f); // the wall's face at -3 less the radius
	}

	[Fact]
	public void WeaponChange_HidesThenShowsTheOther_AimPressedMeanwhileStartsWhenReady()
	{
		var m = new Sim();
		m.Spawn();
		var rifle = m.Weapon;
		Func<CharacterState.Aim> aim = () => m.T.characterState.GetCopy(m.Avatar).aim;
		m.Tick(1, Buttons.Aim);
		Assert.Equal(CharacterState.Aim.Aim, aim()); // at once when no change runs
		m.Tick(1, Buttons.ChangeWeapon);
		Assert.Equal((CharacterState.Aim.Idle, ChangingWeapon.State.Hide), (aim(), m.T.changingWeapon.GetCopy(rifle).state));
		m.Tick(1, Buttons.Aim);
		Assert.Equal(1, m.T.startDeferredAiming.count);
		// Each entry names the current weapon, its change state and the aim state.
		var log = m.Log(30, () => (m.Weapon == rifle ? "rifle " : "pistol ") + m.T.changingWeapon.GetCopy(m.Weapon).state + " " + aim());
		Assert.Equal(new[] { "rifle Hide Idle", "pistol Show Idle", "pistol Inactive Aim" }, log.Distinct());
		// hidden 0.3 s after the press (two ticks before the log), then shown in 0.5 s
		Assert.Equal((7, 22), (Array.IndexOf(log, "pistol Show Idle"), Array.IndexOf(log, "pistol Inactive Aim")));
		Assert.Equal(0, m.T.startDeferredAiming.count);
	}

	[Fact]
	public void Grenade_ExplodesAtItsTime_HurtsWhoIsInRange_NotWhoIsBehindThePillar()
	{
		var m = new Sim();
		var sheet = m.gs.cards.baseCharacterSheetParams.GetCopy(100);
		(sheet.regenerationCooldown, sheet.regenerationThreshold, sheet.regenerationAmount, sheet.regenerationTickTime) = (1, 40, 5, 1);
		(sheet.fallDamageSpeedMinimum, sheet.fallDamageSpeedMedium, sheet.fallDamageSpeedMaximum) = (10, 15, 20);
		m.gs.cards.baseCharacterSheetParams.AddReplace(100, ref sheet);
		m.Spawn();
		ulong a = m.Avatar, zombie = m.T.zombie.First();
		Func<float, int, ulong> grenade = (x, fuse) =>
		{
			var g = m.T.gameEntity.Next();
			// Does 40 within 1 m and 10 beyond 5 m.
			m.T.grenade.Add(g, new Common.Game.Grenade { owner = a, ownerClient = 1, minDamage = 10, maxDamage = 40, minDamageDistance = 5, maxDamageDistance = 1, explosionTime = m.gs.Time + fuse });
			m.T.transformation.Add(g, new Transformation { position = m.Pos(a) + new Vector3(x, 0, 2), rotation = Quaternion.Identity });
			return g;
		};
		// 2.5 m from the avatar, 4.3 m from the zombie; the pillar stands between the right one and the zombie
		ulong right = grenade(1.5f, 10), left = grenade(-1.5f, 20);
		m.Tick(9);
		Assert.Equal((true, 100, 100), (m.T.grenade.Exists(right), m.Hp(a), m.Hp(zombie)));
		m.Tick();
		Assert.Equal((false, true, 72, 100), (m.T.grenade.Exists(right), m.T.explosionEffect.count == 1, m.Hp(a), m.Hp(zombie)));
		m.Tick(9);
		Assert.True(m.T.grenade.Exists(left));
		m.Tick();
		Assert.Equal((44, 85), (m.Hp(a), m.Hp(zombie)));

		m.Tick(40); // regeneration resumes a second after the damage where hp stands, above its threshold too
		Assert.Equal(49, m.Hp(a));
	}

	[Fact]
	public void Processors_TakeOneMakerPerNameOfTheActiveFlags()
	{
		var m = new Sim();
		var types = new[] { typeof(GameState) };
		Func<ProcessorFlags, object[], Action<GameState>[]> make = (f, o) => new Processors<GameState>(types, o, m.qe, f).actions;
		// ClientMakers is passed here, but SaveLocalAvatar stays empty because its maker is not
		// taken under the Match flags.
		Assert.Null(make(ProcessorFlags.Match, new object[] { m, m.scene, new ClientMakers() })[(int)P.SaveLocalAvatar]);
		// Without ClientMakers, the Update flags leave a required name with no maker, which
		// throws.
		Assert.Equal("Processor UpdateLocalMegaCards is missing", Assert.Throws<NotImplementedException>(() => make(ProcessorFlags.Update, new object[] { m, m.scene })).Message);
		// Passing the Sim twice gives two makers for the same names.
		Assert.StartsWith("Multiple processors for ", Assert.ThrowsAny<Exception>(() => make(ProcessorFlags.Match, new object[] { m, m.scene, m })).Message);

		// The client predicts its avatar with what GameMatchBase calls by name, and no server step.
		var a = make(ProcessorFlags.Update, new object[] { m, m.scene, new ClientMakers() });
		foreach (var p in new[] { P.EndTick, P.ComputeCharacterSheet, P.UpdateReloadingMaxAmmo, P.AllWeaponUpgrades, P.UpdateMegaCards, P.SaveLocalAvatar })
			Assert.NotNull(a[(int)p]);
		foreach (var p in new[] { P.RespawnAvatars, P.ProcessShotRaycasts, P.ApplyDamage, P.OnKill, P.ProduceCards })
			Assert.Null(a[(int)p]);
	}

	[Fact]
	public void Reload_EmptyClipReloadsFull_OneByOneLoadsARoundPerCycle()
	{
		var m = new Sim();
		m.Spawn();
		Func<int, string[]> run = n => m.Log(n, () => m.Reload + " " + m.Ammo.ammoInClip);
		m.Ammo = new WeaponAmmo { ammoInClip = 0, ammoInInventory = 20 };
		var log = run(46); // an empty clip starts it; counted at 0.8 of the 1 s reload, done after 1.5 s
		// The clip goes from 0 to 5, with 5 rounds taken from the inventory of 20.
		Assert.Equal(new[] { "Full 0", "Full 0", "Full 5", "Full 5", "Inactive 5" }, new[] { 0, 23, 24, 44, 45 }.Select(i => log[i]));
		Assert.Equal(15u, m.Ammo.ammoInInventory);

		var sheet = m.gs.cards.baseCharacterSheetParams.GetCopy(100);
		sheet.reloadOneByOne = 1;
		m.gs.cards.baseCharacterSheetParams.AddReplace(100, ref sheet);
		m.Ammo = new WeaponAmmo { ammoInClip = 3, ammoInInventory = 2 };
		// With a clip of 3 and an inventory of 2, two cycles of one round each bring the clip to
		// 5.
		m.Tick(1, Buttons.Reload); // begin 0.3 s, cycles of 1 s counting at 0.8 s until the inventory is spent, end 0.3 s
		log = run(78);
		Assert.Equal(new[] { "Begin 3", "Cycle 3", "Cycle 3", "Cycle 4", "Cycle 4", "Cycle 5", "Cycle 5", "End 5", "End 5", "Inactive 5" },
			new[] { 7, 8, 31, 32, 61, 62, 67, 68, 76, 77 }.Select(i => log[i]));
	}

	[Fact]
	public void Suicide_CountsADeath_ThenTheAvatarComesBackAfter18s()
	{
		var m = new Sim();
		m.Spawn();
		var avatar = m.Avatar;
		// A beacon the avatar placed, with the rows the physics gives one but its mannequin.
		ulong beacon = m.T.gameEntity.Next();
		// Only the beacon, transformation and health rows are added; no mannequin.
		m.T.beacon.Add(beacon, new Common.Game.Beacon { owner = avatar });
		m.T.transformation.Add(beacon, new Transformation { position = new Vector3(0, 0, 1), rotation = Quaternion.Identity });
		m.T.health.Add(beacon, new Health { hp = 100, maxHp = 100 });
		m.Tick(1, Buttons.Suicide);
		Assert.Equal(0UL, m.Avatar);
		Assert.True(m.T.corpse.Exists(avatar));
		var score = m.gs.matchState.liveScore.GetCopy(1);
		// A suicide counts one death and gives no score.
		Assert.Equal((1, 0), (score.deaths, score.score));
		m.Tick(18.ToTicks() - 1);
		Assert.Equal(0UL, m.Avatar);
		Assert.False(m.T.beacon.Exists(beacon) || m.T.transformation.Exists(beacon) || m.T.health.Exists(beacon)); // it died with its owner
		m.Tick();
		Assert.NotEqual(0UL, m.Avatar);
	}

	[Fact]
	public void TdmMode_ScoresOnlyInGameplay_StartsWith4Avatars_EndsWhenTimeRunsOut()
	{
		var m = new Sim(MatchMode.WaitingForPlayers);
		var ms = m.gs.matchState;
		m.Spawn();
		var zombie = m.T.zombie.First();
		m.ShootDead(zombie);
		Assert.True(m.T.corpse.Exists(zombie));
		// No kill or team score is counted while the match is only waiting for players.
		Assert.Equal((0, 0), (ms.liveScore.GetCopy(1).zombieKills, ms.teamScore.GetCopy(1).score));

		Func<int, bool> update = n => { m.Wait(n); return m.mode.UpdateMatch(ms); }, over = n => { m.Wait(n); return m.mode.isMatchOver(m.gs); };
		Assert.False(update(0) || m.mode.IsFrozen(ms));
		// Avatars 92–94 for clients 2–4 make four, which freezes the match and starts a 5 s
		// countdown.
		for (ulong i = 2; i <= 4; i++) m.T.avatar.Add(90 + i, new Avatar { client = i });
		Assert.False(update(0));
		Assert.True(m.mode.IsFrozen(ms));
		Assert.False(update(5.ToTicks() - 1));
		Assert.Equal(0, m.restarts);
		Assert.True(update(1)); // the game restarts into gameplay
		Assert.Equal(1, m.restarts);
		// Gameplay lasts 240 s.
		Assert.False(m.mode.IsFrozen(ms) || over(240.ToTicks() - 1));
		Assert.True(over(1));
		int version = ms.Version;
		m.mode.FinishGameplay(ms);
		Assert.Equal(MatchMode.Finished, ms.matchState.GetCopy(1).matchMode);
		// FinishGameplay bumps the match state version exactly once.
		Assert.Equal(version + 1, ms.Version);
		Assert.True(m.mode.IsFrozen(ms));
	}

	// A floor with a wall 3 m behind the spawn and a pillar off to the right.
	internal static PhyBepuDesc[] Floor()
	{
		// Puts each box's bottom at y = −1, so the 1 m floor's top is y = 0. The pillar spans x
		// 0.7–1.2 and z 3.3–3.7.
		Func<float, float, float, float, float, PhyBepuDesc> box = (x, z, w, h, l) => new PhyBepuDesc { type = BepuEntityType.Box, position = new Vector3(x, h / 2 - 1, z), orientation = Quaternion.Identity, width = w, height = h, length = l };
		return new[] { box(0, 0, 200, 1, 200), box(0, -3.5f, 10, 5, 1), box(0.95f, 3.5f, 0.5f, 5, 0.4f) };
	}

	// The character controller and one head hit box.
	internal static void Describe(PhyDescTables pd)
	{
		pd.characterController.Add(5000000001, new Common.Game.Physics.CharacterControllerDesc { standHeight = 1.8f, radius = 0.4f, gravity = 20, acceleration = 10, friction = 6, stopSpeed = 1 });
		var stand = MannequinDesc.GetID(MannequinType.HumanoidStand);
		pd.mannequinDesc.Add(stand, new MannequinDesc { type = MannequinType.HumanoidStand, rotation = Quaternion.Identity });
		// A 0.3 m head box centred 1.6 m up the standing mannequin.
		pd.hitBoxDesc.Add(5500000001, new HitBoxDesc { mannequinDesc = stand, hitBoxType = HitBoxType.Head, position = new Vector3(0, 1.6f, 0), rotation = Quaternion.Identity, size = new Vector3(0.3f, 0.3f, 0.3f) });
	}

	// The state cards, a rifle and a pistol, and the account that has both equipped.
	internal static void Catalogue(ItemTables items, CardTables c, UserTables profiles, ulong account)
	{
		// Tests read and change these parameters under key 100.
		c.baseCharacterSheetParams.Add(100, new CharacterSheetParams {
			health = 100, avatarHeight = 1.6f, avatarHeightChangeSpeed = 100, enableToShootChangeSpeed = 10, weaponFireRate = 300, bulletsPerShot = 1,
			weaponAmmoInClip = 5, weaponAmmoInInventory = 20, weaponReloadDuration = 1, weaponReloadFullDuration = 1.5f, weaponReloadBeginDuration = 0.3f,
			weaponReloadEndDuration = 0.3f, weaponReloadActualPercent = 0.8f, weaponMinDistance = 10, weaponMaxDistance = 50,
			weaponDamageOnMinDistance = 30, weaponDamageOnMaxDistance = 10, weaponDamageHead = 2,
			weaponHideDuration = 0.3f, weaponShowDuration = 0.5f, speedLimitForward = 4, speedLimitBackward = 3 });
		ulong id = 200;
		// Ids start at 201 and count up, one card per state listed below.
		Func<ulong> card = () => { c.card.Add(++id, new Card { name = "weapon_" + id }); return id; };
		foreach (var s in new[] { CharacterState.Body.Normal, CharacterState.Body.Crouch }) c.cardBodyState.Add(card(), new CardBodyState { state = s });
		foreach (var s in new[] { CharacterState.Move.Idle, CharacterState.Move.Walk, CharacterState.Move.Run }) c.cardMoveState.Add(card(), new CardMoveState { state = s });
		foreach (var s in new[] { CharacterState.Aim.Idle, CharacterState.Aim.Aim }) c.cardAimState.Add(card(), new CardAimState { state = s });
		foreach (var n in new[] { "brandnew", "worn", "broken" }) c.card.Add(++id, new Card { name = "weapon_" + n });
		profiles.account.Add(account, new Account());
		profiles.loadout.Add(account, new Loadout { account = account });
		// Rifle 10 goes in the right hand and pistol 11 in the left. Possessions are 50 and 51,
		// and equip rows are 60 and 61.
		foreach (var w in new[] { (10UL, "rifle", EquipmentSlot.RightHand), (11UL, "pistol", EquipmentSlot.LeftHand) })
		{
			items.item.Add(w.Item1, new Item { name = w.Item2, slotMask = w.Item3 });
			c.card.Add(w.Item1, new Card { name = w.Item2 });
			profiles.possession.Add(w.Item1 + 40, new Possession { account = account, item = w.Item1, amount = 1 });
			profiles.possessionUpgrade.Add(w.Item1 + 40, new PossessionUpgrade { level = 1 });
			Common.Lobby.Functions.EquipPossession(profiles, w.Item1 + 50, account, w.Item1 + 40, w.Item3);
		}
	}
}
