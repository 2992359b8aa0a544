/// <summary>
/// 引导界面编号 (GuideController.ShowView 的参数); 其余编号调用处直接写数字
/// </summary>
public static class GuideType
{
    public const int GuideDoubleAward = 4;   //连击同色双倍奖励引导
}
