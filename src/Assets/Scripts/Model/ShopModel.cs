using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Purchasing;

public class ShopModel : Singleton<ShopModel>
{
    public List<ShopData> homeDataList;
    public List<ShopData> moreDataList;
    public ShopData giftBoxData;
    public List<ShopData> piggyDataList;
    public Dictionary<string, ShopData> shopDic;
    public Dictionary<string, ProductType> shopTypeDic;
    public List<string> homeIapIdList;
    public List<string> moreIapIdList;
    public List<string> otherIapIdList;
    public List<string> piggyIapIdList;
    public Color goldBgColor;
    public Color blueBgColor;
    public bool hasBuy = false;

    public override void Initialize()
    {
        homeDataList = new List<ShopData>();
        moreDataList = new List<ShopData>();
        piggyDataList = new List<ShopData>();
        homeIapIdList = new List<string>();
        moreIapIdList = new List<string>();
        otherIapIdList = new List<string>();
        piggyIapIdList = new List<string>();
        shopDic = new Dictionary<string, ShopData>();
        shopTypeDic = new Dictionary<string, ProductType>();
        goldBgColor = ColorUtil.HexToColor("6b5c51");
        blueBgColor = ColorUtil.HexToColor("53516b");
        var platform = "android";
#if UNITY_IOS
        platform = "ios";
#endif
        var homeSheetName = string.Format("{0}_{1}_home", ResourceDef.CONFIG_SHOP_NAME, platform);
        JSONArray homeJsonArray = ResourceManager.LoadSheet(homeSheetName);
        for (var i = 0; i < homeJsonArray.Count; i++)
        {
            homeDataList.Add(NewShopData(homeJsonArray[i]));
            homeIapIdList.Add(homeJsonArray[i]["iap_id"]);
        }
        var moreSheetName = string.Format("{0}_{1}_more", ResourceDef.CONFIG_SHOP_NAME, platform);
        JSONArray moreJsonArray = ResourceManager.LoadSheet(moreSheetName);
        for (var i = 0; i < moreJsonArray.Count; i++)
        {
            var shopData = NewShopData(moreJsonArray[i]);
            moreDataList.Add(shopData);
            moreIapIdList.Add(shopData.iapId);
            shopDic.Add(shopData.iapId, shopData);
            shopTypeDic.Add(shopData.iapId, (ProductType) shopData.consumeType);
        }
        var otherSheetName = string.Format("{0}_{1}_other", ResourceDef.CONFIG_SHOP_NAME, platform);
        JSONArray otherJsonArray = ResourceManager.LoadSheet(otherSheetName);
        giftBoxData = NewShopData(otherJsonArray[0]);
        otherIapIdList.Add(giftBoxData.iapId);
        shopDic.Add(giftBoxData.iapId, giftBoxData);
        shopTypeDic.Add(giftBoxData.iapId, (ProductType) giftBoxData.consumeType);
        var piggySheetName = string.Format("{0}_{1}_piggy", ResourceDef.CONFIG_SHOP_NAME, platform);
        JSONArray piggyJsonArray = ResourceManager.LoadSheet(piggySheetName);
        for (var i = 0; i < piggyJsonArray.Count; i++)
        {
            var shopData = NewShopData(piggyJsonArray[i]);
            piggyDataList.Add(shopData);
            piggyIapIdList.Add(shopData.iapId);
            shopDic.Add(shopData.iapId, shopData);
            shopTypeDic.Add(shopData.iapId, (ProductType) shopData.consumeType);
        }
        Debug.Log(">>Iap Init");
        SingletonManager<IapManager>.Instance.Init(shopTypeDic, delegate(string str)
        {
            Debug.Log(">>>Restore:" + str);
        });
    }

    private ShopData NewShopData(JSONNode tmpNode)
    {
        var shopData = new ShopData();
        shopData.id = tmpNode["id"];
        shopData.iapId = tmpNode["iap_id"];
        shopData.price = tmpNode["price"].AsFloat;
        shopData.shopType = tmpNode["shop_type"];
        shopData.packName = tmpNode["pack_name"];
        shopData.coins = tmpNode["coins"];
        shopData.undo = tmpNode["undo"];
        shopData.freePlay = tmpNode["free_play"];
        shopData.addFive = tmpNode["add_five"];
        shopData.wild = tmpNode["wild"];
        shopData.tag = tmpNode["tag"];
        shopData.freePercent = tmpNode["free_percent"];
        shopData.consumeType = tmpNode["consumable_type"];
        shopData.staticsObject = tmpNode["statics_object"];
        return shopData;
    }

    public void BuyPack(string iapId)
    {
        if (!shopDic.ContainsKey(iapId))
        {
            Debug.Log(">>>无商品信息");
            return;
        }
        SingletonManager<IapManager>.Instance.iap(iapId, delegate(PurchaseEventArgs x)
        {
            OnBuySuccess(iapId);
        }, delegate
        {
            OnBuyFail(iapId);
        });
    }

    private void OnBuySuccess(string iapId)
    {
        Debug.Log(">>>购买成功：" + iapId);
        var shopData = shopDic[iapId];
        SingletonManager<CoinManager>.Instance.AddCoin(shopData.coins);
        SingletonManager<OwnManager>.Instance.AddOwn("ownitem_undo", shopData.undo);
        SingletonManager<OwnManager>.Instance.AddOwn("ownitem_freeplay", shopData.freePlay);
        SingletonManager<OwnManager>.Instance.AddOwn("ownitem_addfive", shopData.addFive);
        SingletonManager<OwnManager>.Instance.AddOwn("ownitem_wild", shopData.wild);
        GameData.GetInstance().SetBool("has_buy_something", true);
        StaticsUploader.Upload103("tripeaks_gold_get", shopData.coins.ToString(), "4", string.Empty);
        StaticsUploader.Upload59(iapId, "j005", 1, string.Empty, GlobalRunningData.buyDefinitionId);
        StaticsUploader.Upload59(iapId, "p001", 1);
        if (iapId.Equals(giftBoxData.iapId))
        {
            StaticsUploader.Upload103("tripeaks_pack_buy", GameData.GetInstance().GetInt("unlock_level", 1).ToString(), GlobalRunningData.showGiftViewFrom.ToString(), string.Empty);
            StaticsUploader.Upload103("tripeaks_pay_buy", shopData.staticsObject.ToString(), string.Empty, GlobalRunningData.lastPlayLv.ToString());
            GameData.GetInstance().SetBool("giftbox_has_bought", true);
            EventSingleton<ShopController>.Instance.OnBuyGiftSuccess(shopData);
        }
        else
        {
            StaticsUploader.Upload103("tripeaks_pay_buy", shopData.staticsObject.ToString(), GlobalRunningData.showShopFrom.ToString(), GlobalRunningData.lastPlayLv.ToString());
            EventSingleton<ShopController>.Instance.OnBuySuccess(shopData);
        }
        hasBuy = true;
    }

    private void OnBuyFail(string iapId)
    {
        EventSingleton<ShopController>.Instance.OnBuyFail();
    }

    public void BuyPiggy(int buyIndex)
    {
        var buyId = piggyIapIdList[buyIndex];
        SingletonManager<IapManager>.Instance.iap(buyId, delegate(PurchaseEventArgs x)
        {
            OnBuyPiggySuccess(buyId);
        }, delegate
        {
            EventSingleton<EventManager>.Instance.dispatchEvent<int>(EventName.BuyPiggyResult, -1);
        });
    }

    private void OnBuyPiggySuccess(string iapId)
    {
        var shopData = shopDic[iapId];
        GameData.GetInstance().SetBool("has_buy_something", true);
        StaticsUploader.Upload59(iapId, "j005", 1, string.Empty, GlobalRunningData.buyDefinitionId);
        StaticsUploader.Upload59(iapId, "p001", 1);
        EventSingleton<EventManager>.Instance.dispatchEvent<int>(EventName.BuyPiggyResult, shopData.coins);
    }
}
