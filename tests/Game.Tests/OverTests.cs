/*
 * Plays level 7 to a win or a loss and checks the result screen: its stars, the cleared coins
 * counting up, and the NEXT, REPLAY, RETRY, DRETRY and TOMAP buttons. Win and Lose leave a session
 * on that screen and are shared with PigBankTests, which also uses Over and Body. Coins and State
 * read the live singletons on each access, so tests capture a value first and compare after a
 * click. Sessions start through PlayTests.StartLevel, whose 5000 coins less the 150 entry leave
 * 4850 after a loss.
 */
using System.Globalization;
using Xunit;

/// <summary>The result screen (OverView, OverController) after level 7 (no guide, no piggy bank; it costs 150).</summary>
public class OverTests
{
    public const string Over = "Third/OverView";
    /// <summary>
    /// Body and Btns end in a slash, so child names are appended directly.
    /// </summary>
    public const string Body = Over + "/Bg/Body/";
    public const string Btns = Body + "BtnGroup/";
    public const string ToPlay = "First/MapView/ToPlayLevel";
    // No rate dialog in place of the next level's dialog.
    public const string NoRate = ", \"has_click_rate\": 1";

    private static int Coins
    {
        get { return SingletonManager<CoinManager>.Instance.GetCoin(); }
    }

    private static GameState State
    {
        get { return EventSingleton<GameController>.Instance.state; }
    }

    private static int Num(GameSession game, string path)
    {
        // AllowThousands with the invariant culture reads a label such as "1,000" as 1000; a
        // non-numeric label throws.
        return int.Parse(game.Text(path), NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
    }

    // Plays the level to its end and waits for the result screen.
    internal static void Win(GameSession game)
    {
        game.PlayLevel();
        // Polls for at most 100 times 0.1 s, about 10 s, and does not assert; callers check which
        // screen appeared.
        for (int i = 0; i < 100 && !game.Active(Over); i++)
            game.Wait(0.1f);
    }

    // Draws the stock empty, then ends the game.
    internal static void Lose(GameSession game)
    {
        // Each draw waits 1.5 s, so a long stock makes this loop the slowest part of a losing
        // test.
        while (Singleton<GameModel>.Instance.bottomList.Count > 0)
            game.Click(PlayTests.Supply, 1.5f);
        game.Click(PlayTests.Game + "BottomUI/BtnEndGame", 3);
        Assert.StartsWith("OverView {fail}", game.Show(Over));
    }

    [Fact]
    public void AWinShowsItsStarsAndCountsTheLevelClearedCoinsUpIntoTheTotalAndTheCoinCounter()
    {
        using GameSession game = PlayTests.StartLevel(7);
        Win(game);
        Assert.StartsWith("OverView {win}", game.Show(Over));
        int stars = GlobalRunningData.starCount, collected = GlobalRunningData.singleCollected, cleared = GlobalRunningData.levelCleared;
        // Stars light left to right, so for example 2 stars must show L2 and M2 and hide R2.
        Assert.Equal(new[] { stars > 0, stars > 1, stars > 2 }, new[] { game.Active(Body + "L2"), game.Active(Body + "M2"), game.Active(Body + "R2") });
        Assert.False(game.Active(Body + "FAIL"));
        Assert.False(game.Active(Body + "Pig"));
        Assert.Equal(collected, Num(game, Body + "Text 50"));
        int coins = Coins;

        // Waits up to 100 times 0.05 s for the count to start, then catches it part way: above 0
        // and below the final amount.
        for (int i = 0; i < 100 && game.Text(Body + "Text 20") == "0"; i++)
            game.Wait(0.05f);
        Assert.InRange(Num(game, Body + "Text 20"), 1, cleared - 1);
        // While counting, the total tracks collected plus whatever has been counted so far.
        Assert.Equal(collected + Num(game, Body + "Text 20"), Num(game, Body + "Text 1000"));
        // After 3 s the count has finished and the cleared coins are both shown in the counter and
        // added to the balance.
        game.Wait(3);
        Assert.Equal(cleared, Num(game, Body + "Text 20"));
        Assert.Equal(collected + cleared, Num(game, Body + "Text 1000"));
        Assert.Equal(coins + cleared, Coins);
        Assert.Equal(Coins, Num(game, "Fourth/CoinView/Top/CoinGroup/CoinNum"));
        Assert.True(game.Active(Btns + "NEXT") && game.Active(Btns + "REPLAY"));
    }

    [Fact]
    public void EndGameSendsTheTableOffAndShowsTheLossWithReplayForItsCostAndRetry()
    {
        using GameSession game = PlayTests.StartLevel(7);
        Lose(game);
        Assert.Equal(GameState.Over, State);
        Assert.StartsWith("GameView {Game_View_Out}", game.Show(PlayTests.Game));
        // A loss leaves the unlocked level at 7.
        Assert.Equal(7, GameData.GetInstance().GetInt("unlock_level", 1));
        Assert.True(game.Active(Body + "FAIL"));
        Assert.False(game.Active(Body + "L2") || game.Active(Btns + "NEXT") || game.Active(Btns + "DRETRY") || game.Active(Btns + "TOMAP"));
        Assert.Equal("150", game.Text(Btns + "REPLAY/Coin/Cost/TxtCost"));
        Assert.True(game.Active(Btns + "RETRY"));
        game.Wait(5);
        // A loss counts no cleared coins, and the balance stays at 5000 less the 150 entry.
        Assert.Equal("0", game.Text(Body + "Text 20"));
        Assert.Equal(4850, Coins);
    }

    [Fact]
    public void NextOpensTheMapWithTheNextLevelsDialog()
    {
        using GameSession game = PlayTests.StartLevel(7, NoRate);
        Win(game);
        game.Click(Btns + "NEXT/Btn", 4);
        Assert.False(game.Active(Over) || game.Active(PlayTests.Game));
        Assert.True(game.Active(ToPlay));
        Assert.Equal("8", game.Text(ToPlay + "/Body/TxtLevel"));
    }

    [Fact]
    public void ReplayPaysItsCostAndRestartsTheSameLevel()
    {
        using GameSession game = PlayTests.StartLevel(7);
        Win(game);
        // Waiting 5 s lets the win's counting finish before the balance is captured.
        game.Wait(5);
        int coins = Coins;
        game.Click(Btns + "REPLAY/Btn", 10);
        Assert.Equal(coins - 150, Coins);
        Assert.False(game.Active(Over));
        Assert.Equal(GameState.InGame, State);
        Assert.Equal(7, Singleton<GameModel>.Instance.curLv);
        // All table cards are back in play after the restart.
        Assert.Equal(Singleton<GameModel>.Instance.tableList.Count, Singleton<GameModel>.Instance.inTableList.Count);
    }

    [Fact]
    public void ReplayUsesAFreePlayFirstAndWithoutOneOrTheCoinsOpensTheShopInstead()
    {
        using GameSession game = PlayTests.StartLevel(7, ", \"coin\": 100, \"ownitem_freeplay\": 2");
        Lose(game);
        Assert.Equal("Free x 1", game.Text(Btns + "REPLAY/Coin/Free"));
        Assert.True(game.Active(Btns + "REPLAY/Coin/Cost/Line"));
        game.Click(Btns + "REPLAY/Btn", 10);
        Assert.Equal(GameState.InGame, State);
        // The replay spends the free play and leaves the 100 coins untouched.
        Assert.Equal(0, SingletonManager<OwnManager>.Instance.GetOwn("ownitem_freeplay"));
        Assert.Equal(100, Coins);

        Lose(game);
        Assert.False(game.Active(Btns + "REPLAY/Coin/Free"));
        // With no free play and fewer coins than the price, replay opens the shop and the game
        // stays over.
        game.Click(Btns + "REPLAY/Btn", 3);
        Assert.True(game.Active("Fourth/ShopView"));
        Assert.Equal(GameState.Over, State);
        Assert.Equal(100, Coins);
    }

    [Fact]
    public void RetryPlaysARewardVideoRestartsTheLevelAndThenCountsDownFiveMinutesBeforeItIsOfferedAgain()
    {
        using GameSession game = PlayTests.StartLevel(7);
        Lose(game);
        game.Click(Btns + "RETRY/Btn", 10);
        Assert.Equal(GameState.InGame, State);
        Assert.False(game.Active(Over));
        // Retrying charges nothing, so the balance is still 4850.
        Assert.Equal(4850, Coins);

        Lose(game);
        Assert.False(game.Active(Btns + "RETRY"));
        // The countdown reads mm:ss; for example "04:10" gives 4 * 60 + 10 = 250 seconds, inside
        // the expected 200–299.
        string[] left = game.Text(Btns + "DRETRY/Time/Text").Split(':');
        int seconds = int.Parse(left[0]) * 60 + int.Parse(left[1]);
        Assert.InRange(seconds, 200, 299);
        // Two seconds short of the end the countdown still shows; three seconds later it has ended
        // and RETRY is back.
        game.Wait(seconds - 2);
        Assert.True(game.Active(Btns + "DRETRY"));
        game.Wait(3);
        Assert.False(game.Active(Btns + "DRETRY"));
        Assert.True(game.Active(Btns + "RETRY"));
    }

    [Fact]
    public void ToMapIsOfferedWhileTheRetryCountsDownAndTheReplayCannotBePaidAndGoesBackToTheMap()
    {
        using GameSession game = PlayTests.StartLevel(7, ", \"coin\": 100, \"ownitem_freeplay\": 1, \"last_video_time\": " + System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        Lose(game);
        Assert.False(game.Active(Btns + "RETRY") || game.Active(Btns + "DRETRY"));
        // The regex admits 00:00 to 04:59, so the TOMAP countdown must be under five minutes.
        Assert.Matches("^0[0-4]:[0-5][0-9]$", game.Text(Btns + "TOMAP/Time/Text"));
        game.Click(Btns + "TOMAP/Btn", 4);
        Assert.False(game.Active(Over) || game.Active(PlayTests.Game));
        // TOMAP reopens the start dialog for the same level, not the next one.
        Assert.Equal("7", game.Text(ToPlay + "/Body/TxtLevel"));
        Assert.Equal(100, Coins);
    }
}
