/*
 * Asks the player to rate the app. Rate opens the Google Play listing for this app's identifier
 * through the market: scheme, saves that the player clicked, sends a stat and hides the view;
 * Close only sends its own stat and hides.
 */
using UnityEngine;

public class RateView : UIBase
{
    private GameObject objBtnRate;
    private GameObject objBtnClose;
    private string url;

    public override void OnInit()
    {
        base.OnInit();


        objBtnRate = Root.FindChild("Body/BtnRate");
        UITrigger.Get(objBtnRate, true).onClick = OnClickBtnRate;

        objBtnClose = Root.FindChild("Body/BtnClose");
        UITrigger.Get(objBtnClose, true).onClick = OnClickBtnClose;
    }

    private void OnClickBtnRate(GameObject obj)
    {
        url = "market://details?id=" + Application.identifier;
        Application.OpenURL(url);

        // The saved flag records that Rate was pressed, whether or not the store actually opened.
        GameData.GetInstance().SetBool("has_click_rate", true);

        StaticsUploader.Upload103("tripeaks_rate_gp");

        Singleton<UIManager>.Instance.HideView(View.RateView);
    }

    private void OnClickBtnClose(GameObject obj)
    {
        StaticsUploader.Upload103("tripeaks_rate_close");

        Singleton<UIManager>.Instance.HideView(View.RateView);
    }


    public override string GetViewPath()
    {
        return "Prefab/View/RateView";
    }

    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }
}
