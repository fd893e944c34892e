using System;
using GameClient.Network;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The main menu's screens, opened as the example's menu job opens them (ClientHost against the lobby server
// stand-in) and pressed by their paths.
public class MainMenuScreensTests : IDisposable
{
    readonly ClientHost host = new ClientHost();

    public MainMenuScreensTests()
    {
        host.ServeContent("ANDROID 1.0.0");
        host.StartLobby();
        Program.AddMainMenuScene();
        host.CreateBootScene();
        Assert.True(Program.RunToMenu(host.Canvas, 3000));
    }

    public void Dispose()
    {
        StoreController.Pay(false);
        host.Dispose();
    }

    // Presses each path in turn, a frame after the one before.
    static void Click(params string[] paths)
    {
        foreach (string path in paths)
        {
            Assert.True(PlayerLoopHost.Click(path), path);
            PlayerLoopHost.RunFrame();
        }
    }

    // Runs frames until the text at the path is the expected one (a lobby reply may take a few).
    static void WaitForText(string path, string expected)
    {
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath(path)?.GetComponent<Text>().text == expected, 300);
        Assert.Equal(expected, TextAt(path));
    }

    static string TextAt(string path) => PlayerLoopHost.FindByPath(path).GetComponent<Text>().text;

    const string MessageHeader = "MessagesPanel*/MessageBackImage*/HeaderText*";

    [Fact]
    public void ArsenalBuysAWeaponAndEquipsItInThePreview()
    {
        Click("ArmoryButton", "PrimaryWeapon/PrimaryWeapon", "Content*/15/Button*", "BuyRecipe/Button");
        WaitForText("SoftPanel*/Amount*", "300");
        Assert.NotEqual(0ul, LobbyNet.instance.CurrentProfile.QueryPossessionId(15));

        Click("EquipInfoObject/Button");
        ulong carbine = LobbyNet.instance.CurrentProfile.QueryPossessionId(15);
        PlayerLoopHost.RunUntil(() => LobbyNet.instance.Users.equipped.Any(e => e.possession == carbine), 300);
        Click("ArsenalNew*/CloseButton*");
        WaitForText("EquipmentPreview/Equipment/Weapon/NameText", "carbine");
    }

    [Fact]
    public void NameChangeSetsAnOfferedNameAndAnEmptyOneShowsTheError()
    {
        Click("OpenProfileButton*", "ChangeNicknameButton*");
        PlayerLoopHost.RunUntil(() => TextAt("RandomNames*/Name1/Text*") != "", 300);
        Click("NameChange(Clone)/OkButton*");
        WaitForText(MessageHeader, "ErrorMessageGeneralHeader");

        string offered = TextAt("RandomNames*/Name1/Text*");
        Click("RandomNames*/Name1", "NameChange(Clone)/OkButton*");
        WaitForText("TopPanel*/NameObject*/PlayerName*", offered);
        Assert.Null(PlayerLoopHost.FindByPath("NameChange(Clone)"));
        Assert.Equal(offered, LobbyNet.instance.CurrentProfile.PlayerName);
    }

    [Fact]
    public void AQuestIsActivatedIntoASlotAndDeactivatedAfterTheWarning()
    {
        Click("QuestPreview", "60/Quest/Button", "60/Info/Button");
        WaitForText("SlotList/60/Content/Progress", "progress: 0/5");

        Click("60/Content/DeactivateButton", "MessageButton(Clone)#2");
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath("SlotList/60/Empty") != null, 300);
        Assert.NotNull(PlayerLoopHost.FindByPath("SlotList/60/Empty"));
        Assert.Equal(0ul, LobbyNet.instance.Users.accountAchievementQuest.First(q => q.quest == 60));
    }

    [Fact]
    public void TheStoreRefusesAnUnpaidPackAndAPaidOneIsCredited()
    {
        Click("HardPanel*/BankButton*", "BankView/BuyButton*");
        WaitForText(MessageHeader, "ErrorMessageGeneralHeader");
        Assert.Equal("50", TextAt("HardPanel*/Amount*"));

        StoreController.Pay(true);
        Click("BankView/BuyButton*");
        WaitForText("HardPanel*/Amount*", "150");
    }
}
