/*
 * Plays levels by clicking table cards, the stock and the undo, wild and add-five buttons through
 * GameSession, then checks the GameModel, the coins and the scene after each move. StartLevel
 * opens a level from the map and is shared with the other test classes. Card, Play and Step pick
 * moves from Model.inTableList against Model.curCoreCard, the open card on the pile. Most tests
 * use level 4, where 5000 coins less the 100 entry leave 4900. Each card play or draw waits 1.5 s
 * so its animation has finished before the next check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The moves on the table, played by clicks on level 4 (no guide, no feature cards) unless a feature needs another level.</summary>
public class PlayTests
{
    public const string Game = "Second/GameView/";
    public const string Supply = Game + "BottomArea/BtnSupply";
    public const string Undo = Game + "BottomUI/ButtonGroup/Undo/BtnUndo";
    public const string Wild = Game + "BottomUI/ButtonGroup/Super/BtnSuper";

    /// <summary>
    /// Read anew on each access, so it always reflects the session that is running now.
    /// </summary>
    private static GameModel Model
    {
        get { return Singleton<GameModel>.Instance; }
    }

    private static int Coins
    {
        get { return SingletonManager<CoinManager>.Instance.GetCoin(); }
    }

    // A profile at the level with coins enough and the wild button shown; the daily reward already taken today.
    public static GameSession StartLevel(int lv, string extra = "")
    {
        // extra is spliced in just before the closing brace, so a non-empty value must begin with
        // a comma; unlock_guide_lv 99 keeps guides away from these levels.
        GameSession game = new GameSession("{\"unlock_level\": " + lv + ", \"coin\": 5000, \"need_show_super_card\": 1, \"unlock_guide_lv\": 99, \"first_show_daily\": 1, \"last_daily_day\": "
            + System.DateTime.UtcNow.ToString("yyyyMMdd") + extra + "}");
        // Map items count from level 1 up to level 16 and from level 17 after that; for example
        // level 7 is item 6 and level 20 is item 3.
        int first = lv <= 16 ? 1 : 17;
        game.Click(StartTests.LevelItem + "[" + (lv - first) + "]/Choose/ChooseBg");
        game.Click("First/MapView/ToPlayLevel/Body/BtnStart", 10);
        Assert.Equal(GameState.InGame, EventSingleton<GameController>.Instance.state);
        return game;
    }

    public static TableCard Card(bool fits)
    {
        // Returns the first clickable table card whose fit matches fits, or null when there is
        // none.
        return Model.inTableList.Find(c => c.GetTrigger() && Model.CanEliminate(c.GetID(), Model.curCoreCard) == fits);
    }

    internal static void Play(GameSession game, TableCard card)
    {
        // EngineHost.Click reports whether the click landed, so a card that is hidden or blocked
        // fails here.
        Assert.True(EngineHost.Click(card.GetObj()));
        game.Wait(1.5f);
    }

    // One move as a player makes it: a fitting table card that may be played, else a card from the stock.
    internal static void Step(GameSession game, System.Predicate<TableCard> allowed)
    {
        // Prefers a fitting, clickable card the predicate allows, and draws from the stock
        // otherwise.
        TableCard fit = Model.inTableList.Find(c => c.GetTrigger() && allowed(c) && Model.CanEliminate(c.GetID(), Model.curCoreCard));
        if (fit != null)
            Play(game, fit);
        else
            game.Click(Supply, 1.5f);
    }

    private static string Face(TableCard card)
    {
        // The sprite currently shown, which reads "back" while the card lies face down.
        return card.GetFace().sprite.name;
    }

    [Fact]
    public void AFittingCardGoesToThePileUncoversItsSonsAndPaysOneMoreCoinEachInARun()
    {
        using GameSession game = StartLevel(4);
        Assert.Equal("LEVEL 4", game.Text(Game + "TopArea/CurLv"));
        Assert.Equal(4900, Coins);
        // The stock holds one card fewer than the level's bottomNum.
        Assert.Equal(Model.levelData.bottomNum - 1, Model.bottomList.Count);
        TableGenerator deal = Singleton<TableGenerator>.Instance;
        CardData[] cards = Model.levelData.cardArr;
        Assert.Equal(3, deal.GetCardLayer(cards[0]));
        Assert.True(deal.IsFathers(cards[0], cards[20]));
        Assert.False(deal.IsFathers(cards[0], cards[27]));

        TableCard first = Card(true);
        Play(game, first);
        Assert.Same(first, Model.curCoreCard);
        Assert.Equal(first.GetSpritePath(), game.Find(Game + "BottomArea/CurCard").GetComponent<Image>().sprite.name);
        Assert.DoesNotContain(first, Model.inTableList);
        // The first play of a run pays 1 coin, from 4900 to 4901.
        Assert.Equal(4901, Coins);
        // The streak's first dot takes sprite dot2 for an even colour and dot0 for an odd one.
        Assert.Equal("dot" + (first.GetColor() % 2 == 0 ? 2 : 0), game.Find(Game + "TopArea/LevelStreak/StreakDot/DotGroup/Dot1/Image").GetComponent<Image>().sprite.name);

        TableCard second = Card(true);
        Play(game, second);
        // The second play in the run pays 2, so 4901 becomes 4903.
        Assert.Equal(4903, Coins);
        // Only sons whose fathers have all left the table must have turned face up; the others may
        // still be covered.
        foreach (int son in Model.levelData.cardArr[second.GetID()].son)
        {
            TableCard uncovered = Model.tableList[son];
            if (Model.levelData.cardArr[son].father.TrueForAll(f => !Model.inTableList.Contains(Model.tableList[f])))
                Assert.Equal(uncovered.GetSpritePath(), Face(uncovered));
        }
    }

    [Fact]
    public void ACardThatDoesNotFitOnlyShakes()
    {
        using GameSession game = StartLevel(4);
        TableCard core = Model.curCoreCard;
        TableCard wrong = Card(false);
        Assert.True(EngineHost.Click(wrong.GetObj()));
        game.Wait(0.05f);
        // Within 0.05 s the shake has shrunk the card; after 1 s its scale is back to one.
        Assert.True(wrong.GetObj().transform.localScale.x < 1);
        game.Wait(1);
        Assert.Equal(Vector3.one, wrong.GetObj().transform.localScale);
        Assert.Same(core, Model.curCoreCard);
        Assert.Contains(wrong, Model.inTableList);
        Assert.Equal(4900, Coins);
    }

    [Fact]
    public void TheStockGivesItsTopCardAndTheRunOfCoinsStartsAgain()
    {
        using GameSession game = StartLevel(4);
        CardGroup deck = CardGroup.Instance;
        for (int swap = 0; swap < 2; swap++)
        {
            // Each exchange must move the card read at index xGroup.Count + 1 out of yGroup.
            CardInfo deep = deck.GetCardIndexLast(deck.xGroup.Count + 1);
            deck.ExchangeCard(deck.xGroup.Count + 1, 5, 1);
            Assert.DoesNotContain(deep, deck.yGroup);
        }
        // Two plays pay 1 + 2 = 3, reaching 4903.
        Play(game, Card(true));
        Play(game, Card(true));
        Assert.Equal(4903, Coins);
        TableCard top = Model.bottomList[Model.bottomList.Count - 1];
        game.Click(Supply, 1.5f);
        Assert.Same(top, Model.curCoreCard);
        Assert.Equal(top.GetSpritePath(), game.Find(Game + "BottomArea/CurCard").GetComponent<Image>().sprite.name);
        // The draw restarts the run, so the next play pays 1 again: 4904.
        Play(game, Card(true));
        Assert.Equal(4904, Coins);
    }

    [Fact]
    public void UndoTakesBackTheLastDrawThenTheLastPlayUsingAFreeUndoFirstThenRaisingTheFee()
    {
        using GameSession game = StartLevel(4, ", \"ownitem_undo\": 1");
        TableCard played = Card(true);
        TableCard core = Model.curCoreCard;
        Play(game, played);
        TableCard drawn = Model.bottomList[Model.bottomList.Count - 1];
        game.Click(Supply, 1.5f);
        Assert.Equal("FREE x 1", game.Text(Game + "BottomUI/ButtonGroup/Undo/UndoFree"));

        // The first undo takes back the draw: the drawn card returns face down to the top of the
        // stock, and the free undo is spent without coins.
        game.Click(Undo, 1.5f);
        Assert.Same(played, Model.curCoreCard);
        Assert.Same(drawn, Model.bottomList[Model.bottomList.Count - 1]);
        Assert.Equal("back", Face(drawn));
        Assert.Equal(0, SingletonManager<OwnManager>.Instance.GetOwn("ownitem_undo"));
        Assert.Equal(4901, Coins);
        Assert.Equal("20", game.Text(Game + "BottomUI/ButtonGroup/Undo/UndoFeeG/UndoFee"));

        // The second undo takes back the play, so 4901 loses that play's 1 coin and the 20 fee:
        // 4880.
        game.Click(Undo, 1.5f);
        Assert.Same(core, Model.curCoreCard);
        Assert.Contains(played, Model.inTableList);
        Assert.True(played.GetTrigger());
        Assert.Equal(4900 - 20, Coins);
        Assert.Equal("30", game.Text(Game + "BottomUI/ButtonGroup/Undo/UndoFeeG/UndoFee"));
        // The fee then rises to 30 and the undo group is hidden.
        Assert.False(game.Active(Game + "BottomUI/ButtonGroup/Undo"));
    }

    [Fact]
    public void AWildTurnsTheOpenCardWildForItsFeeAndThenAnyCardFits()
    {
        using GameSession game = StartLevel(4);
        // A card that does not fit is chosen before the wild is used, to prove the wild accepts
        // it.
        TableCard wrong = Card(false);
        game.Click(Wild, 3);
        Assert.Equal(CardType.SUPER, Model.curCoreCard.GetCardType());
        Assert.Equal("super", game.Find(Game + "BottomArea/CurCard").GetComponent<Image>().sprite.name);
        // The wild costs 80 coins, from 4900 to 4820.
        Assert.Equal(4900 - 80, Coins);
        Play(game, wrong);
        Assert.Same(wrong, Model.curCoreCard);
    }

    [Fact]
    public void WithTheStockEmptyPlusFiveAndEndGameShowAndPlusFiveAddsFiveCards()
    {
        using GameSession game = StartLevel(4);
        // Drawing until the stock is empty swaps the stock button for End Game and offers five
        // more cards for 60.
        while (Model.bottomList.Count > 0)
            game.Click(Supply, 1.5f);
        Assert.False(game.Active(Supply));
        Assert.True(game.Active(Game + "BottomUI/BtnEndGame"));
        Assert.Equal("60", game.Text(Game + "BottomArea/ObjFive/FiveCoin/SupplyFeeG/SupplyFee"));
        int coins = Coins;

        game.Click(Game + "BottomArea/ObjFive/BtnAddFive", 2);
        Assert.Equal(5, Model.bottomList.Count);
        Assert.Equal(coins - 60, Coins);
        Assert.True(game.Active(Supply));
        Assert.False(game.Active(Game + "BottomUI/BtnEndGame"));
    }

    [Fact]
    public void ClearingTheTableWinsPaysForTheStockLeftGivesTheStarsOfTheScoreAndUnlocksTheNextLevel()
    {
        using GameSession game = StartLevel(4);
        List<int> gains = new List<int>();
        // Records every AddCoin payout, so the win's payouts can be read from the end of the list.
        EventSingleton<EventManager>.Instance.addEventListener<int>(EventName.AddCoin, n => gains.Add(n));
        game.PlayLevel();
        int left = Model.bottomList.Count;
        Assert.True(left > 0);
        game.Wait(10);
        Assert.True(GlobalRunningData.hasWon);
        List<int> expected = new List<int>();
        // Each card left in the stock pays 10 + 2 * its index; for example 3 left pay 10, 12 and
        // 14, then the level's cleared coins.
        for (int j = 0; j < left; j++)
            expected.Add(10 + 2 * j);
        expected.Add(GlobalRunningData.levelCleared);
        Assert.Equal(expected, gains.GetRange(gains.Count - expected.Count, expected.Count));

        int stars = 0;
        // Stars are the number of starScore thresholds the collected coins reach.
        foreach (int score in Model.levelData.starScore)
            if (GlobalRunningData.singleCollected >= score) stars++;
        Assert.Equal(stars, GlobalRunningData.starCount);
        Assert.Equal(stars, Singleton<LevelManager>.Instance.GetLevelStar(4));
        Assert.Equal(5, GameData.GetInstance().GetInt("unlock_level", 1));
        Assert.StartsWith("OverView {win}", game.Show("Third/OverView"));
    }

    [Fact]
    public void TheStarsFollowTheLevelsStarScores()
    {
        using GameSession game = StartLevel(4);
        int[] score = Model.levelData.starScore;
        // One coin below and exactly at each threshold; the third threshold alone must give all 3
        // stars.
        int[] coins = { score[0] - 1, score[0], score[1] - 1, score[1], score[2] };
        int[] stars = { 0, 1, 1, 2, 3 };
        for (int i = 0; i < coins.Length; i++)
        {
            Model.SetTotalCoin(coins[i]);
            Assert.Equal(stars[i], GlobalRunningData.starCount);
        }
        game.Wait(1);
        // After 1 s the third child of the progress bar's star group is shown.
        Assert.True(game.Active(Game + "TopArea/Progress/StarB/" + game.Find(Game + "TopArea/Progress/StarB").transform.GetChild(2).name));
    }

    [Fact]
    public void RanksFitOneUpOrDownAndKingAndAceWrap()
    {
        using GameSession game = StartLevel(4);
        TableCard card = Model.inTableList.Find(c => c.GetTrigger());
        int id = card.GetID();
        // Rank 12 fits 11 and, by wrapping, 0, but not itself or 10.
        card.SetInfo(new CardInfo(12, 0));
        Assert.True(Model.CanEliminate(id, 0));
        Assert.True(Model.CanEliminate(id, 11));
        Assert.False(Model.CanEliminate(id, 12));
        Assert.False(Model.CanEliminate(id, 10));
        // Rank 5 fits only the ranks one either side, 4 and 6.
        card.SetInfo(new CardInfo(5, 1));
        Assert.True(Model.CanEliminate(id, 4));
        Assert.True(Model.CanEliminate(id, 6));
        Assert.False(Model.CanEliminate(id, 7));
        Assert.False(Model.CanEliminate(id, 0));
    }

    [Fact]
    public void AFreedBonusCardAddsItsCardsToTheStock()
    {
        using GameSession game = StartLevel(5);
        TableCard bonus = Model.tableList.Find(c => c.GetCardType() == CardType.BONUS);
        int bonusNum = Model.levelData.cardArr[bonus.GetID()].bonusNum;
        // The bonus card's label shows its bonusNum with a leading plus.
        Assert.Equal("+" + bonusNum, bonus.GetObj().GetChildComponent<Text>("Bonus/Text").text);
        int expected = 0;
        while (Model.inTableList.Contains(bonus))
        {
            // Before each move the stock size is taken, less one when the move will be a draw; for
            // example 10 before a final play with bonus 3 must end at 13.
            expected = Model.bottomList.Count;
            bool draw = Model.inTableList.Find(c => c.GetTrigger() && Model.CanEliminate(c.GetID(), Model.curCoreCard)) == null;
            Step(game, c => true);
            if (draw)
                expected--;
        }
        game.Wait(3);
        Assert.Equal(expected + bonusNum, Model.bottomList.Count);
        Assert.Equal("bonus", Face(bonus));
    }

    [Fact]
    public void AChangeCardsRankMovesWithEachMoveAndBackWithUndo()
    {
        using GameSession game = StartLevel(7);
        // A change card with changeType set goes up one rank each move, wrapping 12 to 0 through
        // the modulo.
        TableCard change = Model.tableList.Find(c => c.GetCardType() == CardType.CHANGE && Model.levelData.cardArr[c.GetID()].changeType);
        int num = change.GetNum();
        Step(game, c => c != change);
        Assert.Equal((num + 1) % 13, change.GetNum());
        Assert.Equal(change.GetSpritePath(), Face(change));
        game.Click(Undo, 1.5f);
        Assert.Equal(num, change.GetNum());
    }

    [Fact]
    public void ABombCountsDownWithEachMoveAndAtZeroEndsTheLevel()
    {
        using GameSession game = StartLevel(8);
        TableCard bomb = Model.tableList.Find(c => Model.levelData.cardArr[c.GetID()].isBomb);
        Text count = bomb.GetObj().GetChildComponent<Text>("Bomb/Body/Text");
        while (!game.Active("Fourth/CommonView"))
        {
            // An empty count label is read as 0, so the bomb's text can be parsed before it shows
            // a number.
            int before = int.Parse(count.text == "" ? "0" : count.text);
            bool shown = bomb.GetObj().FindChild("Bomb").activeInHierarchy;
            Step(game, c => c != bomb);
            // Checked only while the bomb was shown and the game continues, since the final move
            // ends the level.
            if (shown && !game.Active("Fourth/CommonView"))
                Assert.Equal(before - 1, int.Parse(count.text));
        }
        Assert.Equal(GameState.Over, EventSingleton<GameController>.Instance.state);
        Assert.Equal("Bomb detonated!", game.Text("Fourth/CommonView/Body/Title"));
        // OK on the detonation dialog leads to the loss screen.
        Assert.Equal("End Game", game.Text("Fourth/CommonView/Body/BtnGroup/BtnOK/Text"));
        game.Click("Fourth/CommonView/Body/BtnGroup/BtnOK", 2);
        Assert.StartsWith("OverView {fail}", game.Show("Third/OverView"));
    }

    [Fact]
    public void CardsPastALockAreDimmedAndShutUntilItsContentsArePlayedThenItBreaks()
    {
        using GameSession game = StartLevel(13);
        GameLock gameLock = Model.levelData.lockList[0];
        // Cards left of the first lock's x are behind it; the chosen one has no fathers, so only
        // the lock keeps it shut.
        System.Predicate<TableCard> past = c => c.GetPosX() < gameLock.posX;
        TableCard locked = Model.inTableList.Find(c => past(c) && Model.levelData.cardArr[c.GetID()].father.Count == 0);
        Assert.True(locked.isLocked);
        Assert.False(locked.GetTrigger());
        Assert.Equal(0.5f, locked.GetFace().color.a);
        // Plays only cards in front of the lock until it breaks or the game ends.
        while (locked.isLocked && EventSingleton<GameController>.Instance.state == GameState.InGame)
            Step(game, c => !past(c));
        game.Wait(2);
        Assert.False(locked.isLocked);
        Assert.True(locked.GetTrigger());
        Assert.Equal(1f, locked.GetFace().color.a);
        // After 2 s the lock has broken and its graphic has left the lock area.
        Assert.Equal(0, game.Find(Game + "CoreArea/LockArea").transform.childCount);
    }

    [Fact]
    public void OnAWideTableTheFarCardsAreDimmedUntilTheTableSlidesOverAsTheNearSideClears()
    {
        using GameSession game = StartLevel(12);
        // Cards past x 750 start outside the view, dimmed to 0.2 alpha and not clickable.
        TableCard far = Model.inTableList.Find(c => c.GetPosX() > 750);
        Assert.True(far.outside);
        Assert.False(far.GetTrigger());
        Assert.Equal(0.2f, far.GetFace().color.a, 3);
        Assert.True(game.Active(Game + "CoreArea/Road/Left"));
        while (far.outside)
            Step(game, c => true);
        // Clearing the near side slides the table to a negative x, and the table's transform
        // matches it to one decimal.
        Assert.True(GlobalRunningData.tableX < 0);
        Assert.Equal(GlobalRunningData.tableX, game.Find(Game + "CoreArea/Table").transform.localPosition.x, 1);
        Assert.Equal(1f, far.GetFace().color.a, 3);
    }

    [Fact]
    public void AFullStreakPaysItsBonusAWildCardIntoTheStock()
    {
        using GameSession game = StartLevel(10);
        // Level 10's first streak group is 2, and the loop runs until the streak has granted a
        // wild.
        Assert.Equal(2, Model.levelData.streakGroup[0]);
        int stock = 0;
        while (GlobalRunningData.streakWildTime == 0)
        {
            stock = Model.bottomList.Count;
            Step(game, c => true);
        }
        game.Wait(3);
        // The stock taken before the last move gains the wild card after 3 s.
        Assert.Equal(stock + 1, Model.bottomList.Count);
    }

    [Fact]
    public void StreakBonusesPayByTheirTypeAndDoubleWhenTheCardsShareAColour()
    {
        using GameSession game = StartLevel(9, ", \"need_double_streak_bouns\": 0");
        StreakController streak = Singleton<StreakController>.Instance;
        Assert.Equal(new[] { 0, 1, 1 }, Model.levelData.streakGroup);
        int coins = Coins;
        for (int i = 0; i < 4; i++)
            streak.ElimateCard(true);
        game.Wait(3);
        Assert.Equal(coins + 1 + 2 + 3 + 4 + 2 * 100, Coins);

        int stock = Model.bottomList.Count;
        // Alternating arguments complete a type 1 streak that adds one wild to the stock.
        for (int i = 0; i < 5; i++)
            streak.ElimateCard(i % 2 == 0);
        game.Wait(3);
        Assert.Equal(stock + 1, Model.bottomList.Count);

        stock = Model.bottomList.Count;
        // Five equal arguments double that bonus, adding two wilds.
        for (int i = 0; i < 5; i++)
            streak.ElimateCard(false);
        game.Wait(3);
        Assert.Equal(stock + 2, Model.bottomList.Count);
    }

    [Fact]
    public void OfTwoLocksOnOneSideTheOuterWorksFirstAndTheInnerOnlyAfterItBreaks()
    {
        using GameSession game = StartLevel(16);
        LockController locks = EventSingleton<LockController>.Instance;
        int id;
        // Both x 0 and x -300 are held by lock 1, the outer one, while lock 2's head is dimmed.
        Assert.True(locks.CheckLocked(0, out id));
        Assert.Equal(1, id);
        Assert.True(locks.CheckLocked(-300, out id));
        Assert.Equal(1, id);
        Assert.True(game.Find(Game + "CoreArea/LockArea/Lock(Clone)[1]/Head").GetComponent<Image>().color.a < 1);
        while (locks.CheckLocked(0, out id) && EventSingleton<GameController>.Instance.state == GameState.InGame)
            Step(game, c => c.GetPosX() >= 245);
        game.Wait(2);
        Assert.False(locks.CheckLocked(0, out id));
        // With lock 1 gone, lock 2 holds x -300 and its head is at full alpha.
        Assert.True(locks.CheckLocked(-300, out id));
        Assert.Equal(2, id);
        Assert.Equal(1f, game.Find(Game + "CoreArea/LockArea/Lock(Clone)/Head").GetComponent<Image>().color.a);
    }
}
