/*
 * Tests drive a client host through boot, sign-in and the lobby connection, then check the active
 * scene, the sign-in state and which windows are open. The constructor serves content and starts
 * the lobby, so every test begins with a reachable lobby unless it stops it. Dispose tears the
 * host down after each test. Tests advance frames with PlayerLoopHost until a condition holds or a
 * frame limit runs out, then assert, so a timeout shows up as a failed assertion.
 */
using System;
using GameClient;
using GameClient.Network;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// Sign-in, session restore and the reconnect window: the boot scene (ClientHost) against the lobby server stand-in.
public class SignInTests : IDisposable
{
    readonly ClientHost host = new ClientHost();

    public SignInTests()
    {
        host.ServeContent("ANDROID 1.0.0");
        host.StartLobby();
    }

    public void Dispose() => host.Dispose();

    /// <summary>
    /// Looks windows up on the host canvas by their instantiated name, which carries the "(Clone)"
    /// suffix.
    /// </summary>
    Transform Window(string name) => host.Canvas.Find(name + "(Clone)");

    [Fact]
    public void BootSignsInAndTheMainMenuStartsWithTheProfile()
    {
        LobbyNet before = LobbyNet.instance;
        host.CreateBootScene();
        // Keeping the earlier instance makes the wait end only on the LobbyNet that this boot
        // creates, not on one left over from before.
        PlayerLoopHost.RunUntil(() => LobbyNet.instance != before && LobbyNet.instance.LobbyClientCreated, 300);
        // Read before the items arrive: the models built from none are built again once they are in.
        Assert.Empty(ItemsManager.Instance.EquipItems);

        int possessions = -1;
        // Records the possession count at the moment a scene loads, so the check below proves the
        // profile was there when MainMenu started, not only later.
        UnityAction<Scene, LoadSceneMode> activated = (scene, mode) => possessions = LobbyNet.instance.Users.possession.count;
        SceneManager.sceneLoaded += activated;
        try
        {
            Assert.Null(host.RunToSceneOrWindow());
        }
        finally
        {
            // Unsubscribing in finally keeps the handler from outliving this test even if the run
            // throws.
            SceneManager.sceneLoaded -= activated;
        }
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(possessions > 0);
        Assert.True(LoginManager.instance.SignedIn);
        Assert.NotEmpty(ItemsManager.Instance.EquipItems);
    }

    [Fact]
    public void TheNextStartSignsInToTheSameProfile()
    {
        Assert.Null(host.Boot());
        ulong userId = LobbyNet.instance.CurrentProfile.UserId;
        // Resetting the loop between the two boots stands for restarting the client; an equal
        // UserId afterwards shows it signed in to the same profile again.
        PlayerLoopHost.Reset();
        Assert.Null(host.Boot());
        Assert.True(LoginManager.instance.SignedIn);
        Assert.Equal(userId, LobbyNet.instance.CurrentProfile.UserId);
    }

    [Fact]
    public void ADroppedConnectionIsRestoredAndARequestPendingAcrossTheDropGetsItsReply()
    {
        Assert.Null(host.Boot());
        LobbyNet lobbyNet = LobbyNet.instance;
        long sessionKey = lobbyNet.RestoreSessionKey;
        host.Lobby.DropConnections();
        // A result below the limit means the drop was seen before the frames ran out.
        Assert.True(PlayerLoopHost.RunUntil(() => !lobbyNet.Connected, 100) < 100);

        DateTime? serverTime = null;
        lobbyNet.GetServerTime(time => serverTime = time);
        bool autoReconnectShown = false;
        // The OR-assignment keeps the flag true once the window has appeared, because it may close
        // again before the server time arrives.
        PlayerLoopHost.RunUntil(() => (autoReconnectShown |= Window("AutoReconnectMessage") != null) && serverTime != null, 200);
        Assert.True(autoReconnectShown);
        Assert.NotNull(serverTime);
        Assert.True(lobbyNet.Connected);
        Assert.Equal(sessionKey, lobbyNet.RestoreSessionKey);
        PlayerLoopHost.RunFrame();
        Assert.Null(Window("AutoReconnectMessage"));
        Assert.Null(Window("ReconnectMessage"));
    }

    [Fact]
    public void AnAuthenticationFailureOnRestoreOpensTheReconnectWindowWhoseButtonSignsInAgain()
    {
        Assert.Null(host.Boot());
        LobbyNet lobbyNet = LobbyNet.instance;
        ulong userId = lobbyNet.CurrentProfile.UserId;
        long sessionKey = lobbyNet.RestoreSessionKey;
        // Forgetting sessions before the drop makes the restore with the old key fail
        // authentication.
        host.Lobby.ForgetSessions();
        host.Lobby.DropConnections();
        PlayerLoopHost.RunUntil(() => Window("ReconnectMessage") != null, 200);
        Assert.NotNull(Window("ReconnectMessage"));
        Assert.True(lobbyNet.RestoreConnectionAuthFailed);
        Assert.False(lobbyNet.Connected);

        Assert.True(PlayerLoopHost.Click("ReconnectMessage(Clone)"));
        PlayerLoopHost.RunUntil(() => LoginManager.instance.SignedIn, 200);
        Assert.True(LoginManager.instance.SignedIn);
        Assert.True(lobbyNet.Connected);
        Assert.Equal(userId, lobbyNet.CurrentProfile.UserId);
        // A full sign-in gets a new restore key, unlike the restored session above.
        Assert.NotEqual(sessionKey, lobbyNet.RestoreSessionKey);
        Assert.Null(Window("ReconnectMessage"));
    }

    [Fact]
    public void ASignInWithoutALobbyOpensTheReconnectWindowWhoseButtonSignsInOnceItIsUp()
    {
        host.Lobby.Stop();
        Transform window = host.Boot();
        Assert.Equal("ReconnectMessage(Clone)", window?.name);
        Assert.Equal("", SceneManager.GetActiveScene().name);

        host.StartLobby();
        Assert.True(PlayerLoopHost.Click("ReconnectMessage(Clone)"));
        PlayerLoopHost.RunFrame();
        Assert.Null(host.RunToSceneOrWindow());
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(LoginManager.instance.SignedIn);
    }
}
