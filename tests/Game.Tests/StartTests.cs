/*
 * Checks launch, the chapter-one level map and the level dialog by reading scene objects from
 * fresh game sessions. A session made with a one-second wait is still in the loading scene, so the
 * first test watches it hand over to the map. The unlock_level value in a profile sets which level
 * is current.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    public const string LevelItem = "First/MapView/CoreArea/LevelGroup/Item/Map/LevelItem";

    [Fact]
    public void LaunchGoesThroughTheLoadingSceneToTheMapOfChapterOne()
    {
        using GameSession game = new GameSession(wait: 1);
        // One second in, the loading controller exists but no Canvas does.
        Assert.Null(GameObject.Find("Canvas"));
        Assert.NotNull(GameObject.Find("LoadController"));

        game.Wait(6);
        Assert.Null(GameObject.Find("LoadController"));
        Assert.Equal("1", game.Text(LevelItem + "[0]/Choose/TxtChoose"));
        // Items 1 to 15 show levels 2 to 16, and each is locked. No item 16 exists.
        for (int i = 1; i < 16; i++)
        {
            Assert.Equal((i + 1).ToString(), game.Text(LevelItem + "[" + i + "]/UnChoose/TxtLv"));
            Assert.True(game.Active(LevelItem + "[" + i + "]/UnChoose/Locked"));
        }
        Assert.Null(EngineHost.Find(LevelItem + "[16]"));
        // A new player starts with 1,000 coins, and neither box nor the pig is shown.
        Assert.Equal("1,000", game.Text("Fourth/CoinView/Top/CoinGroup/CoinNum"));
        Assert.False(game.Active("First/MapView/BottomArea/Boxes/HarvestBox"));
        Assert.False(game.Active("First/MapView/BottomArea/Boxes/StarBox"));
        Assert.False(game.Active("First/MapView/TopArea/Pig"));
    }

    [Fact]
    public void ALevelButtonOpensItsDialogAndCloseShutsIt()
    {
        using GameSession game = new GameSession();
        game.Click(LevelItem + "[0]/Choose/ChooseBg");
        Assert.Equal("1", game.Text("First/MapView/ToPlayLevel/Body/TxtLevel"));
        // Level 1 costs 100 coins and shows no star yet.
        Assert.Equal("100", game.Text("First/MapView/ToPlayLevel/Body/Coin/Cost/TxtCost"));
        Assert.False(game.Active("First/MapView/ToPlayLevel/Body/star/Star1"));

        game.Click("First/MapView/ToPlayLevel/Body/GlassGroup/BtnClose");
        Assert.False(game.Active("First/MapView/ToPlayLevel"));
    }

    [Fact]
    public void UnlockLevelOpensTheLevelsUpToItAndMakesItCurrent()
    {
        using GameSession game = new GameSession("{\"unlock_level\": 5}");
        // With unlock_level 5, items 0 to 3 are open, item 4 is current as level 5, and item 5 is
        // locked.
        for (int i = 0; i < 4; i++)
            Assert.False(game.Active(LevelItem + "[" + i + "]/UnChoose/Locked"));
        Assert.Equal("5", game.Text(LevelItem + "[4]/Choose/TxtChoose"));
        Assert.True(game.Active(LevelItem + "[5]/UnChoose/Locked"));
    }
}
