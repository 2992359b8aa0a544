/// <summary>
/// 花色 (GameConstants.CardColorChar 的下标): 偶数黑, 奇数红
/// </summary>
public enum ColorType
{
    SPADE = 0,
    HEART = 1,
    CLUB = 2,
    DIAMOND = 3,
}
