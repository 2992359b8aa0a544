/// <summary>
/// 连击奖励类型 (需连击 4 + 类型值 张): 金币, 底牌+1, 万能牌
/// </summary>
public enum StreakBonusType
{
    Coin = 0,
    BottomCard = 1,
    SuperCard = 2,
}
