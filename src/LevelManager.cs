/*
 * Reads the unlocked level from saved data and maps levels to chapters, parts and start levels. It
 * stores each level's stars under "level_star_<lv>" and loads level assets together with their
 * config row.
 */
using UnityEngine;

/// <summary>
/// 关卡管理: 解锁进度, 章节与分段, 关卡星数, 读取关卡数据
/// 章节: 1 = 1-16关, 2 = 17-80关, 之后每章80关 (3 = 81-160, 4 = 161-240)
/// </summary>
public class LevelManager : Singleton<LevelManager>
{
    public int unLockedLv;
    public LevelConfig curLvConfig;

    public override void Initialize()
    {
        unLockedLv = GameData.GetInstance().GetInt("unlock_level", 1);
    }

    /// <summary>
    /// 读取关卡数据(每次一份新拷贝, 局内会改动卡池), 并取该关的配置
    /// </summary>
    public LevelData LoadLevelData(int lv, bool isGuide)
    {
        curLvConfig = SingletonManager<ConfigManager>.Instance.GetLevelConfig(lv);
        string path = string.Format(isGuide ? "Level/guide_{0}" : "Level/level_{0}", lv);
        return Object.Instantiate(ResourceManager.LoadResource<LevelData>(path));
    }

    /// <summary>
    /// 当前章节: 最近游玩(选中)的关卡所在章节
    /// </summary>
    public int GetChapter()
    {
        return GetChapter(GlobalRunningData.lastPlayLv);
    }

    public int GetChapter(int lv)
    {
        if (lv <= 16)
            return 1;
        if (lv <= 80)
            return 2;
        // Example: lv 81 gives chapter 3, lv 160 gives 3, and lv 161 gives 4.
        return (lv - 81) / 80 + 3;
    }

    /// <summary>
    /// 关卡在章节中的分段(背景): 第1章每8关一段, 其余每16关(一张地图)一段
    /// </summary>
    public int GetPart(int chapter, int lv)
    {
        if (chapter == 1)
            return (lv - 1) / 8;
        int count;
        return (lv - GetStartLevel(chapter, out count)) / 16;
    }

    public int GetStartLevel(int chapter, out int count)
    {
        if (chapter == 1)
        {
            count = 16;
            return 1;
        }
        if (chapter == 2)
        {
            count = 64;
            return 17;
        }
        count = 80;
        // Chapter 3 gives 81 and chapter 4 gives 161, matching GetChapter. Chapter 2 holds 64
        // levels (17–80).
        return 80 * (chapter - 2) + 1;
    }

    public int GetLevelStar(int lv)
    {
        return GameData.GetInstance().GetInt("level_star_" + lv, 0);
    }

    public void SetLevelStar(int lv, int star)
    {
        GameData.GetInstance().SetInt("level_star_" + lv, star);
    }

    public int GetChapterStar(int chapter)
    {
        int count;
        int start = GetStartLevel(chapter, out count);
        int sum = 0;
        // Reads one saved key per level in the chapter; unplayed levels count as 0.
        for (int lv = start; lv < start + count; lv++)
            sum += GetLevelStar(lv);
        return sum;
    }
}
