/*
 * Routes global game events to the map screen. Initialize subscribes handlers on the shared
 * dispatcher and then initializes the map model. Showing the map stores the chapter in the model
 * and keeps the returned view, and the other handlers forward events to that view. Every forwarder
 * except the play-level one does nothing unless the view exists and is visible. StartGame
 * broadcasts the start event and hides the map half a second later.
 */
using UnityEngine;

public class MapController : SingletonController<MapController>
{
    private MapModel model;
    private MapView view;

    public override void Initialize()
    {
        globalDispatcher.addEventListener<int>(EventName.ShowMapView, OnShowMapView);
        globalDispatcher.addEventListener<int>(EventName.ToPlayLevel, OnToPlayLevel);
        globalDispatcher.addEventListener(EventName.HarvestSpeedUp, OnHarvestSpeedUp);
        globalDispatcher.addEventListener(EventName.AddStarBox, OnAddStarBox);
        globalDispatcher.addEventListener(EventName.WatchVideoStartGame, OnWatchVideoStartGame);
        globalDispatcher.addEventListener(EventName.ShowGiftView, OnShowGiftView);
        globalDispatcher.addEventListener(EventName.HasBuyGift, OnHasBuyGift);
        model = MapModel.Instance;
        model.Initialize();
    }

    private void OnShowMapView(int chapterIndex)
    {
        Singleton<SoundManager>.Instance.PlayBGM();
        Singleton<UIManager>.Instance.HideView(View.GuideView);
        model.chapter = chapterIndex;
        globalDispatcher.dispatchEvent(EventName.CheckShowDailyLogin);
        globalDispatcher.dispatchEvent<bool>(EventName.ShowCoinView, true);
        // The view reference is kept after the map is hidden, since StartGame never clears it;
        // that is why the forwarders below also check isVisible.
        view = Singleton<UIManager>.Instance.ShowView<MapView>(View.MapView, null);
    }

    private void OnToPlayLevel(int lv)
    {
        // In guide mode the guide overlay is closed before the level prompt opens.
        if (GlobalRunningData.inGuideMask)
        {
            Singleton<UIManager>.Instance.HideView(View.GuideView);
        }
        // There is no null check here, so a ShowMapView event must come before any ToPlayLevel
        // event.
        view.ShowToPlay(lv);
    }

    private void OnWatchVideoStartGame()
    {
        if(view == null || view.isVisible == false)
        {
            return;
        }
        view.ToStartGame();
    }

    private void OnShowGiftView()
    {
        if (view == null || view.isVisible == false)
        {
            return;
        }
        view.CheckGiftBoxShow();
    }

    private void OnHasBuyGift()
    {
        if (view == null || view.isVisible == false)
        {
            return;
        }
        view.HasBuyGift();
    }

    public void StartGame(int lv)
    {
        // The hide is deferred by 0.5 seconds, while the StartGame event below is dispatched at
        // once.
        TimeManager.Instance.AddOnceTimer(0.5f, false, delegate
        {
            Singleton<UIManager>.Instance.HideView(View.MapView);
        });
        globalDispatcher.dispatchEvent<int>(EventName.StartGame, lv);
    }

    private void OnHarvestSpeedUp()
    {
        if (view == null || view.isVisible == false)
        {
            return;
        }
        view.HarvestSpeedUp();
    }

    private void OnAddStarBox()
    {
        if (view == null || view.isVisible == false)
        {
            return;
        }
        view.OnAddStarBox();
    }
}
