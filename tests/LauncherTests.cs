/*
 * Boots the client from the boot scene, stepping PlayerLoopHost frames against content and lobby
 * servers that ClientHost runs on local ports, and checks where the boot stops: the MainMenu
 * scene, an update window or a retry window. Boot returns null on the runs that reach MainMenu and
 * the window's transform when it stops on a window. Afterwards the tests check the paths the
 * content server was asked for, the launcher's static values, the analytics batch posted at
 * sign-in and, in one test, the return from a tutorial match. Each test disposes its own
 * ClientHost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The boot scene as Program.CreateBootScene builds it, run on PlayerLoopHost's frame loop against a small content server and the lobby
// server stand-in on free ports (ClientHost).
public class LauncherTests : IDisposable
{
    readonly ClientHost host = new ClientHost();

    public void Dispose() => host.Dispose();

    /// <summary>
    /// Reads a window as "body text [button caption]", for example "Game update required [Update]".
    /// </summary>
    static string Texts(Transform window) => window.Find("Text*").GetComponent<Text>().text + " [" + window.Find("Button*/Text*").GetComponent<Text>().text + "]";

    [Fact]
    public void BootsThroughTheManagersToTheMainMenu()
    {
        host.ServeContent("ANDROID 1.0.0");
        host.StartLobby();
        Assert.Null(host.Boot());
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // The first boot asks for exactly two paths, in this order: the logger config, then the
        // Android content version.
        Assert.Equal(new[] { "/logger_control.config", "/content_android/Version.txt" }, host.requests);
        Assert.Equal("ANDROID 1.0.0", GameClient.Launcher.ClientVersionText);
        Assert.NotNull(GameClient.ClientLogger.Instance);
        Assert.NotNull(GameClient.Managers.GuiManager.Instance);
        // The resource URL is built from the content server's port plus the content folder.
        Assert.Equal("http://127.0.0.1:" + host.contentPort + "/content_android/", GameClient.Launcher.ConfigStorage.resourceUrl);
        Assert.NotNull(GameClient.Singleton.Instance);
        Assert.NotNull(GameClient.UI.MainMenu.ItemsManager.Instance);
    }

    [Fact]
    public void AnotherServerVersionOpensTheUpdateWindow()
    {
        host.ServeContent("ANDROID 2.0.0");
        Transform window = host.Boot();
        Assert.NotNull(window);
        Assert.Equal("Game update required [Update]", Texts(window));
        // Three more frames leave the update window open and load no scene.
        PlayerLoopHost.RunUntil(() => false, 3);
        Assert.Equal("", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void NoAnswerOpensTheRetryWindowWhoseButtonTriesAgain()
    {
        // No content is served, so the version request fails and the retry window opens.
        Transform window = host.Boot();
        Assert.NotNull(window);
        Assert.Equal("Network connection failed [Retry]", Texts(window));
        Assert.Equal("", SceneManager.GetActiveScene().name);

        host.ServeContent("ANDROID 1.0.0");
        host.StartLobby();
        window.Find("Button*").GetComponent<Button>().onClick.Invoke();
        PlayerLoopHost.RunFrame();
        Assert.Null(host.RunToSceneOrWindow());
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // After the retry only the version request is recorded; the logger config is not asked for
        // again.
        Assert.Equal(new[] { "/content_android/Version.txt" }, host.requests);
    }

    [Fact]
    public void AnIdlePlayerKickedFromTheTutorialReachesTheSignedInMenuAndIsOfferedTheTutorialAgain()
    {
        host.ServeContent("ANDROID 1.0.0");
        host.StartLobby();
        // The tutorial marker is removed first; at the end of the test it must still be absent.
        string marker = Path.Combine(PlayerLoopHost.persistentDataPath, "tut");
        File.Delete(marker);
        // Both scene hooks are removed in finally so later tests run without them, even when an
        // assert fails.
        SceneManager.sceneLoaded += Program.TutorialSceneLoaded;
        SceneManager.sceneLoaded += Program.MainMenuSceneLoaded;
        try
        {
            host.CreateBootScene();
            // Waits up to 600 frames for a match to exist with a local avatar spawned.
            PlayerLoopHost.RunUntil(() => GameClient.GameMatch.instance != null && GameClient.GameMatch.instance.localAvatarID != 0, 600);
            Assert.Equal("mobile_tutorial", SceneManager.GetActiveScene().name);
            // The idle time runs out.
            typeof(GameClient.AFKKick).GetField("kickTime", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(UnityEngine.Object.FindObjectOfType<GameClient.AFKKick>(), Time.time);

            // After the idle kick the client must get back to the menu within 600 frames, still
            // signed in.
            Assert.True(Program.RunToMenu(host.Canvas, 600));
            Assert.True(GameClient.LoginManager.instance.SignedIn);
            Assert.False(File.Exists(marker));
        }
        finally
        {
            SceneManager.sceneLoaded -= Program.TutorialSceneLoaded;
            SceneManager.sceneLoaded -= Program.MainMenuSceneLoaded;
            // kickForBeingIdle is static, so it is reset here for the tests that follow.
            GameClient.AFKKick.kickForBeingIdle = false;
        }
    }

    [Fact]
    public void SignInSendsTheLoginBatchToTheAnalyticsServer()
    {
        host.ServeContent("ANDROID 1.0.0");
        host.StartLobby();
        Assert.Null(host.Boot());

        // The count is read under the lock taken on host.requests.
        PlayerLoopHost.RunUntil(() => { lock (host.requests) return host.analyticsPosts.Count > 0; }, 100);
        string post = Assert.Single(host.analyticsPosts);
        // The body is a single form field, data=, whose value is Base64-encoded JSON: an array of
        // events, each with an event name and a properties object.
        Assert.StartsWith("data=", post);
        using var batch = System.Text.Json.JsonDocument.Parse(Convert.FromBase64String(post.Substring(5)));
        var events = new List<string>();
        foreach (var e in batch.RootElement.EnumerateArray())
        {
            var properties = e.GetProperty("properties");
            events.Add(e.GetProperty("event").GetString() + " " + properties.GetProperty("distinct_id").GetString() + " " + properties.GetProperty("token").GetString());
        }
        string user = GameClient.Network.LobbyNet.instance.CurrentProfile.UserId + " " + GameClient.Launcher.ConfigStorage.MixpanelToken;
        // Exactly three events in this order, each carrying the signed-in user's id and the
        // configured token.
        Assert.Equal(new[] { "newPlayer " + user, "login " + user, "gameStarted " + user }, events);
    }
}
