/*
 * Loads map position coordinates and harvest entries into a shared singleton when it is
 * initialized. LevelItem reads the harvest entries by level number to decide whether a level shows
 * its clock.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class MapModel : Singleton<MapModel>
{
    public int chapter;
    public int[][] mapPosX;
    public int[][] mapPosY;
    public Dictionary<int, LevelGrid> levelHarvestDic;

    public override void Initialize()
    {
        // Three position sets of 16 slots each. The sheet row index becomes the slot, so the sheet
        // must have at most 16 rows to stay inside the arrays.
        mapPosX = new int[3][];
        mapPosY = new int[3][];
        for (int i = 0; i < 3; i++)
        {
            mapPosX[i] = new int[16];
            mapPosY[i] = new int[16];
        }
        JSONArray table = ResourceManager.LoadSheet(ResourceDef.MAP_POS_CONFIG);
        for (int i = 0; i < table.Count; i++)
        {
            mapPosX[0][i] = table[i]["x1"];
            mapPosY[0][i] = table[i]["y1"];
            mapPosX[1][i] = table[i]["x2"];
            mapPosY[1][i] = table[i]["y2"];
            mapPosX[2][i] = table[i]["x3"];
            mapPosY[2][i] = table[i]["y3"];
        }
        // Keyed by each entry's startLv, so Dictionary.Add throws if two entries share one. A null
        // or empty harvest list leaves the dictionary empty.
        levelHarvestDic = new Dictionary<int, LevelGrid>();
        if (!SingletonManager<ConfigManager>.Instance.harvestList.IsListNullOrEmpty())
        {
            for (int i = 0; i < SingletonManager<ConfigManager>.Instance.harvestList.Count; i++)
            {
                levelHarvestDic.Add(SingletonManager<ConfigManager>.Instance.harvestList[i].startLv, SingletonManager<ConfigManager>.Instance.harvestList[i]);
            }
        }
    }
}
