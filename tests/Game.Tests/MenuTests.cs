/*
 * Checks the menu: the sound, music and notification toggles and their persistence, the privacy,
 * contact and shop buttons, and quitting from inside a level. Persistence is tested by reading
 * prefs.json from the first session's profile directory while that session is still open, then
 * passing its text as the second session's profile. In-level quitting reuses ShopTests' profile
 * and level-start helper.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests
{
    private const string Menu = "Fourth/MenuView/";
    /// <summary>
    /// Built from Menu, so the settings path moves with it.
    /// </summary>
    private const string Setting = Menu + "SettingPage/Buttons/";

    [Fact]
    public void TheSettingsFlipOnAndOffAndSurviveARestart()
    {
        string prefs;
        using (GameSession game = new GameSession())
        {
            game.Click("First/MapView/BottomArea/Menu/BtnMenu");
            game.Click(Menu + "Buttons/BtnSetting", 1.5f);
            // Each toggle must start ON and flip to OFF on one click.
            foreach (string button in new[] { "BtnSound", "BtnMusic", "BtnNotifiy" })
            {
                Assert.Equal("ON", game.Text(Setting + button + "/Text"));
                game.Click(Setting + button);
                Assert.Equal("OFF", game.Text(Setting + button + "/Text"));
            }
            // Turning music back on leaves the state to carry over: sound OFF, music ON,
            // notifications OFF.
            game.Click(Setting + "BtnMusic");
            Assert.Equal("ON", game.Text(Setting + "BtnMusic/Text"));
            prefs = File.ReadAllText(Path.Combine(game.ProfileDir, "prefs.json"));
        }
        using (GameSession game = new GameSession(prefs))
        {
            game.Click("First/MapView/BottomArea/Menu/BtnMenu");
            Assert.Equal("OFF", game.Text(Setting + "BtnSound/Text"));
            Assert.Equal("ON", game.Text(Setting + "BtnMusic/Text"));
            Assert.Equal("OFF", game.Text(Setting + "BtnNotifiy/Text"));
            // The restored sound setting must reach SoundManager, not just the label.
            Assert.False(Singleton<SoundManager>.Instance.GetSoundSwitch());
        }
    }

    [Fact]
    public void ShopPrivacyAndContactOpenTheirPages()
    {
        using GameSession game = new GameSession();
        game.Click("First/MapView/BottomArea/Menu/BtnMenu");
        game.Click(Menu + "Buttons/BtnPrivacy");
        Assert.StartsWith("Privacy Policy", game.Text("Fourth/PrivacyView/Body/Scroll View/Viewport/Content/Text"));
        game.Click("Fourth/PrivacyView/Body/BtnClose");
        Assert.False(game.Active("Fourth/PrivacyView"));

        game.Click(Menu + "Buttons/BtnContact");
        // Assert.Single fails unless exactly one URL was opened, and returns it for the prefix
        // check.
        Assert.StartsWith("mailto:feedback%40solitaire.example?subject=", Assert.Single(EngineHost.OpenedUrls));

        // The shop replaces the menu rather than opening on top of it.
        game.Click(Menu + "Buttons/BtnShop", 3);
        Assert.False(game.Active("Fourth/MenuView"));
        Assert.True(game.Active("Fourth/ShopView"));
    }

    [Fact]
    public void QuitInALevelAsksThenLeavesTheLevelForTheMap()
    {
        using GameSession game = new GameSession(ShopTests.InLevel);
        ShopTests.StartLevel4(game);
        game.Click(ShopTests.Game + "BottomUI/Menu/BtnMenu");
        // Inside a level the menu's quit button is labelled QUIT and asks for confirmation first.
        Assert.Equal("QUIT", game.Text(Menu + "Buttons/BtnQuit/Text"));
        game.Click(Menu + "Buttons/BtnQuit");
        Assert.Equal("Quit the level?", game.Text("Fourth/CommonView/Body/Title"));
        game.Click("Fourth/CommonView/Body/BtnGroup/BtnYes", 3);
        Assert.False(game.Active("Second/GameView"));
        Assert.True(game.Active("First/MapView"));
        // Leaving the level must not ask the engine to close the application.
        Assert.False(EngineHost.QuitRequested);
    }
}
