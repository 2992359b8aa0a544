/*
 * Runs one round of the card game by standing between global events, player clicks, the GameModel
 * data and the GameView animations. Initialize subscribes the event handlers once. Each StartGame
 * event resets the per-round state, loads the level and starts a deal chain: cover deal, bottom
 * deal, then DealOver, which is the point where the state becomes InGame. Most click handlers
 * check that state and the GlobalRunningData animation flags before acting. They record moves on
 * model.optionStack so undo can pop them, and they pass streak and lock bookkeeping to
 * StreakController and LockController. A win, a bomb or an end-game click sets the state to Over
 * and ends in a ShowOverView dispatch.
 */
using DG.Tweening;
using GameAnalyticsSDK;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 游戏主控逻辑
/// </summary>
public class GameController : SingletonController<GameController>
{
    /// <summary>
    /// The view is only assigned in OnStartGame, so it stays null until the first game starts; this
    /// is why several handlers check for null before touching it.
    /// </summary>
    GameView view;
    /// <summary>
    /// The model is a shared singleton that holds the table, bottom and undo data; every handler
    /// here reads it or changes it.
    /// </summary>
    GameModel model;
    StreakController streakController;
    GuideController guideController;
    LockController lockController;

    /// <summary>
    /// The state goes from ToBegin (set in Init) to InGame (set in OnDealOver) to Over (set on a
    /// win, a bomb or an end-game click); click handlers compare against InGame to decide whether
    /// to act.
    /// </summary>
    public GameState state;
    /// <summary>
    /// Set from guideController.Init for each level, and passed into LoadLevelData, so it must be
    /// decided before the level data loads.
    /// </summary>
    public bool IsGuide;

    #region ForceSupply
    /// <summary>
    /// Read only by CheckGuideForceSupply, and set again for each game from the guide controller.
    /// </summary>
    bool forceSupply;//是否强补
    /// <summary>
    /// Holds the pending one-shot timer so that ResetAllTimer can cancel it once the player makes
    /// another move.
    /// </summary>
    Timer forceSupplyTimer;
    #endregion

    #region HandGuide
    /// <summary>
    /// Gates CheckGuideHand and the hand-hiding step in CheckGuideMask; it is set again at each
    /// game start.
    /// </summary>
    bool needHandGuide;//是否需要手引导
    Timer handGuideTimer;
    #endregion

    #region InitFunc
    public GameController()
    {
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        model = Singleton<GameModel>.Instance;//获取model的单例
        model.Initialize();//调用model的初始化函数

        streakController = Singleton<StreakController>.Instance;//获取streakController的单例
        streakController.Initialize();

        lockController = EventSingleton<LockController>.Instance;//获取lockController的事件单例
        guideController = EventSingleton<GuideController>.Instance;

        Singleton<CardGroup>.Instance.Initialize();

        // Each global event is routed to one of the handlers below; the int payloads carry a
        // level, a card ID, a count or a lock ID.
        globalDispatcher.addEventListener<int>(EventName.StartGame, OnStartGame);
        globalDispatcher.addEventListener(EventName.DealCoverFinish, OnDealCoverFinish);
        globalDispatcher.addEventListener(EventName.BottomDealFinish, OnBottomDealFinish);
        globalDispatcher.addEventListener(EventName.DealOver, OnDealOver);
        globalDispatcher.addEventListener(EventName.SupplyOver, OnSupplyOver);
        globalDispatcher.addEventListener<int>(EventName.ClickTableCard, OnClickTableCard);
        globalDispatcher.addEventListener<int>(EventName.ReduceCard, OnReduceCard);
        globalDispatcher.addEventListener<int>(EventName.EliminateCard, OnEliminateCard);
        globalDispatcher.addEventListener(EventName.BeginWinCalculate, OnBeginWinCalculate);
        globalDispatcher.addEventListener<int>(EventName.ChangeLock, OnChangeLock);
        globalDispatcher.addEventListener(EventName.Quit, OnClickQuit);
        globalDispatcher.addEventListener<bool>(EventName.CalculateOver, OnCalculateOver);
        globalDispatcher.addEventListener<string>(EventName.ChangeOwn, OnChangeOwn);
        globalDispatcher.addEventListener(EventName.GameViewOut, OnGameViewOut);
        globalDispatcher.addEventListener<int>(EventName.UpdatePropAfford, OnUpdatePropAfford);
        globalDispatcher.addEventListener<int>(EventName.BombBlow, OnBombBlow);
    }

    /// <summary>
    /// 反初始化
    /// </summary>
    public override void UnInitialize()
    {
        base.UnInitialize();
    }
    #endregion

    /// <summary>
    /// 局数据初始化
    /// (使得各个状态和时间全部重置)
    /// </summary>
    private void Init()
    {
        // Setting the state back to ToBegin makes every InGame-gated click a no-op until the new
        // deal finishes.
        state = GameState.ToBegin;//修改状态
        Singleton<SoundManager>.Instance.ReduceBGM();
        // Pending guide timers from the previous round are disposed, so their callbacks are not
        // left to run against the new level.
        ResetAllTimer();
        model.Init();//model进行数据初始化
        GlobalRunningData.ClearSingleGame();//重置相关局内数据
    }

    #region Timer
    private void ResetAllTimer()
    {
        ResetTimer(ref forceSupplyTimer);
        ResetTimer(ref handGuideTimer);
    }

    /// <summary>
    /// The timer is taken by ref so that the field itself ends up null; a null field is skipped, so
    /// calling this twice does no harm.
    /// </summary>
    private void ResetTimer(ref Timer timer)
    {
        if (timer != null)
            timer.Dispose();
        timer = null;
    }
    #endregion

    #region EventHandle

    #region GameInit

    /// <summary>
    /// 事件处理 -- 游戏开始
    /// 重置model数据
    /// </summary>
    private void OnStartGame(int lv)
    {
        // This is the only place where the view field is set.
        view = Singleton<UIManager>.Instance.ShowView<GameView>(View.GameView);
        StartNewGame(lv);
    }

    private void StartNewGame(int lv)
    {
        // The order matters here: IsGuide feeds LoadLevelData, and lockController needs
        // model.levelData, so it runs after the load. The two guide flags are read only after
        // guideController.Init has run for this level.
        Init();//局数据初始化
        Debug.Log(">>>当前关卡：" + lv);
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, lv.ToString());
        // Stored so that OnGameWin can subtract it to get winTime.
        model.startLvTime = TimeUtils.GetNowTimeStamp();

        GlobalRunningData.lastPlayLv = lv;

        IsGuide = guideController.Init(lv);//是否为引导关
        model.LoadLevelData(lv, IsGuide);//初始化model
        lockController.StartNewGame(model.levelData, view);//初始化LockController

        forceSupply = guideController.NeedForceSupply();
        needHandGuide = guideController.NeedShowGuideHand();

        view.RefreshView();//初始化gameView中的TableCard
        streakController.StartNewGame();//初始化连击
    }

    /// <summary>
    /// 事件处理 -- 发牌覆盖完毕
    /// </summary>
    private void OnDealCoverFinish()
    {
        // The deal sound is muted only on guide levels below 3. For example, guide level 2 is
        // silent, guide level 3 plays it, and any non-guide level plays it.
        if (model.curLv >= 3 || !IsGuide)
            Singleton<SoundManager>.Instance.PlaySound("S2");
        view.DealBottom();
    }

    /// <summary>
    /// 事件处理 -- 底部牌发完
    /// </summary>
    private void OnBottomDealFinish()
    {
        model.OnBottomDealFinish();
    }

    /// <summary>
    /// 事件处理 -- 一开始的发牌和动画全部完毕
    /// </summary>
    private void OnDealOver()
    {
        // The state must become InGame first, because OnClickSupply returns early unless the game
        // is InGame.
        state = GameState.InGame;
        Singleton<SoundManager>.Instance.PlaySound("S21");
        Singleton<SoundManager>.Instance.PlayBGM();
        // Passing false turns the first bottom card onto the core without the Super check, the
        // bomb event, the streak update or a lasting undo entry.
        OnClickSupply(false);
        guideController.ShowView(-1);
    }

    /// <summary>
    /// 事件处理 -- 补牌完成
    /// </summary>
    private void OnSupplyOver()
    {
        view.RefreshCoreCard();
    }
    #endregion

    #region BtnClickHandle
    
    /// <summary>
    /// 事件处理 -- 点击桌牌消除
    /// </summary>
    ///<param name = "id">桌牌ID</param>
    private void OnClickTableCard(int id)
    {
        // The eliminate test runs before the animation gates, so a card that does not match gets
        // its failure feedback even while animations are playing.
        if (state != GameState.InGame) return;

        if(!model.CanEliminate(id, model.curCoreCard))//不可消除
        {
            model.CannotEliminateCard(id);
            return;
        }

        // While an elimination animation is still playing, a new click is held back only when the
        // streak needs one more card for its bonus.
        if (GlobalRunningData.isInAni && streakController.GetIfNeedOneMoreToGetBonus())//在消除动画中, 并且需要继续消除才可以获得连击奖励
            return;
        if (GlobalRunningData.isInBonusAni || GlobalRunningData.inPropAni || GlobalRunningData.isLockBroken)
            return;

        CheckGuideMask();

        Singleton<SoundManager>.Instance.PlaySound("S20");
        // The clicked ID is stored before the bomb event is dispatched; OnClickSupply and
        // OnClickUndo set it to -1 instead.
        GlobalRunningData.clickId = id;//记录选中的ID
        globalDispatcher.dispatchEvent<bool>(EventName.TakeBombOption, true);//执行炸弹逻辑
        // The state is checked again because handling the bomb event can end the game; in that
        // case the click goes no further.
        if (state != GameState.InGame) return;//消除炸弹需要暂停消除功能
        TableCard temp = model.tableList[id];
        //UnLock解锁
        bool isUnLock = lockController.ElimateCard(temp);
        // If LockController reports that this card opens a lock, the card flies to the core
        // through the lock-breaking path with the current unlock data; otherwise it simply moves
        // to the core position.
        if (isUnLock)
        {
            UnLockData unlockData = lockController.GetCurUnLockData();
            temp.CrushLock(unlockData, GlobalRunningData.coreCardPos);
        }
        else
        {
            temp.MoveToBottom(GlobalRunningData.coreCardPos);
        }
        
        temp.OnEliminate();//更改属性值

        // AddOption pushes the current core as oldCard before it makes this card the core, so undo
        // can restore it later.
        AddOption(OptionType.Eliminate, temp);//创建消除对象
        // The streak is told whether the card's color value is even (for example, color 2 gives
        // true and 3 gives false). The coin count it returns is dropped at the card's position.
        int addNum = streakController.ElimateCard(temp.GetColor() % 2 == 0);

        AddCoins(temp.GetObj().transform.position, addNum, false);

        globalDispatcher.dispatchEvent<bool>(EventName.TakeOption, true);//进行事件记录
        // Each move cancels the pending guide timers and schedules them again from the new table
        // state.
        ResetAllTimer();
        CheckGuideForceSupply();
        CheckGuideForceSuper();
        CheckGuideHand();

        view.ShowUndo(model.optionStack.Count > 0);
    }

    /// <summary>
    /// 事件处理 -- 点击底牌消除
    /// </summary>
    public void OnClickSupply(bool dispatchEve = true)
    {
        // The guards block supplying while the game is not in play or during bonus, add-bottom or
        // prop animations, and when the bottom pile is empty.
        if (state != GameState.InGame) return;
        if (GlobalRunningData.isInBonusAni || GlobalRunningData.isInAddBottomAni || GlobalRunningData.inPropAni)
            return;//底部牌还没补好
        if (ExtendFun.IsListNullOrEmpty(model.bottomList))//底牌为空
            return;
        // When the player clicks (dispatchEve true) and the core is a Super card, supplying is
        // refused. The automatic call from OnDealOver skips this check.
        if (dispatchEve && model.curCoreCard.GetCardType() == CardType.SUPER)
            return;
        // During an elimination animation the last remaining bottom card cannot be drawn.
        if (GlobalRunningData.isInAni && model.bottomList.Count <= 1)//消除动画中，且补牌了
            return;

        GlobalRunningData.clickId = -1;
        Singleton<SoundManager>.Instance.PlaySound("S21");
        CheckGuideMask();

        if (dispatchEve) {
            globalDispatcher.dispatchEvent<bool>(EventName.TakeBombOption, true);//检查出局炸弹逻辑
        }
        // The bomb event may have ended the round, so the state is checked again before the card
        // is drawn.
        if (state != GameState.InGame) return;//中间炸弹引爆了

        // Once this is set, OnEniminateMoveOver stops refreshing the core card.
        GlobalRunningData.hasSupply = true;
        GlobalRunningData.useBottomCard++;
        // model.OnSupplyCard gives the drawn card; AddOption records the move and makes that card
        // the new core.
        AddOption(OptionType.Supply, model.OnSupplyCard(dispatchEve));
        // Only a player supply dispatches TakeOption, updates the streak and refreshes the supply
        // button. The automatic first draw pops its entry at once, so it can never be undone.
        if (dispatchEve) {
            globalDispatcher.dispatchEvent<bool>(EventName.TakeOption, true);
            streakController.SupplyCard();
            view.SetSupplyShow(!ExtendFun.IsListNullOrEmpty(model.bottomList));
        } else
            model.optionStack.Pop();

        ResetAllTimer();
        CheckGuideHand();

        view.ShowUndo(model.optionStack.Count > 0);
    }

    /// <summary>
    /// Only on levels that force a supply: when the model reports that no table card can be
    /// eliminated, guide view 2 is shown after 2.5 seconds unless another move cancels the timer
    /// first.
    /// </summary>
    private void CheckGuideForceSupply()
    {
        if (!forceSupply)
            return;
        int cardIndex = 0;
        if (model.HasNotCardToBeEliminated(out cardIndex))
        {
            Debug.Log(">>>无牌可消除");
            forceSupplyTimer = Singleton<TimeManager>.Instance.AddOnceTimer(2.5f, false, (x) => {
                Debug.Log(">>>5秒了");
                EventSingleton<GuideController>.Instance.ShowView(2);//强补引导显示
            });
        }
    }

    /// <summary>
    /// Fires once on guide level 6 when the core card's number is 11 and the Super guide has not
    /// been shown. inPropAni blocks table, supply, undo and Super clicks for the 2 seconds before
    /// the Super card appears. This timer is not stored, so ResetAllTimer does not cancel it.
    /// </summary>
    private void CheckGuideForceSuper()
    {
        if (IsGuide && model.curLv == 6 && model.curCoreCard.GetNum() == 11 && !guideController.NeedShowSuper())
        {
            GlobalRunningData.inPropAni = true;
            Singleton<TimeManager>.Instance.AddOnceTimer(2f, false, (x) => {
                view.ShowSuperFistly();
                GlobalRunningData.inPropAni = false;
                guideController.HasShownSuperCard();
            });
        }
    }

    /// <summary>
    /// Runs only when some card can be eliminated, and uses the index that the model returns for
    /// it.
    /// </summary>
    private void CheckGuideHand()
    {
        if (!needHandGuide)
            return;
        Debug.Log(">>>检测是否有牌可消除");
        int cardIndex = 0;
        if (model.HasNotCardToBeEliminated(out cardIndex))
            return;
        Debug.Log(">>>有牌消除");
        // The delay is the triangular number of the level, (n + n²)/2, clamped to 0..6. Level 2
        // gives 3, level 3 gives 6 and level 4 gives 10, clamped to 6. Level 1 gives 1, then +1
        // makes 2, and the cap keeps it at 2.
        int time = (model.curLv + model.curLv * model.curLv) / 2;
        time = Mathf.Clamp(time, 0, 6);
        if (model.curLv == 1)
        {
            time += 1;
            if (time > 2)
                time = 2;
        }
        handGuideTimer = Singleton<TimeManager>.Instance.AddOnceTimer(time, false, (x) => {
            Debug.Log(">>>3秒后");
            // The table may have changed by the time the timer fires, so the list and the index
            // are checked again before the hand is placed.
            if (!ExtendFun.IsListNullOrEmpty(model.inTableList) && model.inTableList.Count > cardIndex)
                view.ShowHandGuide(model.inTableList[cardIndex].GetObj().transform.position);
        });
    }

    /// <summary>
    /// 事件处理 -- 点击撤回
    /// </summary>
    public void OnClickUndo()
    {
        // Undo needs an InGame state and at least one recorded move, and it is refused during any
        // card, flip, prop or lock animation.
        if (state != GameState.InGame || model.optionStack.Count < 1)
        {
            PlayClickFail();
            return;
        }
        if (GlobalRunningData.isUndoAni ||GlobalRunningData.isInAni || GlobalRunningData.isInBonusAni || GlobalRunningData.inFlip || GlobalRunningData.inCardMove > 0
            || GlobalRunningData.inPropAni || GlobalRunningData.isLockAni)
        {
            PlayClickFail();
            return;
        }

        GlobalRunningData.showShopFrom = 6;

        // An owned undo item is used first. Otherwise coins are charged, and only that coin path
        // adds to undoCost and moves to the next fee through ChangeUndoFee.
        if (!UseProp("ownitem_undo", model.curUndoFee, () => { GlobalRunningData.undoCost += model.curUndoFee; model.ChangeUndoFee(); }))
            return;

        Singleton<SoundManager>.Instance.PlaySound("S13");
        CheckGuideMask();

        GlobalRunningData.clickId = -1;
        GlobalRunningData.undoCount++;
        view.SetUndoFee(model.curUndoFee);
        // The newest move is reverted. For an elimination, the card goes back to the table and its
        // lock, bonus and streak effects are undone. For a supply, the card goes back to the
        // bottom pile.
        OptionData temp = model.optionStack.Pop();
        switch (temp.optionType)
        {
            case OptionType.Eliminate:
                temp.newCard.MoveBack();//退回新牌
                GlobalRunningData.clickId = temp.newCard.GetID();
                model.AddTableCard(temp.newCard.GetID(), true);
                lockController.OnUndo();
                model.CheckBonusWithoutF();
                streakController.UndoEliminate();
                break;
            case OptionType.Supply:
                Singleton<SoundManager>.Instance.PlaySound("S21");
                GlobalRunningData.useBottomCard--;
                model.OnUndoSupply(temp.newCard);
                // The streak supply undo runs only when the move now on top of the stack is an
                // elimination.
                if ((model.optionStack.Count != 0) && (model.optionStack.Peek().optionType == OptionType.Eliminate))
                    streakController.UndoSupply();
                break;
        }
        // In both cases the core is restored to the card that was current before the move.
        model.curCoreCard = temp.oldCard;
        globalDispatcher.dispatchEvent<bool>(EventName.TakeOption, false);
        globalDispatcher.dispatchEvent<bool>(EventName.TakeBombOption, false);
        view.RefreshCoreCard();
        view.ShowEndGame(model.IsOver());
        view.ShowUndo(model.optionStack.Count > 0);
        view.SetSupplyShow(!ExtendFun.IsListNullOrEmpty(model.bottomList));
        ResetAllTimer();
        // The guide timers are scheduled again from the restored table.
        CheckGuideForceSupply();
        CheckGuideHand();
    }

    /// <summary>
    /// 事件处理 -- 点击万能牌
    /// </summary>
    public void OnClickSuper()
    {
        // A wild card is refused while the game is not in play, during an elimination or prop
        // animation, or when the core is already a Super card.
        if (state != GameState.InGame || GlobalRunningData.isInAni || model.curCoreCard.GetCardType() == CardType.SUPER || GlobalRunningData.inPropAni)
        {
            PlayClickFail();
            return;
        }

        GlobalRunningData.showShopFrom = 7;

        if (!UseProp("ownitem_wild", model.curSuperFee, () => GlobalRunningData.superCost += model.curSuperFee))
            return;

        GlobalRunningData.superCount++;
        Singleton<SoundManager>.Instance.PlaySound("S15");
        CheckGuideMask();

        // Clearing the stack means that no move made before the wild card can be undone
        // afterwards.
        model.optionStack.Clear();
        view.StartSuperAnimation();
        view.ShowUndo(model.optionStack.Count > 0);
    }

    /// <summary>
    /// 事件处理 -- 点击游戏结束
    /// </summary>
    public void OnClickEndGame()
    {
        // This has no state check; it ends the round at once and shows the failure overview after
        // one second.
        StaticsUploader.Upload103("tripeaks_end_click", string.Empty, string.Empty, model.curLv.ToString());
        state = GameState.Over;
        model.ClickEndGame(-1);
        view.DoAnimationOut();//动画执行

        Singleton<TimeManager>.Instance.AddOnceTimer(1f, false, (x) => {
            streakController.CalculateCoin(false);
            globalDispatcher.dispatchEvent<bool>(EventName.ShowOverView, false);
            StaticsUploader.Upload103("tripeaks_game_fail", GlobalRunningData.starCount.ToString(), "1", model.curLv.ToString());

            #region coinlack
            int lastLv = GameData.GetInstance().GetInt("unlock_level", 1);
            // The coin-lack event is sent at most once per install, because the flag is persisted.
            // It is sent only when the player is on the highest unlocked level and has fewer coins
            // than the next level costs.
            if (!GameData.GetInstance().GetBool("has_upload_coin_lack", false) && model.curLv == lastLv && SingletonManager<CoinManager>.Instance.GetCoin() < SingletonManager<ConfigManager>.Instance.GetLvCost(model.curLv + 1))
            {
                GameData.GetInstance().SetBool("has_upload_coin_lack", true);
                StaticsUploader.Upload103("tripeaks_coin_lack", model.curLv.ToString(), string.Empty, string.Empty);
            }
            #endregion
        });
    }

    /// <summary>
    /// 事件处理 -- 点击加5张牌
    /// </summary>
    public void OnClickAddFive()
    {
        if (state != GameState.InGame)
        {
            PlayClickFail();
            return;
        }

        // No item or coin is charged here; the flag is set and five cards are added.
        GlobalRunningData.hasUseAddFive = true;
        OnAddMoreFive();
        view.SetSupplyShow(!ExtendFun.IsListNullOrEmpty(model.bottomList));
    }

    /// <summary>
    /// 事件处理 -- 点击菜单
    /// </summary>
    public void OnClickMenu()
    {
        if (state != GameState.InGame || GlobalRunningData.isInBonusAni)
        {
            PlayClickFail();
            return;
        }
        globalDispatcher.dispatchEvent<int>(EventName.ShowMenuView, 1);
    }

    public void OnClickShop()
    {
        if (state != GameState.InGame || GlobalRunningData.isInBonusAni)
        {
            PlayClickFail();
            return;
        }

        GlobalRunningData.showShopFrom = 2;

        EventSingleton<EventManager>.Instance.dispatchEvent<View>(EventName.ShowShopView, View.GameView);
    }
    #endregion

    #region Prop

    /// <summary>
    /// The state becomes Over at once so clicks stop. The explosion and the end animation run after
    /// 1 second, and the dialog opens after 2 seconds; both delays count from now.
    /// </summary>
    private void OnBombBlow(int cardID)
    {
        state = GameState.Over;
        Singleton<SoundManager>.Instance.PlaySound("Z1");
        Singleton<TimeManager>.Instance.AddOnceTimer(1f, false, (x) => {
            Singleton<SoundManager>.Instance.PlaySound("Z2");
            model.ClickEndGame(cardID);//执行炸弹逻辑
            view.DoAnimationOut();//动画执行
            view.BombBlow();
        });
        Singleton<TimeManager>.Instance.AddOnceTimer(2f, false, (x) => {
            StaticsUploader.Upload103("tripeaks_detonated_show", string.Empty, string.Empty, model.curLv.ToString());
            EventSingleton<CommonDialogController>.Instance.ShowOneDialog(
                "Bomb detonated!", "Tip: Play bomb cards faster by using\na wild card!", "End Game", () => {
                    StaticsUploader.Upload103("tripeaks_game_fail", GlobalRunningData.starCount.ToString(), "2", model.curLv.ToString());
                    StaticsUploader.Upload103("tripeaks_detonated_click", string.Empty, string.Empty, model.curLv.ToString());
                    streakController.CalculateCoin(false);
                    globalDispatcher.dispatchEvent<bool>(EventName.ShowOverView, false);
                });
        });
    }

    private void OnUpdatePropAfford(int num)
    {
        if (view == null || !view.isVisible)
            return;
        view.UpdatePropAfford(num);
    }

    /// <summary>
    /// The fee label is refreshed only for the item that changed; unknown item names are ignored.
    /// </summary>
    public void OnChangeOwn(string itemName)
    {
        if(view == null || !view.isVisible)
            return;
        switch (itemName)
        {
            case "ownitem_undo":
                view.SetUndoFee(model.curUndoFee);
                break;
            case "ownitem_wild":
                view.SetSuperFee(model.curSuperFee);
                break;
            case "ownitem_addfive":
                view.SetSupplyFee(model.curSupplyFee);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns true when the prop is paid for, either by spending one owned item or by charging
    /// cost coins. The callback runs only on the coin path and may be null. On failure the fail
    /// sound plays and false is returned, so callers stop.
    /// </summary>
    public bool UseProp(string ownName, int cost, CallBack costCallBack)
    {
        if (SingletonManager<OwnManager>.Instance.GetOwn(ownName) > 0)
        {
            SingletonManager<OwnManager>.Instance.AddOwn(ownName, -1);
            return true;
        }
        if (SingletonManager<CoinManager>.Instance.CostCoin(cost, View.GameView))
        {
            if (costCallBack != null)
                costCallBack();
            return true;
        }
        PlayClickFail();
        return false;
    }
    #endregion

    #region ViewCall

    public void MoveTable(float tarPos)
    {
        view.MoveTable(tarPos);
    }

    /// <summary>
    /// 方法从GameView中调用 -- 消除动画执行完后，相应的数据处理会调用该方法
    /// </summary>
    /// <param name="path">牌的路径</param>
    public void OnEniminateMoveOver(string path)
    {
        // Whenever hasSupply is set the core is not refreshed here.
        if (GlobalRunningData.hasSupply)
            return;
        view.RefreshCoreCard(path);
    }

    public void OnAddStreakCard(StreakData sD, int addNum)
    {
        view.AddBottomCardByStreak(sD, addNum);
    }

    public void OnAddMoreFive()
    {
        // The card group creates the cards before the model and the view add them, and the same
        // count of 5 goes to both.
        GlobalRunningData.moreFiveCount++;
        Singleton<CardGroup>.Instance.GenerateMoreFive();
        model.OnAddMoreFive(5);
        view.AddBottomCardByMoreFive(5);
    }

    public void OnAddBonusCard(int addIndex, int bonusId, int totalNum)
    {
        view.AddBottomCardByBonus(addIndex, bonusId, totalNum);
    }

    /// <summary>
    /// Removes up to reduceNum of the most recently added bonus bottom cards, in last-in-first-out
    /// order, and stops early once bottomList is empty.
    /// </summary>
    private void OnReduceCard(int reduceNum)
    {
        int resultId = 0;
        for (int i = 0; i < reduceNum; i++)
        {
            if (model.bottomList.Count < 1)
                return;
            resultId = model.addBottomList.Pop();
            RemoveBottomBonusCard(resultId);
        }
    }
    #endregion

    #region GameController

    public void OnGameWin()
    {
        Singleton<SoundManager>.Instance.ReduceBGM();
        Singleton<SoundManager>.Instance.PlaySound("S9.1");
        // The elapsed time is measured in the units of TimeUtils.GetNowTimeStamp, counted from the
        // timestamp stored in StartNewGame.
        GlobalRunningData.winTime = (int)(TimeUtils.GetNowTimeStamp() - model.startLvTime);
        state = GameState.Over;
        GlobalRunningData.hasWon = true;

        if (IsGuide)
        {
            guideController.PassLvGuide(model.curLv);
        }

        // When the streak guide still has to be shown, the win calculation is put off;
        // RefreshStreak starts it later, once hasWon is set and a dot is added outside an
        // animation.
        if(!guideController.NeedShowStreak())
            OnBeginWinCalculate();
    }

    private void OnBeginWinCalculate()
    {
        GlobalRunningData.leftCard = model.bottomList.Count;
        // The number of cards left is recorded first, then the model's calculation starts after
        // 0.7 seconds.
        Singleton<TimeManager>.Instance.AddOnceTimer(0.7f, false, (x) => model.BeginWinCalculate());
    }

    private void OnCalculateOver(bool isWin)
    {
        int unLockedLv = Singleton<LevelManager>.Instance.unLockedLv;
        if (isWin)
        {
            streakController.CalculateCoin(true);
            // A new level is unlocked only when the current level is at or above the unlocked one,
            // and only while curLv is below 192.
            if(model.curLv >= unLockedLv)
            {
                Debug.Log(">>>解锁新关卡：" + (model.curLv + 1));
                StaticsUploader.Upload103("tripeaks_gold_total", SingletonManager<CoinManager>.Instance.GetCoin().ToString(), string.Empty, model.curLv.ToString());
                if (model.curLv < 192)
                {
                    GameData.GetInstance().SetInt("unlock_level", model.curLv + 1);
                    Singleton<LevelManager>.Instance.unLockedLv = model.curLv + 1;
                    #region coinlack
                    if (!GameData.GetInstance().GetBool("has_upload_coin_lack", false) && SingletonManager<CoinManager>.Instance.GetCoin() < SingletonManager<ConfigManager>.Instance.GetLvCost(model.curLv + 1))
                    {
                        GameData.GetInstance().SetBool("has_upload_coin_lack", true);
                        StaticsUploader.Upload103("tripeaks_coin_lack", (model.curLv + 1).ToString(), string.Empty, string.Empty);
                    }
                    #endregion
                }
            }
           
            //存储信息
            GlobalRunningData.newAddStarCount = 0;
            // Stars are stored only when the player beats the record. For example, 3 stars against
            // a stored 1 gives newAddStarCount 2. The star box gets them only once unlock_level is
            // at least 10, and the pig event is sent only when unLockedLv is above 11.
            if (GlobalRunningData.starCount > Singleton<LevelManager>.Instance.GetLevelStar(model.curLv))
            {
                GlobalRunningData.newRecordLevel = model.curLv;
                GlobalRunningData.newAddStarCount = GlobalRunningData.starCount - Singleton<LevelManager>.Instance.GetLevelStar(model.curLv);
                if (GameData.GetInstance().GetInt("unlock_level", 1) >= 10)
                {
                    GameData.GetInstance().AddInt("cur_starbox_count", GlobalRunningData.newAddStarCount);
                }
                Singleton<LevelManager>.Instance.SetLevelStar(model.curLv, GlobalRunningData.starCount);
                if(Singleton<LevelManager>.Instance.unLockedLv > 11)
                    globalDispatcher.dispatchEvent<int>(EventName.AddPigStar, model.curLv);
            }
        }
        // Both a win and a loss end with the coin group, the out animation and the overview.
        view.ShowCoinGroup();
        view.DoAnimationOut();
        globalDispatcher.dispatchEvent<bool>(EventName.ShowOverView, isWin);
    }

    private void OnEliminateCard(int id)
    {
        model.OnEliminateCard(id);
    }

    private void AddOption(OptionType oType, TableCard newCard)
    {
        // The entry stores the move type, the card that becomes the core and the previous core,
        // which is what OnClickUndo needs to revert the move.
        model.optionStack.Push(new OptionData(oType, newCard, model.curCoreCard));
        model.curCoreCard = newCard;
        view.ShowEndGame(model.IsOver());
    }

    public void GetStreakBonus(StreakData sD, int bNum, bool needDouble)
    {
        Debug.Log(">>>GetStreakBonus");
        switch (sD.bonusType)
        {
            case StreakBonusType.Coin:
                Debug.Log(">>>添加金币：" + bNum + "needDouble:" + needDouble);
                GlobalRunningData.streakCoinTime++;
                Singleton<SoundManager>.Instance.PlaySound("S5");
                view.OnAddStreakCoin(sD, bNum, needDouble);
                break;
            case StreakBonusType.BottomCard:
                // Card bonuses are doubled here before they are added (for example, 1 card with
                // needDouble gives 2), while the coin bonus passes needDouble on to the view.
                if (needDouble)
                    bNum *= 2;
                GlobalRunningData.streakAddOneTime++;
                Singleton<SoundManager>.Instance.PlaySound("S7");
                OnAddStreakCard(sD, bNum);
                break;
            case StreakBonusType.SuperCard:
                if (needDouble)
                    bNum *= 2;
                GlobalRunningData.streakWildTime++;
                Singleton<SoundManager>.Instance.PlaySound("S10");
                OnAddStreakCard(sD, bNum);
                break;
            default:
                break;
        }
        Debug.Log(">>>获取奖励：" + sD.bonusType + ">" + bNum);
    }

    public void InitStreakView(StreakData sD)
    {
        view.InitStreakView(sD);
    }

    public void RefreshStreak(StreakData sD, int nextType, bool addDot)
    {

        view.RefreshStreak(sD, nextType, addDot);
        // This is the second way a win calculation can start, for the case OnGameWin put off.
        if (addDot && GlobalRunningData.hasWon)
        {
            if (GlobalRunningData.isInAni)
                return;
            OnBeginWinCalculate();
        }
    }

    public void RefreshStreakNext(StreakData sD, int nextType, bool isFirst)
    {
        view.RefreshStreakNext(sD, nextType, isFirst);
    }

    public void UndoStreakBonus(StreakData sD, BonusData data)
    {
        view.UndoStreakBonus(sD);

        //撤销数据
        if (data.bonusType == StreakBonusType.Coin)
        {
            // A coin bonus is reverted by taking bonusNum coins away. A card bonus pops bonusNum
            // IDs from addBottomList, which removes the most recently added bottom cards.
            Debug.Log(">>>减掉金币：" + (data.bonusNum));
            GlobalRunningData.streakCoinTime--;
            SingletonManager<CoinManager>.Instance.AddCoin(-data.bonusNum);
        }
        else
        {
            if (data.bonusType == StreakBonusType.BottomCard)
                GlobalRunningData.streakAddOneTime--;
            else
                GlobalRunningData.streakWildTime--;
            int idTemp = 0;
            for (int i = 0; i < data.bonusNum; i++)
            {
                idTemp = model.addBottomList.Pop();
                Debug.Log(">>>POP" + idTemp);
                RemoveBottomBonusCard(idTemp);
            }
        }
    }

    private void RemoveBottomBonusCard(int index)
    {
        // The card is hidden before it is taken out of the model's bottom data.
        TableCard temp = model.GetBottomCard(index);
        temp.SetObjVisable(false);
        model.RemoveBottom(index);
    }

    public void SetProgress(int progress, float percent)
    {
        // Values above 1 are clamped to 1; lower values pass through unchanged.
        if (percent > 1f)
            percent = 1f;
        view.SetProgress(progress, percent);
    }

    private void OnChangeLock(int lockId)
    {
        model.ChangeLock(lockId);
    }

    private void OnClickQuit()
    {
        // After the game view is swapped out, the chapter view is shown only when the next level
        // is in a new chapter whose unlock animation has not been recorded; lastPlayLv then moves
        // on to that level. In every other case the map view opens.
        if (view == null || !view.isVisible)
            return;
        ResetAllTimer();
        view.ClearCard();
        Singleton<UIManager>.Instance.ChangeView(View.GameView, () => {
            if (Singleton<LevelManager>.Instance.GetChapter(model.curLv) != Singleton<LevelManager>.Instance.GetChapter(model.curLv + 1)) {
                List<string> unlockChapters = GameData.GetInstance().GetList("unlock_chapter_animation");
                if(ExtendFun.IsListNullOrEmpty(unlockChapters) || !unlockChapters.Contains((model.curLv + 1).ToString()))
                {
                    GlobalRunningData.lastPlayLv = model.curLv + 1;
                    globalDispatcher.dispatchEvent(EventName.ShowChapterView, true);//刷新chapter亮的位置
                }
                else{
                    globalDispatcher.dispatchEvent<int>(EventName.ShowMapView, Singleton<LevelManager>.Instance.GetChapter());
                }
            }
            else
            {
                globalDispatcher.dispatchEvent<int>(EventName.ShowMapView, Singleton<LevelManager>.Instance.GetChapter());//设置钥匙位置
            }
        });
    }
    #endregion

    #region AddDropCoins
    public void AddCoins(Vector3 pos, int num, bool needDouble)
    {
        // Coins are only animated while the game view is visible.
        if (view == null || !view.isVisible)
            return;
        view.AddCoins(pos, num, needDouble);
    }
    #endregion

    #region Guide
    private void CheckGuideMask()
    {
        // Called at the start of each accepted player action, to close the guide overlay and hide
        // the hint hand.
        if (GlobalRunningData.inGuideMask)
        {
            GlobalRunningData.inGuideMask = false;
            Singleton<UIManager>.Instance.HideView(View.GuideView);        
        }
        if (needHandGuide)
        {
            view.SetHandGuide(false);
        }
    }
    #endregion

    private void PlayClickFail()
    {
        // The shared failure sound for refused clicks and failed purchases.
        Singleton<SoundManager>.Instance.PlaySound("S19");
    }

    public void ForceShowUndo()
    {
        view.ForceShowUndo();
    }

    private void OnGameViewOut()
    {
        if (view == null || !view.isVisible)
            return;
        view.ViewOut();
    }
    #endregion
}
