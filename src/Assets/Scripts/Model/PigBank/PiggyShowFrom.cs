/// <summary>
/// 存钱罐界面从哪里打开 (打点用); 1 = 地图按钮, 6 = 结算界面按钮 (调用处直接写数字)
/// </summary>
public enum PiggyShowFrom
{
    INIT = 0,
    HALF = 2,
    EIGHT = 3,
    FULL = 4,
    AUTO = 5,
}
