/*
 * Tutorial tests. A profile is started at a guide level with StartGuide, or a running session
 * moves on with StartFromMap. The guide is then read through Step, the index of the tip shown, and
 * HoleAt, the position of the highlighted area, which is compared with the vectors GuideController
 * holds. Model and Controller return the live singletons, so tests can also check the table or
 * call the guide controller directly, as the last test does.
 */
using UnityEngine;
using Xunit;

/// <summary>The tutorial: guide levels (1, 2, 3, 5, 6, 13 until passed) and the guide steps on the table, the map and the result screen.</summary>
public class GuideTests
{
    private const string Game = PlayTests.Game;
    private const string Guide = "Fourth/GuideView/";
    private const string Hand = Game + "FrontPanel/Hand";

    private static GameModel Model
    {
        get { return Singleton<GameModel>.Instance; }
    }

    private static GuideController Controller
    {
        get { return EventSingleton<GuideController>.Instance; }
    }

    // A profile that has passed the guide levels up to `passed` and stands on level lv, which it starts.
    private static GameSession StartGuide(int lv, int passed, string extra = "")
    {
        // unlock_guide_lv records the guide levels passed. The daily reward is marked as taken
        // today so that its popup does not cover the map.
        GameSession game = new GameSession("{\"unlock_level\": " + lv + ", \"coin\": 5000, \"unlock_guide_lv\": " + passed
            + ", \"first_show_daily\": 1, \"last_daily_day\": " + DailyTests.Today + extra + "}");
        // Map items are indexed from 0, so level lv is item lv - 1. The 10-second wait lets the
        // deal finish.
        game.Click(StartTests.LevelItem + "[" + (lv - 1) + "]/Choose/ChooseBg");
        game.Click("First/MapView/ToPlayLevel/Body/BtnStart", 10);
        return game;
    }

    private static void StartFromMap(GameSession game, int lv)
    {
        game.Click(StartTests.LevelItem + "[" + (lv - 1) + "]/Choose/ChooseBg");
        game.Click("First/MapView/ToPlayLevel/Body/BtnStart", 10);
    }

    // The tip shown (the index of the active child of TipsGroup), or -1 with the guide hidden.
    private static int Step(GameSession game)
    {
        if (!game.Active(Guide + "TipsGroup"))
            return -1;
        Transform tips = game.Find(Guide + "TipsGroup").transform;
        // The first active child wins. A shown TipsGroup with no active child also gives -1.
        for (int i = 0; i < tips.childCount; i++)
            if (tips.GetChild(i).gameObject.activeSelf)
                return i;
        return -1;
    }

    private static Vector2 HoleAt(GameSession game)
    {
        // The hole must be shown. Its position is read from the Area object.
        Assert.True(game.Active(Guide + "Hole"));
        return game.Find(Guide + "Area").transform.localPosition;
    }

    [Fact]
    public void LevelOneTheFirstTimeHidesMenuUndoAndStreakShowsStepZeroThenAHandOnAFittingCardAndOnceWonIsANormalLevel()
    {
        using GameSession game = new GameSession();
        StartFromMap(game, 1);
        // A fresh profile starts on level 1, which is a guide level.
        Assert.True(EventSingleton<GameController>.Instance.IsGuide);
        Assert.Equal(7, Model.curCoreCard.GetNum());
        Assert.False(game.Active(Game + "BottomUI/Menu/BtnMenu"));
        Assert.False(game.Active(Game + "BottomUI/ButtonGroup/Undo"));
        Assert.False(game.Active(Game + "TopArea/LevelStreak"));
        Assert.Equal(0, Step(game));
        Assert.False(game.Active(Guide + "Hole"));
        // Clicking the tip closes the whole guide view.
        game.Click(Guide + "TipsGroup", 0.5f);
        Assert.False(game.Active("Fourth/GuideView"));

        TableCard fit = PlayTests.Card(true);
        Assert.True(game.Active(Hand));
        // The hand sits half a unit right of and below the fitting card's world position.
        Assert.Equal(fit.GetObj().transform.position + new Vector3(0.5f, -0.5f, 0), game.Find(Hand).transform.position);
        PlayTests.Play(game, fit);
        // The hand hides while a card is played and comes back after a second on the next fitting
        // card.
        Assert.False(game.Active(Hand));
        game.Wait(1);
        Assert.True(game.Active(Hand));

        game.PlayLevel();
        game.Wait(10);
        Assert.True(GlobalRunningData.hasWon);
        Assert.Equal(1, GameData.GetInstance().GetInt("unlock_guide_lv", 0));
        game.Click("Third/OverView/Bg/Body/BtnGroup/NEXT/Btn", 3);
        // After NEXT, level 1 is no longer the chosen item, so its Unlock button opens it.
        // Replayed, it is a normal level.
        game.Click(StartTests.LevelItem + "[0]/UnChoose/Unlock");
        game.Click("First/MapView/ToPlayLevel/Body/BtnStart", 10);
        Assert.False(EventSingleton<GameController>.Instance.IsGuide);
        Assert.True(game.Active(Game + "BottomUI/Menu/BtnMenu"));
        Assert.False(game.Active("Fourth/GuideView"));
    }

    [Fact]
    public void LevelTwoForcesUndoAfterADrawPastAFittingCardAndForcesADrawWhenNothingFitsButNeverOffersPlusFive()
    {
        using GameSession game = StartGuide(2, 1);
        Assert.Equal(3, Model.curCoreCard.GetNum());
        // The level 2 deal is fixed, with core 3 and a stock ending in 3 then 1.
        Assert.Equal(new[] { 3, 1 }, new[] { Model.bottomList[Model.bottomList.Count - 2].GetNum(), Model.bottomList[Model.bottomList.Count - 1].GetNum() });
        Assert.False(game.Active(PlayTests.Undo));

        TableCard fit = PlayTests.Card(true);
        TableCard core = Model.curCoreCard;
        game.Click(PlayTests.Supply, 0.1f);
        // Drawing past a fitting card tilts that card, shows tip 1 over the undo button and makes
        // undo available.
        Assert.NotEqual(0f, fit.GetObj().transform.localEulerAngles.z);
        Assert.Equal(1, Step(game));
        Assert.Equal(Controller.undoVec, HoleAt(game));
        Assert.True(game.Active(PlayTests.Undo));
        game.Click(PlayTests.Undo, 1.5f);
        Assert.Equal(-1, Step(game));
        // Undo brings back the same core card object, not a copy.
        Assert.Same(core, Model.curCoreCard);

        // With the streak bar off the run of coins still goes on past an undone draw, and an undone play pays back.
        int coins = SingletonManager<CoinManager>.Instance.GetCoin();
        PlayTests.Play(game, fit);
        game.Click(PlayTests.Supply, 1.5f);
        coins -= Model.curUndoFee;
        game.Click(PlayTests.Undo, 1.5f);
        PlayTests.Play(game, PlayTests.Card(true));
        // Starting from C coins, the play pays 1, the undo costs the fee, and the next play pays
        // 2, so C - fee + 3.
        Assert.Equal(coins + 1 + 2, SingletonManager<CoinManager>.Instance.GetCoin());
        coins -= Model.curUndoFee;
        game.Click(PlayTests.Undo, 1.5f);
        // Undoing that play costs another fee and takes back its 2 coins, leaving C - 2 * fee + 1.
        Assert.Equal(coins + 1, SingletonManager<CoinManager>.Instance.GetCoin());

        while (PlayTests.Card(true) != null)
            PlayTests.Play(game, PlayTests.Card(true));
        // Once nothing fits, tip 2 over the draw button waits 2.5 seconds before showing.
        Assert.Equal(-1, Step(game));
        game.Wait(2.5f);
        Assert.Equal(2, Step(game));
        Assert.Equal(Controller.supplyVec, HoleAt(game));
        game.Click(PlayTests.Supply, 1.5f);
        Assert.Equal(-1, Step(game));

        while (Model.bottomList.Count > 0)
            game.Click(PlayTests.Supply, 1.5f);
        // Even with the whole stock drawn, neither the +5 offer nor the end-game button appears.
        Assert.False(game.Active(Game + "BottomArea/ObjFive"));
        Assert.False(game.Active(Game + "BottomUI/BtnEndGame"));
    }

    [Fact]
    public void LevelThreeShowsStepThreeOverAMaskedTableWithTheStreakBarAndLevelFourAfterItIsNoGuide()
    {
        using GameSession game = StartGuide(3, 2);
        Assert.Equal(3, Step(game));
        Assert.False(game.Active(Guide + "Hole"));
        // The tip's enabled image covers the table.
        Assert.True(game.Find(Guide + "TipsGroup").GetComponent<UnityEngine.UI.Image>().enabled);
        Assert.True(game.Active(Game + "TopArea/LevelStreak"));
        game.Click(Guide + "TipsGroup", 0.5f);
        Assert.Equal(-1, Step(game));

        game.PlayLevel();
        game.Wait(10);
        game.Click("Third/OverView/Bg/Body/BtnGroup/NEXT/Btn", 3);
        StartFromMap(game, 4);
        game.Wait(8);
        // Level 4 is not a guide level, so no hand shows even after 8 seconds.
        Assert.False(game.Active(Hand));
    }

    [Fact]
    public void LevelSixShowsTheWildCardWithStepSevenTheFirstTimeAQueenIsPlayed()
    {
        using GameSession game = StartGuide(6, 5);
        Assert.False(game.Active(PlayTests.Wild));
        // Any move is played until the core card's number is 11, and no tip may show before then.
        while (Model.curCoreCard.GetNum() != 11)
        {
            Assert.Equal(-1, Step(game));
            PlayTests.Step(game, c => true);
        }
        game.Wait(2);
        Assert.Equal(7, Step(game));
        Assert.Equal(Controller.superVec, HoleAt(game));
        Assert.True(game.Active(PlayTests.Wild));
        // NeedShowSuper is still true while tip 7 is up. Clicking the wild makes the core card a
        // SUPER.
        Assert.True(Controller.NeedShowSuper());
        game.Click(PlayTests.Wild, 3);
        Assert.Equal(-1, Step(game));
        Assert.Equal(CardType.SUPER, Model.curCoreCard.GetCardType());
    }

    [Fact]
    public void TheFirstDoubledStreakWithACardBonusShowsStepFourAndPaysWhenItIsClosed()
    {
        using GameSession game = PlayTests.StartLevel(4, ", \"need_double_streak_bouns\": 1");
        // Level 4's first streak group is 1. Calling ElimateCard five times fills the streak
        // without playing cards.
        Assert.Equal(1, Model.levelData.streakGroup[0]);
        int stock = Model.bottomList.Count;
        for (int i = 0; i < 5; i++)
            Singleton<StreakController>.Instance.ElimateCard(true);
        game.Wait(3);
        Assert.Equal(GuideType.GuideDoubleAward, Step(game));
        // The bonus cards are held back while the tip is shown, and closing it adds 2 to the
        // stock.
        Assert.Equal(stock, Model.bottomList.Count);
        game.Click(Guide + "TipsGroup", 3);
        Assert.Equal(-1, Step(game));
        Assert.Equal(stock + 2, Model.bottomList.Count);
        Assert.False(Controller.NeedShowDoubleStreakBonusGuide());
    }

    [Fact]
    public void GoingOnToLevelFiveAfterWinningLevelFourRunsTheHarvestGuide()
    {
        using GameSession game = StartGuide(4, 3);
        game.PlayLevel();
        game.Wait(10);
        game.Click("Third/OverView/Bg/Body/BtnGroup/NEXT/Btn", 1);
        // After NEXT the map is covered. Tip 5 on the harvest box comes 2 seconds later, and the
        // level popup is held back.
        Assert.True(game.Active("First/MapView/Cover"));
        game.Wait(2);
        Assert.Equal(5, Step(game));
        Assert.Equal(Controller.harvestVec, HoleAt(game));
        Assert.False(game.Active("First/MapView/ToPlayLevel"));

        game.Click("First/MapView/BottomArea/Boxes/HarvestBox/BtnOpen", 5);
        Assert.Equal(-1, Step(game));
        Assert.True(game.Active("First/MapView/Amazing"));
        game.Click("First/MapView/Amazing/BtnOK", 0.5f);
        // Closing the Amazing panel moves the guide to tip 6 on level 5's map item. Choosing that
        // item ends the guide and opens level 5's popup.
        Assert.Equal(6, Step(game));
        Assert.Equal(Controller.map5Vec, HoleAt(game));
        game.Click(StartTests.LevelItem + "[4]/Choose/ChooseBg");
        Assert.Equal(-1, Step(game));
        Assert.Equal("5", game.Text("First/MapView/ToPlayLevel/Body/TxtLevel"));
        Assert.False(Controller.NeedShowHarvestGuide());
    }

    [Fact]
    public void AFullStarBoxShowsStepTenUntilItIsFirstOpened()
    {
        using GameSession game = new GameSession("{\"unlock_level\": 12, \"cur_starbox_count\": 10, \"has_show_starbox_tip\": 1, \"first_show_daily\": 1, \"last_daily_day\": " + DailyTests.Today + "}");
        // A star count of 10 with the box tip already seen brings up tip 10 on the star box at
        // start.
        Assert.Equal(10, Step(game));
        Assert.Equal(Controller.starBoxVec, HoleAt(game));
        game.Click("First/MapView/BottomArea/Boxes/StarBox/BtnOpen", 5);
        Assert.Equal(-1, Step(game));

        GameData.GetInstance().SetInt("cur_starbox_count", 19);
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.AddStarBox);
        // Once the box has been opened, a later AddStarBox event with 19 stars no longer shows the
        // tip.
        Assert.Equal(-1, Step(game));
    }

    [Fact]
    public void TheFirstPiggyPanelOnAResultScreenShowsStepElevenOnce()
    {
        using GameSession game = StartGuide(12, 11, ", \"need_show_super_card\": 1");
        game.PlayLevel();
        game.Wait(12);
        Assert.True(GlobalRunningData.newAddStarCount > 0);
        Assert.Equal(11, Step(game));
        Assert.Equal(Controller.pigVec, HoleAt(game));
        // NeedShowPigGuide is already false while tip 11 is up. The pig button then closes the
        // guide and opens the piggy bank.
        Assert.False(Controller.NeedShowPigGuide());
        game.Click("Third/OverView/Bg/Body/Pig/Pig/BtnPig", 1);
        Assert.Equal(-1, Step(game));
        Assert.True(game.Active("Fourth/PigBankView"));
    }

    [Fact]
    public void AGuideLevelIsOneOfTheSpecialLevelsNotYetPassedAndOnlyLevelsOneAndThreeShowAStepAtTheDeal()
    {
        using GameSession game = new GameSession();
        int[] special = { 1, 2, 3, 5, 6, 13, 33, 53, 73, 94 };
        // With a fresh profile, exactly these levels within 1 to 100 need a guide.
        for (int lv = 1; lv <= 100; lv++)
            Assert.Equal(System.Array.IndexOf(special, lv) >= 0, Controller.NeedGuide(lv));
        int[] steps = { 0, -1, 3, -1, -1, -1, 8, 9, -1, -1 };
        for (int i = 0; i < special.Length; i++)
        {
            // Init then ShowView for each special level: levels 1, 3, 33 and 53 open tips 0, 3, 8
            // and 9, and the others show no tip.
            Controller.Init(special[i]);
            Controller.ShowView();
            Assert.Equal(steps[i], Step(game));
            Singleton<UIManager>.Instance.HideView(View.GuideView);
        }

        // Passing level 5 also clears level 3, while level 6 still needs its guide.
        Controller.PassLvGuide(5);
        Assert.False(Controller.NeedGuide(3));
        Assert.False(Controller.NeedGuide(5));
        Assert.True(Controller.NeedGuide(6));
        // GetBottomMade gives null for a passed level and {2} for level 6.
        Assert.Null(Controller.GetBottomMade(3));
        Assert.Equal(new[] { 2 }, Controller.GetBottomMade(6));
    }
}
