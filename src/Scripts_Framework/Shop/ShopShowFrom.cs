/// <summary>
/// 商店从哪里打开 (GlobalRunningData.showShopFrom); 其余来源调用处直接写数字
/// </summary>
public enum ShopShowFrom
{
    LevelFail = 4,      //进入或重玩关卡时金币不足
}
