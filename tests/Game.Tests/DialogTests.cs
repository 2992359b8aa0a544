/*
 * Tests for the shared dialog: the quit prompt with its Yes, No and Close buttons, and the video
 * offer that follows leaving the shop after a lost level. Each round reopens the dialog from the
 * same starting screen.
 */
using UnityEngine;
using Xunit;

public class DialogTests
{
    private const string Dialog = "Fourth/CommonView/Body/";

    [Fact]
    public void TheQuitDialogQuitsOnYesAndOnlyClosesOnNoOrClose()
    {
        using GameSession game = new GameSession();
        // Yes comes last because it sets EngineHost.QuitRequested, which the earlier rounds expect
        // to be false.
        foreach (string button in new[] { "BtnGroup/BtnNo", "BtnClose", "BtnGroup/BtnYes" })
        {
            game.Click("First/MapView/BottomArea/Menu/BtnMenu");
            game.Click("Fourth/MenuView/Buttons/BtnQuit");
            Assert.Equal("Quit the game?", game.Text(Dialog + "Title"));
            Assert.False(game.Active(Dialog + "BtnGroup/BtnOK"));
            game.Click(Dialog + button);
            Assert.False(game.Active("Fourth/CommonView"));
            Assert.Equal(button == "BtnGroup/BtnYes", EngineHost.QuitRequested);
        }
    }

    [Fact]
    public void AfterALostLevelsShopVisitTheVideoOfferReplaysOnOkAndCloseJustCloses()
    {
        using GameSession game = new GameSession(ShopTests.InLevel.Replace("{", "{\"is_abtest_true\": 1, "));
        ShopTests.StartLevel4(game);
        ShopTests.EmptyTheDeck(game);
        game.Click(ShopTests.Game + "BottomUI/BtnEndGame", 5);
        foreach (string button in new[] { "BtnClose", "BtnOK" })
        {
            game.Click("Third/OverView/Bg/Body/BtnGroup/REPLAY/Btn", 3);
            game.Click(ShopTests.Shop + "Glass/BtnClose");
            game.Click("Fourth/WatchVideoView/Body/" + button, 2);
            Assert.False(game.Active("Fourth/WatchVideoView"));
            // Close comes first because it leaves the result screen up for the next round's
            // REPLAY, while OK restarts level 4.
            Assert.Equal(button == "BtnClose", game.Active("Third/OverView"));
        }
        Assert.Equal("LEVEL 4", game.Text(ShopTests.Game + "TopArea/CurLv"));
        Assert.Equal("10", game.Text(ShopTests.Counter));
    }
}
