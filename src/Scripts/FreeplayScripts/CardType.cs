/// <summary>
/// 牌类型 (关卡数据中以数字存): 桌牌用 NORMAL, BONUS, CHANGE; 其余在局内生成
/// </summary>
public enum CardType
{
    NORMAL = 0,         //普通桌牌
    BONUS = 1,          //奖励牌: 消除后往底牌堆加牌
    CHANGE = 2,         //变化牌: 点数随操作上下变
    BOTTOM = 3,         //底牌堆的牌
    BONUS_BOTTOM = 4,   //奖励/连击/加5张加到底牌堆的牌
    SUPER = 5,          //万能牌
}
