/*
 * Runs the end-of-level flow. It listens for ShowOverView, WatchVideoStartGame and
 * UpdatePiggyState. On ShowOverView it stores the level and its replay cost, opens OverView and
 * uploads the result statistics. The view's buttons call OnReplay, OnNext, OnRetry and OnToMap.
 * Replay and next can first pass through the interstitial gate in ShowInterstitial, and retry goes
 * through a rewarded video. Each leaving path runs view.DoAnimationOut and waits 0.67 s on a
 * TimeManager timer before dispatching StartGame, ShowMapView or the chapter view. The shared
 * state is view, curLv and hasWin, plus flags in GlobalRunningData that other code reads.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class OverController : SingletonController<OverController> {

    private OverView view;

    public int curLv;
    public int replayCost;
    private bool hasWin;

    public override void Initialize() {
        base.Initialize();
        // The bool payload of ShowOverView is the win flag passed to OnShowOverView.
        globalDispatcher.addEventListener<bool>(EventName.ShowOverView, OnShowOverView);
        globalDispatcher.addEventListener(EventName.WatchVideoStartGame, OnWatchVideoStartGame);
        globalDispatcher.addEventListener(EventName.UpdatePiggyState, OnUpdatePiggyState);
    }

    public override void UnInitialize() {
        base.UnInitialize();
    }

    private void OnShowOverView(bool isWin) {

        // curLv is captured when the screen opens; OnNext later increments lastPlayLv but leaves
        // curLv as it is, so replay still restarts this level.
        curLv = GlobalRunningData.lastPlayLv;
        replayCost = SingletonManager<ConfigManager>.Instance.GetLvCost(curLv);

        view = Singleton<UIManager>.Instance.ShowView<OverView>(View.OverView, isWin);

        // Wins upload the full set of level statistics and a GameAnalytics Complete event; losses
        // send only a Fail progression event here.
        if (isWin) {
            GameData.GetInstance().AddInt("today_win_time", 1);
            StaticsUploader.Upload103("tripeaks_game_win", GlobalRunningData.starCount.ToString(), 
                (GlobalRunningData.singleCollected + GlobalRunningData.levelCleared).ToString(), curLv.ToString());
            StaticsUploader.Upload103("tripeaks_game_time", GlobalRunningData.winTime.ToString(),
                GlobalRunningData.starCount.ToString(), curLv.ToString());
            StaticsUploader.Upload103("tripeaks_card_use", GlobalRunningData.useBottomCard.ToString(),
                GlobalRunningData.starCount.ToString(), curLv.ToString());
            Debug.Log(">>>使用卡牌：" + GlobalRunningData.leftCard);
            // The remaining-card count is uploaded only when the add-five option was not used this
            // level.
            if (!GlobalRunningData.hasUseAddFive) {
                StaticsUploader.Upload103("tripeaks_card_remain", GlobalRunningData.leftCard.ToString(),
                    GlobalRunningData.starCount.ToString(), curLv.ToString());
            }
            StaticsUploader.Upload103("tripeaks_coin_total", (GlobalRunningData.singleCollected+ GlobalRunningData.levelCleared).ToString(),
                string.Empty, curLv.ToString());
            StaticsUploader.Upload103("tripeaks_credits_collected", GlobalRunningData.singleCollected.ToString(),
                string.Empty, curLv.ToString());
            StaticsUploader.Upload103("tripeaks_level_cleared", GlobalRunningData.levelCleared.ToString(),
                string.Empty, curLv.ToString());
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, curLv.ToString());
        }else {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, curLv.ToString());
        }
        // The tag "1" marks a win and "2" a loss on the three purchase-count uploads that follow.
        var tag = isWin ? "1" : "2";
        StaticsUploader.Upload103("tripeaks_wild_buy", GlobalRunningData.superCount.ToString(), tag, curLv.ToString());
        StaticsUploader.Upload103("tripeaks_retract_buy", GlobalRunningData.undoCount.ToString(), tag, curLv.ToString());
        StaticsUploader.Upload103("tripeaks_card_supply", GlobalRunningData.moreFiveCount.ToString(), tag, curLv.ToString());

        // These three uploads share one event name; the first value 1, 2 or 3 tells apart the
        // coin, wild and add-one streak counts.
        StaticsUploader.Upload103("tripeaks_continuously_remove", "1", GlobalRunningData.streakCoinTime.ToString(), curLv.ToString());
        StaticsUploader.Upload103("tripeaks_continuously_remove", "2", GlobalRunningData.streakWildTime.ToString(), curLv.ToString());
        StaticsUploader.Upload103("tripeaks_continuously_remove", "3", GlobalRunningData.streakAddOneTime.ToString(), curLv.ToString());

        StaticsUploader.Upload103("tripeaks_gold_get", (GlobalRunningData.singleCollected + GlobalRunningData.levelCleared).ToString(), "1", curLv.ToString());
        StaticsUploader.Upload103("tripeaks_gold_use", "2", GlobalRunningData.addFiveCost.ToString(), curLv.ToString());
        StaticsUploader.Upload103("tripeaks_gold_use", "3", GlobalRunningData.undoCost.ToString(), curLv.ToString());
        StaticsUploader.Upload103("tripeaks_gold_use", "4", GlobalRunningData.superCost.ToString(), curLv.ToString());
    }

    public void OnReplay(bool isWin) {
        hasWin = isWin;

        // A held free-play item is used before coins: one item is taken and the coin cost is
        // skipped.
        if(SingletonManager<OwnManager>.Instance.GetOwn("ownitem_freeplay") > 0) {
            SingletonManager<OwnManager>.Instance.AddOwn("ownitem_freeplay", -1);
            ShowInterstitial(ReplayThisLvByReplay, isWin);
            return;
        }

        // LevelFail is recorded as the shop source before the coin cost is tried.
        GlobalRunningData.showShopFrom = (int)ShopShowFrom.LevelFail;
        // If CostCoin fails, the method returns and the level is not replayed.
        if (!SingletonManager<CoinManager>.Instance.CostCoin(replayCost, View.GameView)) {
            return;
        }
        Singleton<SoundManager>.Instance.PlaySound("H5");

        ShowInterstitial(ReplayThisLvByReplay, isWin);
    }

    private void ReplayThisLvByReplay(bool showAds) {
        // The game_open tag is 3 for a replay after a win and 4 after a loss; OnWatchVideo uses 2.
        if (hasWin) {
            StaticsUploader.Upload103("tripeaks_game_open", string.Empty, "3", curLv.ToString());
        } else {
            StaticsUploader.Upload103("tripeaks_game_open", string.Empty, "4", curLv.ToString());
        }
        ReplayThisLv();
    }

    private void OnWatchVideoStartGame() {
        // The event is handled only while the over screen exists and is visible; the replay then
        // runs without an ad.
        if (view == null || !view.isVisible) {
            return;
        }
        ReplayThisLvByReplay(false);
    }

    private void ReplayThisLv() {
        // needEnterAnimation is cleared here, while GameToMap sets it; the 0.67 s delay lets the
        // out animation play before StartGame is sent with curLv.
        GlobalRunningData.needEnterAnimation = false;
        view.DoAnimationOut();

        Singleton<TimeManager>.Instance.AddOnceTimer(0.67f, false, (x) => {
            globalDispatcher.dispatchEvent(EventName.StartGame, curLv);
        });
    }

    private void ShowInterstitial(CallBack<bool> callback, bool isWin = true) {
        // The callback runs at once with false after a loss, after any purchase, when no
        // interstitial is valid, when unlock_level is below 18, or when fewer than 120 timestamp
        // units have passed since the last ad. Example: last 1000, now 1100 gives 100 < 120, so no
        // ad is shown.
        if (!isWin || GameData.GetInstance().GetBool("has_buy_something", false)) {
            callback.Invoke(false);
            return;
        }

        if (!SingletonManager<MyAdManager>.Instance.IsInterstitialValid()) {
            callback.Invoke(false);
            return;
        }

        if (GameData.GetInstance().GetInt("unlock_level", 1) < 18) {
            callback.Invoke(false);
            return;
        }

        var lastTime = GameData.GetInstance().GetLong("last_intertitial_time", 0);
        var interval = TimeUtils.GetNowTimeStamp() - lastTime;
        if (interval < 120) {
            callback.Invoke(false);
            return;
        }
        // The timestamp is saved before the ad is shown, so the 120-unit spacing counts from this
        // request.
        GameData.GetInstance().SetLong("last_intertitial_time", TimeUtils.GetNowTimeStamp());

        Debug.Log(">>>全屏广告");

        SingletonManager<MyAdManager>.Instance.ShowInterstitial(() => {
            callback.Invoke(true);
        });
    }

    public void OnNext() {
        // OnNext always passes true for the win flag, so only the purchase, validity, level and
        // spacing checks can skip the ad.
        ShowInterstitial((showAds) => {
            view.DoAnimationOut();

            // The chapter is read before and after the increment to detect a move into a new
            // chapter.
            int originChapter = Singleton<LevelManager>.Instance.GetChapter();

            GlobalRunningData.lastPlayLv++;

            // The level is capped at 192, so Next on the last level points at that level again.
            if(GlobalRunningData.lastPlayLv > 192) {
                GlobalRunningData.lastPlayLv = 192;
            }

            int newChapter = Singleton<LevelManager>.Instance.GetChapter();

            // The chapter screen is shown only when the new level equals the unlocked level and
            // the chapter changed. If the level is already in unlock_chapter_animation, the flow
            // goes to the map instead.
            if (GlobalRunningData.lastPlayLv == Singleton<LevelManager>.Instance.unLockedLv && originChapter != newChapter) {
                var chapterAnimationList = GameData.GetInstance().GetList("unlock_chapter_animation");

                if(!chapterAnimationList.IsListNullOrEmpty() && chapterAnimationList.Contains(GlobalRunningData.lastPlayLv.ToString())) {
                    ToShowMapView(showAds, newChapter);
                }else {
                    // Stars from this level go into the star box only once unlock_level is at
                    // least 10.
                    if (GameData.GetInstance().GetInt("unlock_level", 1) >= 10) {
                        Debug.Log(">>>加：" + GlobalRunningData.newAddStarCount);
                        GameData.GetInstance().AddInt("cur_starbox_count", GlobalRunningData.newAddStarCount);
                    }

                    Singleton<TimeManager>.Instance.AddOnceTimer(0.67f, false, (x) => {
                        Singleton<UIManager>.Instance.ChangeView(View.GameView, () => {
                            globalDispatcher.dispatchEvent(EventName.ShowChapterView, true);
                        });
                    });
                }
            }else {
                ToShowMapView(showAds, newChapter);
            }
        }, true);
    }

    private void ToShowMapView(bool showAds, int newChapter) {
        GlobalRunningData.clickNextLevel = true;
        GameToMap(newChapter);

        // The rate prompt is checked only when no interstitial was shown in this flow.
        if (!showAds) {
            globalDispatcher.dispatchEvent(EventName.CheckShowRate);
        }
    }

    public void OnRetry() {
        // toSeeVideo blocks a second request while a video is in progress. Both video callbacks
        // clear it, and only the first one replays the level.
        if (GlobalRunningData.toSeeVideo) {
            return;
        }

        if (!SingletonManager<MyAdManager>.Instance.IsRewardVidieoReady()) {
            EventSingleton<CommonDialogController>.Instance.ShowOneDialog("CONNECT FAIL", "Please connect to the internet and \ntry again");
            return;
        }

        GlobalRunningData.toSeeVideo = true;

        SingletonManager<MyAdManager>.Instance.ShowRewardVideo(() => {
            GlobalRunningData.toSeeVideo = false;
            OnWatchVideo();
        }, () => {
            GlobalRunningData.toSeeVideo = false;
        });
    }

    private void OnWatchVideo() {
        // The video time is stored, then the replay is uploaded with game_open tag 2.
        GameData.GetInstance().SetLong("last_video_time", TimeUtils.GetNowTimeStamp());
        StaticsUploader.Upload103("tripeaks_game_open", string.Empty, "2", curLv.ToString());
        ReplayThisLv();
    }

    /// <summary>
    /// OnToMap sets clickReplay and goes to the current chapter; ToShowMapView sets clickNextLevel
    /// instead and passes the new chapter.
    /// </summary>
    public void OnToMap() {
        view.DoAnimationOut();
        GlobalRunningData.clickReplay = true;
        GameToMap(Singleton<LevelManager>.Instance.GetChapter());
    }

    public void GameToMap(int tarChapter) {
        GlobalRunningData.needEnterAnimation = true;

        // After 0.67 s the map and GameViewOut are dispatched; GameView is hidden 1 s later, about
        // 1.67 s after the call.
        Singleton<TimeManager>.Instance.AddOnceTimer(0.67f, false, (x) => {
            globalDispatcher.dispatchEvent(EventName.ShowMapView, tarChapter);
            globalDispatcher.dispatchEvent(EventName.GameViewOut);
            Singleton<TimeManager>.Instance.AddOnceTimer(1, false, (y) => {
                Singleton<UIManager>.Instance.HideView(View.GameView);
            });
        });
    }

    private void OnUpdatePiggyState() {
        // Piggy updates reach the view only while it exists and is visible.
        if (view == null || !view.isVisible) {
            return;
        }
        view.UpdatePiggyState();
    }
}
