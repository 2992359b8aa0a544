/*
 * Runs the streak meter and the coin count for one game. Each elimination writes +1 for black or
 * -1 otherwise into the current streak's progress. When the streak is full it pays its bonus,
 * doubled when all marks agree, is pushed onto streakStack and is replaced by the next type in the
 * sequence. A card supply cuts both the streak and the coin chain short. The two undo methods pop
 * these stacks to rebuild the previous state.
 */
using DG.Tweening;
using strange.extensions.dispatcher.eventdispatcher.api;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BonusData
{
    public StreakBonusType bonusType;
    public int bonusNum;
    public BonusData(StreakBonusType _bonusType, int _bonusNum)
    {
        this.bonusType = _bonusType;
        this.bonusNum = _bonusNum;
    }
}

public class StreakData
{
    public int streakNum;
    public StreakBonusType bonusType;
    public int bonusNum;
    public int[] progress;

    public StreakData(StreakBonusType bt)
    {
        this.bonusType = bt;
        // Needs 4 plus the type value in marks, so the types 0 to 2 that streakCircle yields need
        // 4 to 6 marks, which fits the six-slot progress array.
        this.streakNum = 4 + (int)this.bonusType;
        this.progress = new int[6];
        if (this.bonusType == StreakBonusType.Coin)
        {
            this.bonusNum = 100;
        }
        else
        {
            this.bonusNum = 1;
        }
    }
}
///连胜相关方法
public class StreakController : Singleton<StreakController>
{
    private const int STREAK_TYPE_NUM = 3;

    private Stack<StreakData> streakStack;
    private GameView view;
    private StreakData curStreakData;
    private int curProgress;
    private int streakSupply;
    public LevelConfig levelConfig;

    private LevelData levelData;
    private int streakCount = 0;

    private int totalCoin = 0;
    private Stack<BonusData> bonusStack;
    private Stack<int> coinStack;
    private int curIndex;
    private int startIndex;
    /// <summary>
    /// Type sequence used after the first three streaks: it is entered at a random offset and then
    /// cycled.
    /// </summary>
    private int[] streakCircle = new int[] { 0, 1, 1, 2, 1, 0, 1, 2, 0, 2, 1, 1, 0, 2, 2 };
    private int[][] typeArr;

    private int tmpStreak;

    /// <summary>
    /// Refers to the current streak's own progress array once a mark is made, so it reflects later
    /// changes. GenerateStreak resets it to null.
    /// </summary>
    public int[] curProgressArr;

    private bool hasStreak;

    public override void Initialize()
    {
        base.Initialize();
        EventSingleton<EventManager>.Instance.addEventListener(EventName.RefreshStreak, this.OnRrfreshStreak);
        this.streakStack = new Stack<StreakData>();
        this.bonusStack = new Stack<BonusData>();
        this.coinStack = new Stack<int>();
        // typeArr[t] lists the positions in streakCircle that hold type t. With this table, type 0
        // gets {0, 5, 8, 12}, type 1 gets six positions and type 2 gets five.
        this.typeArr = new int[STREAK_TYPE_NUM][];
        int[] streakTypeNum = new int[STREAK_TYPE_NUM];
        for (int i = 0; i < this.streakCircle.Length; i++)
        {
            streakTypeNum[this.streakCircle[i]]++;
        }
        for (int i = 0; i < STREAK_TYPE_NUM; i++)
        {
            this.typeArr[i] = new int[streakTypeNum[i]];
            int index = 0;
            for (int j = 0; j < this.streakCircle.Length; j++)
            {
                if (this.streakCircle[j] == i)
                {
                    this.typeArr[i][index] = j;
                    index++;
                }
            }
        }
    }

    public void Init(LevelData data)
    {
        this.streakStack.Clear();
        this.coinStack.Clear() ;
        this.levelData = data;
        this.curIndex = 0;
        this.startIndex = Random.Range(0, this.streakCircle.Length);
        this.streakCount = 0;
        this.totalCoin = 0;
    }

    public void StartNewGame()
    {
        this.levelConfig = Singleton<LevelManager>.Instance.curLvConfig;
        this.hasStreak = EventSingleton<GuideController>.Instance.NeedShowStreak();
        this.GenerateStreak();
        EventSingleton<GameController>.Instance.InitStreakView(this.curStreakData);
        this.RefreshViewNext(true);
    }

    /// <summary>
    /// Draws 0 to 9: 0-3 give type 0, 4-6 give type 1 and 7-9 give type 2, which is 40, 30 and 30
    /// percent.
    /// </summary>
    public int GetStartType()
    {
        int num = Random.Range(0, 10);
        if (num < 4)
        {
            return 0;
        }
        if (num < 7)
        {
            return 1;
        }
        return 2;
    }

    /// <summary>
    /// The first three streaks come from the level's streakGroup. At index 3 the index jumps once
    /// by startIndex, and from then on it walks streakCircle modulo its length. Example: startIndex
    /// 5 turns index 3 into 8, giving streakCircle[8] = 0, and the next streak uses index 9, giving
    /// 2.
    /// </summary>
    public void GenerateStreak()
    {
        StreakBonusType sbt;
        if (this.curIndex < 3)
        {
            sbt = (StreakBonusType)levelData.streakGroup[this.curIndex];
        }
        else
        {
            if(this.curIndex == 3)
            {
                this.curIndex += this.startIndex;
            }
            sbt = (StreakBonusType)streakCircle[this.curIndex % this.streakCircle.Length];
        }

        this.curStreakData = new StreakData(sbt);
        this.curProgress = 0;
        this.streakSupply = 0;
        this.curProgressArr = null;
    }

    public bool GetIfNeedOneMoreToGetBonus()
    {
        if (!hasStreak)
            return false;

        return curStreakData.streakNum - curProgress == 1;
    }

    /// <summary>
    /// Coins are paid on every call, with or without streaks. When the last slot fills, every mark
    /// must equal the first one for the bonus to double: {1,1,1,1} doubles and {1,-1,1,1} does not.
    /// For a doubled non-coin bonus while the double-bonus guide is still due, the transfer waits
    /// for the guide's background click.
    /// </summary>
    public int ElimateCard(bool isBlack)
    {
        if (hasStreak)
        {
            this.tmpStreak = isBlack ? 1 : -1;
            this.curStreakData.progress[curProgress] = tmpStreak;
            this.curProgressArr = this.curStreakData.progress;
            curProgress++;
            if (curProgress >= this.curStreakData.streakNum)
            {
                GlobalRunningData.isInAni = true;
                bool needDouble = true;
                int tmpNum = this.curStreakData.progress[0];
                for (int i = 1; i < this.curStreakData.streakNum; i++)
                {
                    if (this.curStreakData.progress[i] != tmpNum)
                    {
                        needDouble = false;
                    }
                }
                int finBonusNum = needDouble ? this.curStreakData.bonusNum * 2 : this.curStreakData.bonusNum;

                this.RefreshView(true);
                if (needDouble 
                    && curStreakData.bonusType != StreakBonusType.Coin 
                    && EventSingleton<GuideController>.Instance.NeedShowDoubleStreakBonusGuide())
                {
                    EventSingleton<GuideController>.Instance.ShowView(GuideType.GuideDoubleAward);
                    EventSingleton<GuideController>.Instance.OnClickBgCallBack = ()=>
                    {
                        this.TransferNextStreak(needDouble, finBonusNum);
                        EventSingleton<GuideController>.Instance.HasShownDobleStreakBonus();
                    };
                }
                else
                {
                    this.TransferNextStreak(needDouble, finBonusNum);
                }
            }
            else
            {
                this.RefreshView(true);
            }
        }
        return this.AddStreakCoin(true);
    }

    /// <summary>
    /// Reports the base bonus and the double flag, but pushes the final amount onto bonusStack so
    /// UndoEliminate can pass exactly what was granted to UndoStreakBonus.
    /// </summary>
    private void TransferNextStreak(bool needDouble, int finBonusNum)
    {
        EventSingleton<GameController>.Instance.GetStreakBonus(this.curStreakData, this.curStreakData.bonusNum, needDouble);
        this.streakStack.Push(this.curStreakData);
        this.bonusStack.Push(new BonusData(this.curStreakData.bonusType, finBonusNum));
        this.curIndex++;
        this.GenerateStreak();
        
    }

    /// <summary>
    /// Saves the coin chain for UndoSupply and restarts payouts at 1. A streak that has marks is
    /// shelved on streakStack, and a fresh one of the same type starts, since curIndex is not
    /// advanced.
    /// </summary>
    public void SupplyCard()
    {
        if (streakCount > 0)
        {
            Debug.Log(">>>进栈：" + streakCount);
            this.coinStack.Push(streakCount);
            streakCount = 0;
        }

        if (!hasStreak)
            return;

        this.streakSupply++;
        if (this.curProgress == 0)
        {
            return;
        }
        this.streakStack.Push(this.curStreakData);
        this.GenerateStreak();
        this.RefreshView(false);
    }

    /// <summary>
    /// Takes back the last elimination's coins first. If the current streak has marks, the last one
    /// is cleared. Otherwise the previous streak returns from the stack: if its last slot is set it
    /// had been completed, so that mark is cleared, the index steps back and the bonus is undone;
    /// if not, it had been shelved and resumes at its first empty slot.
    /// </summary>
    public void UndoEliminate()
    {
        this.AddStreakCoin(false);
        if (!hasStreak)
            return;

        if (this.curProgress > 0)
        {
            this.curProgress--;
            this.curStreakData.progress[curProgress] = 0;
            this.RefreshView(false);
            return;
        }

        if (this.streakStack.Count < 1)
        {
            return;
        }
        this.curStreakData = this.streakStack.Pop();
        if (this.curStreakData.progress[this.curStreakData.streakNum - 1] != 0)
        {
            this.curProgress = this.curStreakData.streakNum - 1;
            this.curStreakData.progress[curProgress] = 0;
            this.curIndex--;
            BonusData bd = this.bonusStack.Pop();
            EventSingleton<GameController>.Instance.UndoStreakBonus(this.curStreakData, bd);
        }
        else
        {
            this.curProgress = this.GetCurProgress(this.curStreakData);
        }
        this.RefreshView(false);
    }

    public void UndoSupply()
    {
        this.streakCount = this.coinStack.Pop();
        if (!hasStreak)
            return;

        StreakData sD = this.streakStack.Peek();
        // A top streak with its last slot set was a completed one, not one shelved by a supply, so
        // it stays on the stack.
        if (sD.progress[sD.streakNum - 1] != 0)
        {
            return;
        }
        Debug.Log(">>>出栈：" + this.streakCount);
        this.curStreakData = this.streakStack.Pop();
        this.curProgress = this.GetCurProgress(this.curStreakData);
        this.RefreshView(false);
    }

    /// <summary>
    /// Returns the index of the first empty slot; for example, {1,-1,0,0,0,0} gives 2, and all six
    /// set gives 0.
    /// </summary>
    private int GetCurProgress(StreakData sD)
    {
        for (int i = 0; i < 6; i++)
        {
            if (sD.progress[i] == 0)
            {
                return i;
            }
        }
        return 0;
    }
    
    private void OnRrfreshStreak()
    {
        this.RefreshViewNext(false);
    }

    private void RefreshViewNext(bool isFirst)
    {
        EventSingleton<GameController>.Instance.RefreshStreakNext(this.curStreakData, this.GetCircle(this.curIndex + 1), isFirst);
    }

    private void RefreshView(bool addDot)
    {
        EventSingleton<GameController>.Instance.RefreshStreak(this.curStreakData, this.GetCircle(this.curIndex + 1), addDot);
    }

    /// <summary>
    /// Gives the type of the streak at index by the same rules GenerateStreak uses, so curIndex + 1
    /// previews the next streak.
    /// </summary>
    private int GetCircle(int index)
    {
        if (index < 3)
        {
            return this.levelData.streakGroup[index];
        }
        else if(index == 3)
        {
            return this.streakCircle[(index + this.startIndex) % this.streakCircle.Length];
        }
        return this.streakCircle[index % this.streakCircle.Length];
    }
    
    /// <summary>
    /// Payouts rise by one per step: three eliminations pay 1, 2 and 3, with streakCount ending at
    /// 3. Undo decrements first, so it takes back 3 and leaves streakCount at 2.
    /// </summary>
    private int AddStreakCoin(bool pos)
    {
        int num = 0;
        if (pos)
        {
            num = 1 + this.streakCount;
            this.streakCount++;
        }
        else
        {
            this.streakCount--;
            num = -(1 + this.streakCount);
        }
        this.AddCoin(num);
        return num;
    }

    /// <summary>
    /// Adds to the game's running total only, without the CoinManager call that AddCoin makes.
    /// </summary>
    public void AddBottomCoin(int addNum)
    {
        this.totalCoin += addNum;
        Singleton<GameModel>.Instance.SetTotalCoin(this.totalCoin);
    }

    private void AddCoin(int addNum)
    {
        SingletonManager<CoinManager>.Instance.AddCoin(addNum);
        this.totalCoin += addNum;
        Debug.Log(">>>AddCoin:" + addNum);
        Singleton<GameModel>.Instance.SetTotalCoin(this.totalCoin);
    }

    /// <summary>
    /// A loss keeps the collected total but scores zero for clearing the level.
    /// </summary>
    public void CalculateCoin(bool isWin)
    {
        ConfigManager configManager = SingletonManager<ConfigManager>.Instance;
        if (isWin)
        {
            GlobalRunningData.singleCollected = this.totalCoin;
            GlobalRunningData.levelCleared = configManager.GetLevelClearScore(this.totalCoin, this.levelConfig.coinMin, this.levelConfig.coinMax);
        }
        else
        {
            GlobalRunningData.singleCollected = this.totalCoin;
            GlobalRunningData.levelCleared = 0;
        }
    }
}
