/// <summary>
/// 存钱罐满时从哪里打开 (打点用); 3 = 地图按钮, 4 = 结算界面按钮 (调用处直接写数字)
/// </summary>
public enum PigggyFullShowFrom
{
    EIGHT = 1,
    AUTO_SHOW = 2,
}
