/*
 * Tests for the daily login reward popup. They check which day is marked from cur_daily_index,
 * what Collect, Double and OK pay, the stored index and last day, the wrap after the seventh day,
 * and which profiles see the popup at start. Profile dates the last claim yesterday, so the reward
 * is due when the game starts.
 */
using System;
using Xunit;

public class DailyTests
{
    /// <summary>
    /// Other test files put this value into last_daily_day to mark today's reward as already taken.
    /// </summary>
    public static readonly int Today = TimeUtils.DateToInt(DateTime.UtcNow);
    private static readonly int Yesterday = TimeUtils.DateToInt(DateTime.UtcNow.AddDays(-1));
    private const string Daily = "Fourth/DailyLoginView/Body/";
    private const string Counter = "Fourth/CoinView/Top/CoinGroup/CoinNum";

    private static string Profile(int dayIndex)
    {
        // A dayIndex of 0 offers Day1 and 6 offers the seventh day.
        return "{\"unlock_level\": 3, \"coin\": 1000, \"first_show_daily\": 1, \"last_daily_day\": " + Yesterday + ", \"cur_daily_index\": " + dayIndex + "}";
    }

    [Fact]
    public void TheDailyRewardShowsOnceADayAndCollectPaysTodaysCoins()
    {
        using GameSession game = new GameSession(Profile(0));
        Assert.True(game.Active(Daily + "Content/Day1/Border"));
        Assert.False(game.Active(Daily + "BtnGroup/BtnOK"));
        game.Click(Daily + "BtnGroup/BtnCollect", 5);
        Assert.False(game.Active("Fourth/DailyLoginView"));
        // 1000 starting coins plus the first day's 1000 makes 2,000.
        Assert.Equal("2,000", game.Text(Counter));
        Assert.Equal(1, GameData.GetInstance().GetInt("cur_daily_index", 0));
        Assert.Equal(Today, GameData.GetInstance().GetInt("last_daily_day", 0));

        game.Click("First/MapView/TopArea/BtnChapter", 2);
        game.Click("Second/ChapterView/TopArea/BtnBack", 2);
        Assert.False(game.Active("Fourth/DailyLoginView"));
    }

    [Fact]
    public void DoubleWatchesAVideoAndPaysTwiceTheNextDaysItem()
    {
        using GameSession game = new GameSession(Profile(1));
        // Show prints the object. The second space-separated word here is the grey colour of the
        // day already claimed.
        Assert.Equal("#808080FF", game.Show(Daily + "Content/Day1/Bg").Trim().Split(' ')[1]);
        Assert.True(game.Active(Daily + "Content/Day2/Border"));
        game.Click(Daily + "BtnGroup/BtnDouble");
        Assert.Equal("x2", game.Text(Daily + "Reward/Text"));
        // Doubling pays 2 of the freeplay item at once, and the popup then closes by itself.
        Assert.Equal(2, SingletonManager<OwnManager>.Instance.GetOwn("ownitem_freeplay"));
        game.Wait(3);
        Assert.False(game.Active("Fourth/DailyLoginView"));
        Assert.Equal(2, GameData.GetInstance().GetInt("cur_daily_index", 0));
    }

    [Fact]
    public void TheSeventhDayPaysTenThousandWithOkAndTheCycleStartsAgain()
    {
        using GameSession game = new GameSession(Profile(6));
        Assert.False(game.Active(Daily + "BtnGroup/BtnDouble"));
        game.Click(Daily + "BtnGroup/BtnOK", 5);
        // 1000 + 10000 = 11,000, and after index 6 the stored index wraps back to 0.
        Assert.Equal("11,000", game.Text(Counter));
        Assert.Equal(0, GameData.GetInstance().GetInt("cur_daily_index", -1));
    }

    [Fact]
    public void ANewPlayerGetsItFromLevelSevenAReturningOneAtOnceAndNobodyTwiceADay()
    {
        // With no claim date, a level 6 player gets no popup and a level 7 player gets Day1. A
        // profile with first_play_game set to 0 gets it even at level 2, and one already paid
        // today gets nothing.
        using (GameSession game = new GameSession("{\"unlock_level\": 6}"))
            Assert.False(game.Active("Fourth/DailyLoginView"));
        using (GameSession game = new GameSession("{\"unlock_level\": 7}"))
            Assert.True(game.Active("Fourth/DailyLoginView/Body/Content/Day1/Border"));
        using (GameSession game = new GameSession("{\"unlock_level\": 2, \"first_play_game\": 0}"))
            Assert.True(game.Active("Fourth/DailyLoginView"));
        using (GameSession game = new GameSession(Profile(3).Replace(Yesterday.ToString(), Today.ToString())))
            Assert.False(game.Active("Fourth/DailyLoginView"));
    }
}
