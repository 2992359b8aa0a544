/// <summary>
/// 难度变化 (level_config_change_rate 的一行, 百分比)
/// tableRate: 桌牌生成时放入可消除区的概率; bottomRate/bottomAdd/bottomMax: 底牌换成可消除牌的初始概率, 每次未换时的增量, 上限
/// </summary>
public class LevelChangeData
{
    public int startLv;
    public int tableRate;
    public int bottomRate;
    public int bottomAdd;
    public int bottomMax;
}
