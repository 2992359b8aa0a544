/// <summary>
/// 相关资源宏定义
/// </summary>
public class ResourceDef
{
    /// <summary>
    /// Constants are inlined at compile time, so changing a value here takes effect only in
    /// assemblies rebuilt against this class.
    /// </summary>
    public const string SHEET_DIR = "Excel2Json/";
    public const string EXCEL_KEY = "array";

    /// <summary>
    /// Folder prefixes end with '/' so a caller appends a bare name, e.g. RES_VIEW_PATH +
    /// "TestView" gives "Prefab/View/TestView", as TestView does.
    /// </summary>
    public const string RES_PREFAB_PATH = "Prefab/";
    public const string RES_VIEW_PATH = "Prefab/View/";
    public const string RES_ITEM_PATH = "Prefab/Item/";

    public const string RES_SPRITE_PATH = "Sprites/";
    public const string RES_BACKGROUND_PATH = "Sprites/BackGrounds/";
    public const string RES_SPRITE_CHAPTER_PATH = "Sprites/Chapter/";
    /// <summary>
    /// The blur folder sits inside the backgrounds folder, so the same name joined to
    /// RES_BACKGROUND_PATH and to this prefix gives two different paths.
    /// </summary>
    public const string RES_BACKGROUND_BLUR_PATH = "Sprites/BackGrounds/Blur/";

    public const string RES_CARD_PATH = "Sprites/Card/";
    /// <summary>
    /// Unlike RES_CARD_PATH, these card face entries are complete paths with no trailing slash, so
    /// they are used as they stand rather than as prefixes.
    /// </summary>
    public const string CARD_FACE_BACK = "Sprites/Card/back";
    public const string CARD_FACE_BONUS = "Sprites/Card/bonus";
    public const string CARD_FACE_SUPER = "Sprites/Card/super";

    public const string RES_SPRITE_LOCK_PATH = "Sprites/Lock/";

    public const string LEVEL_CONFIG_FILENAME = "config_level_config";
    public const string MAP_POS_CONFIG = "mappos_Sheet1";

    /// <summary>
    /// From here to LEVEL_CONFIG_HARVEST the values are bare names with no folder or extension, and
    /// any folder must be joined by the caller.
    /// </summary>
    public const string LEVEL_CONFIG_FILE_PATH = "level_config";
    public const string LEVEL_CONFIG_CHANGE_RATE = "change_rate";
    public const string LEVEL_CONFIG_COINS_OUTPUT = "coins_output";
    public const string LEVEL_CONFIG_FAIL_EFFECT = "fail_effect";
    public const string LEVEL_CONFIG_LEVEL_COST = "level_cost";
    public const string LEVEL_CONFIG_OUTPUT_RANGE = "output_range";
    public const string LEVEL_CONFIG_PROPS_SUPPLY = "props_supply";
    public const string LEVEL_CONFIG_PROPS_UNDO = "props_undo";
    public const string LEVEL_CONFIG_PROPS_WILD = "props_wild";
    public const string LEVEL_CONFIG_BOTTOM_LEFT = "bottom_left";
    public const string LEVEL_CONFIG_HARVEST = "harvest_coins";

    public const string STAR_BANK_CONFIG_FILE_PATH = "star_config";

    public const string CONFIG_SHOP_NAME = "shop_config";
    /// <summary>
    /// Shop item entries are relative paths without a trailing slash, while SPRITE_SHOP_PATH is a
    /// prefix that needs a name appended.
    /// </summary>
    public const string SHOP_ITEM_PACK = "Item/Pack";
    public const string SHOP_ITEM_HPACK = "Item/HPack";
    public const string SPRITE_SHOP_PATH = "Sprites/Shop/";

    /// <summary>
    /// 广告配置文件
    /// </summary>
    public const string ADS_CONFIG_PATH = "AdsConfig/";
    /// <summary>
    /// 广告配置文件名 安卓测试
    /// </summary>
    public const string ADS_CONFIG_ANDROID_DEBUG = "ads_config_android_debug";
    /// <summary>
    /// 广告配置文件名 安卓正式
    /// </summary>
    public const string ADS_CONFIG_ANDROID_RELEASE = "ads_config_android_release";
    /// <summary>
    /// 广告配置文件名 IOS测试
    /// </summary>
    public const string ADS_CONFIG_IOS_DEBUG = "ads_config_ios_debug";
    /// <summary>
    /// 广告配置文件名 IOS正式
    /// </summary>
    public const string ADS_CONFIG_IOS_RELEASE = "ads_config_ios_release";
}
