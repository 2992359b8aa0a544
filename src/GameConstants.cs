using UnityEngine;

/// <summary>
/// 全局常量
/// </summary>
public static class GameConstants
{
    /// <summary>
    /// 消除飞牌在抛物线时间之外多飞的时间
    /// </summary>
    public const float TIME_UP = 0.1f;

    public static Color TRANSPARENT_COLOR = new Color(1f, 1f, 1f, 0f);

    /// <summary>
    /// 地图上时钟(收获箱)和星星宝箱的世界坐标, 由MapView初始化时记录
    /// </summary>
    public static Vector3 PIG_CLOCK_POS;
    public static Vector3 STAR_BOX_POS;

    /// <summary>
    /// 窄屏(宽高比小于设计比例)时背景按窄屏宽度铺; 1920x1080 不是窄屏
    /// </summary>
    public static bool IS_NARROW_SCREEN = false;

    /// <summary>
    /// 花色在牌面图名中的字母: 0黑桃 1红心 2梅花 3方块 (偶数黑, 奇数红)
    /// </summary>
    public static string[] CardColorChar = { "s", "h", "c", "d" };
}
