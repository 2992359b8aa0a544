using System;
using System.Collections.Generic;

/// <summary>
/// 卡池: 关卡中属于同一卡池的牌从这里取值 (0..12 点数, 13..16 花色, 17 黑 / 18 红), 取过即移除
/// </summary>
[Serializable]
public class CardPool
{
    public List<int> content;
}
