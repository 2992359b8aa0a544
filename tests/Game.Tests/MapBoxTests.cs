/*
 * Exercises the map's harvest box, star box and return-to-current-level button through a
 * GameSession built from a JSON profile, reading labels and active flags by scene path. Profile
 * fixes the unlock level, 1000 coins and today's daily reward as already taken, so each test
 * varies only the box keys it appends. Coin results are read from the shared counter after clicks
 * that wait for the reward animations to finish.
 */
using System;
using UnityEngine;
using Xunit;

public class MapBoxTests
{
    /// <summary>
    /// Harvest and Star end in a slash, so child paths are appended without a separator.
    /// </summary>
    private const string Harvest = "First/MapView/BottomArea/Boxes/HarvestBox/";
    private const string Star = "First/MapView/BottomArea/Boxes/StarBox/";
    private const string Counter = "Fourth/CoinView/Top/CoinGroup/CoinNum";

    /// <summary>
    /// more is spliced in just before the closing brace, so a non-empty value must begin with a
    /// comma and a key.
    /// </summary>
    private static string Profile(int level, string more = "")
    {
        return "{\"unlock_level\": " + level + ", \"coin\": 1000, \"first_show_daily\": 1, \"last_daily_day\": " + DailyTests.Today + more + "}";
    }

    [Fact]
    public void TheHarvestBoxCountsDownItsHourThenPaysByTheHarvestTableAndRestarts()
    {
        // Starting the harvest 1800 seconds ago leaves half of the hour, so the timer reads 29
        // minutes and some seconds.
        long halfAnHourAgo = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1800;
        using GameSession game = new GameSession(Profile(12, ", \"cur_harvest_lv\": 2, \"last_harvest_start_time\": " + halfAnHourAgo));
        Assert.StartsWith("29:", game.Text(Harvest + "Content/Image/LeftTime"));
        // Opening the box before its hour is up only shows the tip and pays nothing, leaving the
        // counter at 1,000.
        game.Click(Harvest + "BtnOpen");
        Assert.True(game.Active(Harvest + "HarvestTip"));
        Assert.Equal("1,000", game.Text(Counter));

        // The other 1800 seconds end the hour, so harvest level 2 pays 150 (1000 + 150 = 1,150)
        // and the timer starts a fresh hour at 59.
        game.Wait(1800);
        Assert.StartsWith("HarvestBox {BoxOpen}", game.Show("First/MapView/BottomArea/Boxes/HarvestBox"));
        game.Click(Harvest + "BtnOpen", 5);
        Assert.False(game.Active(Harvest + "HarvestTip"));
        Assert.Equal("1,150", game.Text(Counter));
        Assert.StartsWith("59:", game.Text(Harvest + "Content/Image/LeftTime"));
    }

    [Fact]
    public void TheClockOfTheNewlyReachedLevelFliesIntoTheHarvestBoxAndOpensIt()
    {
        using GameSession game = new GameSession(Profile(14, ", \"cur_harvest_lv\": 2"));
        // At level 14 the newest reached item is index 13, since map items count from level 1 at
        // index 0; within 5 s its clock has left.
        Assert.True(game.Active(StartTests.LevelItem + "[13]/Clock"));
        game.Wait(5);
        Assert.False(game.Active(StartTests.LevelItem + "[13]/Clock"));
        game.Click(Harvest + "BtnOpen", 5);
        Assert.Equal("1,200", game.Text(Counter));
    }

    [Fact]
    public void TheStarBoxOpensAtTenStarsForTwoThousandThenAtTwentyForThreeThousand()
    {
        using GameSession game = new GameSession(Profile(12, ", \"cur_starbox_count\": 9"));
        // With 9 of 10 stars the box only shows its tip; one AddStarBox event reaches 10, pays
        // 2000 (1000 to 3,000) and resets to 0 of 20.
        Assert.Equal("9/10", game.Text(Star + "Content/Text"));
        game.Click(Star + "BtnOpen");
        Assert.True(game.Active(Star + "StarTip"));

        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.AddStarBox);
        game.Click(Star + "BtnOpen", 5);
        Assert.Equal("3,000", game.Text(Counter));
        Assert.Equal("0/20", game.Text(Star + "Content/Text"));

        // Setting the count to 19 lets one more event reach 20, which pays 3000 (3,000 to 6,000).
        GameData.GetInstance().SetInt("cur_starbox_count", 19);
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.AddStarBox);
        game.Click(Star + "BtnOpen", 5);
        Assert.Equal("6,000", game.Text(Counter));
    }

    [Fact]
    public void TheCurrentLevelButtonScrollsTheMapBackToTheCurrentLevel()
    {
        using GameSession game = new GameSession(Profile(16));
        // The content's x at startup is the current level's position, and the button stays hidden
        // while the map is there.
        Transform map = game.Find("First/MapView/CoreArea/Scroll View/Viewport/Content").transform;
        float atLevel = map.localPosition.x;
        Assert.False(game.Active("First/MapView/BottomArea/BtnCurrent"));

        EngineHost.Drag(game.Find("First/MapView/CoreArea/Scroll View"), 3000);
        Assert.True(game.Active("First/MapView/BottomArea/BtnCurrent"));
        game.Click("First/MapView/BottomArea/BtnCurrent");
        // Assert.Equal with precision 1 compares to one decimal place, so the scroll-back need not
        // land on the exact float.
        Assert.Equal(atLevel, map.localPosition.x, 1);
        Assert.False(game.Active("First/MapView/BottomArea/BtnCurrent"));
    }
}
