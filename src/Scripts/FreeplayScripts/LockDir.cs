/// <summary>
/// 锁的方向: Left 锁住 x 小于锁位置的牌, Right 锁住 x 大于锁位置的牌
/// </summary>
public enum LockDir
{
    Left = 0,
    Right = 1,
}
