/*
 * Offers a rewarded video, and each button uploads a statistic tagged with the last played level.
 * OK shows the ad when one is ready, otherwise it opens a connection-failure dialog over this
 * view. On reward the view hides and WatchVideoStartGame is dispatched. Close only hides the view.
 */
using UnityEngine;

public class WatchVideoView : UIBase
{
    //组件
    private GameObject objBtnClose;
    private GameObject objBtnOK;

    public override void OnInit()
    {
        base.OnInit();

        objBtnClose = ExtendFun.FindChild(Root, "Body/BtnClose");
        UITrigger.Get(objBtnClose).onClick = OnClickBtnClose;

        objBtnOK = ExtendFun.FindChild(Root, "Body/BtnOK");
        UITrigger.Get(objBtnOK).onClick = OnClickBtnOK;
    }

    private void OnClickBtnClose(GameObject obj)
    {
        StaticsUploader.Upload103("tripeaks_ad_close", string.Empty, string.Empty, GlobalRunningData.lastPlayLv.ToString());
        Singleton<UIManager>.Instance.HideView(View.WatchVideoView);
    }

    private void OnClickBtnOK(GameObject obj)
    {
        StaticsUploader.Upload103("tripeaks_ad_click", string.Empty, string.Empty, GlobalRunningData.lastPlayLv.ToString());

        if (!SingletonManager<MyAdManager>.Instance.IsRewardVidieoReady())
        {
            // This view stays open behind the failure dialog.
            EventSingleton<CommonDialogController>.Instance.ShowOneDialog("CONNECT FAIL", "Please connect to the internet and \ntry again");
            return;
        }

        SingletonManager<MyAdManager>.Instance.ShowRewardVideo(OnVideoReward);
    }

    private void OnVideoReward()
    {
        StaticsUploader.Upload103("tripeaks_ad_watch", string.Empty, string.Empty, GlobalRunningData.lastPlayLv.ToString());
        Singleton<UIManager>.Instance.HideView(View.WatchVideoView);
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.WatchVideoStartGame);
    }

    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }

    public override string GetViewPath()
    {
        return "Prefab/View/WatchVideoView";
    }
}
