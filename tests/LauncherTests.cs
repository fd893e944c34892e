using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The boot scene as example/ builds it, run on the stand-in's frame loop against a small content server and the lobby
// server stand-in on free ports (ClientHost).
public class LauncherTests : IDisposable
{
    readonly ClientHost host = new ClientHost();

    public void Dispose() => host.Dispose();

    static string Texts(Transform window) => window.Find("Text*").GetComponent<Text>().text + " [" + window.Find("Button*/Text*").GetComponent<Text>().text + "]";

    [Fact]
    public void BootsThroughTheManagersToTheMainMenu()
    {
        host.ServeContent("ANDROID 1.0.0");
        host.StartLobby();
        Assert.Null(host.Boot());
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "/logger_control.config", "/content_android/Version.txt" }, host.requests);
        Assert.Equal("ANDROID 1.0.0", GameClient.Launcher.ClientVersionText);
        Assert.NotNull(GameClient.ClientLogger.Instance);
        Assert.NotNull(GameClient.Managers.GuiManager.Instance);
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
        PlayerLoopHost.RunUntil(() => false, 3);
        Assert.Equal("", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void NoAnswerOpensTheRetryWindowWhoseButtonTriesAgain()
    {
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
        Assert.Equal(new[] { "/content_android/Version.txt" }, host.requests);
    }
}
