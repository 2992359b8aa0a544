/*
 * Checks how won stars fill the piggy bank, its fill limit and overflow flag, and its opening both
 * free and at a price. Player opens a session straight on the map at level 13 with the bank's
 * explanation already seen, while the first test plays level 12 through PlayTests.StartLevel and
 * OverTests.Win. Bank contents and open counts are read back from GameData through Pref, which
 * gives 0 for a missing key.
 */
using Xunit;

/// <summary>The piggy bank (PigBankController, PigBankModel, PigBankView): new stars won from level 12 on fill it by
/// star_config_star_bank; full, it opens free the first time, later for its price through the billing stand-in.</summary>
public class PigBankTests
{
    private const string View = "Fourth/PigBankView/";
    private const string Open = View + "Body/BtnGroups/BtnOpen";
    private const string MapPig = "First/MapView/TopArea/Pig/BtnPig";

    private static int Coins
    {
        get { return SingletonManager<CoinManager>.Instance.GetCoin(); }
    }

    private static int Pref(string key)
    {
        return GameData.GetInstance().GetInt(key, 0);
    }

    // A player at level 13 with 1000 coins who has seen the bank's explanation; today's daily reward taken.
    private static GameSession Player(string bank)
    {
        // bank is spliced in just before the closing brace, so a non-empty value must begin with a
        // comma.
        return new GameSession("{\"unlock_level\": 13, \"pig_has_ever_shown\": 1, \"first_show_daily\": 1, \"last_daily_day\": "
            + System.DateTime.UtcNow.ToString("yyyyMMdd") + bank + "}");
    }

    [Fact]
    public void NewStarsWonFromLevelTwelveFillTheBankAndItsButtonShowsTheExplanationThenTheProgress()
    {
        using GameSession game = PlayTests.StartLevel(12, ", \"has_show_pig_guide\": 1, \"pig_cur_coins\": 200");
        OverTests.Win(game);
        int stars = GlobalRunningData.starCount;
        Assert.InRange(stars, 1, 3);
        Assert.StartsWith("OverView {winPig}", game.Show(OverTests.Over));
        // Indexed by stars won; for example 2 stars give 200 + 250 = 450 in the bank.
        int bank = 200 + new[] { 0, 100, 250, 500 }[stars];
        Assert.Equal(bank, Pref("pig_cur_coins"));
        // After 6 s the result screen lights one pig star for each star won and leaves the rest
        // dark.
        game.Wait(6);
        for (int i = 0; i < 3; i++)
            Assert.Equal(i < stars, game.Active(OverTests.Body + "PigStars/Star" + (i + 1)));
        Assert.Equal("3,000", game.Text(OverTests.Body + "Pig/Button/Coins"));
        Assert.False(game.Active(OverTests.Body + "Pig/Pig/Full"));

        // The first look at the bank from the result screen shows the explanation with the
        // progress bar hidden, and OK moves on to the progress.
        game.Click(OverTests.Body + "Pig/Pig/BtnPig", 2);
        Assert.Equal("You've got a Piggy Bank!", game.Text(View + "Body/Content"));
        Assert.True(game.Active(View + "Body/Explain"));
        Assert.False(game.Active(View + "Body/ProgressBar"));
        game.Click(View + "Body/BtnGroups/BtnOK");
        Assert.False(game.Active(View + "Body/Explain"));
        Assert.Equal(bank.ToString(), game.Text(View + "Body/ProgressBar/Cur/CurNum"));
        Assert.Equal("3,000", game.Text(View + "Body/ProgressBar/Max/MaxNum"));
        // The bar fills by bank over 3000; for example 450 / 3000 = 0.15, compared to three
        // decimals.
        Assert.Equal(bank / 3000f, game.Find(View + "Body/ProgressBar/Bar").GetComponent<UnityEngine.UI.Image>().fillAmount, 3);
        game.Click(View + "Body/BtnGroups/BtnOK");
        Assert.False(game.Active(View));
    }

    [Fact]
    public void EachNewStarPaysItsOwnColumnOfTheStarBankRowForTheLevel()
    {
        using GameSession game = Player("");
        PigBankModel model = PigBankModel.GetInstance();
        // Each expected value sums as many per-star amounts as the second argument: three for
        // level 16, two for 17, one each for 80 and 192.
        Assert.Equal(100 + 150 + 250, model.GetAddBankStar(16, 3, 3));
        Assert.Equal(250 + 400, model.GetAddBankStar(17, 2, 3));
        Assert.Equal(250, model.GetAddBankStar(80, 1, 2));
        Assert.Equal(600, model.GetAddBankStar(192, 1, 3));
    }

    [Fact]
    public void TheBankIsFullAtItsMaximumOverflowsPastItAndHoldsNoMoreThanTheMaximum()
    {
        using GameSession game = Player(", \"pig_cur_coins\": 2900");
        PigBankController pig = PigBankController.Instance;
        Assert.False(pig.IsFull());
        // 2900 + 100 reaches the 3000 maximum: full, but not yet overflowing.
        PigBankModel.GetInstance().AddCoins(100);
        Assert.True(pig.IsFull());
        Assert.False(pig.IsOverFlow());
        // Another 100 sets the overflow flag while the stored amount stays at 3000.
        PigBankModel.GetInstance().AddCoins(100);
        Assert.True(pig.IsOverFlow());
        Assert.Equal(3000, PigBankModel.GetInstance().GetCurNum());
    }

    [Fact]
    public void AFullBankOpensFreeTheFirstTimeItsCoinsFlyInAndItEmptiesToItsNextMaximum()
    {
        using GameSession game = Player(", \"pig_cur_coins\": 3000");
        game.Click(MapPig, 2);
        Assert.Equal("The piggy bank is FULL!\nBreak the piggy bank now to get rewards!", game.Text(View + "Body/Content"));
        Assert.True(game.Active(View + "Body/Pig/Pig/Full"));
        Assert.Equal("FREE", game.Text(Open + "/Price"));
        Assert.False(game.Active(Open + "/Free"));

        // Opening does not credit the coins at once; they arrive after the 4 s fly-in.
        game.Click(Open);
        Assert.Equal(1000, Coins);
        game.Wait(4);
        Assert.Equal(1000 + 3000, Coins);
        Assert.Equal(0, Pref("pig_cur_coins"));
        Assert.Equal("0", game.Text(View + "Body/ProgressBar/Cur/CurNum"));
        // The emptied bank's next maximum is 15,000, and the open button is hidden until it fills
        // again.
        Assert.Equal("15,000", game.Text(View + "Body/ProgressBar/Max/MaxNum"));
        Assert.False(game.Active(Open));
        game.Click(View + "Body/BtnGroups/BtnOK");
        Assert.False(game.Active(View));
    }

    [Fact]
    public void LaterOpeningsCostTheirPriceAndTheBillingStandInAnswersUnpaidUnlessATestMakesItPay()
    {
        using GameSession game = Player(", \"pig_cur_coins\": 15000, \"pig_open_times\": 1");
        game.Click(MapPig, 2);
        // Once opened before, the bank shows a price and a free-offer badge instead of FREE.
        Assert.Equal("$0.99", game.Text(Open + "/Price"));
        Assert.Equal("100%\nFREE", game.Text(Open + "/Free/Free"));

        // The unpaid purchase leaves coins, bank and open count unchanged.
        game.Click(Open, 5);
        Assert.Equal(1000, Coins);
        Assert.Equal(15000, Pref("pig_cur_coins"));
        Assert.Equal(1, Pref("pig_open_times"));

        // Static and never reset within this test, so it stays set for whatever runs after it in
        // the same process.
        IapManager.TestPurchasesSucceed = true;
        game.Click(Open, 5);
        Assert.Equal(1000 + 15000, Coins);
        Assert.Equal(0, Pref("pig_cur_coins"));
        // A paid opening credits the 15000, empties the bank, raises the next maximum to 75,000
        // and records a purchase.
        Assert.Equal("75,000", game.Text(View + "Body/ProgressBar/Max/MaxNum"));
        Assert.True(GameData.GetInstance().GetBool("has_buy_something", false));
    }
}
