/// <summary>
/// 商品数据 (shop_config 表的一行)
/// </summary>
public class ShopData
{
    public int id;
    public string iapId;
    public float price;
    public int shopType;        //0 横版礼包 Item/Pack, 其他 Item/HPack
    public string packName;
    public int coins;
    public int undo;
    public int freePlay;
    public int addFive;
    public int wild;
    public int tag;             //0 无角标
    public int freePercent;
    public int consumeType;     //ProductType
    public int staticsObject;
}
