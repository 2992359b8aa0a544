/*
 * Connects shop events to the shop model and views. It listens for show and buy events, shows the
 * shop and gift views through UIManager, and keeps references to them so purchase results can be
 * routed back. Pack and piggy buys go to ShopModel; success or failure calls land here and are
 * passed on only to a view that is still visible. CheckShowGiftView uses saved GameData values to
 * decide whether the timed gift offer may appear, and CheckShowWatchVideo may raise a video offer
 * after the gift view closes.
 */
using System;
using UnityEngine;

public class ShopController : SingletonController<ShopController>
{
    private ShopModel model;
    private ShopView view;
    private GiftView giftView;
    private GameData gd;


    public override void Initialize()
    {
        globalDispatcher.addEventListener<View>(EventName.ShowShopView, OnShowShopView);
        globalDispatcher.addEventListener(EventName.ShowGiftView, OnShowGiftView);
        globalDispatcher.addEventListener<string>(EventName.BuyPack, OnBuyPack);
        globalDispatcher.addEventListener<int>(EventName.BuyPiggy, OnBuyPiggy);

        model = Singleton<ShopModel>.Instance;
        model.Initialize();

        gd = GameData.GetInstance();

    }

    private void OnShowShopView(View bgView)
    {
        // Clears the purchase flag each time the shop is shown; CheckShowWatchVideo reads it to
        // skip the video offer after a buy.
        model.hasBuy = false;

        view = Singleton<UIManager>.Instance.ShowView<ShopView>(View.ShopView, bgView);
    }

    private void OnShowGiftView()
    {
        giftView = Singleton<UIManager>.Instance.ShowView<GiftView>(View.GiftView);
    }

    private void OnBuyPack(string iapId)
    {
        model.BuyPack(iapId);
    }

    public void OnBuySuccess(ShopData data)
    {
        // A result that arrives after the view has closed is dropped.
        if (view == null || !view.isVisible)
            return;

        view.OnBuySuccess(data);
    }

    public void OnBuyGiftSuccess(ShopData data)
    {
        if (giftView == null || !giftView.isVisible)
            return;

        giftView.OnBuySuccess(data);
    }

    public void OnBuyFail()
    {
        // The shop view takes precedence; the gift view hears of a failure only when the shop view
        // is not visible.
        if(view != null && view.isVisible)
        {
            view.OnBuyFail();
        }
        else if(giftView != null && giftView.isVisible)
        {
            giftView.OnBuyFail();
        }
    }

    public void OnBuyPiggy(int buyIndex)
    {
        // PigBankView sends its current open count, so a count of 3 reaches the model as index 2.
        model.BuyPiggy(buyIndex - 1);
    }

    #region GiftBox
    public bool CheckShowGiftView()
    {
        // The gift never shows when showShopFrom is below 4.
        if (GlobalRunningData.showShopFrom < 4)
        {
            return false;
        }

        if (gd.GetBool("giftbox_has_bought", false))
        {
            return false;
        }

        bool inGiftLimitTime = false;

        long giftLastStartTime = gd.GetLong("giftbox_last_start_time", 0);
        long now = TimeUtils.GetNowTimeStamp();

        // Each recorded start time opens a one-hour window; inside it the offer may show at most
        // twice, e.g. show counts 0 and 1 pass and 2 blocks.
        if (now > giftLastStartTime && now - giftLastStartTime < 1 * 60 * 60)
        {
            inGiftLimitTime = true;
        }

        if (inGiftLimitTime)                // 没有重置过
        {
            int todayGiftShowTimes = gd.GetInt("giftbox_today_show_times", 0);

            if (todayGiftShowTimes >= 2)
            {
                return false;
            }

        }
        else                                // 重置过了，不限制时间
        {
            // Outside the window the count is reset. A new window then opens only once per
            // calendar day and only after at least five levels since the last one; the default
            // last level of -5 lets level 1 pass, since 1 - (-5) = 6.
            gd.SetInt("giftbox_today_show_times", 0);

            int lastGiftShowDay = gd.GetInt("giftbox_last_show_day", 0);
            int today = TimeUtils.DateToInt(DateTime.Today);
            if (lastGiftShowDay == today)                                           // 今天已经show过一次了，不显示
            {
                return false;
            }

            int lastLv = gd.GetInt("giftbox_last_lv", -5);
            int curLv = gd.GetInt("unlock_level", 1);
            if (curLv - lastLv < 5)      //级数夸度不够
            {
                return false;
            }

            // Recording the day, level and start time opens a new window, and the gift view reads
            // the same start time for its countdown.
            gd.SetInt("giftbox_last_show_day", today);
            gd.SetInt("giftbox_last_lv", curLv);
            gd.SetLong("giftbox_last_start_time", now);
            
            StaticsUploader.Upload103("tripeaks_pack_trigger", gd.GetInt("unlock_level", 1).ToString());
        }

        GlobalRunningData.clickNextLevel = false;
        GlobalRunningData.showGiftViewFrom = 1;

        // The count rises on every successful show, whether inside or outside the window.
        gd.AddInt("giftbox_today_show_times", 1);

        globalDispatcher.dispatchEvent(EventName.ShowGiftView);

        StaticsUploader.Upload103("tripeaks_pack_show", gd.GetInt("unlock_level", 1).ToString(), "1");

        return true;
    }
    #endregion


    #region WatchVideo
    public void CheckShowWatchVideo()
    {
        if(GlobalRunningData.showShopFrom == (int)ShopShowFrom.LevelFail && gd.GetBool("is_abtest_true", false) && !model.hasBuy)
        {
            GlobalRunningData.clickNextLevel = false;
            globalDispatcher.dispatchEvent(EventName.ShowWatchVideo);
        }
    }
    #endregion

}
