/*
 * Sets up one pack entry in the shop. It fills the price, coin and free-percent labels from
 * ShopData, registers its images and texts with the base fade lists, and on a price click sends
 * stats and raises BuyPack with the pack's iap id.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 横屏礼包组件
/// </summary>
public class ShopHPack : ShopItemBase
{
    private Text txtNum;
    private Text txtTitle;
    private Text txtCoins;


    private GameObject objBtnPrice;

    private ShopData shopData;

    private void Awake()
    {
        txtNum = gameObject.GetChildComponent<Text>("BtnPrice/Num");
        txtTitle = gameObject.GetChildComponent<Text>("Title");
        txtCoins = gameObject.GetChildComponent<Text>("Coins");

        objBtnPrice = gameObject.FindChild("BtnPrice");

        UITrigger.Get(objBtnPrice, true).onClick = OnClickBtnPrice;

    }

    public override void Init(ShopData data)
    {
        // base.Init creates the fade lists, so it must run before anything is added to them.
        base.Init(data);

        this.shopData = data;

        // N2 gives two decimals with group separators, e.g. 4.99 shows as 4.99 and 1234.5 as
        // 1,234.50 under a culture that uses those separators.
        txtNum.text = string.Format("{0:N2}", data.price);
        txtCoins.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(data.coins);
        // e.g. freePercent 30 shows as 30% with Free on a second line.
        txtTitle.text = string.Format("{0}%\nFree", data.freePercent);

        fadeList.Add(gameObject.GetChildComponent<Image>("Bg"));
        fadeList.Add(gameObject.GetChildComponent<Image>("CoinIcon"));
        fadeList.Add(objBtnPrice.GetComponent<Image>());

        fadeTxtList.Add(txtNum);
        fadeTxtList.Add(txtCoins);
        fadeTxtList.Add(txtTitle);
    }

    private void OnClickBtnPrice(GameObject obj)
    {
        // Clicks are ignored while the shop entry animation is running.
        if(GlobalRunningData.inShopAni)
        {
            return;
        }

        StaticsUploader.Upload103("tripeaks_pay_click", shopData.staticsObject.ToString(), GlobalRunningData.showShopFrom.ToString(),GlobalRunningData.lastPlayLv.ToString());
        StaticsUploader.Upload59(shopData.iapId,"j005", 0);
        // ShopController forwards this event to ShopModel.BuyPack.
        EventSingleton<EventManager>.Instance.dispatchEvent<string>(EventName.BuyPack, shopData.iapId);

        
    }


}
