/*
 * Boots the main scene. Awake stores the screen size and center in global data and attaches the
 * tween manager. It then initializes the config and level managers, then each controller, and
 * finally dispatches ShowMapView with the current chapter. Update and LateUpdate pass the frame
 * delta to the timer and UI managers every frame.
 */
using UnityEngine;

/// <summary>
/// 主场景入口: 初始化全局数据、单例与各控制器, 并打开当前章节的地图
/// </summary>
public class GameMain : MonoBehaviour
{
    private void Awake()
    {
        GlobalRunningData.screenWidth = Screen.width;
        GlobalRunningData.screenHeight = Screen.height;
        GlobalRunningData.screenCenter = transform.position;
        GlobalRunningData.tweenManager = gameObject.AddComponent<TweenManager>();

        SingletonManager<ConfigManager>.Instance.Initialize();
        Singleton<LevelManager>.Instance.Initialize();

        EventSingleton<GuideController>.Instance.Initialize();
        EventSingleton<GuideController>.Instance.InitPos();
        EventSingleton<GameController>.Instance.Initialize();
        EventSingleton<LockController>.Instance.Initialize();
        EventSingleton<MapController>.Instance.Initialize();
        EventSingleton<OverController>.Instance.Initialize();
        EventSingleton<ShopController>.Instance.Initialize();
        EventSingleton<PigBankController>.Instance.Initialize();
        EventSingleton<CoinController>.Instance.Initialize();
        EventSingleton<CommonDialogController>.Instance.Initialize();
        EventSingleton<DailyLoginController>.Instance.Initialize();
        EventSingleton<RateController>.Instance.Initialize();
        EventSingleton<MenuController>.Instance.Initialize();
        EventSingleton<ChapterController>.Instance.Initialize();

        // lastPlayLv starts at the highest unlocked level. GetChapter() on the dispatch line reads
        // it, so this assignment must come before the dispatch.
        GlobalRunningData.lastPlayLv = Singleton<LevelManager>.Instance.unLockedLv;
        GlobalRunningData.isFirstPlayGame = EventSingleton<GuideController>.Instance.IsFirstPlayGame;
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowMapView, Singleton<LevelManager>.Instance.GetChapter());
    }

    private void Update()
    {
        // TimeManager only advances when called here; without this call no timer fires.
        Singleton<TimeManager>.Instance.Update(Time.deltaTime);
        Singleton<UIManager>.Instance.Update(Time.deltaTime);
    }

    private void LateUpdate()
    {
        Singleton<UIManager>.Instance.LateUpdate(Time.deltaTime);
    }
}
