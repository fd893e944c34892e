using System;
using GameClient.Network;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The main menu: the boot scene (ClientHost) signs in to the lobby server stand-in, and the MainMenu scene's part as
// example/ builds it opens the menu.
public class MainMenuTests : IDisposable
{
    readonly ClientHost host = new ClientHost();

    public MainMenuTests()
    {
        host.ServeContent("ANDROID 1.0.0");
        host.StartLobby();
        SceneManager.sceneLoaded += Program.MainMenuSceneLoaded;
    }

    public void Dispose()
    {
        SceneManager.sceneLoaded -= Program.MainMenuSceneLoaded;
        host.Dispose();
    }

    static string Label(string path) => PlayerLoopHost.FindByPath(path).GetComponent<Text>().text;

    [Fact]
    public void TheMenuOpensAfterSignInAndShowsTheProfilesCurrencies()
    {
        host.CreateBootScene();
        Assert.True(Program.RunToMenu(host.Canvas, 600));
        Profile profile = LobbyNet.instance.CurrentProfile;
        Assert.Equal(profile.OwnedAmount(ItemsManager.Instance.SoftCurrencyId).ToString(), Label("TopPanel*/SoftPanel*/Amount*"));
        Assert.Equal(profile.HardCurrency.ToString(), Label("TopPanel*/HardPanel*/Amount*"));
        Assert.Equal(profile.PlayerName, Label("TopPanel*/NameObject*/PlayerName*"));
        // The home panels follow the match results' report that there is no award to show.
        Assert.Equal(profile.CurrentLoadout.Content[Common.EquipmentSlot.Weapon].Name, Label("EquipmentPreview/Equipment/Weapon/NameText"));
    }
}
