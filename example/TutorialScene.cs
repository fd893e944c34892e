// The tutorial scene's part: on the load of `mobile_tutorial` it creates what the scene holds (the match wrapper, the
// tutorial controller with the level's objects its fields name, the AFK kick, the tracer settings, the camera) and gives
// the level's clips their events. The tutorial job boots without the 'tut' marker, prints the HUD and the match state, presses the
// clicks given on the command line and runs the tutorial to the main menu.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameClient;
using GameClient.Tutorial;

public static partial class Program
{
    // The engine's scene-loaded callback: a load of the tutorial scene creates the tutorial level's objects.
    public static void TutorialSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "mobile_tutorial") CreateTutorialScene();
    }

    static Transform Place(string name, float x, float y, float z, Transform parent = null)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = new Vector3(x, y, z);
        return t;
    }

    static Animation AddClip(GameObject owner, float length, string eventName)
    {
        var clip = new AnimationClip { length = length };
        clip.AddEvent(new AnimationEvent { time = length, functionName = eventName });
        var animation = owner.AddComponent<Animation>();
        animation.clip = clip;
        return animation;
    }

    static Transform[] Route(string name, params float[] xz)
    {
        return Enumerable.Range(0, xz.Length / 2).Select(i => Place(name + i, xz[2 * i], 0, xz[2 * i + 1])).ToArray();
    }

    static void CreateTutorialScene()
    {
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
        camera.transform.position = new Vector3(0, 1.7f, 0);
        new GameObject("GameMatch", typeof(GameMatchWrapper));
        new GameObject("AFKKick", typeof(AFKKick));
        new GameObject("TracerManager", typeof(GameMatchWrapper).Assembly.GetType("GameClient.Managers.Game.TracerManager"));

        // The player wakes at the spawn point facing +z; the radio, the weapon, the door, the zombies' yard and the
        // car's street follow along z.
        Transform spawn = Place("PlayerSpawn", 0, 0, 0);
        var getUp = new GameObject("GetUp");
        getUp.SetActive(false);
        getUp.transform.SetParent(spawn, false);
        AddClip(getUp, 2f, "OnPlayerGetUp");
        var controller = getUp.AddComponent<TutorialController>();
        controller.preloadingCameraTransform = Place("PreloadingCamera", 0, 3, -4);
        controller.pointer = Place("Pointer", 0, 0, 0);
        controller.pointer.gameObject.SetActive(false);
        controller.radio = Place("Radio", 0, 0.8f, 3);
        controller.weapon = Place("Weapon", 0, 0.8f, 6);
        controller.door = Place("Door", 0, 1, 9);
        controller.doorAnimation = AddClip(getUp, 1f, "OnDoorOpen");
        controller.doorSound = controller.door.gameObject.AddComponent<AudioSource>();
        controller.doorCollider = Place("DoorCollider", 0, 0, 0.5f, controller.door).gameObject.AddComponent<CapsuleCollider>();
        controller.zombieTrigger = Place("ZombieTrigger", 0, 0, 11);
        controller.carTrigger = Place("CarTrigger", 0, 0, 30);
        controller.zombiePathTransforms0 = Route("ZombiePathA", -4, 16, -2, 14, 0, 12);
        controller.zombiePathTransforms1 = Route("ZombiePathB", 4, 17, 2, 15, 0.5f, 12.5f);
        controller.botPathTransforms0 = Route("BotPathA", -6, 26, -4, 22, -3, 20, -5, 20);
        controller.botPathTransforms1 = Route("BotPathB", -2, 26, -1, 22, -1, 20, 1, 20);
        controller.botPathTransforms2 = Route("BotPathC", 2, 26, 1, 22, 2, 20, 4, 20);
        controller.botPathTransforms3 = Route("BotPathD", 6, 26, 4, 22, 5, 20, 7, 20);
        controller.obstacle = Place("Obstacle", 8, 0, 18).gameObject.AddComponent<CapsuleCollider>();
        var car = Place("Car", 0, 0, 24).gameObject;
        controller.carAnimation = AddClip(getUp, 1.5f, "OnCarParked");
        controller.carParticles = car.AddComponent<ParticleSystem>();
        controller.carSound = car.AddComponent<AudioSource>();
        controller.worldAudio = new GameObject("WorldAudio", typeof(AudioSource));
        controller.actionMusic = new GameObject("ActionMusic").AddComponent<AudioSource>();
        controller.victorySound = new GameObject("VictorySound").AddComponent<AudioSource>();
        getUp.SetActive(true);
    }
}

public static partial class Program
{
    // The first start of a new install (an empty persistent data folder): the boot scene without the 'tut' marker loads
    // the tutorial. After the match shows, each click is pressed and the screen and the match state are printed; then
    // frames run until the main menu is open, and its screen is printed.
    // Clicks: a HUD object's path (a tap: pressed, held three frames, let go), hold:PATH and release:PATH,
    // joy:X,Y[,SECONDS] (the joystick, when shown, pushed to X,Y for half a second or the given time), look:DX,DY (one frame's drag), tap (the screen touched),
    // drag:PATH,DX,DY (an object dragged over five frames), type:PATH,TEXT (typed into an input field), key:NAME (a key pressed for a frame), wait:SECONDS.
    static int Tutorial(string[] clicks)
    {
        string folder = Path.Combine(System.IO.Path.GetTempPath(), "game-client-tutorial");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        PlayerLoopHost.persistentDataPath = folder;
        string marker = Path.Combine(PlayerLoopHost.persistentDataPath, "tut");
        SceneManager.sceneLoaded += TutorialSceneLoaded;
        SceneManager.sceneLoaded += MainMenuSceneLoaded;
        Transform canvas = CreateBootScene();
        int frames = PlayerLoopHost.RunUntil(() => canvas.Find("LaunchError(Clone)") != null
            || GameMatch.instance != null && GameMatch.instance.localAvatarID != 0 && GameMatch.instance.GetAvatarManager().LocalAvatarCamera != null, 3000);
        if (GameMatch.instance == null || GameMatch.instance.localAvatarID == 0)
        {
            Console.WriteLine($"no tutorial match after {frames} frames");
            return 1;
        }
        Console.WriteLine($"tutorial match after {frames} frames");
        Print();
        foreach (string click in clicks)
        {
            Console.WriteLine("> " + click);
            if (!Press(click))
            {
                Console.WriteLine("nothing at " + click);
                return 1;
            }
            Print();
        }
        bool menu = RunToMenu(canvas, 30 * 60);
        Console.WriteLine($"scene {SceneManager.GetActiveScene().name}{(menu ? ", menu open" : "")}; 'tut' marker {(File.Exists(marker) ? "written" : "missing")}");
        if (!menu)
            return 1;
        Settle();
        Console.Write(PlayerLoopHost.Screen());
        return 0;
    }

    static bool Press(string click)
    {
        string[] parts = click.Split(':');
        float[] values = parts.Length > 1 && (parts[0] == "joy" || parts[0] == "look" || parts[0] == "wait" || parts[0] == "drag")
            ? parts[1].Split(',').Skip(parts[0] == "drag" ? 1 : 0).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray() : null;
        switch (parts[0])
        {
            case "hold": return PlayerLoopHost.Click(parts[1]);
            case "release": return PlayerLoopHost.Release(parts[1]);
            case "drag":
                if (!PlayerLoopHost.Drag(parts[1].Split(',')[0], new Vector2(values[0], values[1]))) return false;
                break;
            case "type":
                int comma = parts[1].IndexOf(',');
                if (!PlayerLoopHost.TypeInto(parts[1].Substring(0, comma), parts[1].Substring(comma + 1))) return false;
                break;
            case "key": PlayerLoopHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1])); break;
            case "joy":
                if (PlayerLoopHost.FindByPath("JoystickArea") == null) return false;
                PlayerLoopHost.SetAxis("Horizontal", values[0]);
                PlayerLoopHost.SetAxis("Vertical", values[1]);
                float release = Time.time + (values.Length > 2 ? values[2] : 0.5f);
                PlayerLoopHost.RunUntil(() => Time.time >= release, 100000);
                PlayerLoopHost.SetAxis("Horizontal", 0);
                PlayerLoopHost.SetAxis("Vertical", 0);
                break;
            case "look":
                PlayerLoopHost.SetAxis("Mouse X", values[0]);
                PlayerLoopHost.SetAxis("Mouse Y", values[1]);
                PlayerLoopHost.RunFrame();
                PlayerLoopHost.SetAxis("Mouse X", 0);
                PlayerLoopHost.SetAxis("Mouse Y", 0);
                break;
            case "tap": PlayerLoopHost.PressMouseButton(); break;
            case "wait":
                float until = Time.time + values[0];
                PlayerLoopHost.RunUntil(() => Time.time >= until, 100000);
                return true;
            default:
                if (!PlayerLoopHost.Click(click)) return false;
                PlayerLoopHost.RunUntil(() => false, 3);
                PlayerLoopHost.Release(click);
                break;
        }
        PlayerLoopHost.RunUntil(() => false, 15);
        return true;
    }

    // The HUD screen, then the match: tick, the local avatar's position and health, its weapon's ammo, zombies alive.
    static void Print()
    {
        Console.Write(PlayerLoopHost.Screen());
        GameMatch match = GameMatch.instance;
        if (match == null)
            return;
        var tables = match.gamestate.tables;
        ulong avatar = match.localAvatarID;
        Common.Game.Transformation place;
        Common.Game.Health health;
        Common.Game.CurrentWeapon weapon;
        Common.Game.WeaponAmmo ammo = default(Common.Game.WeaponAmmo);
        tables.transformation.TryGetCopy(avatar, out place);
        tables.health.TryGetCopy(avatar, out health);
        bool armed = tables.currentWeapon.TryGetCopy(avatar, out weapon) && tables.weaponAmmo.TryGetCopy(weapon.weapon, out ammo);
        Console.WriteLine($"tick {match.gamestate.Time}, avatar {avatar} at {place.position} health {health.hp}/{health.maxHp}, ammo {(armed ? ammo.ammoInClip + "/" + ammo.ammoInInventory : "-")}, zombies alive {tables.zombie.count}");
    }
}
