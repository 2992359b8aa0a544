/// <summary>
/// 关卡配置 (config_level_config 的一行): 花费, 道具价格, 剩余底牌奖励, 过关奖励范围
/// </summary>
public class LevelConfig
{
    public int startLv;
    public int cost;
    public int undoCoin;
    public int supplyCoin;
    public int wildCoin;
    /// <summary>
    /// 过关时第j张剩余底牌奖励 bottomLeftA + bottomLeftD * j
    /// </summary>
    public int bottomLeftA;
    public int bottomLeftD;
    public int coinMin;
    public int coinMax;
}
