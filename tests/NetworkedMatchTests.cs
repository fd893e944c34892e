/*
 * Two end-to-end tests of a networked match. The first builds a one-floor map with one spawn zone
 * and one spawn point, then starts a GameServer with a session for one user. It points the
 * client's Net at that server and runs a GameMatchWorker on its own thread, while the test thread
 * pumps net.Update and reads the worker's state under the worker's lock. The second boots the
 * whole client through ClientHost with a lobby that hosts a server on the "factory" map, plays
 * from the to-battle button to a zombie kill, and follows the match end back to the menu's award.
 * Dispose undoes the scene hooks, the server and Net for whichever test ran.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using Common.Game;
using Common.Game.Physics;
using GameClient;
using GameClient.UI.MainMenu;
using Xunit;

// The networked match: the client's GameMatchWorker and Net against the game server on loopback, and the whole way
// from the menu's to-battle button through the lobby server hosting the game server and back.
public class NetworkedMatchTests : IDisposable
{
	/// <summary>
	/// The same user, key and match id are handed to both AddSession and SetServer, so the client
	/// connects with the identity the server's session was registered under.
	/// </summary>
	const ulong User = 7, Key = 0x5EC0DE, MatchId = 31;
	GameServer.Server server;
	/// <summary>
	/// Readonly and created for every test instance, so Dispose kills it even in the menu test,
	/// which never starts it.
	/// </summary>
	readonly Net net = new Net { log = new Common.Debug.Logger(100) };
	readonly ItemTables items = new ItemTables();
	readonly CardTables cards = new CardTables();
	/// <summary>
	/// Stays null until the server raises MatchFinished; the first test polls it to know the server
	/// side has also ended.
	/// </summary>
	GameServer.MatchResult result;

	/// <summary>
	/// The catalogue is filled before the server and session are built, so the server's session and
	/// the client's LobbyNet copies share the same items and cards.
	/// </summary>
	void StartServer()
	{
		var profile = new UserTables();
		MatchSimulationTests.Catalogue(items, cards, profile, User);
		var map = new GameServer.MapData { scene = MatchSimulationTests.Floor() };
		MatchSimulationTests.Describe(map.physics);
		// The spawn point refers to this zone by its id, so the two keys must agree for the avatar
		// to find a place to appear.
		map.points.spawnZone.Add(4000000001, new SpawnZone { team = 1, radius = 3, deathTime = -1000 });
		map.points.spawnPoint.Add(4000000002, new SpawnPoint { position = new BEPUutilities.Vector3(0, 0.1f, 0), rotation = BEPUutilities.Quaternion.Identity, spawnZone = 4000000001 });
		// One avatar is enough to start, and the match lasts 1.5 after a 0.2 freeze, which lets
		// the first test see a whole match end within its polling window.
		map.settings.matchSettings.Add(1, new MatchSettings { mimimumAvatarsToStart = 1, freezeDuration = 0.2f, matchDuration = 1.5f });
		// Port 0 is passed here, and the real port is read back through server.Port when Net is
		// pointed at it.
		server = new GameServer.Server(0, map);
		server.MatchFinished += r => result = r;
		server.AddSession(MatchId, Key, User, profile, items, cards);

		net.Start();
		net.SetServer("127.0.0.1:" + server.Port, Key, User, MatchId);
		// The constructed object is not kept; the following lines reach it through
		// LobbyNet.instance.
		new GameClient.Network.LobbyNet();
		GameClient.Network.LobbyNet.instance.Items.Copy(items);
		GameClient.Network.LobbyNet.instance.Cards.Copy(cards);
		GameClient.Analytics.ClientAnalytics.instance = new GameClient.Analytics.ClientAnalytics(null);
		// WriteBepuDesc takes a file path, so the floor goes through a temporary file to become
		// the byte array SceneLoader reads, and the file is deleted once its bytes are in memory.
		string file = Path.GetTempFileName();
		PhyBepu.WriteBepuDesc(file, MatchSimulationTests.Floor());
		GameClient.Loaders.SceneLoader.ScenePhysics = File.ReadAllBytes(file);
		File.Delete(file);
	}

	public void Dispose()
	{
		// These handlers are added only by the menu test; removing a delegate that was never added
		// leaves a C# event unchanged, so the first test passes through here too.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= Program.MainMenuSceneLoaded;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= Program.MapSceneLoaded;
		// Null-conditional because StartServer assigns the server in one test and the menu test
		// assigns it in its own body.
		server?.Dispose();
		net.Kill();
	}

	[Fact]
	public void TheWorkerJoinsTheServersMatch_ItsAvatarSpawnsAndWalks_TheResultEndsIt()
	{
		StartServer();
		var worker = new GameMatchWorker(net, new MatchMonitor());
		worker.Start();
		var thread = new Thread(worker.ProcessMatch);
		thread.Start();
		// Polls up to 600 times with a 10 ms sleep, pumping Net each round and reading the
		// worker's state under LockObject because ProcessMatch writes it from the other thread;
		// false on timeout makes the surrounding Assert.True fail.
		Func<Func<bool>, bool> run = done => {
			for (int i = 0; i < 600; i++)
			{
				net.Update();
				lock (worker.LockObject)
					if (done())
						return true;
				Thread.Sleep(10);
			}
			return false;
		};
		Assert.True(run(() => worker.hideLoadingScreen && worker.localClientID != 0));
		Assert.Equal(User, worker.gamestate.tables.client.GetCopy(worker.localClientID).user);
		// Two team score rows arriving shows the server's match state has reached the client.
		Assert.True(run(() => worker.gamestate.matchState.teamScore.count == 2));

		worker.localInput.respawn = true;
		// The or-assignment raises respawn again on every poll while no avatar is known, so a
		// request consumed before the spawn is sent again.
		Assert.True(run(() => { worker.localInput.respawn |= worker.localAvatarID == 0; return worker.localAvatarID != 0; }));
		int spawned = worker.lastReceivedTime;
		worker.localInput.localAvatarId = worker.localAvatarID;
		worker.localInput.buttons = Common.Game.Input.Buttons.Forward;
		// Waits for the received time to pass the spawn time by more than 20, so the server has
		// had several updates to act on the held Forward button.
		Assert.True(run(() => worker.lastReceivedTime > spawned + 20));
		var seen = worker.gamestate.tables.transformation.GetCopy(worker.localAvatarID).position;
		Assert.InRange(seen.Z, 0.5f, 10f); // the server walked it on the client's commands

		Assert.True(run(() => worker.matchResultRecieved && result != null));
		Assert.Equal(MatchMode.Finished, worker.gamestate.matchState.matchState.GetCopy(1).matchMode);
		// Compared as a tuple so one assertion checks both the match id and the user's team.
		Assert.Equal((MatchId, 1UL), (result.matchId, result.users[User].team));
		// forceStop lets ProcessMatch return so that Join completes.
		worker.forceStop = true;
		thread.Join();
	}

	[Fact]
	public void ToBattleFromTheMenuPlaysTheServersMatch_ItsEndBringsTheAwardIntoTheProfile()
	{
		using (var host = new ClientHost())
		{
			host.ServeContent("ANDROID 1.0.0");
			host.StartLobby();
			var map = GameServer.MapData.Load(UnityEngine.PlayerLoopHost.resourcesPath, AppContext.BaseDirectory, "factory");
			// AddReplace overwrites whatever row 1 the loaded map already has; the ten-second
			// duration leaves time for a kill before the end.
			map.settings.matchSettings.AddReplace(1, new MatchSettings { mimimumAvatarsToStart = 1, freezeDuration = 0.2f, matchDuration = 10 });
			server = new GameServer.Server(0, map);
			host.Lobby.HostGames(server);
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += Program.MainMenuSceneLoaded;
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += Program.MapSceneLoaded;
			Assert.Null(host.Boot());
			Assert.True(Program.RunToMenu(host.Canvas, 600));
			var lobby = GameClient.Network.LobbyNet.instance;
			// Sums the amount over the profile's possessions whose item equals the 2 passed in;
			// with rows of 40 and 60 for that item it returns 100.
			Func<int> soft = () => lobby.Users.possession.FoldLeft(0, (int sum, ref Possession p, ulong item) => p.item == item ? sum + p.amount : sum, 2UL);
			int before = soft();

			Assert.True(ClientHost.Press("ToBattleButton(Clone)"));
			UnityEngine.PlayerLoopHost.RunUntil(() => GameClient.UI.MainMenu.MatchSearchingModel.ConfirmedScene != null, 300);
			Assert.Equal("factory", GameClient.UI.MainMenu.MatchSearchingModel.ConfirmedScene);
			UnityEngine.PlayerLoopHost.RunUntil(() => GameMatch.instance != null && GameMatch.instance.lastReceivedTime > 30, 1500);
			Assert.True(GameMatch.instance.localClientID != 0 && GameMatch.instance.lastReceivedTime > 30); // the server's state ticks in
			var feed = GameClient.Tutorial.DeathLog.Instance.GetComponent<UnityEngine.UI.Text>();
			UnityEngine.PlayerLoopHost.RunUntil(() => {
				var tables = GameMatch.instance.gamestate.tables;
				Transformation me, zombie;
				// Works as a chain of polls: each round taps until an avatar exists, then turns
				// the avatar toward the first zombie.
				if (GameMatch.instance.localAvatarID == 0) UnityEngine.PlayerLoopHost.PressMouseButton(); // a tap asks for the respawn
				if (tables.zombie.count > 0 && tables.transformation.TryGetCopy(GameMatch.instance.localAvatarID, out me) && tables.transformation.TryGetCopy(tables.zombie.ids[0], out zombie))
					GameMatch.instance.localInput.yaw = (float)(Math.Atan2(zombie.position.X - me.position.X, zombie.position.Z - me.position.Z) * 180 / Math.PI);
				return feed.text != "" && GameMatch.instance.gamestate.matchState.teamScore.GetCopy(1).score > 0;
			}, 1500);
			Assert.Equal("Guest1 [rifle] Zombie", feed.text); // auto-shoot kills the zombie in the sight: the server's death log
			Assert.Equal(10, GameMatch.instance.gamestate.matchState.teamScore.GetCopy(1).score); // the team's reward for a zombie
			UnityEngine.PlayerLoopHost.RunUntil(() => GameMatch.instance.IsFinished() && UnityEngine.PlayerLoopHost.FindByPath("ToMainMenuButton") != null, 1500);
			Assert.False(GameClient.UI.HUD.WeaponInfoPanel.Instance.IsVisible); // the finished match hides the weapon panel
			Assert.True(ClientHost.Press("ToMainMenuButton")); // the result screen's way back
			Func<string, string> label = path => UnityEngine.PlayerLoopHost.FindByPath("MatchResults*/Window*/" + path)?.GetComponent<UnityEngine.UI.Text>().text;
			// The wait covers every step of the return: the lobby's finish table, the changed
			// balance, the menu instance and a filled award label.
			UnityEngine.PlayerLoopHost.RunUntil(() => lobby.LastMatchFinishTable != null && soft() != before && MainMenuApplication.Instance != null && label("AwardText*") != "", 900);
			Assert.Equal(("MatchResultVictory", "+100 SoftCurrency  +0 HardCurrency"), (label("ResultText*"), label("AwardText*"))); // the results panel
			Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.Equal(lobby.CurrentMatchId, lobby.LastMatchFinishTable.matchId);
			Assert.Equal(before + 100, soft()); // 10:0, a win: the league's win bundle
			Assert.Equal(soft().ToString(), UnityEngine.PlayerLoopHost.FindByPath("TopPanel*/SoftPanel*/Amount*").GetComponent<UnityEngine.UI.Text>().text); // the menu's currencies
		}
	}
}
