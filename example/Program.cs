// The host's part: what the engine would do from a scene. It creates the objects a scene holds,
// sets their serialized fields, activates them and runs the engine stand-in's frame loop.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EditorCameraAnimator;

public static partial class Program
{
    static int Main(string[] args)
    {
        string job = args.Length > 0 ? args[0] : "camera-path";
        try
        {
            switch (job)
            {
                case "camera-path": return CameraPath();
                case "launcher": return BootScene();
                case "menu": return Menu(args.Skip(1).ToArray());
                case "tutorial": return Tutorial(args.Skip(1).ToArray());
                default:
                    Console.Error.WriteLine("usage: dotnet run --project example -- camera-path|launcher|menu|tutorial [clicks...]");
                    return 2;
            }
        }
        finally
        {
            // The engine closes: its objects are destroyed (a match stops its worker).
            PlayerLoopHost.Reset();
        }
    }

    // A camera flies along three waypoints; PerformanceCounter samples every frame and writes a CSV.
    static int CameraPath()
    {
        PlayerLoopHost.dataPath = Path.Combine(Path.GetTempPath(), "camera-path-" + Environment.ProcessId);
        CameraPathPoint last = null;
        foreach (var p in new[] { new Vector3(0, 0, 20), new Vector3(10, 0, 10), new Vector3(0, 0, 5) })
        {
            var point = new GameObject("Point").AddComponent<CameraPathPoint>();
            point.transform.position = p;
            point.nextPoint = last;
            last = point;
        }
        var camera = new GameObject("Camera");
        camera.SetActive(false);
        camera.AddComponent<PerformanceCounter.PerformanceCounter>();
        var mover = camera.AddComponent<CameraMover>();
        mover.pathPoint = last;
        mover.moveSpeed = 1f;
        mover.rotationSpeed = 5f;
        camera.SetActive(true);

        int frames = PlayerLoopHost.RunUntil(() => mover.pathPoint == null, 1000);
        Console.WriteLine($"camera reached {camera.transform.position} after {frames} frames");
        string csv = Directory.GetFiles(Path.Combine(PlayerLoopHost.dataPath, "PerfomanceLogs")).Single();
        Console.WriteLine(csv);
        Console.Write(File.ReadAllText(csv));
        return 0;
    }

    // The boot scene: Launcher with `singletons` (holding SingletonManager) and `googlePlayGames` (holding Google
    // sign-in) under it, and the canvas; the scenes it may load (the tutorial, MainMenu, a map) get their parts. Frames
    // run until the requested scene is loaded or a window opens (Launcher's error window, the sign-in's reconnect window
    // or a fatal error's); the log is printed as it goes. Without the 'tut' marker in persistent data the tutorial scene
    // is requested first.
    static int BootScene()
    {
        PlayerLoopHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-client");
        string marker = Path.Combine(PlayerLoopHost.persistentDataPath, "tut");
        Console.WriteLine("persistent data: " + PlayerLoopHost.persistentDataPath + (File.Exists(marker) ? "" : " (no 'tut' marker: tutorial first)"));
        SceneManager.sceneLoaded += TutorialSceneLoaded;
        SceneManager.sceneLoaded += MainMenuSceneLoaded;
        SceneManager.sceneLoaded += MapSceneLoaded;
        Transform canvas = CreateBootScene();
        int frames;
        Transform window = RunToSceneOrWindow(canvas, 900, out frames);
        if (window != null && window.name != "LaunchError(Clone)")
        {
            Console.WriteLine($"{window.name} after {frames} frames, signing in to the lobby at {GameClient.Launcher.ConfigStorage.lobbyAddress}:{GameClient.Launcher.ConfigStorage.lobbyPort}");
            return 1;
        }
        if (window != null)
        {
            Console.WriteLine($"error window after {frames} frames: {window.Find("Text*").GetComponent<Text>().text} [{window.Find("Button*/Text*").GetComponent<Text>().text}]");
            return 1;
        }
        PlayerLoopHost.RunUntil(() => false, 5);
        Console.WriteLine($"scene {SceneManager.GetActiveScene().name} loaded after {frames} frames");
        Console.Write(PlayerLoopHost.Screen());
        return SceneManager.GetActiveScene().name == "" ? 1 : 0;
    }

    // Creates the boot scene's objects, sets Launcher's serialized fields and activates it; returns the canvas.
    public static Transform CreateBootScene()
    {
        var canvas = new GameObject("MainCanvas", typeof(Canvas), typeof(GameClient.UI.MainCanvas));
        var root = new GameObject("Launcher");
        root.SetActive(false);
        var singletons = new GameObject("Singletons", typeof(GameClient.SingletonManager));
        singletons.transform.SetParent(root.transform, false);
        var googlePlayGames = new GameObject("GooglePlayGames");
        googlePlayGames.SetActive(false);
        googlePlayGames.AddComponent<GooglePlayGames.GooglePlayGamesLogin>();
        googlePlayGames.transform.SetParent(root.transform, false);
        var launcher = root.AddComponent<GameClient.Launcher>();
        foreach (var field in new[] { ("singletons", singletons), ("googlePlayGames", googlePlayGames) })
            typeof(GameClient.Launcher).GetField(field.Item1, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(launcher, field.Item2);
        root.SetActive(true);
        return canvas.transform;
    }

    // Runs frames until Launcher opens its error window, the sign-in's reconnect window or a fatal error's window opens
    // (returned) or the requested scene is loaded (null).
    public static Transform RunToSceneOrWindow(Transform canvas, int maxFrames, out int frames)
    {
        Transform window = null;
        frames = PlayerLoopHost.RunUntil(() => (window = canvas.Find("LaunchError(Clone)") ?? canvas.Find("ReconnectMessage(Clone)")
                ?? canvas.Find("FatalErrorMessage(Clone)")) != null
            || SceneManager.GetActiveScene().name != "" && !GameClient.Loaders.SceneLoader.Load, maxFrames);
        return window;
    }
}
