/*
 * Shows the limited-time gift pack dialog. OnShow reads the saved start time of the current offer
 * window, and Update counts down one hour from it, freezing at 00:00:00 once time runs out. Buy
 * sends stats and raises BuyPack with the pack's iap id. The result comes back through
 * OnBuySuccess, which swaps the body for the success panel, or OnBuyFail, which shows the failure
 * panel. Hiding plays the Hide animation before the base hide, and afterwards ShopController
 * decides whether to offer a video.
 */
using UnityEngine;
using UnityEngine.UI;

public class GiftView : UIBase
{
    private GameObject objBtnClose;
    private GameObject objBtnBuy;
    private Text txtLeftTime;
    private Animator animator;
    private GameObject objPayFail;
    private GameObject objPaySuccess;
    private GameObject objBtnGet;
    private GameObject objBtnOK;
    private GameObject objBody;

    private long lastStartTime;     // 上一次礼包开启的时间戳
    private long curTime;           // 现在的时间戳
    private long leftTime;          // 剩余时间
    /// <summary>
    /// Set once the countdown passes zero, so Update stops writing the label until the next OnShow
    /// clears it.
    /// </summary>
    private bool isTimeOver = false;

    private string timeOverStr = "00:00:00";

    #region View接口实现
    public override void OnInit()
    {
        base.OnInit();

        objBody = Root.FindChild("Body");


        objBtnClose = Root.FindChild("Body/BtnClose");
        UITrigger.Get(objBtnClose, true).onClick = OnClickBtnClose;

        objBtnBuy = Root.FindChild("Body/BtnBuy");
        UITrigger.Get(objBtnBuy, true).onClick = OnClickBtnBuy;

        txtLeftTime = Root.GetChildComponent<Text>("Body/Time/LeftTime");

        animator = Root.GetComponent<Animator>();

        objPayFail = Root.FindChild("PayFail");
        objPaySuccess = Root.FindChild("PaySuccess");
        objBtnGet = Root.FindChild("PaySuccess/BtnGet");
        UITrigger.Get(objBtnGet, true).onClick = OnClickBtnGet;

        objBtnOK = Root.FindChild("PayFail/BtnOK");
        UITrigger.Get(objBtnOK, true).onClick = OnClickBtnOK;
    }

    private void OnClickBtnClose(GameObject obj)
    {
        Singleton<UIManager>.Instance.HideView(View.GiftView);
    }

    private void OnClickBtnBuy(GameObject obj)
    {
        StaticsUploader.Upload103("tripeaks_pack_click", GameData.GetInstance().GetInt("unlock_level", 1).ToString(), GlobalRunningData.showGiftViewFrom.ToString());
        StaticsUploader.Upload103("tripeaks_pay_click", Singleton<ShopModel>.Instance.giftBoxData.staticsObject.ToString(), string.Empty, GlobalRunningData.lastPlayLv.ToString());
        StaticsUploader.Upload59(Singleton<ShopModel>.Instance.giftBoxData.iapId, "j005", 0);

        EventSingleton<EventManager>.Instance.dispatchEvent<string>(EventName.BuyPack, Singleton<ShopModel>.Instance.giftBoxData.iapId);
    }

    private void OnClickBtnGet(GameObject obj)
    {
        // Get on the success panel simply closes the view.
        OnClickBtnClose(null);
    }

    private void OnClickBtnOK(GameObject obj)
    {
        objPayFail.SetActive(false);
    }

    public void OnBuySuccess(ShopData data)
    {
        // HasBuyGift is raised before the body is hidden so other listeners learn of the purchase.
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.HasBuyGift);

        objBody.SetActive(false);
        objPaySuccess.SetActive(true);
    }

    public void OnBuyFail()
    {
        objPayFail.SetActive(true);
    }

    public override void Update(float deltaTime)
    {
        if (isTimeOver)
        {
            return;
        }

        curTime = TimeUtils.GetNowTimeStamp();
        // Seconds left in a one-hour window, e.g. a window started 600 s ago gives 3600 - 600 =
        // 3000, shown as 00:50:00.
        leftTime = 1 * 60 * 60 - curTime + lastStartTime;

        if (leftTime < 0)
        {
            txtLeftTime.text = timeOverStr;
            isTimeOver = true;
            return;
        }

        // Only minutes and seconds are computed; the hours field is always written as 00.
        txtLeftTime.text = string.Format("00:{0:00}:{1:00}", Mathf.FloorToInt(leftTime / 60), leftTime % 60);
    }

    public override void OnShow(object param = null)
    {
        StaticsUploader.Upload59(Singleton<ShopModel>.Instance.otherIapIdList, "f000", 1);

        // A missing start time reads as 0, which puts the window long in the past, so the first
        // Update shows 00:00:00.
        lastStartTime = GameData.GetInstance().GetLong("giftbox_last_start_time", 0);
        isTimeOver = false;
    }

    public override void DoHide(System.Action func)
    {
        animator.Play("Hide");

        // base.DoHide, and with it the callback, waits 0.5 seconds so the Hide animation can play.
        Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false,
            (object[] x) =>
            {
                base.DoHide(func);
            });
    }

    public override void OnHide()
    {
        base.OnHide();

        // Once the gift view is hidden, ShopController may raise ShowWatchVideo.
        EventSingleton<ShopController>.Instance.CheckShowWatchVideo();
    }

    public override string GetViewPath()
    {
        return "Prefab/View/GiftView";
    }

    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }
    #endregion


}
