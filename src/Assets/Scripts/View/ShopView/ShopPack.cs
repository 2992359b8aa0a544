/*
 * Shows one shop pack card. Awake caches the card's child texts and images and hooks up the buy
 * button. Init fills the card from a ShopData and registers its graphics for the inherited fade
 * lists. A buy click becomes an event carrying the pack's iapId. Init depends on Awake having run
 * first, because it writes through the cached references.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopPack : ShopItemBase
{
    private Image imgTag;
    private Text txtPrice;
    private Text txtTitle;
    private GameObject objBtnBuy;
    private Text txtCoins;
    private Text txtNumUndo;
    private Text txtNumFreePlay;
    private Text txtNumAddFive;
    private Text txtNumWild;
    private Image imgBg;
    private Text txtTitleB;
    /// <summary>
    /// Background images of the first four children of Props, tinted together in Init; Awake fills
    /// exactly four, so Props needs at least four children.
    /// </summary>
    private Image[] propBg;
    private Transform objProp;
    private ShopData shopData;
    private void Awake()
    {
        imgTag = ExtendFun.GetChildComponent<Image>(gameObject, "Tag");
        txtPrice = ExtendFun.GetChildComponent<Text>(gameObject, "BtnBuy/Price");
        txtTitle = ExtendFun.GetChildComponent<Text>(gameObject, "Title");
        objBtnBuy = ExtendFun.FindChild(gameObject, "BtnBuy");
        UITrigger.Get(objBtnBuy).onClick = OnClickBtnBuy;
        txtCoins = ExtendFun.GetChildComponent<Text>(gameObject, "Coins");
        txtNumWild = ExtendFun.GetChildComponent<Text>(gameObject, "Props/Bg4/Num");
        txtNumUndo = ExtendFun.GetChildComponent<Text>(gameObject, "Props/Bg/Num");
        txtNumFreePlay = ExtendFun.GetChildComponent<Text>(gameObject, "Props/Bg2/Num");
        imgBg = ExtendFun.GetChildComponent<Image>(gameObject, "Bg");
        txtTitleB = ExtendFun.GetChildComponent<Text>(gameObject, "TitleB");
        txtNumAddFive = ExtendFun.GetChildComponent<Text>(gameObject, "Props/Bg3/Num");
        objProp = ExtendFun.FindChild(gameObject, "Props").transform;
        propBg = new Image[4];
        for (var i = 0; i < 4; i++)
        {
            propBg[i] = objProp.GetChild(i).GetComponent<Image>();
        }
    }

    public override void Init(ShopData data)
    {
        base.Init(data);
        shopData = data;
        txtTitle.text = data.packName;
        txtTitleB.text = data.packName;
        // A tag of 0 hides the badge; any other value, say 2, loads the sprite named
        // SPRITE_SHOP_PATH followed by Tag2.
        imgTag.gameObject.SetActive(data.tag != 0);
        if (data.tag != 0)
        {
            imgTag.sprite = ResourceManager.LoadSprite(string.Format("{0}{1}{2}", ResourceDef.SPRITE_SHOP_PATH,
                "Tag", data.tag));
        }
        // N2 keeps two decimals, so a price of 1.5 shows as 1.50.
        txtPrice.text = string.Format("{0:N2}", data.price);
        // Only a pack named exactly Starter Pack gets the btn0 button and, below, the gold prop
        // tint; every other pack gets btn1 and blue.
        var btnStr = string.Equals(data.packName, "Starter Pack") ? "btn0" : "btn1";
        objBtnBuy.GetComponent<Image>().sprite = ResourceManager.LoadSprite(string.Format("{0}{1}",
            ResourceDef.SPRITE_SHOP_PATH,
            btnStr));
        txtCoins.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(data.coins);
        txtNumWild.text = string.Format("x{0}", data.wild);
        txtNumUndo.text = string.Format("x{0}", data.undo);
        txtNumFreePlay.text = string.Format("x{0}", data.freePlay);
        txtNumAddFive.text = string.Format("x{0}", data.addFive);
        // The background sprite is looked up by the pack name itself, so each packName needs a
        // sprite of that name under SPRITE_SHOP_PATH.
        imgBg.sprite = ResourceManager.LoadSprite(string.Format("{0}{1}", ResourceDef.SPRITE_SHOP_PATH, data.packName));
        var propColor = string.Equals(data.packName, "Starter Pack") ? Singleton<ShopModel>.Instance.goldBgColor : Singleton<ShopModel>.Instance.blueBgColor;
        for (var i = 0; i < propBg.Length; i++)
        {
            propBg[i].color = propColor;
        }
        fadeList.Add(imgBg);
        fadeList.Add(imgTag);
        fadeList.Add(ExtendFun.GetChildComponent<Image>(gameObject, "CoinIcon"));
        fadeList.Add(objBtnBuy.GetComponent<Image>());
        // Unlike propBg, this walks every child of Props, adding both the tile image and its Icon
        // child.
        for (var i = 0; i < objProp.childCount; i++)
        {
            fadeList.Add(objProp.GetChild(i).GetComponent<Image>());
            fadeList.Add(ExtendFun.GetChildComponent<Image>(objProp.GetChild(i).gameObject, "Icon"));
        }
        fadeTxtList.Add(txtTitle);
        fadeTxtList.Add(txtTitleB);
        fadeTxtList.Add(txtCoins);
        fadeTxtList.Add(txtPrice);
        fadeTxtList.Add(txtNumWild);
        fadeTxtList.Add(txtNumUndo);
        fadeTxtList.Add(txtNumFreePlay);
        fadeTxtList.Add(txtNumAddFive);
    }

    private void OnClickBtnBuy(GameObject obj)
    {
        // Clicks are dropped while ShopView's open or switch animation runs, signalled by
        // inShopAni.
        if (GlobalRunningData.inShopAni)
        {
            return;
        }
        // Logs the click with j005 and 0, where ShopModel logs j005 with 1 on a completed
        // purchase; the purchase is requested through the BuyPack event rather than called here.
        StaticsUploader.Upload103("tripeaks_pay_click", shopData.staticsObject.ToString(), GlobalRunningData.showShopFrom.ToString(), GlobalRunningData.lastPlayLv.ToString());
        StaticsUploader.Upload59(shopData.iapId, "j005", 0);
        EventSingleton<EventManager>.Instance.dispatchEvent<string>(EventName.BuyPack, shopData.iapId);
    }
}
