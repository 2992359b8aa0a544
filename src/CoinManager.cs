/*
 * Keeps the coin balance in saved data under "coin", using START_COIN when no value is saved yet.
 * Each change is announced with an AddCoin or ReduceCoin event that carries the amount.
 */
using System.Globalization;

/// <summary>
/// 金币管理: 金币存于存档 "coin"
/// </summary>
public class CoinManager : SingletonManager<CoinManager>
{
    /// <summary>
    /// 新玩家的初始金币 (够玩几关)
    /// </summary>
    public const int START_COIN = 1000;

    private const string COIN_KEY = "coin";

    public int GetCoin()
    {
        return GameData.GetInstance().GetInt(COIN_KEY, START_COIN);
    }

    public void AddCoin(int num)
    {
        GameData.GetInstance().SetInt(COIN_KEY, GetCoin() + num);
        EventSingleton<EventManager>.Instance.dispatchEvent<int>(EventName.AddCoin, num);
    }

    /// <summary>
    /// 花费金币: 够则扣除并返回true; 不够则在 fromView 之上打开商店并返回false
    /// </summary>
    public bool CostCoin(int num, View fromView)
    {
        // Example: balance 300 and num 500 opens the shop, deducts nothing and returns false.
        if (GetCoin() < num)
        {
            EventSingleton<EventManager>.Instance.dispatchEvent<View>(EventName.ShowShopView, fromView);
            return false;
        }
        GameData.GetInstance().SetInt(COIN_KEY, GetCoin() - num);
        EventSingleton<EventManager>.Instance.dispatchEvent<int>(EventName.ReduceCoin, num);
        return true;
    }

    /// <summary>
    /// 千位分隔的金币数, 如 12,345
    /// </summary>
    public string GetFormatCoin(int num)
    {
        // N0 with the invariant culture turns 1234567 into "1,234,567" whatever the device locale
        // is.
        return num.ToString("N0", CultureInfo.InvariantCulture);
    }
}
