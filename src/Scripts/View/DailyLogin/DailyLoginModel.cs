/*
 * Holds the seven daily login rewards in day order, each pairing a reward type code with an
 * amount.
 */
using System.Collections.Generic;

public struct DailyRewardData
{
    public int rewardType;
    public int rewardNum;

    public DailyRewardData(int _type, int _num)
    {
        rewardType = _type;
        rewardNum = _num;
    }
}

public class DailyLoginModel : Singleton<DailyLoginModel>
{
    private List<DailyRewardData> rewardList;

    public override void Initialize()
    {
        base.Initialize();

        // Entry i is the reward for day i + 1. Types 0, 1 and 2 appear, and type 0 amounts rise
        // from 1000 to 10000 on the seventh day.
        rewardList = new List<DailyRewardData>
        {
            new DailyRewardData(0, 1000),
            new DailyRewardData(1, 1),
            new DailyRewardData(0, 2000),
            new DailyRewardData(2, 1),
            new DailyRewardData(0, 3000),
            new DailyRewardData(1, 2),
            new DailyRewardData(0, 10000)
        };
    }

    /// <summary>
    /// dayIndex must be 0 to 6; the controller keeps its stored index in that range with modulo 7.
    /// </summary>
    public DailyRewardData GetDailyReward(int dayIndex)
    {
        return rewardList[dayIndex];
    }
}
