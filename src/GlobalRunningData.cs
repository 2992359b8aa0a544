/*
 * Static fields shared by every controller. They hold screen metrics and anchor positions set at
 * startup, flags and counters that carry between levels, and per-game state. ClearSingleGame
 * resets only the per-game region; the other regions keep their values until code assigns them.
 * GameMain.Awake fills the screen size, center, tween manager, lastPlayLv and isFirstPlayGame.
 */
using UnityEngine;

/// <summary>
/// 运行时全局数据
/// </summary>
public static class GlobalRunningData
{
    #region 启动, 屏幕与界面位置
    public static bool isDebug;
    public static bool isFirstPlayGame;
    public static int screenWidth;
    public static int screenHeight;
    public static float screeenNarrowWidth;
    public static Vector3 screenCenter;
    public static Vector3 coreCardPos;
    public static Vector3 supplyPos;
    public static TweenManager tweenManager;
    #endregion

    #region 跨关卡状态
    /// <summary>
    /// GameMain.Awake sets this to the highest unlocked level, and LevelManager.GetChapter() reads
    /// it to pick the current chapter.
    /// </summary>
    public static int lastPlayLv;
    public static int newRecordLevel;
    public static int newAddStarCount;
    public static bool clickNextLevel;
    public static bool clickReplay;
    public static bool needEnterAnimation;
    public static bool toSeeVideo;
    public static bool inGuideMask;
    public static bool inDailyDialog;
    public static bool isInHarvestGuide;
    public static bool inShopAni;
    public static bool isWudi;
    public static string curBgStr;
    public static bool curBgBlur;
    public static int showShopFrom;
    public static int showGiftViewFrom;
    public static int piggyShowFrom;
    public static int piggyFullShowFrom;
    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    public static string buyDefinitionId = string.Empty;
    #endregion

    #region 局内数据 (ClearSingleGame 重置)
    public static float tableX;
    /// <summary>
    /// Starts at -1, the same value ClearSingleGame restores, not 0.
    /// </summary>
    public static int clickId = -1;
    public static int inCardMove;

    public static bool hasWon;
    public static bool hasSupply;
    public static bool hasUseAddFive;
    public static bool isInAni;
    public static bool isInBonusAni;
    public static bool isInAddBottomAni;
    public static bool inPropAni;
    public static bool inFlip;
    public static bool isUndoAni;
    public static bool isLockAni;
    public static bool isLockBroken;
    public static bool inWinCalculate;

    public static int undoCount;
    public static int undoCost;
    public static int superCount;
    public static int superCost;
    public static int addFiveCost;
    public static int moreFiveCount;
    public static int useBottomCard;
    public static int streakCoinTime;
    public static int streakAddOneTime;
    public static int streakWildTime;

    public static int leftCard;
    public static int starCount;
    public static int winTime;
    public static int singleCollected;
    public static int levelCleared;
    #endregion

    /// <summary>
    /// 新开一局时重置局内数据
    /// </summary>
    public static void ClearSingleGame()
    {
        // Every per-game field is reset here. A new per-game field must be added to this method
        // too, or it will carry values over from the previous game.
        tableX = 0f;
        clickId = -1;
        inCardMove = 0;

        hasWon = false;
        hasSupply = false;
        hasUseAddFive = false;
        isInAni = false;
        isInBonusAni = false;
        isInAddBottomAni = false;
        inPropAni = false;
        inFlip = false;
        isUndoAni = false;
        isLockAni = false;
        isLockBroken = false;
        inWinCalculate = false;

        undoCount = 0;
        undoCost = 0;
        superCount = 0;
        superCost = 0;
        addFiveCost = 0;
        moreFiveCount = 0;
        useBottomCard = 0;
        streakCoinTime = 0;
        streakAddOneTime = 0;
        streakWildTime = 0;

        leftCard = 0;
        starCount = 0;
        winTime = 0;
        singleCollected = 0;
        levelCleared = 0;
    }
}
