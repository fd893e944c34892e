using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The boot scene as Program.CreateBootScene builds it, run on PlayerLoopHost's frame loop against a small content
// server on a free port; the client's Config (in a test copy of its Resources folder) points at it.
public class LauncherTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
    readonly int port;
    readonly List<string> requests = new List<string>();
    HttpListener server;
    Transform canvas;

    public LauncherTests()
    {
        PlayerLoopHost.Reset();
        System.Globalization.CultureInfo.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string resources = Path.Combine(dir, "Resources"), from = PlayerLoopHost.resourcesPath;
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(resources, Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.WriteAllText(to, File.ReadAllText(f).Replace("127.0.0.1:8080", "127.0.0.1:" + port));
        }
        PlayerLoopHost.resourcesPath = resources;
        PlayerLoopHost.persistentDataPath = Path.Combine(dir, "persistent");
        File.WriteAllText(Path.Combine(PlayerLoopHost.persistentDataPath, "tut"), "");
    }

    public void Dispose()
    {
        PlayerLoopHost.Reset();
        PlayerLoopHost.resourcesPath = null;
        server?.Close();
        Directory.Delete(dir, true);
    }

    void Serve(string version)
    {
        server = new HttpListener();
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        server.BeginGetContext(Answer, server);
        void Answer(IAsyncResult r)
        {
            HttpListenerContext c;
            try { c = server.EndGetContext(r); server.BeginGetContext(Answer, server); } catch (Exception) { return; }
            string path = c.Request.Url.AbsolutePath;
            lock (requests) requests.Add(path);
            string body = path == "/content_android/Version.txt" ? version
                : path == "/logger_control.config" ? "<LoggerConfig><LoggingMode>LogAll</LoggingMode><MinLevel>Info</MinLevel></LoggerConfig>" : null;
            c.Response.StatusCode = body == null ? 404 : 200;
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            c.Response.OutputStream.Write(data, 0, data.Length);
            c.Response.Close();
        }
    }

    // Returns the error window if Launcher opens one, else null once a scene is loaded.
    Transform Boot()
    {
        canvas = Program.CreateBootScene();
        return RunToSceneOrWindow();
    }

    Transform RunToSceneOrWindow() => Program.RunToSceneOrWindow(canvas, 300, out _);

    static string Texts(Transform window) => window.Find("Text*").GetComponent<Text>().text + " [" + window.Find("Button*/Text*").GetComponent<Text>().text + "]";

    [Fact]
    public void BootsThroughTheManagersToTheMainMenu()
    {
        Serve("ANDROID 1.0.0");
        Assert.Null(Boot());
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "/logger_control.config", "/content_android/Version.txt" }, requests);
        Assert.Equal("ANDROID 1.0.0", GameClient.Launcher.ClientVersionText);
        Assert.NotNull(GameClient.ClientLogger.Instance);
        Assert.NotNull(GameClient.Managers.GuiManager.Instance);
        Assert.Equal("http://127.0.0.1:" + port + "/content_android/", GameClient.Launcher.ConfigStorage.resourceUrl);
        Assert.NotNull(GameClient.Singleton.Instance);
        Assert.NotNull(GameClient.UI.MainMenu.ItemsManager.Instance);
    }

    [Fact]
    public void AnotherServerVersionOpensTheUpdateWindow()
    {
        Serve("ANDROID 2.0.0");
        Transform window = Boot();
        Assert.NotNull(window);
        Assert.Equal("Game update required [Update]", Texts(window));
        PlayerLoopHost.RunUntil(() => false, 3);
        Assert.Equal("", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void NoAnswerOpensTheRetryWindowWhoseButtonTriesAgain()
    {
        Transform window = Boot();
        Assert.NotNull(window);
        Assert.Equal("Network connection failed [Retry]", Texts(window));
        Assert.Equal("", SceneManager.GetActiveScene().name);

        Serve("ANDROID 1.0.0");
        window.Find("Button*").GetComponent<Button>().onClick.Invoke();
        PlayerLoopHost.RunFrame();
        Assert.Null(RunToSceneOrWindow());
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "/content_android/Version.txt" }, requests);
    }
}
