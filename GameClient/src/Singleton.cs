/*
 * Owns the game and lobby network connections for the session. The constructor registers the
 * object with SingletonManager, so SingletonManager must exist first. Initialize then runs on a
 * later frame: it sets up the protocols and ads, publishes the game Net as
 * Common.Game.Net.instance for match code, and starts it. Update pumps both connections each frame
 * until Destroy shuts them down.
 */
using System;

using UnityEngine;
using UnityEngine.Advertisements;

using Common.Debug;
using static Common.Utility;
using Common.Lobby.Protocol;
using static Common.Game.Protocol;

using GameClient.UI;
using GameClient.Managers;
using Common.Game;
using Common.Lobby;
using GameClient.Storage;
using GameClient.Network;
using GameClient.Loaders;


namespace GameClient {
//This class is called Singleton, but actually it doesn't implement singleton pattern
public class Singleton : IInitializator, IUpdater, IDestructor {
    public static Singleton Instance;

    public ES.QueryExecutor QueryExecutor { get; private set; }

    private Common.Game.Net net;
    
	private LobbyNet lobbyNet;

    public Singleton() {
        Instance = this;

        SingletonManager.AddInitializator(this);
        SingletonManager.AddUpdater(this);
        SingletonManager.AddDestructor(this);
    }

    // Use this for initialization
    public void Initialize() {
        QueryExecutor = new ES.QueryExecutor(null);
        
        Common.Game.Protocol.Init(false);
		Common.Lobby.Protocol.L2C.Init(false);
		Common.Lobby.Protocol.C2L.Init(false);

		Common.Game.Protocol.LoadProtocolVersion();
        
        Advertisement.Initialize(Launcher.ConfigStorage.unityAdsGameId, false);

        // Needs ClientMonitor.instance, which the launcher's logger callback creates before this
        // object is constructed.
        net = new Common.Game.Net {
            log = ClientMonitor.instance.Log
        };
        Common.Game.Net.instance = net;
		lobbyNet = new LobbyNet();
		
		//Set progress for loading gui
		Launcher.ClientVersionText.Split('\n');

		net.Start();
        MainCanvas.AddProgress(0.2f);
    }

    public void Update() {
		net.Update();
		lobbyNet.Update();
		lobbyNet.ProcessIncomingMessagesAndCallbacks();
    }
	//This destructor IS NOT called when returning to menu
	public void Destroy() {
        // Only the registered instance tears down the connections.
        if(Instance != this) {
            return;
        }
		
		Instance = null;
        net.Kill();
		net = null;
		lobbyNet.Stop();
    }
}
}
