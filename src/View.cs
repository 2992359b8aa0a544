/// <summary>
/// 界面枚举, UIManager 以之为键, 也是界面根物体的名字
/// </summary>
public enum View
{
    /// <summary>
    /// Members take their default numbers in order from 0, so inserting or moving one renumbers
    /// every member after it.
    /// </summary>
    MapView,
    ChapterView,
    GameView,
    OverView,
    CoinView,
    CommonView,
    DailyLoginView,
    GiftView,
    GuideView,
    MenuView,
    PigBankView,
    PrivacyView,
    ProductView2,
    ProductView5,
    RateView,
    ShopView,
    WatchVideoView,
    TestView
}
