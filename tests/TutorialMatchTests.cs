/*
 * Boots the client from its boot scene with the tutorial hook attached. It pumps the player loop
 * until a match exists and the local weapon has rounds, then presses the GUI shoot button until
 * the clip shrinks. Each test gets its own temporary data folder, which Dispose deletes after
 * unhooking.
 */
using System;
using System.IO;
using Common.Game;
using GameClient;
using GameClient.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The first start as example/ builds it: the boot scene without the 'tut' marker loads the tutorial, whose scene part
// starts the offline match.
public class TutorialMatchTests : IDisposable
{
    /// <summary>
    /// A unique name keeps each test's saved data apart.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "tutorial-tests-" + Guid.NewGuid().ToString("N"));

    public TutorialMatchTests()
    {
        PlayerLoopHost.Reset();
        PlayerLoopHost.persistentDataPath = dir;
        // A boot that went on to the menu (another test) left its network object behind.
        Net.instance = null;
    }

    public void Dispose()
    {
        // Unhooking stops later tests from loading the tutorial.
        SceneManager.sceneLoaded -= Program.TutorialSceneLoaded;
        PlayerLoopHost.Reset();
        Directory.Delete(dir, true);
    }

    static WeaponAmmo Ammo(GameMatch match)
    {
        // Stays default when there is no avatar or weapon yet.
        WeaponAmmo ammo = default(WeaponAmmo);
        CurrentWeapon weapon;
        if (match.gamestate.tables.currentWeapon.TryGetCopy(match.localAvatarID, out weapon))
            match.gamestate.tables.weaponAmmo.TryGetCopy(weapon.weapon, out ammo);
        return ammo;
    }

    [Fact]
    public void TutorialMatchStartsFromTheBootAndTheShootButtonFires()
    {
        SceneManager.sceneLoaded += Program.TutorialSceneLoaded;
        Program.CreateBootScene();
        // Gives up after 600 loop passes.
        PlayerLoopHost.RunUntil(() => GameMatch.instance != null && Ammo(GameMatch.instance).ammoInClip > 0, 600);
        GameMatch match = GameMatch.instance;
        Assert.NotNull(match);
        Assert.NotEqual(0UL, match.localAvatarID);
        Assert.Equal(2, match.gamestate.tables.zombie.count);
        uint loaded = Ammo(match).ammoInClip;

        var press = new PointerEventData(null);
        GuiManager.Instance.shootButton.GetComponent<IPointerDownHandler>().OnPointerDown(press);
        // The button is held until a round is spent, then released.
        PlayerLoopHost.RunUntil(() => Ammo(match).ammoInClip < loaded, 300);
        GuiManager.Instance.shootButton.GetComponent<IPointerUpHandler>().OnPointerUp(press);
        Assert.True(Ammo(match).ammoInClip < loaded);
    }
}
