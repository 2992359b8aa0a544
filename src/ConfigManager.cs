/*
 * Initialize loads four sheets into lists and a dictionary: level config rows, difficulty change
 * rows, harvest rows, and map line colors keyed by name. Per-level lookups go through GetLvRow,
 * which walks the rows in file order and keeps the last one whose start level is not above the
 * requested level. Those tables must therefore be sorted by start_lv ascending. Initialize must
 * run before any lookup, and GameMain calls it first.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 配置表管理: 启动时(Initialize)读入关卡配置, 难度变化, 收获金币, 地图连线颜色
/// 按关卡取的表: start_lv 升序, 某关取最后一个 start_lv <= 该关 的行
/// </summary>
public class ConfigManager : SingletonManager<ConfigManager>
{
    public List<LevelGrid> harvestList;
    public Dictionary<string, Color> mapLineColorDic;

    private List<LevelConfig> levelConfigList;
    private List<LevelChangeData> changeDataList;

    public void Initialize()
    {
        levelConfigList = new List<LevelConfig>();
        JSONArray table = ResourceManager.LoadSheet(ResourceDef.LEVEL_CONFIG_FILENAME);
        for (int i = 0; i < table.Count; i++)
        {
            JSONNode node = table[i];
            levelConfigList.Add(new LevelConfig
            {
                startLv = node["start_lv"],
                cost = node["cost"],
                undoCoin = node["undo"],
                supplyCoin = node["supply"],
                wildCoin = node["wild"],
                bottomLeftA = node["bottom_left_a"],
                bottomLeftD = node["bottom_left_d"],
                coinMin = node["coin_min"],
                coinMax = node["coin_max"],
            });
        }

        changeDataList = new List<LevelChangeData>();
        table = ResourceManager.LoadSheet(string.Format("{0}_{1}", ResourceDef.LEVEL_CONFIG_FILE_PATH, ResourceDef.LEVEL_CONFIG_CHANGE_RATE));
        for (int i = 0; i < table.Count; i++)
        {
            JSONNode node = table[i];
            changeDataList.Add(new LevelChangeData
            {
                startLv = node["start_lv"],
                tableRate = node["table_rate"],
                bottomRate = node["bottom_rate"],
                bottomAdd = node["bottom_add"],
                bottomMax = node["bottom_max"],
            });
        }

        harvestList = new List<LevelGrid>();
        table = ResourceManager.LoadSheet(string.Format("{0}_{1}", ResourceDef.LEVEL_CONFIG_FILE_PATH, ResourceDef.LEVEL_CONFIG_HARVEST));
        for (int i = 0; i < table.Count; i++)
        {
            JSONNode node = table[i];
            harvestList.Add(new LevelGrid { startLv = node["start_lv"], arg1 = node["arg1"], arg2 = node["arg2"] });
        }

        mapLineColorDic = new Dictionary<string, Color>();
        table = ResourceManager.LoadSheet("config_map_line");
        for (int i = 0; i < table.Count; i++)
        {
            // Dictionary.Add throws on a repeated key, so each key may appear only once in the map
            // line sheet.
            mapLineColorDic.Add(table[i]["key"], ColorUtil.HexToColor(table[i]["color"]));
        }
    }

    public LevelConfig GetLevelConfig(int lv)
    {
        return GetLvRow(levelConfigList, lv, x => x.startLv);
    }

    /// <summary>
    /// 进入/重玩关卡的花费
    /// </summary>
    public int GetLvCost(int lv)
    {
        return GetLevelConfig(lv).cost;
    }

    public LevelChangeData GetCurLvChangeData(int lv)
    {
        return GetLvRow(changeDataList, lv, x => x.startLv);
    }

    /// <summary>
    /// 收获箱金币: 取收获等级不高于当前的最后一行 (表首行为等级0, 尚未拿到时钟时)
    /// </summary>
    public int GetHarvestCoin(int harvestLv)
    {
        int coin = 0;
        // Stops at the first row whose arg2 exceeds harvestLv, so rows must be in ascending arg2.
        // Example: arg2 0, 1, 2 with coins 10, 20, 30 and harvestLv 1 gives 20. If the first row's
        // arg2 already exceeds the level, the result is 0.
        for (int i = 0; i < harvestList.Count && harvestList[i].arg2 <= harvestLv; i++)
            coin = harvestList[i].arg1;
        return coin;
    }

    /// <summary>
    /// 过关奖励: 本局收集的金币, 限制在该关的 [coinMin, coinMax] 之间
    /// </summary>
    public int GetLevelClearScore(int totalCoin, int coinMin, int coinMax)
    {
        // Example: 50 collected with a range of [100, 300] gives 100; 450 collected gives 300.
        return Mathf.Clamp(totalCoin, coinMin, coinMax);
    }

    private T GetLvRow<T>(List<T> rows, int lv, Func<T, int> startLv)
    {
        // Row 0 is returned for any lv below the second row's start, even below its own start; an
        // empty list throws. Example: starts 1, 20, 50 with lv 35 give the row starting at 20, and
        // lv 50 gives the row starting at 50.
        T row = rows[0];
        for (int i = 1; i < rows.Count && startLv(rows[i]) <= lv; i++)
            row = rows[i];
        return row;
    }
}
