/// <summary>
/// 界面层级, 靠后的层显示在上面
/// </summary>
public enum Layer
{
    First,
    Second,
    Third,
    Fourth
}
