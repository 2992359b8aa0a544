/*
 * Opens the shared CommonView dialog in one of three layouts, playing a sound first. It also
 * answers the ShowWatchVideo event by uploading an ad-show statistic and opening WatchVideoView.
 * Each Show method calls Init on the view that ShowView returns, so Init always comes after
 * ShowView.
 */
using UnityEngine;

public class CommonDialogController : SingletonController<CommonDialogController>
{
    private CommonView view;

    public override void Initialize()
    {
        base.Initialize();
        globalDispatcher.addEventListener(EventName.ShowWatchVideo, OnShowWatchVideo);
    }

    /// <summary>
    /// Yes/No layout; callBack runs only when Yes is pressed.
    /// </summary>
    public void ShowDialog(string title, string content, CallBack callBack)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundName.H2);

        view = Singleton<UIManager>.Instance.ShowView<CommonView>(View.CommonView);

        view.Init(title, content, callBack);
    }

    /// <summary>
    /// OK and close buttons with no callback, so either one just closes the dialog.
    /// </summary>
    public void ShowOneDialog(string title, string content)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundName.H2);

        view = Singleton<UIManager>.Instance.ShowView<CommonView>(View.CommonView);

        view.Init(title, content);
    }

    /// <summary>
    /// A single button labelled btnStr and no close button; callBack runs when that button is
    /// pressed.
    /// </summary>
    public void ShowOneDialog(string title, string content, string btnStr, CallBack callBack)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundName.H2);

        view = Singleton<UIManager>.Instance.ShowView<CommonView>(View.CommonView);

        view.Init(title, content, btnStr, callBack);
    }

    public void OnShowWatchVideo()
    {
        // Tags the statistic with the last played level.
        StaticsUploader.Upload103("tripeaks_ad_show", string.Empty, string.Empty, GlobalRunningData.lastPlayLv.ToString());
        Singleton<UIManager>.Instance.ShowView<WatchVideoView>(View.WatchVideoView);
    }
}
