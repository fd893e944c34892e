using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

// The boot scene as example/ builds it, run on the engine stand-in's frame loop against a small content and analytics
// server and the lobby server stand-in, each on a free loopback port; the client's Config (in a test copy of its Resources folder)
// points at them.
public sealed class ClientHost : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "client-host-" + Guid.NewGuid().ToString("N"));
    public readonly int contentPort = FreePort(), lobbyPort = FreePort();
    public readonly List<string> requests = new List<string>();
    /// <summary>The analytics posts' bodies, kept apart from the content requests.</summary>
    public readonly List<string> analyticsPosts = new List<string>();
    HttpListener content;
    public LobbyServer.Server Lobby { get; private set; }
    public Transform Canvas { get; private set; }

    public ClientHost()
    {
        PlayerLoopHost.Reset();
        System.Globalization.CultureInfo.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
        string resources = Path.Combine(dir, "Resources"), from = PlayerLoopHost.resourcesPath;
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(resources, Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            string text = File.ReadAllText(f), pointed = text.Replace("127.0.0.1:8080", "127.0.0.1:" + contentPort)
                .Replace("<lobbyPort>4000</lobbyPort>", "<lobbyPort>" + lobbyPort + "</lobbyPort>");
            if (pointed == text) File.Copy(f, to); // binary data (map physics, tables) as it is
            else File.WriteAllText(to, pointed);
        }
        PlayerLoopHost.resourcesPath = resources;
        PlayerLoopHost.persistentDataPath = Path.Combine(dir, "persistent");
        File.WriteAllText(Path.Combine(PlayerLoopHost.persistentDataPath, "tut"), "");
    }

    public void Dispose()
    {
        PlayerLoopHost.Reset();
        PlayerLoopHost.resourcesPath = null;
        content?.Close();
        Lobby?.Stop();
        Directory.Delete(dir, true);
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void ServeContent(string version)
    {
        content = new HttpListener();
        content.Prefixes.Add("http://127.0.0.1:" + contentPort + "/");
        content.Start();
        content.BeginGetContext(Answer, content);
        void Answer(IAsyncResult r)
        {
            HttpListenerContext c;
            try { c = content.EndGetContext(r); content.BeginGetContext(Answer, content); } catch (Exception) { return; }
            string path = c.Request.Url.AbsolutePath;
            if (path == "/track/")
            {
                lock (requests) analyticsPosts.Add(new StreamReader(c.Request.InputStream).ReadToEnd());
            }
            else
            {
                lock (requests) requests.Add(path);
            }
            string body = path == "/content_android/Version.txt" ? version
                : path == "/logger_control.config" ? "<LoggerConfig><LoggingMode>LogAll</LoggingMode><MinLevel>Info</MinLevel></LoggerConfig>"
                : path == "/track/" ? "1" : null;
            c.Response.StatusCode = body == null ? 404 : 200;
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            c.Response.OutputStream.Write(data, 0, data.Length);
            c.Response.Close();
        }
    }

    public void StartLobby()
    {
        Lobby = new LobbyServer.Server(lobbyPort);
        Lobby.Start();
    }

    /// <summary>Creates the boot scene and runs it: the error or reconnect window if one opens, else null once a scene is loaded.</summary>
    public Transform Boot()
    {
        CreateBootScene();
        return RunToSceneOrWindow();
    }

    public void CreateBootScene() => Canvas = Program.CreateBootScene();

    /// <summary>Runs frames until the object at the path is on screen, then presses it, as a user waits for it to show; false if it does not.</summary>
    public static bool Press(string path)
    {
        bool pressed = false;
        PlayerLoopHost.RunUntil(() => pressed = PlayerLoopHost.Click(path), 300);
        return pressed;
    }

    public Transform RunToSceneOrWindow() => Program.RunToSceneOrWindow(Canvas, 300, out _);
}
