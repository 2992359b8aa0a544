/// <summary>
/// 收获时钟 (level_config_harvest_coins 的一行): startLv 地图上放时钟的关卡, arg1 收获金币, arg2 收获等级
/// </summary>
public class LevelGrid
{
    public int startLv;
    public int arg1;
    public int arg2;
}
