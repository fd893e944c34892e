// The MainMenu scene's part: on that scene's load, the menu's root with its behaviours and serialized fields, the
// model turner and the spawn point; and the menu job, which clicks through the menu and prints what it shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameClient.UI.MainMenu;
using GameClient.UI.MainMenu.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static partial class Program
{
    // Signs in as a new guest (the lobby stand-in must run), opens the menu, prints the screen, then presses each click
    // (the tutorial job's notation: a path, hold:PATH, release:PATH, joy:X,Y[,SECONDS], look:DX,DY, tap, drag:PATH,DX,DY,
    // type:PATH,TEXT, key:NAME, wait:SECONDS) and prints the screen, and in a match its state, again once the screen has
    // settled; the job ends when the application quits.
    static int Menu(string[] clicks)
    {
        PlayerLoopHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-client-menu-" + Environment.ProcessId);
        File.WriteAllText(Path.Combine(PlayerLoopHost.persistentDataPath, "tut"), "");
        SceneManager.sceneLoaded += MainMenuSceneLoaded;
        SceneManager.sceneLoaded += MapSceneLoaded;
        Transform canvas = CreateBootScene();
        if (!RunToMenu(canvas, 3000))
        {
            Console.WriteLine("the main menu did not open");
            return 1;
        }
        Settle();
        Console.WriteLine("=== main menu");
        Console.Write(PlayerLoopHost.Screen());
        foreach (string path in clicks)
        {
            bool found = false;
            // As the engine does, an exception in a click handler is logged and the frames go on.
            try { found = Press(path); }
            catch (Exception e) { Debug.LogException(e); found = true; }
            if (PlayerLoopHost.quitRequested)
            {
                Console.WriteLine("=== " + path + ": the application quit");
                return 0;
            }
            // A match's clock changes the screen every second: it runs on from the click's frames.
            if (GameClient.GameMatch.instance == null || GameClient.GameMatch.instance.IsFinished()) Settle();
            Console.WriteLine("=== " + path + (found ? "" : " (nothing there)"));
            Print();
        }
        return 0;
    }

    // The engine's scene-loaded callback: a load of the MainMenu scene creates its objects.
    public static void MainMenuSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "MainMenu") CreateMainMenuScene();
    }

    // Runs frames until the menu is open and its loading screen hidden; false if that does not happen in time.
    public static bool RunToMenu(Transform canvas, int maxFrames)
    {
        PlayerLoopHost.RunUntil(() => MainMenuApplication.Instance != null && canvas.Find("LoadingScreen") == null, maxFrames);
        return MainMenuApplication.Instance != null && canvas.Find("LoadingScreen") == null;
    }

    // Runs frames until the screen's print has stayed the same for two seconds of game time (fades, concealers and
    // lobby answers done), at most twenty seconds.
    public static void Settle()
    {
        string last = null;
        float since = Time.time, start = Time.time;
        while (Time.time - since < 2f && Time.time - start < 20f)
        {
            PlayerLoopHost.RunFrame();
            string now = PlayerLoopHost.Screen();
            if (now != last) since = Time.time;
            last = now;
        }
    }

    // The scene's root holds the application, the mobile view with its prefabs container, the 3D preview and the
    // menu's animator with its controller (the application wakes first); under it the model turner and the tooltips panel; the spawn point
    // at the scene's root.
    static void CreateMainMenuScene()
    {
        new GameObject("spawnPoint");
        var root = new GameObject("MainMenu");
        root.SetActive(false);
        root.AddComponent<Canvas>();
        root.AddComponent<MainMenuApplication>();
        root.AddComponent<MainMenuViewMobile>();
        var container = root.AddComponent<MainMenuPrefabsContainer>();
        root.AddComponent<PlayerModel3DView>();
        root.AddComponent<Animator>().runtimeAnimatorController = UnityEngine.Resources.Load<RuntimeAnimatorController>("Animators/MainMenu");
        root.AddComponent<GameClient.Network.Pinger>();
        new GameObject("Rotator", typeof(Rotator)).transform.SetParent(root.transform, false);
        var tooltips = new GameObject("TooltipsPanel");
        tooltips.transform.SetParent(root.transform, false);
        var statsTooltip = new GameObject("StatsTooltip*", typeof(RectTransform), typeof(CanvasGroup));
        statsTooltip.transform.SetParent(tooltips.transform, false);
        statsTooltip.SetActive(false);
        var textTooltip = new GameObject("TextTooltipBack*", typeof(RectTransform), typeof(CanvasGroup));
        textTooltip.transform.SetParent(tooltips.transform, false);
        textTooltip.SetActive(false);
        new GameObject("Text*", typeof(Text)).transform.SetParent(textTooltip.transform, false);
        tooltips.AddComponent<TooltipsPanelView>();

        string basePrefabs = (string)typeof(MainMenuView).GetField("BASE_PREFABS_PATH", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        foreach (FieldInfo field in typeof(MainMenuPrefabsContainer).GetFields())
        {
            object prefab = UnityEngine.Resources.Load(basePrefabs + PrefabNames[field.Name]);
            field.SetValue(container, field.FieldType == typeof(GameObject) ? prefab : ((GameObject)prefab).GetComponent(field.FieldType));
        }
        root.SetActive(true);
    }

    // The prefab view each of the container's fields points at, under MainMenuView.BASE_PREFABS_PATH.
    static readonly Dictionary<string, string> PrefabNames = new Dictionary<string, string>
    {
        ["TopPanelView"] = "TopPanel", ["UserInfoView"] = "UserInfo", ["LockView"] = "LockWindow",
        ["MessagesPanelView"] = "MessagesPanel", ["ChestOpenAnimationView"] = "ChestOpenAnimation",
        ["PremiumPanelView"] = "PremiumPanel", ["AdsView"] = "AdsPanel", ["MatchResultsView"] = "MatchResults",
        ["MatchSearchingView"] = "MatchSearching", ["PlayerModelPreloader"] = "3dPlayerModelPreloader",
        ["VersionPanel"] = "VersionPanel", ["AdsPanelOpenButton"] = "AdsPanelOpenButton", ["arsenalNew"] = "ArsenalNew",
    };
}
