/// <summary>
/// 可撤回的操作: 消除桌牌, 翻底牌
/// </summary>
public enum OptionType
{
    Eliminate,
    Supply,
}
