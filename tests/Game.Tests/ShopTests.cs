/*
 * Plays the shop, the paid packs and the timed gift pack through real game sessions, reading texts
 * and active states by hierarchy path. The shared constants and helpers set up a level-4 game:
 * StartLevel4 picks the fourth map item and presses Start, and EmptyTheDeck draws until the supply
 * button hides. A purchase fails unless IapManager.TestPurchasesSucceed is set, so a test sets the
 * flag just before the buy that should succeed. One test calls the gift-pack check directly and
 * edits the saved fields it reads.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    public const string Shop = "Fourth/ShopView/";
    public const string Home = Shop + "Body/Viewport/Content/";
    public const string Gift = "Fourth/GiftView/";
    public const string Game = "Second/GameView/";
    public const string Counter = "Fourth/CoinView/Top/CoinGroup/CoinNum";
    public const string MapCoin = "First/MapView/TopArea/CoinGroup/BtnCoin";
    // Few coins, a free play to enter level 4 (no guide, no daily reward before level 7), the wild shown, no gift due.
    public const string InLevel = "{\"coin\": 10, \"ownitem_freeplay\": 1, \"need_show_super_card\": 1, \"unlock_level\": 4, \"giftbox_last_lv\": 4}";

    /// <summary>
    /// wait is the time run after Start. A short value lets a caller read state before the later
    /// views settle.
    /// </summary>
    internal static void StartLevel4(GameSession game, float wait = 10)
    {
        game.Click(StartTests.LevelItem + "[3]/Choose/ChooseBg");
        game.Click("First/MapView/ToPlayLevel/Body/BtnStart", wait);
    }

    internal static void EmptyTheDeck(GameSession game)
    {
        // The cap of 60 clicks ends the loop even if the supply button stays active.
        for (int i = 0; i < 60 && game.Active(Game + "BottomArea/BtnSupply"); i++)
            game.Click(Game + "BottomArea/BtnSupply", 1.5f);
    }

    [Fact]
    public void TheMapCoinButtonOpensTheShopOverTheMapAndMoreShowsTheOtherPacks()
    {
        using GameSession game = new GameSession();
        // Half a second in, the map is still active; three seconds in, the shop has replaced it.
        game.Click(MapCoin, 0.5f);
        Assert.True(game.Active("First/MapView"));
        game.Wait(2.5f);
        Assert.False(game.Active("First/MapView"));
        Assert.Equal("Starter Pack", game.Text(Home + "BodyPacks/Item/Pack/Title"));
        Assert.Equal("1.99", game.Text(Home + "BodyPacks/Item/Pack/BtnBuy/Price"));
        // Counts are shown with thousands separators, as in 6,000.
        Assert.Equal("6,000", game.Text(Home + "BodyPacks/Item/Pack/Coins"));
        Assert.Equal("x2", game.Text(Home + "BodyPacks/Item/Pack/Props/Bg2/Num"));
        Assert.Equal("80%\nFree", game.Text(Home + "BodyHPacks/Item/HPack[2]/Title"));
        Assert.Equal("9.99", game.Text(Home + "BodyHPacks/Item/HPack[2]/BtnPrice/Num"));

        // More swaps the main body for a second list of packs.
        game.Click(Home + "BtnMore", 3);
        Assert.False(game.Active(Shop + "Body"));
        Assert.Equal("Mega Pack", game.Text(Shop + "More/Scroll View/Viewport/Content/MorePacks/Item/Pack[2]/Title"));
        Assert.Equal("40,000", game.Text(Shop + "More/Scroll View/Viewport/Content/MoreHPacks/Item/HPack[4]/Coins"));

        game.Click(Shop + "Glass/BtnClose");
        Assert.False(game.Active("Fourth/ShopView"));
        Assert.True(game.Active("First/MapView"));
    }

    [Fact]
    public void AnUnpaidPurchaseShowsPayFailedAndChangesNothing()
    {
        using GameSession game = new GameSession();
        // The purchase flag is not set here, so the buy fails.
        game.Click(MapCoin, 3);
        game.Click(Home + "BodyPacks/Item/Pack/BtnBuy");
        Assert.True(game.Active(Shop + "PayFail"));
        game.Click(Shop + "PayFail/BtnOK");
        Assert.False(game.Active(Shop + "PayFail"));
        Assert.False(game.Active(Shop + "PaySuccess"));
        // The default 1,000 coins and zero undo items stay unchanged.
        Assert.Equal("1,000", game.Text(Counter));
        Assert.Equal(0, SingletonManager<OwnManager>.Instance.GetOwn("ownitem_undo"));
    }

    [Fact]
    public void APaidPurchaseCountsTheCoinsUpCreditsTheItemsAndListsThemAndCostsCountDown()
    {
        using GameSession game = new GameSession("{\"unlock_level\": 4}");
        // Starting level 4 costs 100 of the default 1,000 coins. The short wait reads the counter
        // at 900.
        StartLevel4(game, 0.1f);
        Assert.Equal("900", game.Text(Counter));
        game.Wait(10);
        IapManager.TestPurchasesSucceed = true;
        game.Click(Game + "TopArea/CoinGroup/BtnCoin", 3);
        game.Click(Home + "BodyPacks/Item/Pack/BtnBuy", 0.25f);
        // A quarter second after the buy, the counter sits strictly between 900 and 6,900, which
        // shows that it counts up rather than jumping.
        Assert.InRange(int.Parse(game.Text(Counter), NumberStyles.AllowThousands, CultureInfo.InvariantCulture), 901, 6899);
        game.Wait(1);
        // The counter ends at 900 plus the pack's 6,000, which is 6,900.
        Assert.Equal("6,900", game.Text(Counter));
        Assert.Equal("6,000", game.Text(Shop + "PaySuccess/Goods/Coins/Coins"));
        Assert.Equal("x3", game.Text(Shop + "PaySuccess/Goods/Other/Undo/Num"));
        Assert.Equal("x2", game.Text(Shop + "PaySuccess/Goods/Other/FreePlay/Num"));
        game.Click(Shop + "PaySuccess/BtnGet");
        game.Click(Shop + "Glass/BtnClose");
        // Quitting through the menu and picking level 4 again shows the two free plays now owned.
        game.Click(Game + "BottomUI/Menu/BtnMenu");
        game.Click("Fourth/MenuView/Buttons/BtnQuit");
        game.Click("Fourth/CommonView/Body/BtnGroup/BtnYes", 3);
        game.Click(StartTests.LevelItem + "[3]/Choose/ChooseBg");
        Assert.Equal("Free x 2", game.Text("First/MapView/ToPlayLevel/Body/Coin/Free"));
        Assert.Equal(3, SingletonManager<OwnManager>.Instance.GetOwn("ownitem_wild"));
    }

    [Fact]
    public void ClosingTheShopWhenAGiftPackIsDueOpensItAndTheMapBoxReopensItUntilBought()
    {
        using GameSession game = new GameSession("{\"coin\": 10, \"unlock_level\": 4}");
        // With only 10 coins, the 100-coin start cannot be paid, and the shop opens instead.
        StartLevel4(game, 3);
        game.Click(Shop + "Glass/BtnClose");
        // The gift countdown starts below one hour, and the map's gift box shows the same time.
        Assert.StartsWith("00:59:", game.Text(Gift + "Body/Time/LeftTime"));
        Assert.Equal(game.Text(Gift + "Body/Time/LeftTime"), game.Text("First/MapView/GiftBox/Time/LeftTime"));
        game.Click(Gift + "Body/BtnClose");
        Assert.False(game.Active("Fourth/GiftView"));

        game.Click("First/MapView/GiftBox/BtnGiftBox");
        game.Click(Gift + "Body/BtnBuy");
        Assert.True(game.Active(Gift + "PayFail"));
        game.Click(Gift + "PayFail/BtnOK");
        // The first buy failed without the flag; this second buy succeeds with it.
        IapManager.TestPurchasesSucceed = true;
        game.Click(Gift + "Body/BtnBuy");
        Assert.True(game.Active(Gift + "PaySuccess"));
        // The counter shows 10 plus 10,000, which is 10,010. Once the pack is bought, the map box
        // is hidden.
        Assert.Equal("10,010", game.Text(Counter));
        Assert.False(game.Active("First/MapView/GiftBox"));
        game.Click(Gift + "PaySuccess/BtnGet");
        Assert.False(game.Active("Fourth/GiftView"));
    }

    [Fact]
    public void AGiftPackIsDueOncePerDayAfterFiveLevelsAndShowsTwiceInItsHour()
    {
        using GameSession game = new GameSession();
        ShopController shop = EventSingleton<ShopController>.Instance;
        GameData gd = GameData.GetInstance();
        // With showShopFrom at 1 the check returns false; at 4 it returns true.
        GlobalRunningData.showShopFrom = 1;
        Assert.False(shop.CheckShowGiftView());
        GlobalRunningData.showShopFrom = 4;
        Assert.True(shop.CheckShowGiftView());
        game.Wait(1);
        // Within the hour the check returns true twice and then false.
        Assert.True(shop.CheckShowGiftView());
        Assert.False(shop.CheckShowGiftView());

        // Moving the start 3601 seconds back ends the hour. The pack was already shown today, so
        // the check stays false.
        gd.SetLong("giftbox_last_start_time", TimeUtils.GetNowTimeStamp() - 3601);
        Assert.False(shop.CheckShowGiftView());
        // Even with the show day cleared, the check stays false until unlock_level is raised to 6.
        gd.SetInt("giftbox_last_show_day", 0);
        Assert.False(shop.CheckShowGiftView());
        gd.SetInt("unlock_level", 6);
        Assert.True(shop.CheckShowGiftView());
        // Once the pack is bought, the check returns false.
        gd.SetBool("giftbox_has_bought", true);
        Assert.False(shop.CheckShowGiftView());
    }

    [Fact]
    public void InALevelTheCoinButtonAndUnpayableUndoWildAndPlusFiveOpenTheShopOverTheGame()
    {
        using GameSession game = new GameSession(InLevel);
        StartLevel4(game);
        game.Click(Game + "BottomArea/BtnSupply", 1.5f);
        foreach (string button in new[] { "TopArea/CoinGroup/BtnCoin", "BottomUI/ButtonGroup/Undo/BtnUndo", "BottomUI/ButtonGroup/Super/BtnSuper", "BottomArea/ObjFive/BtnAddFive" })
        {
            // The +5 button is tried only after the deck has been drawn out.
            if (button.EndsWith("BtnAddFive"))
                EmptyTheDeck(game);
            game.Click(Game + button, 3);
            // The button path serves as the failure message.
            Assert.True(game.Active(Shop + "Glass/BtnClose"), button);
            Assert.False(game.Active("Second/GameView"));
            game.Click(Shop + "Glass/BtnClose");
            Assert.True(game.Active("Second/GameView"));
        }
        // Opening the shop from each button charged nothing.
        Assert.Equal("10", game.Text(Counter));
    }

    [Fact]
    public void InALevelTheFeesAreRedWhileTheCoinsCannotPayThem()
    {
        using GameSession game = new GameSession(InLevel);
        StartLevel4(game);
        EmptyTheDeck(game);
        // Asserts that the undo, super and +5 fee texts all have the given colour.
        void FeesAre(Color colour)
        {
            foreach (string fee in new[] { "BottomUI/ButtonGroup/Undo/UndoFeeG/UndoFee", "BottomUI/ButtonGroup/Super/SuperCoin/SuperFeeG/SuperFee", "BottomArea/ObjFive/FiveCoin/SupplyFeeG/SupplyFee" })
                Assert.Equal(colour, game.Find(Game + fee).GetComponent<Text>().color);
        }
        FeesAre(Color.red);
        // The fees turn white a moment after the coins can cover them, and turn red again once the
        // coins are spent.
        SingletonManager<CoinManager>.Instance.AddCoin(1000);
        game.Wait(1);
        FeesAre(Color.white);
        SingletonManager<CoinManager>.Instance.CostCoin(1000, View.GameView);
        FeesAre(Color.red);
    }
}
