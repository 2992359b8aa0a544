/*
 * Runs whole game sessions from JSON save profiles to check when the rating prompt appears, what
 * its two buttons do and how its daily counters roll over. The first test reaches the prompt by
 * winning a level, and the second test raises the check event directly for each profile case.
 */
using System;
using UnityEngine;
using Xunit;

public class RateTests
{
    /// <summary>
    /// Day number for one UTC day earlier, in the same form as the stored day fields. It is used to
    /// make the saved rating day stale.
    /// </summary>
    private static readonly int Yesterday = TimeUtils.DateToInt(DateTime.UtcNow.AddDays(-1));

    /// <summary>
    /// The text in more is appended just before the closing brace, so it must be empty or begin
    /// with a comma. Level 12 lets the first test start the level at map item index 11.
    /// </summary>
    private static string Profile(string more, int level = 12)
    {
        return "{\"unlock_level\": " + level + ", \"coin\": 5000, \"has_show_pig_guide\": 1, \"ownitem_wild\": 9, \"need_show_super_card\": 1, \"first_show_daily\": 1, \"last_daily_day\": " + DailyTests.Today + more + "}";
    }

    [Fact]
    public void NextAfterAWinAsksForARatingOnceAndRateOpensTheStoreForGood()
    {
        using GameSession game = new GameSession(Profile(""));
        game.Click(StartTests.LevelItem + "[11]/Choose/ChooseBg");
        game.Click("First/MapView/ToPlayLevel/Body/BtnStart", 12);
        game.PlayLevel();
        game.Wait(8);
        game.Click("Third/OverView/Bg/Body/BtnGroup/NEXT/Btn", 3);
        Assert.True(game.Active("First/MapView"));
        game.Click("Fourth/RateView/Body/BtnRate");
        Assert.False(game.Active("Fourth/RateView"));
        // Exactly one URL is opened, and it is a store page link.
        Assert.StartsWith("market://details?id=", Assert.Single(EngineHost.OpenedUrls));
        Assert.True(GameData.GetInstance().GetBool("has_click_rate"));
    }

    [Fact]
    public void AfterTheFirstTimeItNeedsSixWinsThatDayOnceADayCountedAfreshEachDayAndCloseJustCloses()
    {
        // This marks the first prompt as already shown today, so each later case tests the repeat
        // rule.
        string shown = ", \"first_show_rate\": 1, \"last_rate_day\": " + DailyTests.Today;
        foreach ((string more, bool asks) in new[] {
            ("", false),
            (shown + ", \"today_win_time\": 5", false),
            (shown + ", \"today_win_time\": 6, \"today_has_shown_rate\": 1", false),
            (shown + ", \"today_win_time\": 6, \"has_click_rate\": 1", false),
            (shown + ", \"today_win_time\": 6", true) })
        {
            using GameSession game = new GameSession(Profile(more, more.Length == 0 ? 7 : 12));
            // The cases in order are a fresh level-7 profile, five wins, six wins already shown
            // today, six wins already rated, and six eligible wins; only the last case asks.
            EventSingleton<EventManager>.Instance.dispatchEvent(EventName.CheckShowRate);
            game.Wait(2);
            Assert.Equal(asks, game.Active("Fourth/RateView"));
            if (asks)
            {
                game.Click("Fourth/RateView/Body/BtnClose");
                Assert.False(game.Active("Fourth/RateView"));
                Assert.Empty(EngineHost.OpenedUrls);
                Assert.False(GameData.GetInstance().GetBool("has_click_rate"));
            }
        }
        // With last_rate_day moved to yesterday, loading resets the win count and the shown flag
        // and stamps today's day.
        using (new GameSession(Profile(shown.Replace(DailyTests.Today.ToString(), Yesterday.ToString()) + ", \"today_win_time\": 6, \"today_has_shown_rate\": 1")))
        {
            // The default of -1 makes a missing key fail instead of passing as zero.
            Assert.Equal(0, GameData.GetInstance().GetInt("today_win_time", -1));
            Assert.False(GameData.GetInstance().GetBool("today_has_shown_rate"));
            Assert.Equal(DailyTests.Today, GameData.GetInstance().GetInt("last_rate_day", 0));
        }
    }
}
