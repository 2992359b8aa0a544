/// <summary>
/// 各项宏开关
/// </summary>
public class ReleaseDef
{
    /// <summary>
    /// 发布开关
    /// </summary>
    public const bool IS_RELEASE = true;
}
