/*
 * Runs the shop screen. OnInit builds pooled pack cards for the home and more lists from ShopModel
 * and freezes their layout. OnShow fades in a background, then staggers in the home cards and the
 * More button. The More button swaps to a second scrolling panel of cards. The static flag
 * GlobalRunningData.inShopAni is set for the length of each animation and checked by the click
 * handlers here and in ShopPack, so input is dropped until a sequence ends. OnBuySuccess and
 * OnBuyFail show result popups over the cards.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShopView : UIBase
{
    private const float BG_FADE_TIME = 1f;
    private GameObject objBtnClose;
    private GameObject objMore;
    private GameObject objBody;
    private GameObject objBtnMore;
    private Transform objBodyPacks;
    private Transform objBodyHPacks;
    private Transform objMoreHPacks;
    private Transform objMorePacks;
    private Transform objMoreContent;
    private Text txtUndoNum;
    private Text txtFreePlayNum;
    private GameObject objOther;
    private GameObject objBtnGet;
    private Text txtAddFiveNum;
    private GameObject objPayFail;
    private Text txtCoins;
    private GameObject objBtnOK;
    private Text txtSuperNum;
    private GameObject objPaySuccess;
    private Image imgBg;
    /// <summary>
    /// Fully transparent colour the background starts from on each show.
    /// </summary>
    private Color alphaColor;
    private string spriteStr;
    private ShopModel model;
    /// <summary>
    /// The view that was showing beneath the shop, received as OnShow's param; it is hidden once
    /// the shop background has faded in and shown again on close.
    /// </summary>
    private View bgView;
    private List<ShopItemBase> homeItemList;
    private List<ShopItemBase> moreItemList;
    /// <summary>
    /// Resting local y of the More button, recorded in OnInit before any animation moves it.
    /// </summary>
    private float btnMorePosY;
    private List<Image> btnMoreFadeList;
    private Text txtMore;
    public override void OnInit()
    {
        model = Singleton<ShopModel>.Instance;
        objBtnClose = ExtendFun.FindChild(Root, "Glass/BtnClose");
        UITrigger.Get(objBtnClose).onClick = OnClickBtnClose;
        objMore = ExtendFun.FindChild(Root, "More");
        objBody = ExtendFun.FindChild(Root, "Body");
        objBtnMore = ExtendFun.FindChild(Root, "Body/Viewport/Content/BtnMore");
        UITrigger.Get(objBtnMore).onClick = OnClickBtnMore;
        objBodyPacks = ExtendFun.FindChild(Root, "Body/Viewport/Content/BodyPacks").transform;
        objBodyHPacks = ExtendFun.FindChild(Root, "Body/Viewport/Content/BodyHPacks").transform;
        objMoreHPacks = ExtendFun.FindChild(Root, "More/Scroll View/Viewport/Content/MoreHPacks").transform;
        objMorePacks = ExtendFun.FindChild(Root, "More/Scroll View/Viewport/Content/MorePacks").transform;
        objMoreContent = ExtendFun.FindChild(Root, "More/Scroll View/Viewport/Content").transform;
        txtFreePlayNum = ExtendFun.GetChildComponent<Text>(Root, "PaySuccess/Goods/Other/FreePlay/Num");
        txtUndoNum = ExtendFun.GetChildComponent<Text>(Root, "PaySuccess/Goods/Other/Undo/Num");
        txtSuperNum = ExtendFun.GetChildComponent<Text>(Root, "PaySuccess/Goods/Other/Super/Num");
        txtAddFiveNum = ExtendFun.GetChildComponent<Text>(Root, "PaySuccess/Goods/Other/AddFive/Num");
        objOther = ExtendFun.FindChild(Root, "PaySuccess/Goods/Other");
        objPaySuccess = ExtendFun.FindChild(Root, "PaySuccess");
        objPayFail = ExtendFun.FindChild(Root, "PayFail");
        txtCoins = ExtendFun.GetChildComponent<Text>(Root, "PaySuccess/Goods/Coins/Coins");
        objBtnOK = ExtendFun.FindChild(Root, "PayFail/BtnOK");
        UITrigger.Get(objBtnOK).onClick = OnClickBtnOK;
        objBtnGet = ExtendFun.FindChild(Root, "PaySuccess/BtnGet");
        UITrigger.Get(objBtnGet).onClick = OnClickBtnGet;
        imgBg = ExtendFun.GetChildComponent<Image>(Root, "Bg");
        alphaColor = GameConstants.TRANSPARENT_COLOR;

        homeItemList = new List<ShopItemBase>();
        moreItemList = new List<ShopItemBase>();
        for (var i = 0; i < model.homeDataList.Count; i++)
        {
            // A shopType of 0 picks the pack prefab under the Packs container; any other value
            // picks the HPack prefab under HPacks.
            var path = model.homeDataList[i].shopType == 0 ? ResourceDef.SHOP_ITEM_PACK : ResourceDef.SHOP_ITEM_HPACK;
            var obj = SingletonManager<ObjectPool>.Instance.GetObject(path);
            var parent = model.homeDataList[i].shopType == 0 ? objBodyPacks : objBodyHPacks;
            ExtendFun.InitParent(obj, parent);
            var shopItem = obj.GetComponent<ShopItemBase>();
            shopItem.Init(model.homeDataList[i]);
            homeItemList.Add(shopItem);
        }
        for (var i = 0; i < model.moreDataList.Count; i++)
        {
            var path = model.moreDataList[i].shopType == 0 ? ResourceDef.SHOP_ITEM_PACK : ResourceDef.SHOP_ITEM_HPACK;
            var obj = SingletonManager<ObjectPool>.Instance.GetObject(path);
            var parent = model.moreDataList[i].shopType == 0 ? objMorePacks : objMoreHPacks;
            ExtendFun.InitParent(obj, parent);
            var shopItem = obj.GetComponent<ShopItemBase>();
            shopItem.Init(model.moreDataList[i]);
            moreItemList.Add(shopItem);
        }
        // Forces the layout now so each home card's SetPosY sees its laid-out position; the groups
        // are then disabled so they stop repositioning the cards while they animate.
        LayoutRebuilder.ForceRebuildLayoutImmediate(objBodyPacks.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(objBodyHPacks.GetComponent<RectTransform>());
        for (var i = 0; i < homeItemList.Count; i++)
        {
            homeItemList[i].SetPosY();
        }
        objBodyPacks.GetComponent<LayoutGroup>().enabled = false;
        objBodyHPacks.GetComponent<LayoutGroup>().enabled = false;
        btnMoreFadeList = new List<Image>();
        btnMoreFadeList.Add(objBtnMore.GetComponent<Image>());
        btnMoreFadeList.Add(ExtendFun.GetChildComponent<Image>(objBtnMore, "Image"));
        txtMore = ExtendFun.GetChildComponent<Text>(objBtnMore, "Text");
        btnMorePosY = objBtnMore.transform.localPosition.y;
    }

    public override void OnShow(object param = null)
    {
        GlobalRunningData.inShopAni = true;
        // param is cast to View, so callers pass the view to restore when the shop closes.
        bgView = (View)param;
        StaticsUploader.Upload103("tripeaks_shop_enter", string.Empty, GlobalRunningData.showShopFrom.ToString(), GlobalRunningData.lastPlayLv.ToString());
        StaticsUploader.Upload59(model.homeIapIdList, "f000", 1);
        Singleton<SoundManager>.Instance.PlaySound("T1");
        objMore.SetActive(false);
        objBody.SetActive(true);
        objPayFail.SetActive(false);
        objPaySuccess.SetActive(false);
        imgBg.color = alphaColor;
        spriteStr = GlobalRunningData.curBgBlur ? ResourceDef.RES_BACKGROUND_BLUR_PATH : ResourceDef.RES_BACKGROUND_PATH;
        imgBg.sprite = ResourceManager.LoadSprite(string.Format("{0}{1}",
            spriteStr,
            GlobalRunningData.curBgStr));
        for (var i = 0; i < homeItemList.Count; i++)
        {
            homeItemList[i].ResetState();
        }
        // Timeline: the background fades for 1s, then the cards start in 0.17s steps (card 3 at
        // 0.51s), and the More button rises 100 units and fades in over 0.33s after a 1.17s delay,
        // so inShopAni clears about 2.5s after OnShow.
        const float moveHeight = 100f;
        const float nextTime = 1.17f;
        const float duration = 0.33f;
        ExtendFun.SetLocalPosY(objBtnMore.transform, btnMorePosY - moveHeight);
        for (var i = 0; i < btnMoreFadeList.Count; i++)
        {
            btnMoreFadeList[i].color = GameConstants.TRANSPARENT_COLOR;
        }
        txtMore.color = GameConstants.TRANSPARENT_COLOR;
        // Everything else waits for this fade, so the underlying view is hidden only once the
        // background is fully shown.
        imgBg.DOFade(1, BG_FADE_TIME).OnComplete(delegate
        {
            Singleton<UIManager>.Instance.DoShow(bgView, false);
            for (var i = 0; i < homeItemList.Count; i++)
            {
                homeItemList[i].FadeShow(i * 0.17f, true);
            }
            objBtnMore.transform.DOLocalMoveY(btnMorePosY, duration).SetDelay(nextTime);
            for (var i = 0; i < btnMoreFadeList.Count; i++)
            {
                btnMoreFadeList[i].DOFade(1, duration).SetDelay(nextTime);
            }
            txtMore.DOFade(1, duration).SetDelay(nextTime).OnComplete(delegate
            {
                GlobalRunningData.inShopAni = false;
            });
        });
    }

    /// <summary>
    /// Plays the close sound, hides the shop and shows bgView again, passing true where OnShow
    /// passed false.
    /// </summary>
    private void HideSelf()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundName.H3);
        Singleton<UIManager>.Instance.HideView(View.ShopView);
        Singleton<UIManager>.Instance.DoShow(bgView, true);
    }

    private void OnClickBtnClose(GameObject obj)
    {
        if (GlobalRunningData.inShopAni)
        {
            return;
        }
        // Both branches close the shop; a true result from CheckShowGiftView only skips the
        // watch-video check.
        if (EventSingleton<ShopController>.Instance.CheckShowGiftView())
        {
            HideSelf();
            return;
        }
        EventSingleton<ShopController>.Instance.CheckShowWatchVideo();
        HideSelf();
    }

    private void OnClickBtnMore(GameObject obj)
    {
        if (GlobalRunningData.inShopAni)
        {
            return;
        }
        StaticsUploader.Upload59(model.moreIapIdList, "f000", 1);
        // Set here, before any tween starts, so repeated clicks are ignored for the whole switch.
        GlobalRunningData.inShopAni = true;
        const float moveHeight = 100f;
        const float time = 0.67f;
        const float time2 = 1f;
        objBtnMore.transform.DOLocalMoveY(btnMorePosY - moveHeight, time);
        for (var i = 0; i < btnMoreFadeList.Count; i++)
        {
            btnMoreFadeList[i].DOFade(0, time);
        }
        txtMore.DOFade(0, time);
        // Cards from index 2 fade out in 0.17s steps; the first two are not faded and go away with
        // Body when it is deactivated.
        for (var i = 2; i < homeItemList.Count; i++)
        {
            homeItemList[i].FadeShow((i - 2) * 0.17f, false);
        }
        // The panels swap 1s after the click, once the 0.67s fade-out has finished.
        Singleton<TimeManager>.Instance.AddOnceTimer(time2, false, delegate
        {
            objMore.SetActive(true);
            objBody.SetActive(false);
            // The more list's layout is frozen on the first open only; once its groups are
            // disabled, this block is skipped on later opens.
            if (objMorePacks.GetComponent<LayoutGroup>().enabled)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(objMorePacks.GetComponent<RectTransform>());
                LayoutRebuilder.ForceRebuildLayoutImmediate(objMoreHPacks.GetComponent<RectTransform>());
                for (var i = 0; i < moreItemList.Count; i++)
                {
                    moreItemList[i].SetPosY();
                }
                objMorePacks.GetComponent<LayoutGroup>().enabled = false;
                objMoreHPacks.GetComponent<LayoutGroup>().enabled = false;
            }
            // Only more cards 2 to 5 animate, so moreItemList must hold at least six items; cards
            // 0 and 1 are not reset or faded here.
            for (var i = 2; i < 6; i++)
            {
                moreItemList[i].ResetState();
                moreItemList[i].FadeShow((i - 2) * 0.17f, true);
            }
            // Scrolls the more content back to its top on every open.
            ExtendFun.SetLocalPosY(objMoreContent, 0);
            // Input returns 1.4s after the swap, about 2.4s after the click, by which time card 5
            // has started its fade at 0.51s.
            Singleton<TimeManager>.Instance.AddOnceTimer(1.4f, false, delegate
            {
                GlobalRunningData.inShopAni = false;
            });
        });
    }

    private void OnClickBtnGet(GameObject obj)
    {
        objPaySuccess.SetActive(false);
    }

    private void OnClickBtnOK(GameObject obj)
    {
        objPayFail.SetActive(false);
    }

    public void OnBuySuccess(ShopData data)
    {
        objPaySuccess.SetActive(true);
        // The item counts appear only for shopType 0 purchases; other purchases show coins alone.
        objOther.SetActive(data.shopType == 0);
        txtCoins.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(data.coins);
        if (data.shopType == 0)
        {
            txtUndoNum.text = string.Format("x{0}", data.undo);
            txtFreePlayNum.text = string.Format("x{0}", data.freePlay);
            txtAddFiveNum.text = string.Format("x{0}", data.addFive);
            txtSuperNum.text = string.Format("x{0}", data.wild);
        }
    }

    public void OnBuyFail()
    {
        objPayFail.SetActive(true);
    }

    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }

    public override string GetViewPath()
    {
        return "Prefab/View/ShopView";
    }
}
