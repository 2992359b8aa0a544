/*
 * Tests for the chapter screen, reached from the map's chapter button. They check the ten
 * chapters' titles, level ranges, star counts and locks, and that only an unlocked chapter opens
 * its map. They also check that winning level 16 unlocks chapter two, and that dragging scrolls
 * the row of items, which then springs back within its ends. Each test seeds a profile through
 * Player, then clicks object paths and waits a number of engine seconds so that animations can
 * finish.
 */
using UnityEngine;
using Xunit;

public class ChapterTests
{
    /// <summary>
    /// The tests add a bracketed index to this path to pick one chapter item, with 0 for the first.
    /// </summary>
    public const string Item = "Second/ChapterView/Scroll View/Viewport/Content/ITEM/ChapterItem";
    // A player at the given level with 5 stars in chapter 1, today's daily reward taken.
    public static string Player(int level, string more = "")
    {
        // The `more` text is spliced in just before the closing brace, so it must begin with a
        // comma.
        return "{\"unlock_level\": " + level + ", \"level_star_1\": 3, \"level_star_2\": 2, \"first_show_daily\": 1, \"last_daily_day\": " + DailyTests.Today + more + "}";
    }

    [Fact]
    public void TheChapterViewListsTenChaptersAndOpensTheMapOfAnUnlockedOneOnly()
    {
        using GameSession game = new GameSession(Player(17));
        game.Click("First/MapView/TopArea/BtnChapter", 2);
        Assert.False(game.Active("First/MapView"));
        Assert.Equal("Dandelion", game.Text(Item + "[0]/chaptereffect/Rever/Title"));
        Assert.Equal("Levels 1~16", game.Text(Item + "[0]/chaptereffect/Rever/LevelRange"));
        // Levels 1 and 2 hold 3 + 2 = 5 stars, and 16 levels at 3 stars each make 48.
        Assert.Equal("5/48", game.Text(Item + "[0]/chaptereffect/Rever/StarCount"));
        Assert.Equal("Levels 17~80", game.Text(Item + "[1]/chaptereffect/Rever/LevelRange"));
        Assert.Equal("Starlight", game.Text(Item + "[9]/chaptereffect/Rever/Title"));
        Assert.Equal("0/240", game.Text(Item + "[9]/chaptereffect/Rever/StarCount"));
        // At unlock level 17 the player is in chapter two, so only items 0 and 1 have no lock.
        for (int i = 0; i < 10; i++)
            Assert.Equal(i > 1, game.Active(Item + "[" + i + "]/chaptereffect/Rever/Lock"));

        // A click on locked chapter three leaves the chapter view open.
        game.Click(Item + "[2]", 2);
        Assert.True(game.Active("Second/ChapterView"));
        game.Click(Item + "[0]", 2);
        Assert.False(game.Active("Second/ChapterView"));
        Assert.Equal("1", game.Text(StartTests.LevelItem + "[0]/UnChoose/TxtLv"));

        game.Click("First/MapView/TopArea/BtnChapter", 2);
        game.Click("Second/ChapterView/TopArea/BtnSetting");
        Assert.True(game.Active("Fourth/MenuView"));
        game.Click("Fourth/MenuView/Bg/BtnClose");
        game.Click("Second/ChapterView/TopArea/BtnBack", 2);
        // Back returns to the map of the player's own chapter, whose first item is level 17, the
        // current level, so it shows as chosen.
        Assert.Equal("17", game.Text(StartTests.LevelItem + "[0]/Choose/TxtChoose"));
    }

    [Fact]
    public void FinishingChapterOneUnlocksChapterTwoInTheChapterView()
    {
        using GameSession game = new GameSession(Player(16, ", \"coin\": 5000, \"ownitem_wild\": 9, \"need_show_super_card\": 1, \"has_show_pig_guide\": 1"));
        // Item 15 is level 16. The coins and wilds let PlayLevel finish the level, and the
        // super-card and pig flags are set in the profile.
        game.Click(StartTests.LevelItem + "[15]/Choose/ChooseBg");
        game.Click("First/MapView/ToPlayLevel/Body/BtnStart", 12);
        game.PlayLevel();
        game.Wait(8);
        game.Click("Third/OverView/Bg/Body/BtnGroup/NEXT/Btn", 1.5f);
        // Just after NEXT the chapter view shows chapter two still locked. The unlock plays over
        // the next seconds and leaves a hand on the item.
        Assert.True(game.Active(Item + "[1]/chaptereffect/Rever/Lock"));
        game.Wait(3);
        Assert.False(game.Active(Item + "[1]/chaptereffect/Rever/Lock"));
        Assert.True(game.Active(Item + "[1]/chaptereffect/Rever/Hand"));
        game.Click(Item + "[1]", 2);
        Assert.Equal("17", game.Text(StartTests.LevelItem + "[0]/Choose/TxtChoose"));
    }

    [Fact]
    public void DraggingAChapterScrollsTheRowWhichSpringsBackInsideItsEnds()
    {
        using GameSession game = new GameSession(Player(17));
        game.Click("First/MapView/TopArea/BtnChapter", 2);
        Transform first = game.Find(Item + "[0]").transform, last = game.Find(Item + "[9]").transform;
        Assert.Equal(175, first.localPosition.x);

        // A 600-unit drag to the left moves the first item from 175 to below 0.
        EngineHost.Drag(game.Find(Item + "[3]"), -600);
        Assert.True(first.localPosition.x < 0);
        game.Wait(2);
        EngineHost.Drag(game.Find(Item + "[3]"), -3000);
        game.Wait(2);
        // A long drag to the left stops with the last item at 1745. The first item is 9 * 350 =
        // 3150 further left, at -1405.
        Assert.Equal(1745, last.localPosition.x, 1);
        Assert.Equal(1745 - 9 * 350, first.localPosition.x, 1);

        EngineHost.Drag(game.Find(Item + "[3]"), 3000);
        game.Wait(2);
        // Dragging back the other way returns the first item to 175, which puts the last at 175 +
        // 3150 = 3325.
        Assert.Equal(175, first.localPosition.x, 1);
        Assert.Equal(175 + 9 * 350, last.localPosition.x, 1);
    }
}
