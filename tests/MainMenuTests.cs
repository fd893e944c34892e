/*
 * Boots the client against ClientHost's content and lobby servers until the main menu opens, then
 * drives the menu screens by pressing objects found by path. After each press it steps
 * PlayerLoopHost frames and checks the labels on screen and the client's profile. Tests that need
 * a changed profile write straight into the lobby's account tables through reflection
 * (LobbyProfile) and then call ReopenMenu. ReopenMenu resets the frame loop and boots again, so
 * the client reads those tables anew. The MainMenuSceneLoaded hook is added in the constructor and
 * removed in Dispose, so every MainMenu load in these tests goes through it.
 */
using System;
using System.Linq;
using GameClient;
using GameClient.Network;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.Purchasing;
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

    /// <summary>
    /// Only for objects already on screen: FindByPath's result is used without a null check.
    /// </summary>
    static string Label(string path) => PlayerLoopHost.FindByPath(path).GetComponent<Text>().text;

    [Fact]
    public void TheMenuOpensAfterSignInAndShowsTheProfilesCurrencies()
    {
        host.CreateBootScene();
        Assert.True(Program.RunToMenu(host.Canvas, 600));
        Profile profile = LobbyNet.instance.CurrentProfile;
        // All three top-panel labels must match the profile the lobby sent: soft currency, hard
        // currency and player name.
        Assert.Equal(profile.OwnedAmount(ItemsManager.Instance.SoftCurrencyId).ToString(), Label("TopPanel*/SoftPanel*/Amount*"));
        Assert.Equal(profile.HardCurrency.ToString(), Label("TopPanel*/HardPanel*/Amount*"));
        Assert.Equal(profile.PlayerName, Label("TopPanel*/NameObject*/PlayerName*"));
        // The home panels follow the match results' report that there is no award to show.
        Assert.Equal(profile.CurrentLoadout.Content[Common.EquipmentSlot.Weapon].Name, Label("EquipmentPreview/Equipment/Weapon/NameText"));

        // A loadout without a helmet still shows the slots after it.
        var users = LobbyProfile();
        // Deletes the head row from the lobby's own equip table; the menu opened again must still
        // list the body slot.
        users.equipped.Delete(users.equipped.First(e => e.slot == Common.EquipmentSlot.Head));
        ReopenMenu();
        Assert.Equal(LobbyNet.instance.CurrentProfile.CurrentLoadout.Content[Common.EquipmentSlot.Body].Name, Label("EquipmentPreview/Equipment/Body/NameText"));
    }

    // The screens below are pressed by their paths, as the example's menu job presses them.
    void OpenMenu()
    {
        // Calling this a second time in a test needs a PlayerLoopHost.Reset first, which
        // ReopenMenu does.
        host.CreateBootScene();
        Assert.True(Program.RunToMenu(host.Canvas, 600));
    }

    // The lobby's own tables of the one profile signed in, where matches leave their results.
    Common.UserTables LobbyProfile()
    {
        // Reads the lobby server's private accounts dictionary; Single requires exactly one
        // account, the one just signed in, and its users field holds that account's tables.
        var accounts = (System.Collections.IDictionary)typeof(LobbyServer.Server)
            .GetField("accounts", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(host.Lobby);
        object account = accounts.Values.Cast<object>().Single();
        return (Common.UserTables)account.GetType().GetField("users").GetValue(account);
    }

    // Rated matches have put the profile in league two; the menu opens again.
    void ReachLeagueTwo()
    {
        var users = LobbyProfile();
        // The row is copied, changed and written back with AddReplace, so the lobby keeps the new
        // league.
        var rating = users.rating.GetCopy(LobbyNet.instance.CurrentProfile.UserId);
        rating.league = 2;
        users.rating.AddReplace(LobbyNet.instance.CurrentProfile.UserId, rating);
        ReopenMenu();
    }

    // The menu opens again, as after a match, and reads the profile anew.
    void ReopenMenu()
    {
        // The frame loop is reset before booting again, as at the start of a test.
        PlayerLoopHost.Reset();
        OpenMenu();
    }

    // Presses each path in turn once it is on screen, a frame after the one before.
    static void Click(params string[] paths)
    {
        foreach (string path in paths)
        {
            // Press returns false when nothing on screen matches the path, and the assert then
            // reports that path; one frame runs between presses so the screen can react.
            Assert.True(ClientHost.Press(path), path);
            PlayerLoopHost.RunFrame();
        }
    }

    // Runs frames until the text at the path is the expected one (a lobby reply may take a few).
    static void WaitForText(string path, string expected)
    {
        // A missing object counts as not yet matching; after 300 frames Assert.Equal reports the
        // text actually shown, and Label throws if the object never appeared.
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath(path)?.GetComponent<Text>().text == expected, 300);
        Assert.Equal(expected, Label(path));
    }

    /// <summary>
    /// The header of the message panel, where errors and confirmations appear.
    /// </summary>
    const string MessageHeader = "MessagesPanel*/MessageBackImage*/HeaderText*";

    [Fact]
    public void ArsenalBuysAWeaponAndEquipsItInThePreview()
    {
        OpenMenu();
        Click("ArmoryButton", "PrimaryWeapon/PrimaryWeapon", "Content*/15/Button", "BuyRecipe/Button");
        // Buying item 15 leaves 300 soft currency, and the profile then holds a possession of it.
        WaitForText("SoftPanel*/Amount*", "300");
        Assert.NotEqual(0ul, LobbyNet.instance.CurrentProfile.QueryPossessionId(15));

        // The shotgun's day lease is paid in hard currency and equips it with its time left.
        Click("Content*/14/Button", "ToRentButton", "LeaseOptionButton(Clone)");
        // Hard currency starts at 50 (see the store test), so the lease leaves 30, a cost of 20.
        WaitForText("HardPanel*/Amount*", "30");
        WaitForText("DetailedItem*/TimerText", "23HoursShort 59MinutesShort");
        Assert.NotNull(PlayerLoopHost.FindByPath("14/EquippedMark"));
        Click("Content*/15/Button", "EquipInfoObject/Button");
        ulong carbine = LobbyNet.instance.CurrentProfile.QueryPossessionId(15);
        // Waits until the client's equip table holds the carbine before closing the arsenal, so
        // the preview reads the updated loadout.
        PlayerLoopHost.RunUntil(() => LobbyNet.instance.Users.equipped.Any(e => e.possession == carbine), 300);
        Click("ArsenalNew*/CloseButton*");
        WaitForText("EquipmentPreview/Equipment/Weapon/NameText", "carbine");
        Assert.Null(host.Canvas.Find("FatalErrorMessage(Clone)"));
    }

    [Fact]
    public void AModFitsTheRiflesSightSlot()
    {
        OpenMenu();
        // Opens item 10, its slot list and the first mod in it, then equips the mod.
        Click("ArmoryButton", "PrimaryWeapon/PrimaryWeapon", "Content*/10/Button", "Buttons*/Slot*(Clone)", "ModsList*/Content/ArsenalItemObject(Clone)/Button",
            "ModBuy*/EquipButton");
        // The Unequip button appears once the lobby has accepted the fitting.
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath("ModBuy*/UnequipButton") != null, 300);
        ulong scope = LobbyNet.instance.CurrentProfile.QueryPossessionId(40);
        Assert.True(LobbyNet.instance.Users.fittedWeaponModifier.Any(f => f.modifierPossession == scope));
        Assert.Null(host.Canvas.Find("FatalErrorMessage(Clone)"));
    }

    [Fact]
    public void NameChangeSetsAnOfferedNameAndAnEmptyOneShowsTheError()
    {
        OpenMenu();
        Click("OpenProfileButton*", "ChangeNicknameButton*");
        // Waits until the offered names have loaded; pressing OK before picking one sends an empty
        // name, which brings up the general error header.
        PlayerLoopHost.RunUntil(() => Label("RandomNames*/Name1/Text*") != "", 300);
        Click("NameChange(Clone)/OkButton*");
        WaitForText(MessageHeader, LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralHeader"));

        string offered = Label("RandomNames*/Name1/Text*");
        Click("RandomNames*/Name1", "NameChange(Clone)/OkButton*");
        // Picking Name1 and pressing OK closes the window, and the new name shows in the top panel
        // and in the profile.
        WaitForText("TopPanel*/NameObject*/PlayerName*", offered);
        Assert.Null(PlayerLoopHost.FindByPath("NameChange(Clone)"));
        Assert.Equal(offered, LobbyNet.instance.CurrentProfile.PlayerName);
    }

    [Fact]
    public void AQuestIsActivatedIntoASlotAndDeactivatedAfterTheWarning()
    {
        OpenMenu();
        Click("QuestPreview", "60/Quest/Button", "60/Info/Button");
        WaitForText("SlotList/60/Content/Progress", "progress: 0/3");

        // Deactivating shows a warning, which is confirmed with the button at
        // MessageButton(Clone)#2.
        Click("60/Content/DeactivateButton", "MessageButton(Clone)#2");
        // The slot shows its Empty child once the quest is gone.
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath("SlotList/60/Empty") != null, 300);
        Assert.NotNull(PlayerLoopHost.FindByPath("SlotList/60/Empty"));
        Assert.Equal(0ul, LobbyNet.instance.Users.accountAchievementQuest.First(q => q.quest == 60));
    }

    [Fact]
    public void AFinishedQuestsRewardIsClaimed()
    {
        OpenMenu();
        Click("QuestPreview", "60/Quest/Button", "60/Info/Button");
        WaitForText("SlotList/60/Content/Progress", "progress: 0/3");

        // The three kills the quest asks for, as the lobby records them in matches.
        LobbyProfile().grantedAchievement.Add(1000, new Common.GrantedAchievement { account = LobbyNet.instance.CurrentProfile.UserId, achievement = 1, amount = 3 });
        ReopenMenu();
        Click("QuestPreview", "60/Content/CompleteButton");
        // The reward text says 200, and soft currency ends at 1200, so it was 1000 before the
        // claim.
        WaitForText("SoftPanel*/Amount*", "1200");
        WaitForText("RewardsScreen(Clone)/Target(Clone)/Text", "soft_currency x200");
    }

    [Fact]
    public void TheStoreRefusesAnUnpaidPackAPaidOneIsCreditedAndPremiumIsBoughtWithIt()
    {
        OpenMenu();
        // The store starts unpaid, so the first purchase fails with the general error and hard
        // currency stays at 50.
        Click("HardPanel*/BankButton*", "BankView/BuyButton*");
        WaitForText(MessageHeader, LocalizationManager.instance.GetLocalizedValue("ErrorMessageGeneralHeader"));
        Assert.Equal("50", Label("HardPanel*/Amount*"));

        // Payment is switched on only for this purchase and switched off in finally, so later
        // tests again start with an unpaid store.
        StoreController.Pay(true);
        try
        {
            Click("BankView/BuyButton*");
            // The paid pack credits 100: 50 becomes 150.
            WaitForText("HardPanel*/Amount*", "150");
        }
        finally
        {
            StoreController.Pay(false);
        }

        // Premium is bought through the lobby, with hard currency.
        MainMenuApplication.Instance.View.BankView.Open(GameClient.UI.MainMenu.Views.BankView.ProductCategory.Premium);
        Click("BankView/BuyButton*");
        WaitForText(MessageHeader, "PremiumActivatedHeader");
        Assert.Equal("100", Label("HardPanel*/Amount*"));
    }

    [Fact]
    public void AChestOpensEarlyForHardCurrencyOrFreeInItsLastMinuteAndGivesItsContent()
    {
        OpenMenu();
        // A second chest, won in a match, has less than the level's free minute left.
        LobbyProfile().activeExtractor.Add(1000, new Common.ActiveExtractor
        {
            account = LobbyNet.instance.CurrentProfile.UserId, extract = 50, slot = 1, endTime = DateTime.UtcNow.AddSeconds(30)
        });
        // ReachLeagueTwo reopens the menu, so the client reads both the new chest and the new
        // league in one load.
        ReachLeagueTwo();
        Profile profile = LobbyNet.instance.CurrentProfile;
        int medkits = profile.OwnedAmount(30);
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath("ChestView(Clone)/Extractor0/Time/Text") != null, 300);
        Click("ChestView(Clone)/Extractor0");
        // Opening the first chest early costs 1 hard currency: 50 becomes 49, and the profile
        // gains one of item 30.
        WaitForText("OpenOptionsButtons/OpenNowButton/PriceText", "1");

        Click("OpenOptionsButtons/OpenNowButton");
        WaitForText("HardPanel*/Amount*", "49");
        Assert.Null(profile.QueryExtractor(0));
        Assert.Equal(medkits + 1, profile.OwnedAmount(30));
        WaitForText("RewardsScreen(Clone)/Target(Clone)/Text", "soft_currency x300");

        // The rewards screen is dismissed, then the second chest opens without payment: hard
        // currency stays at 49 and item 30 goes up by one again.
        Click("RewardsScreen(Clone)", "ChestView(Clone)/Extractor1");
        PlayerLoopHost.RunUntil(() => profile.QueryExtractor(1) == null, 300);
        Assert.Null(profile.QueryExtractor(1));
        Assert.Equal(medkits + 2, profile.OwnedAmount(30));
        Assert.Equal("49", Label("HardPanel*/Amount*"));
    }

    [Fact]
    public void TheProfileTabsShowTheLeagueTopAndTheLeaguesAward()
    {
        OpenMenu();
        Click("OpenProfileButton*");
        Assert.Contains("Nickname* \"" + LobbyNet.instance.CurrentProfile.PlayerName + "\"", PlayerLoopHost.Screen()); // the window fades in
        Click("LeaderboardsButton*");
        // The leaderboard's first row is the signed-in player at index 1.
        WaitForText("Content*/Item*(Clone)/Player*", LobbyNet.instance.CurrentProfile.PlayerName);
        Assert.Equal("1", Label("Content*/Item*(Clone)/Index*"));

        Click("LeaguesMapButton*");
        // The map shows 20 hard currency as league two's award.
        Assert.Equal("20", Label("LeagueAward2/Currency/Hard/Text"));
    }

    [Fact]
    public void TheAdsPanelSaysNoAdvertIsReadyAndCoversTheHomePanelsWhileOpen()
    {
        OpenMenu();
        Click("AdsPanelOpenButton*");
        // No advert is ready; while the panel is open the equipment preview is removed, and it
        // comes back after closing.
        Assert.Equal(LocalizationManager.instance.GetLocalizedValue("AdsNotReady"), Label("AdsPanel*/Text*"));
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath("EquipmentPreview") == null, 300);
        Assert.Null(PlayerLoopHost.FindByPath("EquipmentPreview"));

        Click("AdsPanel*/CloseButton*");
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath("EquipmentPreview") != null, 300);
        Assert.NotNull(PlayerLoopHost.FindByPath("EquipmentPreview"));
    }

    [Fact]
    public void TheMenuTutorialOfANewProfileTalksOverTheRadioUntilPressed()
    {
        // Setting step 1 before opening starts the menu tutorial; two presses of Continue end it
        // and save step 2.
        GameClient.Storage.PlayerPreferences.MainMenuTutorStep = 1;
        OpenMenu();
        Assert.Equal("TutorialRadioMsg1Step1", Label("RadioMessageBox/Text"));
        Assert.Equal("ClickToContinue", Label("TextBox/Text"));

        Click("MainMenu/ContinueButton");
        WaitForText("RadioMessageBox/Text", "TutorialRadioMsg2Step1");
        Click("MainMenu/ContinueButton");
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath("RadioMessageBox") == null, 300);
        Assert.Null(PlayerLoopHost.FindByPath("RadioMessageBox"));
        Assert.Equal(2, GameClient.Storage.PlayerPreferences.MainMenuTutorStep);
    }

    [Fact]
    public void SettingsKeepAnAcceptedChangeCancelTakesItBackAndTheButtonArrangerStoresADraggedButton()
    {
        OpenMenu();
        const string inverse = "SettingsWindow(Clone)/Window/TabPanel/ControlsTab/Container/InverseToggle";
        // Cancel undoes the toggled invert setting.
        Click("OptionsButton*", inverse, "SettingsWindow(Clone)/Window/Bottom/CancelButton");
        Assert.False(GameClient.Storage.PlayerPreferences.SettingsMouseInvert);

        const string staticJoystick = "SettingsWindow(Clone)/Window/TabPanel/ControlsTab/Container/StaticJoystickToggle";
        // Accept keeps both toggles; the later reopen and cancel leave the accepted static
        // joystick as it was.
        Click("OptionsButton*", inverse, staticJoystick, "SettingsWindow(Clone)/Window/Bottom/AcceptButton");
        Assert.True(GameClient.Storage.PlayerPreferences.SettingsMouseInvert);
        Click("OptionsButton*", "SettingsWindow(Clone)/Window/Bottom/CancelButton");
        Assert.True(GameClient.Storage.PlayerPreferences.SettingsStaticJoystick);

        float shootX = GameClient.Storage.PlayerPreferences.ShootButtonCoord.x;
        Click("OptionsButton*", "ArrangeButton");
        // Dragging the shoot button 100 to the right and accepting stores its x moved by exactly
        // 100.
        Assert.True(PlayerLoopHost.Drag("ShootButton", new Vector2(100, 0)));
        Click("ButtonArranger(Clone)/Window/Bottom/AcceptButton");
        Assert.Null(PlayerLoopHost.FindByPath("ButtonArranger(Clone)"));
        Assert.Equal(shootX + 100, GameClient.Storage.PlayerPreferences.ShootButtonCoord.x);
    }

    [Fact]
    public void TheAwardOfALeagueReachedIsTakenFromTheLeaguesMap()
    {
        OpenMenu();
        ReachLeagueTwo();

        Click("OpenProfileButton*", "LeaguesMapButton*", "LeagueAward2/Button");
        // The league two award adds 20 to the starting 50 hard currency, 70 in all, and also
        // grants a possession of item 70.
        WaitForText("HardPanel*/Amount*", "70");
        Assert.NotEqual(0ul, LobbyNet.instance.CurrentProfile.QueryPossessionId(70));
    }

    [Fact]
    public void AnItemNewInTheProfileIsMarkedNewUntilItsRowIsViewed()
    {
        OpenMenu();
        // A carbine has come into the profile while the menu was closed, as a match's award brings one.
        LobbyProfile().possession.Add(1000, new Common.Possession { account = LobbyNet.instance.CurrentProfile.UserId, item = 15, amount = 1 });
        ReopenMenu();
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath("ArmoryButton/MarkerNew") != null, 300);
        Assert.NotNull(PlayerLoopHost.FindByPath("ArmoryButton/MarkerNew"));

        Click("ArmoryButton", "PrimaryWeapon/PrimaryWeapon");
        Assert.NotNull(PlayerLoopHost.FindByPath("Content*/15/MarkerNew"));
        Click("Content*/15/Button");
        PlayerLoopHost.RunUntil(() => PlayerLoopHost.FindByPath("Content*/15/MarkerNew") == null, 300);
        Assert.Null(PlayerLoopHost.FindByPath("Content*/15/MarkerNew"));
    }
}
