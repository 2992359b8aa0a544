/*
 * Decides which tutorial prompts and buttons appear for the current level, and persists the flags
 * that record which one-time guides were already shown. Init(lv) stores the level and runs
 * NeedGuide, which sets isGuide. Most Need* queries then combine isGuide with curLv, so Init must
 * run before them. Other flags are read and written through GameData under the string keys below.
 * InitPos computes screen anchor positions, and ShowView opens GuideView with an argument that
 * GetArg picks for a few guided levels.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuideController : SingletonController<GuideController>
{
    #region 数据
    /// <summary>
    /// Keys under which GameData stores guide progress and one-time flags.
    /// </summary>
    private string FIRST_PLAY_GAME = "first_play_game";
    private string UNLOCK_GUIDE_LV = "unlock_guide_lv";
    private string NEED_SHOW_SUPER_CARD = "need_show_super_card";
    private string NEED_DOUBLE_STREAK_BONUS = "need_double_streak_bouns";
    private string NEED_SHOW_HARVEST = "need_show_harvest";
    private string NEED_SHOW_STARBOX = "need_show_starbox";
    private string HAS_SHOW_PIG_GUIDE = "has_show_pig_guide";

    /// <summary>
    /// Levels that have a guide; Initialize copies them into specialList.
    /// </summary>
    private int[] specialArr = new int[] { 1, 2, 3, 5, 6, 13, 33, 53, 73, 94 };
    /// <summary>
    /// Set by NeedGuide. It is true only when the level is in specialList and above the stored
    /// passed-guide level.
    /// </summary>
    private bool isGuide;
    private int curLv;
    private List<int> specialList;
    /// <summary>
    /// Guided level to a fixed array returned by GetBottomMade; it is filled in Initialize.
    /// </summary>
    private Dictionary<int, int[]> bottomMadeDic;

    public bool IsFirstPlayGame;
    public Vector2 undoVec;
    public Vector2 supplyVec;
    public Vector2 harvestVec;
    public Vector2 starBoxVec;
    public Vector2 pigVec;
    public Vector2 map5Vec;
    public Vector2 superVec;

    public CallBack OnClickBgCallBack;
    #endregion

    public override void Initialize()
    {
        base.Initialize();
        // Reads with a default of true and immediately stores false, so IsFirstPlayGame is true
        // only the first time Initialize runs against the saved data.
        IsFirstPlayGame = GameData.GetInstance().GetBool(FIRST_PLAY_GAME, true);
        GameData.GetInstance().SetBool(FIRST_PLAY_GAME, false);
        specialList = new List<int>();
        for (int i = 0; i < specialArr.Length; i++)
        {
            specialList.Add(specialArr[i]);
        }
        //底牌
        bottomMadeDic = new Dictionary<int, int[]>();
        bottomMadeDic.Add(1, new int[] { 7 });
        bottomMadeDic.Add(2, new int[] { 3, 1, 3 });
        bottomMadeDic.Add(3, new int[] { 0 });
        bottomMadeDic.Add(6, new int[] { 2 });
        bottomMadeDic.Add(13, new int[] { 4 });
        bottomMadeDic.Add(33, new int[] { 1 });
        bottomMadeDic.Add(53, new int[] { 12 });
        bottomMadeDic.Add(73, new int[] { 2 });
        bottomMadeDic.Add(94, new int[] { 6, 2, 7 });
    }

    public void InitPos()
    {
        // Offsets are relative to a 1920-wide layout and a 540 half-height. For screenWidth 2340
        // and screenHeight 1080, tempHalf is 210 and tempHalfHHeight is 0, so undoVec is (546,
        // -395). GlobalRunningData's screen size must be set first.
        float tempHalf = (GlobalRunningData.screenWidth - 1920) * 0.5f;
        float tempHalfHHeight = GlobalRunningData.screenHeight * 0.5f - 540;
        undoVec = new Vector2(tempHalf + 336, -395 - tempHalfHHeight);
        supplyVec = new Vector2(-121, -409 - tempHalfHHeight);
        superVec = new Vector2(tempHalf + 828, -378 - tempHalfHHeight);
        harvestVec = new Vector2(tempHalf + 750, -420 - tempHalfHHeight);
        starBoxVec = new Vector2(tempHalf + 500, -420 - tempHalfHHeight);
        // map5Vec, pigVec and the x of supplyVec do not depend on screen size.
        map5Vec = new Vector2(0, 220);
        pigVec = new Vector2(380, 280);
    }

    public bool Init(int lv)
    {
        curLv = lv;
        return NeedGuide(lv);
    }

    //是否需要引导
    public bool NeedGuide(int lv)
    {
        // Example: with a stored UNLOCK_GUIDE_LV of 3, level 6 needs a guide and level 2 does not.
        // Level 4 never does, because it is not in specialList.
        if (!specialList.Contains(lv))
        {
            isGuide = false;
            return false;
        }
        int tmp = GameData.GetInstance().GetInt(UNLOCK_GUIDE_LV, 0);
        isGuide = (lv > tmp);
        return isGuide;
    }

    //标记已通关引导关
    public void PassLvGuide(int lv)
    {
        // Stores lv as given and replaces the previous value, so passing a lower level lowers the
        // threshold that NeedGuide compares against.
        GameData.GetInstance().SetInt(UNLOCK_GUIDE_LV, lv);
    }

    public int[] GetBottomMade(int lv)
    {
        // Through NeedGuide this also resets isGuide for lv. Level 5 is a guide level with no
        // entry, so it returns null.
        if (!NeedGuide(lv) || !bottomMadeDic.ContainsKey(lv))
        {
            return null;
        }
        return bottomMadeDic[lv];
    }

    //1/2关不显示
    public bool NeedShowStreak()
    {
        if (curLv < 3 && isGuide)
        {
            return false;
        }
        return true;
    }

    //1/2关不显示
    public bool NeedShowUndo()
    {
        if (curLv < 3 && isGuide)
        {
            return false;
        }
        return true;
    }

    //第一关菜单不显示
    public bool NeedShowMenu()
    {
        if (curLv == 1 && isGuide)
        {
            return false;
        }
        return true;
    }

    public bool NeedForceUndo()
    {
        // Once HasShownSuperCard has stored true, forced undo stops for every level.
        if (GameData.GetInstance().GetBool(NEED_SHOW_SUPER_CARD, false))
        {
            return false;
        }
        if (isGuide && (curLv == 2 || curLv == 3 || curLv == 6))
        {
            return true;
        }
        return false;
    }

    public bool NeedForceSupply()
    {
        if (isGuide && curLv == 2)
        {
            return true;
        }
        return false;
    }

    public bool NeedShowHarvest()
    {
        // Uses the stored unlock_level (default 1), not curLv. Harvest shows from level 5 and the
        // star box from level 10.
        if (GameData.GetInstance().GetInt("unlock_level", 1) < 5)
        {
            return false;
        }
        return true;
    }

    public bool NeedShowStarBox()
    {
        if (GameData.GetInstance().GetInt("unlock_level", 1) < 10)
        {
            return false;
        }
        return true;
    }

    public bool NeedShowSuper()
    {
        // Returns the same flag that HasShownSuperCard sets to true.
        return GameData.GetInstance().GetBool(NEED_SHOW_SUPER_CARD, false);
    }

    public void HasShownSuperCard()
    {
        GameData.GetInstance().SetBool(NEED_SHOW_SUPER_CARD, true);
    }

    //1/2级不显示
    public bool NeedShowAddFive()
    {
        if (isGuide && curLv < 3)
        {
            return false;
        }
        return true;
    }

    public bool NeedShowGuideHand()
    {
        if (curLv < 5 && isGuide)
        {
            return true;
        }
        return false;
    }

    public bool NeedShowDoubleStreakBonusGuide()
    {
        // These guide flags default to true, and the matching HasShown method sets them to false.
        // The pig flag is stored the other way round and negated when read.
        return GameData.GetInstance().GetBool(NEED_DOUBLE_STREAK_BONUS, true);
    }

    public void HasShownDobleStreakBonus()
    {
        GameData.GetInstance().SetBool(NEED_DOUBLE_STREAK_BONUS, false);
    }

    public bool NeedShowHarvestGuide()
    {
        return GameData.GetInstance().GetBool(NEED_SHOW_HARVEST, true);
    }

    public bool NeedShowStarBoxGuide()
    {
        return GameData.GetInstance().GetBool(NEED_SHOW_STARBOX, true);
    }

    public void HasShownHarvest()
    {
        GameData.GetInstance().SetBool(NEED_SHOW_HARVEST, false);
    }

    public void HasShownStarBox()
    {
        GameData.GetInstance().SetBool(NEED_SHOW_STARBOX, false);
    }

    public bool NeedShowPigGuide()
    {
        return !GameData.GetInstance().GetBool(HAS_SHOW_PIG_GUIDE, false);
    }

    public void HasShownPigGuide()
    {
        GameData.GetInstance().SetBool(HAS_SHOW_PIG_GUIDE, true);
    }


    public void ShowView(int arg = -1)
    {
        // The callback is cleared on every call, so any handler must be assigned after ShowView.
        OnClickBgCallBack = null;
        if (arg == -1)
        {
            arg = GetArg();
        }
        // -1 after GetArg means this level has no guide view, and nothing is shown.
        if (arg == -1)
        {
            return;
        }
        Singleton<UIManager>.Instance.ShowView<GuideView>(View.GuideView, arg);
    }

    private int GetArg()
    {
        // Only guided levels 1, 3, 33 and 53 have a view argument; every other case returns -1.
        if (isGuide)
        {
            if (curLv == 1)
            {
                return 0;
            }
            if (curLv == 3)
            {
                return 3;
            }
            if (curLv == 33)
            {
                return 8;
            }
            if (curLv == 53)
            {
                return 9;
            }
        }
        return -1;
    }
}
