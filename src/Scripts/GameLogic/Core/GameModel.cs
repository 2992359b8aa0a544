/*
 * Holds the state of one level in play and the rules that act on it: the cards on the table, the
 * bottom pile, fees, star progress and the horizontal scroll of the table. LoadLevelData pulls
 * level and config data, hands it to the deck, table and streak singletons, and sets fees and
 * bottom-swap rates, while Initialize builds the collections once and Init clears them so another
 * level can reuse them. Play flows through OnSupplyCard, which may quietly swap card values so a
 * playable card surfaces, and OnEliminateCard, which moves a card to the disposed list, rescrolls
 * the table and triggers the win. Bottom-pile edits keep each card's stored bottom index equal to
 * its list position and shift card visuals after every insert or removal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
//游戏进行时的逻辑中心 数据存储和逻辑处理
public class GameModel : Singleton<GameModel> {
    public const string Bomb_Title = "Bomb detonated!";
    public const string Bomb_Content = "Tip: Play bomb cards faster by using\na wild card!";
    public Color redChangeColor;
    public Color blackChangeColor;
    public const string CARD_OBJ_NAME = "Card";
    public const string CARD_PREFAB_PATH = "Card";

    /// <summary>
    /// Also read as the span beyond which CheckTableMove aligns the table by its left edge instead
    /// of its right.
    /// </summary>
    public float MAX_AREA_WIDTH = 1500f;//可移动区域的大小
    //size为500牌桌所有牌均可见 为1000时只有左右2边对称的部分 实际移动区域宽度为牌宽的一半+300每侧  1px的牌宽所占对应1500的世界宽
    private int CARD_EXCHANGE_RATE = 30;
    [SerializeField]
    private int CARD_EXCHANGE_ADD = 10;


    [SerializeField]
    private int CARD_EXCHANGE_MAX = 80;
    private float targetPosx;//牌桌整体位移移动需要的目标值
    public float tableBorder;
    /// <summary>
    /// Left and right edges sit at opposite sentinels so the first InitLR comparison replaces them;
    /// Init restores the same sentinels.
    /// </summary>
    private float lx = 9999f;
    public float rx = -9999f;
    private float disLR = -1f;

    public bool hasOutside = false;
    //当前关卡
    public int curLv = 0;
    public LevelData levelData;
    //牌桌可用数据列表
    public List<TableCard> tableList;
    public List<TableCard> bottomList;
    public Stack<OptionData> optionStack;
    public TableCard curCoreCard;
    public List<TableCard> inTableList;//移动逻辑时判断边界取出来在里面操作的表 目前只有普通卡牌
    //格子去掉 不需要这个了 被消除了的牌数据重新可用的列表
    public List<TableCard> disposedTableList;
    public Stack<int> addBottomList;

    public List<TableCard> bonusWithoutFList;
    //当前需花费
    public int curUndoFee;
    public int curSupplyFee;
    public int curSuperFee;

    public int maxDealOrder;
    public int undoFeeMax;
    public int supplyFeeMax;
    public int undoTime = 0;
    public int supplyTime = 0;


    public long startLvTime;

    private int progressIndex;
    private int num;
    private int tmpReduce;

    private int btExchangeRate;
    public Queue<CallBack> bonusCallQueue;

    /// <summary>
    /// Sets up a level: finds the highest dealOrder (staying -1 for an empty card array),
    /// initializes deck, table and streak, then derives fees. With undoCoin 100 the undo fee starts
    /// at 100 and caps at 300; with supplyCoin 100 the supply fee starts at 100 and caps at 200.
    /// </summary>
    public void LoadLevelData(int lv, bool isGuide) {
        curLv = lv;
        levelData = LevelManager.Instance.LoadLevelData(curLv, isGuide);
        maxDealOrder = -1;
        for (int i = 0; i < levelData.cardArr.Length; i++) {
            if (levelData.cardArr[i].dealOrder > maxDealOrder) {
                maxDealOrder = levelData.cardArr[i].dealOrder;
            }
        }
        LevelChangeData lvData = ConfigManager.Instance.GetCurLvChangeData(curLv);

        CardGroup.Instance.Init(levelData);
        TableGenerator.Instance.Init(levelData, lvData);
        StreakController.Instance.Init(levelData);
        curUndoFee = LevelManager.Instance.curLvConfig.undoCoin;
        undoFeeMax = 3 * LevelManager.Instance.curLvConfig.undoCoin;
        curSupplyFee = LevelManager.Instance.curLvConfig.supplyCoin;
        supplyFeeMax = 2 * LevelManager.Instance.curLvConfig.supplyCoin;
        curSuperFee = LevelManager.Instance.curLvConfig.wildCoin;

        CARD_EXCHANGE_RATE = lvData.bottomRate;
        // Resets the live swap chance to the level's base rate, since it grows during play.
        btExchangeRate = CARD_EXCHANGE_RATE;
        CARD_EXCHANGE_ADD = lvData.bottomAdd;
        CARD_EXCHANGE_MAX = lvData.bottomMax;
        tableBorder = MAX_AREA_WIDTH * 0.5f;
    }
    public override void Initialize() {
        base.Initialize();
        tableList = new List<TableCard>();
        bottomList = new List<TableCard>();
        optionStack = new Stack<OptionData>();
        inTableList = new List<TableCard>();
        disposedTableList = new List<TableCard>();
        addBottomList = new Stack<int>();
        bonusWithoutFList = new List<TableCard>();
        btExchangeRate = CARD_EXCHANGE_RATE;
        bonusCallQueue = new Queue<CallBack>();
        redChangeColor = "28ff0000".HexToColor();
        blackChangeColor = "28001a40".HexToColor();
    }
    public void Init() {//一条龙链接各关卡时用到 
        tableList.Clear();
        bottomList.Clear();
        optionStack.Clear();
        inTableList.Clear();
        disposedTableList.Clear();
        addBottomList.Clear();
        bonusWithoutFList.Clear();
        bonusCallQueue.Clear();

        progressIndex = 0;
        undoTime = 0;
        supplyTime = 0;
        hasOutside = false;

        rx = -9999f;
        lx = 9999f;

    }

    /// <summary>
    /// Second step of the fee ladder: the first call sets half the cap, every later call the full
    /// cap, e.g. undoCoin 5 gives cap 15, then 7 after the first undo (integer division), then 15.
    /// </summary>
    public void ChangeUndoFee() {
        undoTime++;
        curUndoFee = undoTime < 2 ? undoFeeMax / 2 : undoFeeMax;
    }
    /// <summary>
    /// Same ladder for supply: with supplyCoin 100 the first call gives (int)(200*0.75) = 150,
    /// later calls 200.
    /// </summary>
    public void ChangeSupplyFee() {
        supplyTime++;
        curSupplyFee = supplyTime < 2 ? (int)(supplyFeeMax * 0.75f) : supplyFeeMax;
    }

    /// <summary>
    /// Decides whether a held card can clear table card id: the isWudi flag allows everything, a
    /// null card or an outside table card refuses, a SUPER card matches anything, otherwise the
    /// numeric rule decides.
    /// </summary>
    public bool CanEliminate(int id, TableCard card) {
        if (GlobalRunningData.isWudi) {
            return true;
        } else {
            if (card == null) {
                return false;
            } else {
                if (tableList[id].outside) {
                    return false;
                } else {
                    if (card.GetCardType() == CardType.SUPER) {
                        return true;
                    } else {
                        return CanEliminate(id, card.GetNum());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Numeric match: equal values never match; otherwise the absolute difference modulo 12 must be
    /// 0 or 1. For example 5 and 6 give 1 (match), 5 and 7 give 2 (no match), 1 and 13 give 0
    /// (match) and 1 and 14 give 1 (match). Writes into the shared num and tmpReduce fields.
    /// </summary>
    public bool CanEliminate(int id, int cardNum) {
        num = tableList[id].GetNum();
        if (num == cardNum) {
            return false;
        }
        tmpReduce = Mathf.Abs(num - cardNum) % 12;
        if (tmpReduce <= 1) {
            return true;
        } else {
            return false;
        }
    }


    /// <summary>
    /// Returns true when no clickable table card can be cleared by curCoreCard; on finding one it
    /// returns false with cardId set to that card's position in inTableList, not its table ID. An
    /// empty inTableList also returns false.
    /// </summary>
    public bool HasNotCardToBeEliminated(out int cardId) {
        cardId = 0;
        if (inTableList.IsListNullOrEmpty()) {
            return false;
        }
        for (int i = 0; i < inTableList.Count; i++) {//实际应判断地牌选中了哪很多张牌 
            if (inTableList[i].GetTrigger()) {
                if (CanEliminate(inTableList[i].GetID(), curCoreCard)) {
                    cardId = i;
                    return false;
                }
            }
        }
        return true;
    }
    public bool IsOver() {
        if (bottomList.IsListNullOrEmpty()) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Applies guide-supplied values starting from the top of the bottom pile (arr[0] goes to the
    /// last card), reveals every table card image, then signals DealOver after 0.8 seconds.
    /// </summary>
    public void OnBottomDealFinish() {
        int[] arr = GuideController.Instance.GetBottomMade(curLv);
        if (null != arr) {
            for (int i = 0; i < arr.Length; i++) {
                // 改变最后牌的加成倍数为0倍，并且添加TAG显示0倍                
                bottomList[bottomList.Count - i - 1].BottomMade(arr[i]);
            }
        }
        for (int i = 0; i < tableList.Count; i++) {
            tableList[i].SetCardImage(true);
        }
        TimeManager.Instance.AddOnceTimer(0.8f, false, (x) => {
            EventManager.Instance.dispatchEvent(EventName.DealOver);
        }
        );
    }
    //牌桌牌被消除
    public void OnEliminateCard(int id) {
        // Keeps inTableList as the cards still in play, which drives the scroll bounds and the win
        // check below.
        inTableList.Remove(tableList[id]);//位置是牌桌 所以需要remove
        disposedTableList.Add(tableList[id]);
        CheckTableMove(false);
        if (inTableList.IsListNullOrEmpty()) {
            GameController.Instance.OnGameWin();
        }
    }
    /// <summary>
    /// Draws the top bottom card. The swap check runs before removal because it may rewrite the
    /// second-to-last card, which becomes the new top once this one is gone; RemoveBottom(-1) then
    /// drops the last card and shifts the rest. With needTremb, the first triggered, non-outside
    /// table card that curCoreCard can clear trembles, possibly with a forced undo prompt from the
    /// guide.
    /// </summary>
    public TableCard OnSupplyCard(bool needTremb) {
        TableCard card = bottomList.GetLast();
        CheckBottomCardCanEliminate(card);
        card.DoSupplyTween();
        RemoveBottom(-1);
        if (needTremb) {
            for (int i = 0; i < inTableList.Count; i++) {//实际应判断地牌选中了哪很多张牌 
                if (inTableList[i].GetTrigger()) {
                    if (!inTableList[i].outside && CanEliminate(inTableList[i].GetID(), curCoreCard)) {
                        if (GuideController.Instance.NeedForceUndo()) {
                            GuideController.Instance.ShowView(1);
                            GameController.Instance.ForceShowUndo();
                        }
                        inTableList[i].Trembling();
                        break;
                    }
                }
            }
        }
        return card;
    }
    
    /// <summary>
    /// Reverses a supply: plays the reverse tween, puts the card back on top and shifts the whole
    /// pile.
    /// </summary>
    public void OnUndoSupply(TableCard tc) {
        tc.DoUndoSupplyTween();
        AddBottomListAtLast(tc, true);
    }

    /// <summary>
    /// Tries to make the card after this one playable. Nothing happens if this card is already
    /// shown or made, or if it can be played (then the chance resets, unless it is SUPER). If the
    /// next card is unshown and also unplayable, a roll below btExchangeRate swaps in a playable
    /// value from deeper in the pile, else from the deck; a failed roll raises the chance by
    /// CARD_EXCHANGE_ADD up to CARD_EXCHANGE_MAX, e.g. 30, 40, 50 and so on until it holds at 80.
    /// </summary>
    private void CheckBottomCardCanEliminate(TableCard card) {
        if (card.hasShown || card.isMade) {
            return;
        }
        bool canEliminate = CheckCardEliminateable(card);
        //牌库最后一张牌不为超级 能消除 换牌概率 减少值为0
        if (canEliminate) {
            if (card.GetCardType() != CardType.SUPER) {
                btExchangeRate = CARD_EXCHANGE_RATE;
            }
            return;//最后一张牌已经可以消除了就不用换了
        }
        if (bottomList.Count > 1) {
            //判断倒数第2张牌能否消除现在当前状态 使倒数第2张牌可以消除 且最后一张不可以
            TableCard lastTwo = bottomList[bottomList.Count - 2];
            if (lastTwo.hasShown) {//实体牌 不需要换 也无法换
                return;
            }
            bool secLastCanEliminate = CheckCardEliminateable(lastTwo);

            if (!secLastCanEliminate) {
                int rand = UnityEngine.Random.Range(0, 100);
                if (rand < btExchangeRate) {//把换牌的概率变成百分比 随机取到一个值 低于btExchangeRate则换牌 并每次刷新提高换牌概率
                                            //倒数第2张和底牌堆循环 或者找卡组堆
                    for (int j = 0; j < bottomList.Count - 2; j++) {
                        TableCard btcard = bottomList[j];
                        if (CheckCardEliminateable(btcard)) {
                            //两张牌交换信息
                            int lastTwoNum = lastTwo.GetNum();
                            int lastTwoColor = lastTwo.GetColor();
                            lastTwo.SetInfo(new CardInfo(btcard.GetNum(), btcard.GetColor()));
                            bottomList[j].SetInfo(new CardInfo(lastTwoNum, lastTwoColor));
                            Debug.Log(">>>从底牌堆找到了：" + lastTwo.GetNum());
                            return;
                        }
                    }
                    //卡组堆
                    for (int j = 0; ; j++) {
                        CardInfo ci = CardGroup.Instance.GetCardIndexLast(j);
                        if (ci == null) {
                            return;
                        }

                        if (CheckCardEliminateable(ci.num)) {
                            int lastTwoNum = lastTwo.GetNum();
                            int lastTwoColor = lastTwo.GetColor();
                            lastTwo.SetInfo(ci);
                            CardGroup.Instance.ExchangeCard(j, lastTwoNum, lastTwoColor);
                            Debug.Log(">>>从卡组堆找到了：" + lastTwo.GetNum());
                            return;
                        }
                    }
                } else {//小于等于换牌概率范围值就增加概率 超过上限就定住
                    btExchangeRate += CARD_EXCHANGE_ADD;
                    if (btExchangeRate >= CARD_EXCHANGE_MAX) {
                        btExchangeRate = CARD_EXCHANGE_MAX;
                    }
                }
            }
        }

    }
    //判断牌是否能消除
    bool CheckCardEliminateable(TableCard card) {
        return CheckCardEliminateable(card.GetNum());

    }
    /// <summary>
    /// Checks a value against the currently clickable table cards. A CHANGE card that matches is
    /// ignored when more than one card is clickable, so with a lone clickable CHANGE card the match
    /// still counts.
    /// </summary>
    bool CheckCardEliminateable(int _num) {
        bool canEliminate = false;
        //点击列表可能是随时变化的
        List<TableCard> clickAbleList = GetCanClickList();
        for (int i = 0; i < clickAbleList.Count; i++) {
            if (CanEliminate(clickAbleList[i].GetID(), _num)) {//消牌之间相邻
                //如果场上有百搭牌 且能消除 变色牌只能和百搭变色消除 不能和单独变为黑或红色的板色消除
                if (clickAbleList.Count > 1 && clickAbleList[i].GetCardType() == CardType.CHANGE) {
                    continue;
                }
                canEliminate = true;
                break;
            }
        }
        return canEliminate;
    }
    //刷新可点击列表
    private List<TableCard> GetCanClickList() {
        List<TableCard> canClickList = new List<TableCard>();
        for (int i = 0; i < inTableList.Count; i++) {
            if (inTableList[i].GetTrigger()) {
                canClickList.Add(inTableList[i]);
            }
        }
        return canClickList;
    }
    /// <summary>
    /// Moves the visuals of the first index cards one step, right after a removal and left after an
    /// insertion.
    /// </summary>
    public void BottomCardChange(int index, bool isRight) {
        //先从后往前，再从前往后依次摆放牌，底边位置和x, y都需要修正
        for (int i = 0; i < index; i++) {
            bottomList[i].DoBottomMove(isRight);
        }
    }
    /// <summary>
    /// The new card's index equals the old count, so it matches its list position after the Add.
    /// </summary>
    public void AddBottomListAtLast(TableCard card, bool needMove = false) {
        card.SetBottomIndex(bottomList.Count);
        bottomList.Add(card);
        if (needMove) {
            BottomCardChange(bottomList.Count, false);
        }
    }
    /// <summary>
    /// Index is set before the insert, then renumbering from index onward fixes the inserted card
    /// and everything pushed after it.
    /// </summary>
    public void AddBottomListMid(int index, TableCard card, bool needMove) {
        card.SetBottomIndex(index);
        AddBottomList(index, card);
        if (needMove) {
            BottomCardChange(index, false);
        }
        ChangeTableCardIndex(index);
    }
    /// <summary>
    /// Indexes past the end are clamped, so the insert becomes an append.
    /// </summary>
    public void AddBottomList(int index, TableCard card) {
        if (index > bottomList.Count) {
            index = bottomList.Count;
        }
        bottomList.Insert(index, card);

    }
    /// <summary>
    /// A negative index means the top card: it is removed and the remaining cards slide right with
    /// no renumbering needed. Otherwise the card is removed if the index is in range, later cards
    /// are renumbered and earlier cards shifted.
    /// </summary>
    public void RemoveBottom(int index) {
        if (index < 0) {
            bottomList.RemoveLast();
            BottomCardChange(bottomList.Count, true);
            return;
        }
        if (bottomList.Count > index) {
            bottomList.RemoveAt(index);
        }
        ChangeTableCardIndex(index);
        BottomCardChange(index, true);
    }
    //取出指定Index的牌
    public TableCard GetBottomCard(int index) {
        if (bottomList.Count > index) {
            return bottomList[index];
        }
        return null;
    }
    /// <summary>
    /// Rescrolls only when the leftmost in-play x has changed; rx stays fixed from InitLR. With
    /// width 1500, lx -900 and rx 800 the span 1700 exceeds the width, so target = -(750 - 900) =
    /// 150 and tableBorder = 600; with lx -300 the span is 1100, so target = 750 - 800 = -50 and
    /// tableBorder = 800.
    /// </summary>
    void CheckTableMove(bool isUndo) {
        //移动牌堆
        disLR = GetDisLR();
        float tempLx = lx;
        lx = GetLeftX();
        if (!Mathf.Approximately(lx, tempLx)) {
            if (disLR > MAX_AREA_WIDTH) {
                targetPosx = -(MAX_AREA_WIDTH * 0.5f + lx);
            } else {
                targetPosx = MAX_AREA_WIDTH * 0.5f - rx;
            }
            tableBorder = (MAX_AREA_WIDTH * 0.5f - targetPosx);
            for (int i = 0; i < inTableList.Count; i++) {
                inTableList[i].ChangeTableBorder();
            }
            for (int i = 0; i < bonusWithoutFList.Count; i++) {
                bonusWithoutFList[i].ChangeTableBorder();
            }
            GameController.Instance.MoveTable(targetPosx);
            // Undo restores skip the delayed bonus check that clearing a card schedules.
            if (!isUndo) {
                TimeManager.Instance.AddOnceTimer(1.0f, false, CheckBonusWithoutF);
            }
        }
    }
    public void CheckBonusWithoutF(object[] param = null) {
        for (int i = 0; i < bonusWithoutFList.Count; i++) {
            bonusWithoutFList[i].CheckBonusWithoutF();
        }
    }

    /// <summary>
    /// Uses a freshly scanned left edge rather than the stored lx.
    /// </summary>
    private float GetDisLR() {
        float leftX = GetLeftX();
        return rx - leftX;
    }
    private float GetLeftX() {
        // 9999 is returned when inTableList is empty.
        float leftX = 9999f;
        for (int i = 0; i < inTableList.Count; i++) {
            if (inTableList[i].GetPosX() < leftX) {
                leftX = inTableList[i].GetPosX();
            }
        }
        return leftX;
    }
    //初始边缘值
    public float InitLR() {
        for (int i = 0; i < inTableList.Count; i++) {
            if (inTableList[i].GetPosX() < lx) {
                lx = inTableList[i].GetPosX();
            }
            if (inTableList[i].GetPosX() > rx) {
                rx = inTableList[i].GetPosX();
            }
        }
        rx += 150f;
        return rx;
    }
    /// <summary>
    /// With dispose, a previously cleared card returns to play and the scroll is rechecked in undo
    /// mode.
    /// </summary>
    public void AddTableCard(int id, bool dispose = false) {
        inTableList.Add(tableList[id]);
        if (dispose) {
            disposedTableList.Remove(tableList[id]);
            CheckTableMove(true);
        }
    }
    /// <summary>
    /// Finds the star tier as the highest i with coinNum &gt;= starScore[i] (tier i+1, or 0) and
    /// the fraction toward the next threshold. With thresholds 100, 200, 300: 250 coins gives tier
    /// 2 and (250-200)/(300-200) = 0.5; 50 coins gives tier 0 and 0.5; 300 or more gives tier 3 and
    /// 1.
    /// </summary>
    public void SetTotalCoin(int coinNum) {
        float progress = 0f;
        for (int i = 2; i >= 0; i--) {
            if (coinNum >= levelData.starScore[i]) {
                progressIndex = i + 1;
                break;
            } else {
                progressIndex = 0;
            }
        }
        if (progressIndex == 3) {
            progress = 1f;
        } else if (progressIndex == 0) {
            progress = coinNum * 1.0f / levelData.starScore[0];
        } else {
            progress = (coinNum - levelData.starScore[progressIndex - 1]) * 1.0f / (levelData.starScore[progressIndex] - levelData.starScore[progressIndex - 1]);
        }
        GlobalRunningData.starCount = progressIndex;
        GameController.Instance.SetProgress(progressIndex, progress);
    }
    public void OnAddMoreFive(int addNum) {
        ModifyAddbottomStack(addNum);
    }
    /// <summary>
    /// Recursively pops every entry, adds addValue, and pushes them back so the stack keeps its
    /// order, e.g. top-to-bottom 5, 3 plus 2 becomes 7, 5.
    /// </summary>
    void ModifyAddbottomStack(int addValue) {
        int value = 0;
        if (addBottomList.Count > 0) {
            value = addBottomList.Pop();
            value += addValue;
            ModifyAddbottomStack(addValue);
            addBottomList.Push(value);
        }
    }
    /// <summary>
    /// Same recursive walk, incrementing only entries at or above index so stored positions follow
    /// a card inserted there.
    /// </summary>
    void ModefyAddbottomStackByInsert(int index) {
        int value = 0;
        if (addBottomList.Count > 0) {
            value = addBottomList.Pop();
            if (value >= index) {
                value = value + 1;
            }
            ModefyAddbottomStackByInsert(index);
            addBottomList.Push(value);
        }
    }
    /// <summary>
    /// Keeps each card's stored index equal to its list position from index to the end.
    /// </summary>
    void ChangeTableCardIndex(int index) {
        for (int i = index; i < bottomList.Count; i++) {
            bottomList[i].SetBottomIndex(i);
        }
    }

    static CallBack<object[]> gc;
    static CallBack ge;

    /// <summary>
    /// Pays out the remaining bottom cards from the top down. The inWinCalculate flag blocks
    /// re-entry, and an empty pile reports CalculateOver at once. The j-th card earns bottomLeftA +
    /// bottomLeftD*j, doubled for SUPER, e.g. A 10 and D 5 give 10, 15, 20, and 40 for a SUPER
    /// third card; the loop stops once j reaches 23.
    /// </summary>
    public void BeginWinCalculate() {
        if (GlobalRunningData.inWinCalculate) { return; }
        if (bottomList.IsListNullOrEmpty()) {
            EventManager.Instance.dispatchEvent(EventName.CalculateOver, true);
            return;
        }
        GlobalRunningData.inWinCalculate = true;
        int count = bottomList.Count;
        int j = 0;
        for (int i = count - 1; i >= 0; i--) {
            int addNum = 0;
            int finalAdd = 0;
            bool needDouble = false;
            addNum = LevelManager.Instance.curLvConfig.bottomLeftA + LevelManager.Instance.curLvConfig.bottomLeftD * j;
            if (bottomList[i].GetCardType() == CardType.SUPER)
                needDouble = true;
            finalAdd = needDouble ? 2 * addNum : addNum;
            if (j >= 23) {
                break;
            }
            // Position is captured now because the coin effect fires later from the tween
            // callback.
            Vector3 pos = bottomList[i].GetObj().transform.position;
            bottomList[i].DoOverTween(j, i,
               () => {
                   SoundManager.Instance.PlaySound("S20");
                   SoundManager.Instance.PlaySound("N2");
                   // The display gets the base amount and a doubling flag, while streak and coin
                   // totals get the already doubled finalAdd.
                   GameController.Instance.AddCoins(pos + Vector3.up * 2, addNum, needDouble);
                   StreakController.Instance.AddBottomCoin(finalAdd);
                   SingletonManager<CoinManager>.Instance.AddCoin(finalAdd);
               }
               ,
               () => {
                   // This completion callback is handed to every tween; it clears the re-entry
                   // flag and reports CalculateOver.
                   GlobalRunningData.inWinCalculate = false;
                   EventManager.Instance.dispatchEvent(EventName.CalculateOver, true);
               });
            j++;
        }
    }
    /// <summary>
    /// Rechecks lock state on every in-play card and every card in bonusWithoutFList.
    /// </summary>
    public void ChangeLock(int lockId) {
        for (int i = 0; i < inTableList.Count; i++) {
            inTableList[i].CheckLock();
        }
        for (int i = 0; i < bonusWithoutFList.Count; i++) {
            bonusWithoutFList[i].CheckLock();
        }
    }
    /// <summary>
    /// False as soon as any in-play card is outside.
    /// </summary>
    public bool IsAllCardClickable() {
        for (int i = 0; i < inTableList.Count; i++) {
            if (inTableList[i].outside) {
                return false;
            }
        }
        return true;
    }
    public void CannotEliminateCard(int id) {
        tableList[id].DoCannotEliminate();
    }

    /// <summary>
    /// Plays the end animation on every in-play card except the one whose ID equals staticCard;
    /// with the default -1 a card is skipped only if its ID is -1.
    /// </summary>
    public void ClickEndGame(int staticCard=-1) {
        for (int i = 0; i < inTableList.Count; i++) {
            if (inTableList[i].GetID() == staticCard) { continue; }
            inTableList[i].DoEndGameAni();
        }
    }
}
