/*
 * Drives a level-select map screen: it builds a horizontally scrolling chapter map from pooled
 * segment and level-marker objects, cross-fades two background images as the map scrolls past
 * segment boundaries, and opens a start panel that charges coins or a free play before starting a
 * level. It also runs an hourly coin box countdown, a star box that fills as stars are collected,
 * and a one-hour gift box timer, keeping their state in GameData keys so it survives restarts.
 * OnInit caches nodes and binds clicks once, and OnShow rebuilds the whole map on each showing.
 * Update then refreshes curTime, advances the timers and calls CheckBgAlpha, which compares the
 * content position with the previous frame to switch backgrounds.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class MapView : UIBase
{
    /// <summary>
    /// Suffixed with a kind index 0 to 2 to form both the resource path and the pool key of a map
    /// segment, e.g. "Item/Map/MapItem1".
    /// </summary>
    public string MAP_PREFAB_PATH = "Item/Map/MapItem";
    private const string LEVEL_ITEM_PATH = "Item/Map/LevelItem";
    private MapController controller;

    /// <summary>
    /// Countdown length in seconds; CheckHarvest subtracts elapsed seconds from it and opens the
    /// box once the result reaches zero or below.
    /// </summary>
    private int COOLING_TIME = 3600;                //3600
    /// <summary>
    /// Pixel width of each segment kind, indexed by mapKind (i % 3); OnShow adds these up to offset
    /// level markers and to size the scroll content.
    /// </summary>
    private int[] MAP_LENGTH = { 4533, 4974, 4370 };
    /// <summary>
    /// Segments per chapter, indexed by chapter - 1 clamped to 0..2, so every chapter from 3 onward
    /// gets five segments.
    /// </summary>
    private int[] CHAPTER_MAP_COUNT = { 1, 4, 5 };
    /// <summary>
    /// Padding added once before the first segment and once after the last when computing the
    /// content width.
    /// </summary>
    private int MAP_HEAD_GAP = 230;

    private float ALPHA_CHANGE_TIME = 1f;

    private Animator rootAnimator;          //动画
    private Animator playLvAnimator;
    private string IN_ANIMATION = "Map_View_Enter";
    private string OUT_ANIMATION = "Map_View_Out";
    private string PLAY_OUT_ANIMATION = "DialogOut";

    private GameObject btnStart;        //开始
    private GameObject btnChapter;      //章节
    private GameObject btnCurrent;      //定位当前位置
    private GameObject objBtnCoin;      //金币
    private GameObject objBtnMenu;      //菜单
    private Transform transMask;        //面具
    private GameObject objCoinIcon;     //金币图标

    /// <summary>
    /// Loaded from and saved to GameData "last_harvest_start_time"; the stored value can be 1 after
    /// HarvestSpeedUp, which makes the countdown read as already expired on the next show.
    /// </summary>
    private long lastStartTime;         //上个宝箱的关闭时间
    private float pastTime;             //经过的时间
    private float leftTime;              //宝箱剩余时间
    private bool canHarvest;            //是否可开启宝箱
    private bool hasHarvest;             //是否生成过宝箱
    /// <summary>
    /// Refreshed each Update and in CheckGiftBoxShow; CheckHarvest and UpdateGiftBox read this
    /// cached value instead of the clock.
    /// </summary>
    private long curTime;

    private bool canStarBox;             //是否可开启星星宝箱
    private GameObject objBtnHarvest;    //领取金币按钮
    private GameObject objBgHLight;      //领取背景光效
    private GameObject objBgSLight;      //领取背景光效
    private Text txtLeftTime;           //剩余时间
    private GameObject objStarBox;       //星星宝箱
    private Text txtStarCount;          //收集星星数
    private GameObject objHarvestBox;    //领取金币宝箱
    private GameObject objBtnStar;       //领取按钮
    private Vector2 Narrow_Anchor = new Vector2(0.5f, 0.5f);

    private GameObject objHOpen;         //时钟开盖子
    private GameObject objHContent;      //时钟内容
    private GameObject objSOpen;         //星星开盖子
    private GameObject objSContent;      //星星内容

    private Animator aniHBox;         //宝箱动画状态机
    private Animator aniSBox;         //星星宝箱动画状态机

    private GameObject objBox;                     //开箱动画
    private Animator aniOpenBox;                   //开箱动画的状态机
    private Transform objCoinsG;                   //收集金币的节点
    private GameObject[] objCoins;                 //收集的金币
    private Vector3[] objCoinsPos;                 //收集金币的坐标
    private string BOX_IDLE = "BoxIdle";
    private string BOX_TOOPEN = "BoxOpen";

    private float COIN_ALPHA_TIME = 0.0666666658f;  //金币出现时间
    private float COIN_FLY_TIME = 0.5f;             //金币飞行时间
    private float COLLECT_ANIMATOR_TIME = 3.7f;     //收集动画播放的时间
    private float PIG_LOOP_TIME = 15f;

    /// <summary>
    /// Stars needed to fill the star box: 10 until it has been opened once, 20 after that; the coin
    /// rewards below pair with them in the same order.
    /// </summary>
    private int STARBOX_MIN_COUNT = 10;
    private int STARBOX_SEC_COUNT = 20;
    private int STARBOX_MIN_COINS = 2000;
    private int STARBOX_SEC_COINS = 3000;

    private GameObject objStarTip;       //领取星星宝箱时间
    private GameObject objHarvestTip;    //领取金币宝箱倒计时
    private bool inTips;

    private GameObject objCover;
    private GameObject objAmazing;
    private GameObject objBtnOK;
    private GameObject objBtnCloseAmazing;

    private Color tpColor = GameConstants.TRANSPARENT_COLOR;
    private Color nmColor = Color.white;

    private GameObject[] prefabMapItemArr;                   //地图节点

    private ScrollRect scroll;
    private Transform content;                               //地图父节点
    private RectTransform contentRect;                       //地图父节点
    private Transform levelGroup;                            //关卡父节点
    private RectTransform levelGroupRect;                    //关卡父节点

    private GameObject objBtnClose;                          //关闭界面按钮
    private GameObject objToPlayLevel;                       //当前关卡信息界面
    private GameObject objBtnStart;                          //开始游戏按钮
    private GameObject[] toPlayStarsArr;                     //开始游戏时显示的星星
    private Text txtTxtLevel;                                //开始游戏时显示的关卡等级
    private Text txtTxtCost;                                 //开始游戏时显示的消耗
    private Image bg1;                                       //背景1
    private Image bg2;                                       //背景2
    private Text txtFree;                                    //免费文字
    private Image imgBg;                                     //关卡背景
    private GameObject objLine;                              //斜杠

    private Vector3 effectPos;

    private int chapter;
    private int mapLength;
    public int toPlayLv;
    private int curLv;

    /// <summary>
    /// True when the chosen level belongs to the map that was built; Update only looks the level up
    /// in levelDic when this is set, because the indexer throws for an absent level.
    /// </summary>
    private bool lastPlaylvInthisMap;
    /// <summary>
    /// Index of the background slice in view; even values are drawn on bg1 and odd values on bg2,
    /// which lets the two images cross-fade.
    /// </summary>
    private int curBgIndex;

    private int mapCount;
    private int startLevel;
    private int curChooseLv;

    private List<MapItem> mapList;
    private Dictionary<int, LevelItem> levelDic;

    /// <summary>
    /// Content x positions at which the background changes; CheckBgAlpha looks for the content
    /// crossing one of these between frames.
    /// </summary>
    private int[] divideArr;

    private GameObject objGiftBox;
    private Text txtGiftLeftTime;
    private Animator aniGiftBox;
    private GameObject btnGiftBox;

    private int giftboxAniHash = Animator.StringToHash("Crush");
    /// <summary>
    /// Seconds remaining below which the gift box animator gets its "Crush" flag.
    /// </summary>
    private int GIFTBOX_STATE_CRUSH_TIME = 300;
    private bool isInGiftBox;
    private long lastGiftStartTime;
    private long leftGiftTime;

    private GameObject objPig;
    private GameObject objBtnPig;

    private int lastX;

    private bool showCurrent;
    /// <summary>
    /// Content x from the previous frame, so CheckBgAlpha can tell on which side of each divide the
    /// map was before this frame.
    /// </summary>
    private float lastFramePosX;

    private bool needEnableJoint;
    private float changeX;
    private float curContentPosX;
    private bool curIsLocked;

    private int curCost;
    private int curPigState;

    /// <summary>
    /// Set by ToStartGame and cleared by OnShow, so repeated taps on Start during the exit
    /// animation do nothing.
    /// </summary>
    private bool toBegin;

    private LevelItem curChooseItem;

    /// <summary>
    /// Every node is looked up by a fixed hierarchy path, so these paths must match the view
    /// prefab; later methods use the cached references without further checks.
    /// </summary>
    public override void OnInit()
    {
        controller = EventSingleton<MapController>.Instance;

        btnChapter = ExtendFun.FindChild(Root, "TopArea/BtnChapter");
        UITrigger.Get(btnChapter).onClick = OnClickBtnChapter;

        objBtnCoin = ExtendFun.FindChild(Root, "TopArea/CoinGroup/BtnCoin");
        UITrigger.Get(objBtnCoin).onClick = OnClickBtnCoin;

        objBtnMenu = ExtendFun.FindChild(Root, "BottomArea/Menu/BtnMenu");
        UITrigger.Get(objBtnMenu).onClick = OnClickBtnMenu;

        transMask = ExtendFun.FindChild(Root, "Mask").transform;
        objCoinIcon = ExtendFun.FindChild(Root, "TopArea/CoinGroup/CoinIcon");

        objBtnHarvest = ExtendFun.FindChild(Root, "BottomArea/Boxes/HarvestBox/BtnOpen");
        UITrigger.Get(objBtnHarvest).onClick = OnClickBtnHarvest;

        objBgSLight = ExtendFun.FindChild(Root, "BottomArea/Boxes/StarBox/BgLight");
        objBgHLight = ExtendFun.FindChild(Root, "BottomArea/Boxes/HarvestBox/BgLight");
        txtLeftTime = ExtendFun.GetChildComponent<Text>(Root, "BottomArea/Boxes/HarvestBox/Content/Image/LeftTime");

        objStarBox = ExtendFun.FindChild(Root, "BottomArea/Boxes/StarBox");
        txtStarCount = ExtendFun.GetChildComponent<Text>(Root, "BottomArea/Boxes/StarBox/Content/Text");

        objHarvestBox = ExtendFun.FindChild(Root, "BottomArea/Boxes/HarvestBox");

        objBtnStar = ExtendFun.FindChild(Root, "BottomArea/Boxes/StarBox/BtnOpen");

        UITrigger.Get(objBtnStar).onClick = OnClickBtnStar;

        objSOpen = ExtendFun.FindChild(Root, "BottomArea/Boxes/StarBox/Open");
        objHContent = ExtendFun.FindChild(Root, "BottomArea/Boxes/HarvestBox/Content");
        objHOpen = ExtendFun.FindChild(Root, "BottomArea/Boxes/HarvestBox/Open");
        objSContent = ExtendFun.FindChild(Root, "BottomArea/Boxes/StarBox/Content");
        aniHBox = objHarvestBox.GetComponent<Animator>();
        aniSBox = objStarBox.GetComponent<Animator>();

        // Records the clock and star icon world positions in shared GameConstants so other code
        // can read them; they are captured once here, so later layout changes are not reflected.
        GameConstants.PIG_CLOCK_POS = ExtendFun.FindChild(objHContent, "shizhong").transform.position;
        GameConstants.STAR_BOX_POS = ExtendFun.FindChild(objSContent, "star").transform.position;

        //收集金币的位置
        objBox = ExtendFun.FindChild(Root, "Box");
        aniOpenBox = objBox.GetComponent<Animator>();
        objCoinsG = ExtendFun.FindChild(objBox, "CoinsGroup").transform;
        // Each coin child's starting local position is saved so that every box opening can put the
        // coins back before they fly again.
        objCoins = new GameObject[objCoinsG.childCount];
        objCoinsPos = new Vector3[objCoinsG.childCount];

        for (int i = 0; i < objCoinsG.childCount; i++)
        {
            objCoins[i] = objCoinsG.GetChild(i).gameObject;
            objCoinsPos[i] = objCoins[i].transform.localPosition;
        }

        objStarTip = ExtendFun.FindChild(Root, "BottomArea/Boxes/StarBox/StarTip");
        objHarvestTip = ExtendFun.FindChild(Root, "BottomArea/Boxes/HarvestBox/HarvestTip");

        objCover = ExtendFun.FindChild(Root, "Cover");
        objAmazing = ExtendFun.FindChild(Root, "Amazing");
        objBtnOK = ExtendFun.FindChild(Root, "Amazing/BtnOK");
        objBtnCloseAmazing = ExtendFun.FindChild(Root, "Amazing/BtnClose");
        UITrigger.Get(objBtnOK).onClick = OnClickBtnOK;
        UITrigger.Get(objBtnCloseAmazing).onClick = OnClickBtnOK;

        //init items
        prefabMapItemArr = new GameObject[3];                       //3中地图item
        for (int i = 0; i < prefabMapItemArr.Length; i++)
        {
            // Loads the three segment prefabs MapItem0 to MapItem2 from under the prefab root
            // path.
            prefabMapItemArr[i] = ResourceManager.LoadPrefab(ResourceDef.RES_PREFAB_PATH + MAP_PREFAB_PATH + i, false);
        }

        scroll = ExtendFun.GetChildComponent<ScrollRect>(Root, "CoreArea/Scroll View");
        content = ExtendFun.FindChild(Root, "CoreArea/Scroll View/Viewport/Content").transform;
        contentRect = content.GetComponent<RectTransform>();
        levelGroup = ExtendFun.FindChild(Root, "CoreArea/LevelGroup").transform;
        levelGroupRect = levelGroup.GetComponent<RectTransform>();

        //init关卡
        objToPlayLevel = ExtendFun.FindChild(Root, "ToPlayLevel");
        objBtnClose = ExtendFun.FindChild(Root, "ToPlayLevel/Body/GlassGroup/BtnClose");
        UITrigger.Get(objBtnClose).onClick = OnClickBtnClose;
        objBtnStart = ExtendFun.FindChild(Root, "ToPlayLevel/Body/BtnStart");
        UITrigger.Get(objBtnStart).onClick = OnClickBtnStart;
        txtFree = ExtendFun.GetChildComponent<Text>(Root, "ToPlayLevel/Body/Coin/Free");
        txtTxtLevel = ExtendFun.GetChildComponent<Text>(Root, "ToPlayLevel/Body/TxtLevel");
        imgBg = ExtendFun.GetChildComponent<Image>(Root, "ToPlayLevel/Body/Bg");
        objLine = ExtendFun.FindChild(Root, "ToPlayLevel/Body/Coin/Cost/Line");
        txtTxtCost = ExtendFun.GetChildComponent<Text>(Root, "ToPlayLevel/Body/Coin/Cost/TxtCost");

        toPlayStarsArr = new GameObject[3];
        Transform starArr = ExtendFun.FindChild(Root, "ToPlayLevel/Body/star").transform;
        // Keeps the star icons in child order; ShowToPlay activates the first N of them to show a
        // level's stars.
        for (int i = 0; i < starArr.childCount; i++)
        {
            toPlayStarsArr[i] = starArr.GetChild(i).gameObject;
        }

        btnCurrent = ExtendFun.FindChild(Root, "BottomArea/BtnCurrent");
        UITrigger.Get(btnCurrent).onClick = OnClickBtnCurrent;

        bg1 = ExtendFun.GetChildComponent<Image>(Root, "Bg1");
        bg2 = ExtendFun.GetChildComponent<Image>(Root, "Bg2");

        // On narrow screens both backgrounds are re-anchored to the centre and given a fixed
        // narrow width by screen height instead of following their original anchors.
        if (GameConstants.IS_NARROW_SCREEN)
        {
            RectTransform rt1 = bg1.transform.GetComponent<RectTransform>();
            rt1.anchorMin = Narrow_Anchor;
            rt1.anchorMax = Narrow_Anchor;
            rt1.sizeDelta = new Vector2(GlobalRunningData.screeenNarrowWidth, GlobalRunningData.screenHeight);
            RectTransform rt2 = bg2.transform.GetComponent<RectTransform>();
            rt2.anchorMin = Narrow_Anchor;
            rt2.anchorMax = Narrow_Anchor;
            rt2.sizeDelta = new Vector2(GlobalRunningData.screeenNarrowWidth, GlobalRunningData.screenHeight);
        }

        objGiftBox = ExtendFun.FindChild(Root, "GiftBox");
        txtGiftLeftTime = ExtendFun.GetChildComponent<Text>(Root, "GiftBox/Time/LeftTime");
        aniGiftBox = objGiftBox.GetComponent<Animator>();
        btnGiftBox = ExtendFun.FindChild(objGiftBox, "BtnGiftBox");
        UITrigger.Get(btnGiftBox, false).onClick = OnClickBtnGiftBox;

        rootAnimator = Root.GetComponent<Animator>();
        playLvAnimator = objToPlayLevel.GetComponent<Animator>();

        objPig = ExtendFun.FindChild(Root, "TopArea/Pig");
        objBtnPig = ExtendFun.FindChild(Root, "TopArea/Pig/BtnPig");
        UITrigger.Get(objBtnPig).onClick = OnClickBtnPig;
    }

    /// <summary>
    /// Runs on every showing: it resets panels and one-shot flags, re-evaluates guides and timers,
    /// then clears and rebuilds the whole map from the pool and scrolls it to the last played
    /// level.
    /// </summary>
    public override void OnShow(object param = null)
    {
        if (GlobalRunningData.needEnterAnimation)
        {
            rootAnimator.Play(IN_ANIMATION);
            GlobalRunningData.needEnterAnimation = false;
        }

        GlobalRunningData.inGuideMask = false;

        toBegin = false;

        btnCurrent.SetActive(false);

        objAmazing.SetActive(false);

        curBgIndex = 0;

        objToPlayLevel.SetActive(false);

        objGiftBox.SetActive(false);

        // The piggy bank is shown only once the stored unlock level is above 11.
        objPig.SetActive(GameData.GetInstance().GetInt("unlock_level", 1) > 11);
        // CheckGiftBoxShow also refreshes curTime, which CheckHarvest reads further down, so it
        // has to run before that call.
        CheckGiftBoxShow();

        hasHarvest = EventSingleton<GuideController>.Instance.NeedShowHarvest();
        objHarvestBox.SetActive(hasHarvest);

        // curChooseLv still holds the value left from the previous showing here, because it is
        // only reassigned from lastPlayLv a few lines below; the harvest guide starts when it was
        // 4 and the last played level is 5.
        GlobalRunningData.isInHarvestGuide = curChooseLv == 4 && GlobalRunningData.lastPlayLv == 5 &&
            EventSingleton<GuideController>.Instance.NeedShowHarvestGuide();
        if (GlobalRunningData.isInHarvestGuide)
        {
            EventSingleton<GuideController>.Instance.HasShownHarvest();
        }

        objStarBox.SetActive(EventSingleton<GuideController>.Instance.NeedShowStarBox());
        objCover.SetActive(GlobalRunningData.isInHarvestGuide);

        // && binds tighter than ||, so the automatic level panel is cancelled when the star box is
        // enabled but its tip was never shown, or when stored plus newly earned stars reach 10 and
        // the box was never opened; e.g. 8 stored + 2 new = 10 cancels it.
        if (EventSingleton<GuideController>.Instance.NeedShowStarBox() && !GameData.GetInstance().GetBool("has_show_starbox_tip", false) ||
           GameData.GetInstance().GetInt("cur_starbox_count", 0) + GlobalRunningData.newAddStarCount >= STARBOX_MIN_COUNT && !GameData.GetInstance().GetBool("cur_has_open_starbox", false))
        {
            GlobalRunningData.clickNextLevel = false;
        }

        curLv = GlobalRunningData.lastPlayLv;
        curChooseLv = curLv;

        levelDic = new Dictionary<int, LevelItem>();
        mapList = new List<MapItem>();

        lastStartTime = GameData.GetInstance().GetLong("last_harvest_start_time", 0);

        //第一次进入游戏
        if (lastStartTime == 0 || GlobalRunningData.isInHarvestGuide)
        {
            // A stored zero means no countdown has ever started; the harvest guide also restarts
            // it from now.
            lastStartTime = TimeUtils.GetNowTimeStamp();
            GameData.GetInstance().SetLong("last_harvest_start_time", lastStartTime);
        }

        // If the clock reads earlier than the stored start, the countdown restarts from now so
        // elapsed time cannot be negative.
        if (TimeUtils.GetNowTimeStamp() < lastStartTime)
        {
            lastStartTime = TimeUtils.GetNowTimeStamp();
            GameData.GetInstance().SetLong("last_harvest_start_time", lastStartTime);
        }

        // With a stored start of 1, elapsed time far exceeds COOLING_TIME, so an expired box from
        // an earlier session opens again immediately.
        CheckHarvest();

        //clear pre
        ClearMap();

        chapter = Singleton<MapModel>.Instance.chapter;
        // Clamps chapter - 1 into 0..2 so that chapters past 3 reuse the last entry of
        // CHAPTER_MAP_COUNT.
        int index = Mathf.Clamp(chapter - 1, 0, 2);
        mapCount = CHAPTER_MAP_COUNT[index];
        mapLength = MAP_HEAD_GAP;
        startLevel = GetStartLevel(chapter);

        // Each segment holds 16 levels, so the chapter covers startLevel up to startLevel +
        // mapCount * 16 - 1; e.g. chapter 2 covers 17..80.
        lastPlaylvInthisMap = curLv >= startLevel && curLv < startLevel + mapCount * 16;

        int mapStartLv = startLevel;

        //init地图
        for (int i = 0; i < mapCount; i++)
        {
            // Segment kinds cycle 0, 1, 2, 0, 1...; at this point mapLength holds the left offset
            // of the segment being placed.
            int mapKind = i % 3;
            GameObject objMapItem = SingletonManager<ObjectPool>.Instance.GetObject(MAP_PREFAB_PATH + mapKind);
            ExtendFun.InitParent(objMapItem, content);
            MapItem mItem = objMapItem.GetComponent<MapItem>();
            mItem.Init(mapKind, mapStartLv, i == 0, i == mapCount - 1, mapLength, chapter, i);

            mapList.Add(mItem);

            //每个地图16个关卡
            for (int j = 0; j < 16; j++)
            {
                GameObject objLevelItem = SingletonManager<ObjectPool>.Instance.GetObject(LEVEL_ITEM_PATH);
                ExtendFun.InitParent(objLevelItem, levelGroup);
                LevelItem mLevelItem = objLevelItem.GetComponent<LevelItem>();

                // A marker's x is the segment offset plus the per-kind table x, its y comes
                // straight from the table, and its level number is mapStartLv + j.
                mLevelItem.Init(mapLength + Singleton<MapModel>.Instance.mapPosX[mapKind][j], Singleton<MapModel>.Instance.mapPosY[mapKind][j], mapStartLv + j);

                // Dictionary.Add throws on a duplicate key; the keys stay unique because each
                // segment advances the level number by 16.
                levelDic.Add(mapStartLv + j, mLevelItem);
            }

            mapStartLv += 16;
            mapLength += MAP_LENGTH[mapKind];
        }

        // Closing padding; e.g. chapter 2 gives 230 + 4533 + 4974 + 4370 + 4533 + 230 = 18870.
        mapLength += MAP_HEAD_GAP;

        //计算最终地图长度

        contentRect.sizeDelta = new Vector2(mapLength, contentRect.rect.height);
        // The level layer gets the same width and the content's height, so markers line up with
        // the segments under them.
        levelGroupRect.sizeDelta = new Vector2(mapLength, contentRect.rect.height);

        if (lastPlaylvInthisMap)
        {
            // The content is scrolled to the level's centre; a centre of zero or more is clamped
            // to 0 so the map never shifts right of its start, and the level layer sits half a
            // screen width further left.
            int moveToPos = levelDic[curLv].centerX;

            if (moveToPos >= 0)
                moveToPos = 0;

            ExtendFun.SetLocalPosX(content, moveToPos);
            ExtendFun.SetLocalPosX(levelGroup, moveToPos - GlobalRunningData.screenWidth * 0.5f);

            lastFramePosX = moveToPos;

            if (chapter == 1)
            {
                // Chapter 1 has one segment split into two backgrounds of 8 levels (levels 1 to 8
                // give 0, 9 to 16 give 1); other chapters use one background per segment, e.g.
                // level 100 in chapter 3 gives (100 - 81) / 16 = 1.
                curBgIndex = (curLv - 1) / 8;
            }
            else
            {
                curBgIndex = (curLv - startLevel) / 16;
            }

            // Parity picks which image is opaque and carries the sprite, matching the convention
            // ChangeBackGround uses while scrolling.
            if (curBgIndex % 2 == 0)
            {
                bg1.color = nmColor;
                bg2.color = tpColor;
                bg1.sprite = GetBackGround(chapter, curBgIndex);
            }
            else
            {
                bg1.color = tpColor;
                bg2.color = nmColor;
                bg2.sprite = GetBackGround(chapter, curBgIndex);
            }
        }
        else
        {
            // When the last played level is not on this map, the map starts at its left edge with
            // background 0 on bg1.
            curBgIndex = 0;
            ExtendFun.SetLocalPosX(content, 0);
            ExtendFun.SetLocalPosX(levelGroup, -GlobalRunningData.screenWidth * 0.5f);
            lastFramePosX = 0;
            bg1.color = nmColor;
            bg2.color = tpColor;
            bg1.sprite = GetBackGround(chapter, curBgIndex);
        }

        SetLineColor(chapter, curBgIndex);

        //deal with bg

        if (chapter == 1)
        {
            // Chapter 1 switches at the midpoint between the centres of levels 8 and 9; other
            // chapters switch at the centre of each segment after the first, giving mapCount - 1
            // divides.
            divideArr = new int[1];
            divideArr[0] = (levelDic[8].centerX + levelDic[9].centerX) / 2;
        }
        else
        {
            divideArr = new int[mapCount - 1];
            for (int i = 0; i < divideArr.Length; i++)
            {
                divideArr[i] = mapList[i + 1].centerX;
            }
        }

        // The panel opens after 2 seconds following a new record and after 0.5 seconds otherwise.
        float showToplayDelay = GlobalRunningData.newRecordLevel == 0 ? 0.5f : 2f;
        // The timer fires after the rest of OnShow, including RefreshStarBox, so a clickNextLevel
        // cleared there still prevents the panel; ShowToPlay needs lastPlayLv to be present in
        // levelDic.
        Singleton<TimeManager>.Instance.AddOnceTimer(showToplayDelay, false, delegate (object[] param)
        {
            if (GlobalRunningData.clickNextLevel)
            {
                if (GlobalRunningData.newRecordLevel != 0)
                {
                    ShowToPlay(GlobalRunningData.lastPlayLv);
                }
                else
                {
                    ShowToPlay(GlobalRunningData.lastPlayLv);
                }
            }
            else if (GlobalRunningData.clickReplay)
            {
                ShowToPlay(GlobalRunningData.lastPlayLv);
            }
        });

        RefreshStarBox();
    }

    public override void OnHide()
    {
        // Clears the one-shot flags that tell the next showing whether to open the level panel
        // automatically and how many stars were just earned.
        base.OnHide();
        GlobalRunningData.clickNextLevel = false;
        GlobalRunningData.newRecordLevel = 0;
        GlobalRunningData.clickReplay = false;
        GlobalRunningData.newAddStarCount = 0;
    }

    public override void DoPause()
    {
        base.DoPause();
    }

    public override void DoContinue()
    {
        // After another view returns, the gift box, harvest timer and star progress are read
        // again, and the level panel is closed unless a next-level request is pending.
        base.DoContinue();
        CheckGiftBoxShow();
        CheckHarvest();
        RefreshStarBox();
        if (!GlobalRunningData.clickNextLevel)
        {
            objToPlayLevel.SetActive(false);
        }
    }

    /// <summary>
    /// Walks the children from last to first and returns each one to the pool, passing the child's
    /// own name as the pool key.
    /// </summary>
    private void ClearMap()
    {
        //清除地图
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            SingletonManager<ObjectPool>.Instance.RecyleObject
                (content.GetChild(i).name, content.GetChild(i).gameObject);
        }

        //levelGroup
        for (int i = levelGroup.childCount - 1; i >= 0; i--)
        {
            SingletonManager<ObjectPool>.Instance.RecyleObject
                (levelGroup.GetChild(i).name, levelGroup.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Chapter 1 starts at 1, chapter 2 at 17, and chapter n of 3 or more at 80 * (n - 2) + 1, e.g.
    /// 81 for chapter 3 and 161 for chapter 4, right after the 64 levels of chapter 2 and the 80 of
    /// each later chapter.
    /// </summary>
    private int GetStartLevel(int cIndex)
    {
        if (cIndex == 1)
        {
            return 1;
        }
        else if (cIndex == 2)
        {
            return 17;
        }
        else
        {
            return 80 * (cIndex - 2) + 1;
        }
    }

    public void CheckGiftBoxShow()
    {
        // Starts hidden; it is hidden for good when the clock is earlier than the stored start,
        // more than 3600 seconds have passed, or the pack has been bought; otherwise it is shown
        // with the "Crush" flag reset.
        objGiftBox.SetActive(false);

        lastGiftStartTime = GameData.GetInstance().GetLong("giftbox_last_start_time", 0);
        curTime = TimeUtils.GetNowTimeStamp();
        if (curTime < lastGiftStartTime || curTime - lastGiftStartTime > 3600 ||
            GameData.GetInstance().GetBool("giftbox_has_bought", false))
        {
            //过期了
            isInGiftBox = false;
            return;
        }

        //显示出来
        objGiftBox.SetActive(true);
        isInGiftBox = true;
        aniGiftBox.SetBool(giftboxAniHash, false);
    }

    private void UpdateGiftBox()
    {
        // Remaining time is 3600 minus elapsed seconds; e.g. a start of 1000 and a curTime of 1600
        // give 3000, shown as "00:50:00".
        leftGiftTime = 3600 - curTime + lastGiftStartTime;

        // Once the time runs out the box plays "Quit", is deactivated 0.5 seconds later, and
        // isInGiftBox stops further updates from Update.
        if (leftGiftTime < 0)
        {
            // 动画消失
            aniGiftBox.Play("Quit");
            Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false, delegate (object[] param)
            {
                objGiftBox.SetActive(false);
            });
            isInGiftBox = false;
            return;
        }

        // The flag is checked before being set, so it is written once when fewer than 300 seconds
        // remain rather than every frame.
        if (leftGiftTime < GIFTBOX_STATE_CRUSH_TIME && !aniGiftBox.GetBool(giftboxAniHash))
        {
            aniGiftBox.SetBool(giftboxAniHash, true);
        }

        txtGiftLeftTime.text = string.Format("00:{0:00}:{1:00}", Mathf.FloorToInt(leftGiftTime / 60), leftGiftTime % 60);
    }

    //购买之后直接隐藏
    public void HasBuyGift()
    {
        // Only hides the box for now; CheckGiftBoxShow shows it again later unless GameData
        // "giftbox_has_bought" is true.
        objGiftBox.SetActive(false);
        isInGiftBox = false;
    }

    private void CheckHarvest()
    {
        // Uses curTime as last refreshed; e.g. 3475 seconds elapsed leave 125, shown as "02:05",
        // and zero or less calls HarvestSpeedUp.
        pastTime = curTime - lastStartTime;
        leftTime = COOLING_TIME - pastTime;
        if (leftTime <= 0)
        {
            HarvestSpeedUp();
        }
        else
        {
            txtLeftTime.text = string.Format("{0:00}:{1:00}", Mathf.FloorToInt(leftTime / 60), leftTime % 60);
        }
    }

    public void ShowToPlay(int lv)
    {
        // Highlights the level first, which throws if lv is not on the built map, and also updates
        // the global last played level.
        SetChooseLv(lv);

        toPlayLv = lv;
        objToPlayLevel.SetActive(true);

        int curChapter = Singleton<LevelManager>.Instance.GetChapter();
        int curPart = Singleton<LevelManager>.Instance.GetPart(chapter, lv);

        // The panel background uses LevelManager's current chapter together with the part this
        // view's chapter gives for lv.
        imgBg.sprite = ResourceManager.LoadSprite(string.Format("{0}Bg{1}_{2}", ResourceDef.RES_BACKGROUND_PATH, curChapter, curPart), true);
        txtTxtLevel.text = toPlayLv.ToString();
        SetCostText(SingletonManager<ConfigManager>.Instance.GetLvCost(lv));

        int starNum = Singleton<LevelManager>.Instance.GetLevelStar(lv);
        // Shows the first starNum of the three star icons and hides the rest.
        for (int i = 0; i < 3; i++)
        {
            toPlayStarsArr[i].SetActive(i < starNum);
        }

        Singleton<SoundManager>.Instance.PlaySound(SoundName.H2);
    }

    private void SetChooseLv(int lv)
    {
        // The old highlight is cleared only when it is a different level, so choosing the same
        // level again leaves it on.
        if (levelDic.ContainsKey(curChooseLv) && curChooseLv != lv)
        {
            levelDic[curChooseLv].SetCurrent(false);
        }

        // Writing the global last played level makes the next OnShow centre the map on this level.
        GlobalRunningData.lastPlayLv = lv;
        curChooseLv = lv;
        levelDic[curChooseLv].SetCurrent(true);

        lastPlaylvInthisMap = true;
    }

    private void SetCostText(int num)
    {
        // The cost is shown in red when the coin balance is below it.
        txtTxtCost.color = SingletonManager<CoinManager>.Instance.GetCoin() < num ? Color.red : Color.white;

        txtTxtCost.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(num);
        // With a free play owned, the cost is struck through by the line and the free count is
        // shown; curCost is not updated in that case, and OnClickBtnStart works out the cost again
        // anyway.
        if (SingletonManager<OwnManager>.Instance.GetOwn("ownitem_freeplay") > 0)
        {
            objLine.SetActive(true);
            txtFree.text = string.Format("Free x {0}", SingletonManager<OwnManager>.Instance.GetOwn("ownitem_freeplay"));
            txtFree.gameObject.SetActive(true);
        }
        else
        {
            objLine.SetActive(false);
            txtFree.gameObject.SetActive(false);
            curCost = num;
        }
    }

    private void OnClickBtnOK(GameObject obj)
    {
        // OK and close on the Amazing panel share this handler; both move the guide on to step 6.
        objAmazing.SetActive(false);
        EventSingleton<GuideController>.Instance.ShowView(6);
    }

    // 领取 小金币
    void OnClickBtnHarvest(GameObject obj)
    {
        // Before the countdown ends, a tap only shows the tip; Update hides it at the next mouse
        // press.
        if (!canHarvest)
        {
            objHarvestTip.SetActive(true);
            inTips = true;
            return;
        }

        // The cover stays up for COLLECT_ANIMATOR_TIME so no other taps land during the animation.
        objCover.SetActive(true);
        if (GlobalRunningData.inGuideMask)
        {
            Singleton<UIManager>.Instance.HideView(View.GuideView);
        }

        UploadHarvest();

        canHarvest = false;
        aniHBox.Play(BOX_IDLE);       //清空倒计时

        //播放声音
        Singleton<SoundManager>.Instance.PlaySound("H9");

        //计算收集金币
        int addCoin = SingletonManager<ConfigManager>.Instance.GetHarvestCoin(GameData.GetInstance().GetInt("cur_harvest_lv", 0));

        //播放抽屉动画
        objBox.SetActive(true);
        aniOpenBox.Play("Box1");
        // Coins return to their cached spots because the previous fly animation left them
        // elsewhere.
        for (int i = 0; i < objCoins.Length; i++)
        {
            objCoins[i].transform.localPosition = objCoinsPos[i];
        }

        //1.67 金币出现
        //金币从textBase到gold
        //1.33 - 2.67
        Singleton<TimeManager>.Instance.AddOnceTimer(1.67f, false, delegate (object[] param)
        {
            // At 1.67 seconds a popup shows the full amount, then each coin flies to the coin icon
            // and adds addCoin / 10 when it lands; e.g. 2005 gives 200 per coin, so the total
            // credited is that share times the number of coin children.
            AddCoins(new Vector3(0, 150, 0), addCoin, false);

            for (int i = 0; i < objCoins.Length; i++)
            {
                GameObject coin = objCoins[i];

                GlobalRunningData.tweenManager.HarvestCoinFly(coin, i + 1, objCoinIcon, delegate
                {
                    SingletonManager<CoinManager>.Instance.AddCoin(addCoin / 10);
                });
            }
        });

        Singleton<TimeManager>.Instance.AddOnceTimer(2.67f, false, delegate (object[] param)
        {
            Singleton<SoundManager>.Instance.PlaySound("S5");
        });

        //收集动画播放完
        Singleton<TimeManager>.Instance.AddOnceTimer(COLLECT_ANIMATOR_TIME, false, delegate (object[] param)
        {
            // When the animation ends, the harvest guide shows the Amazing panel, and the cover
            // and box are removed in all cases.
            if (GlobalRunningData.isInHarvestGuide)
            {
                objAmazing.SetActive(true);
            }
            objCover.SetActive(false);
            objBox.SetActive(false);

            StaticsUploader.Upload103("tripeaks_gold_get", addCoin.ToString(), "2", string.Empty);
        });

        // The countdown restarts at tap time rather than when the animation ends, replacing the 1
        // that HarvestSpeedUp stored.
        lastStartTime = TimeUtils.GetNowTimeStamp();
        GameData.GetInstance().SetLong("last_harvest_start_time", lastStartTime);
    }

    // 关闭选关
    void OnClickBtnClose(GameObject obj)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundName.H3);
        objToPlayLevel.SetActive(false);
    }

    //开始游戏
    void OnClickBtnStart(GameObject obj)
    {
        // Blocks a second start while the 0.5 second exit of ToStartGame is still running.
        if (toBegin)
        {
            return;
        }

        // A free play is consumed and the level starts without charging coins or uploading the
        // spend statistics.
        if (SingletonManager<OwnManager>.Instance.GetOwn("ownitem_freeplay") > 0)
        {
            SingletonManager<OwnManager>.Instance.AddOwn("ownitem_freeplay", -1);
            ToStartGame();
            return;
        }

        curCost = SingletonManager<ConfigManager>.Instance.GetLvCost(toPlayLv);

        // The shop source is set before the charge attempt; if CostCoin returns false this handler
        // stops without starting the level.
        GlobalRunningData.showShopFrom = (int)ShopShowFrom.LevelFail;
        if (!SingletonManager<CoinManager>.Instance.CostCoin(curCost, View.MapView)) return;
        StaticsUploader.Upload103("tripeaks_gold_use", "1", curCost.ToString(), toPlayLv.ToString());
        StaticsUploader.Upload103("tripeaks_game_open", string.Empty, "1", toPlayLv.ToString());

        Singleton<SoundManager>.Instance.PlaySound("H5");

        ToStartGame();
    }

    public void ToStartGame()
    {
        // Plays both exit animations, then after 0.5 seconds sets needEnterAnimation so the next
        // OnShow plays the enter animation, and asks the controller to start toPlayLv.
        toBegin = true;
        rootAnimator.Play(OUT_ANIMATION);
        playLvAnimator.Play(PLAY_OUT_ANIMATION);

        Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false, delegate (object[] param)
        {
            GlobalRunningData.needEnterAnimation = true;
            controller.StartGame(toPlayLv);
        });
    }

    // 点击金币
    void OnClickBtnCoin(GameObject obj)
    {
        // Marks the shop as opened from the coin button before asking for the shop view.
        GlobalRunningData.showShopFrom = 1;
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowShopView, View.MapView);
    }

    // 打开菜单
    void OnClickBtnMenu(GameObject obj)
    {
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowMenuView, 0);
    }

    // 显示大章节界面
    void OnClickBtnChapter(GameObject obj)
    {
        // Switches away from the map and, in the change callback, asks for the chapter view.
        Singleton<UIManager>.Instance.ChangeView(View.MapView, delegate
        {
            EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowChapterView, false);
        });
    }

    // 一键定位
    void OnClickBtnCurrent(GameObject obj)
    {
        // Uses the same clamped centre as OnShow; stopping the ScrollRect when the tween completes
        // keeps leftover scroll inertia from carrying the map on.
        int tempX = levelDic[curChooseLv].centerX;

        if (tempX >= 0)
        {
            tempX = 0;
        }

        content.DOLocalMoveX(tempX, 0.5f)
            .OnComplete(delegate
            {
                scroll.StopMovement();
            });
    }

    void OnClickBtnGiftBox(GameObject obj)
    {
        // Both statistics carry the current unlock level before the gift view is requested.
        StaticsUploader.Upload103("tripeaks_pack_entrance", GameData.GetInstance().GetInt("unlock_level", 1).ToString(), string.Empty, string.Empty);
        StaticsUploader.Upload103("tripeaks_pack_show", GameData.GetInstance().GetInt("unlock_level", 1).ToString(), "2", string.Empty);
        GlobalRunningData.showShopFrom = 0;
        GlobalRunningData.showGiftViewFrom = 2;
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowGiftView);
    }

    private void OnClickBtnStar(GameObject obj)
    {
        // Before the star box is full, a tap only shows its tip, which Update hides at the next
        // mouse press.
        if (!canStarBox)
        {
            objStarTip.SetActive(true);
            inTips = true;
            return;
        }

        UploadStarBox();
        Singleton<SoundManager>.Instance.PlaySound("H9");
        objCover.SetActive(true);

        if (GlobalRunningData.inGuideMask)
        {
            Singleton<UIManager>.Instance.HideView(View.GuideView);
        }

        canStarBox = false;

        // Pays 2000 on the first opening and 3000 after that; the flag is read here before being
        // set further down.
        int addCoin = GameData.GetInstance().GetBool("cur_has_open_starbox", false) ? STARBOX_SEC_COINS : STARBOX_MIN_COINS;

        objBox.SetActive(true);
        aniOpenBox.Play("Box2");
        for (int i = 0; i < objCoins.Length; i++)
        {
            objCoins[i].transform.localPosition = objCoinsPos[i];
        }

        Singleton<TimeManager>.Instance.AddOnceTimer(1.67f, false, delegate (object[] param)
        {
            AddCoins(new Vector3(0, 150, 0), addCoin, false);

            for (int i = 0; i < objCoins.Length; i++)
            {
                GameObject coin = objCoins[i];

                GlobalRunningData.tweenManager.HarvestCoinFly(coin, i + 1, objCoinIcon, delegate
                {
                    SingletonManager<CoinManager>.Instance.AddCoin(addCoin / 10);
                });
            }
        });
        Singleton<TimeManager>.Instance.AddOnceTimer(2.67f, false, delegate (object[] param)
        {
            Singleton<SoundManager>.Instance.PlaySound("S5");
        });
        //收集动画播放完
        Singleton<TimeManager>.Instance.AddOnceTimer(COLLECT_ANIMATOR_TIME, false, delegate (object[] param)
        {
            objCover.SetActive(false);
            objBox.SetActive(false);
        });

        // After opening, the flag is set and the count reset, so RefreshStarBox now shows 0/20.
        GameData.GetInstance().SetBool("cur_has_open_starbox", true);
        GameData.GetInstance().SetInt("cur_starbox_count", 0);
        RefreshStarBox();
    }

    private void OnClickBtnPig(GameObject obj)
    {
        // Records where the piggy views were opened from before the event is sent.
        GlobalRunningData.piggyShowFrom = 1;
        GlobalRunningData.piggyFullShowFrom = 3;
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowPiggyView, 9);
    }

    public override void Update(float deltaTime)
    {
        // Any primary mouse press closes both box tips.
        if (Input.GetMouseButtonDown(0) && inTips)
        {
            inTips = false;
            objStarTip.SetActive(false);
            objHarvestTip.SetActive(false);
        }

        if (lastPlaylvInthisMap)
        {
            // The locate button appears once the content leaves a window around the chosen level;
            // e.g. with xPos 2000 and screen width 1080 it stays hidden for content x from -2120
            // to -920.
            lastX = levelDic[curChooseLv].xPos;
            if (content.localPosition.x < -(lastX + 120) || content.localPosition.x > -(lastX - GlobalRunningData.screenWidth))
            {
                btnCurrent.SetActive(true);
            }
            else
            {
                btnCurrent.SetActive(false);
            }
        }

        curTime = TimeUtils.GetNowTimeStamp();

        // The countdown is only refreshed while the harvest box exists and is not yet openable, so
        // an open box keeps its state.
        if (hasHarvest && !canHarvest)
        {
            CheckHarvest();
        }

        if (isInGiftBox)
        {
            UpdateGiftBox();
        }

        CheckBgAlpha();
    }

    private void CheckBgAlpha()
    {
        // A divide is crossed when the previous and current content x sit on opposite sides of it;
        // rising x shows the previous background and falling x the next, e.g. a divide at -5000
        // with -4990 before and -5010 now raises the index by one.
        for (int i = 0; i < divideArr.Length; i++)
        {
            changeX = divideArr[i];
            curContentPosX = content.localPosition.x;
            if (lastFramePosX < changeX && curContentPosX >= changeX)
            {
                curBgIndex--;
                ChangeBackGround(i, false);
                // Only one switch is applied per frame, then the frame's position is stored for
                // the next comparison.
                break;
            }
            else if (lastFramePosX > changeX && curContentPosX <= changeX)
            {
                curBgIndex++;
                ChangeBackGround(i, true);
                break;
            }
        }

        lastFramePosX = content.localPosition.x;
    }

    private void ChangeBackGround(int i, bool isRight)
    {
        // Parity picks the image that fades in over ALPHA_CHANGE_TIME; its new sprite is set at
        // once while the other image fades to transparent, and the parameters are not read.
        bool isB1 = curBgIndex % 2 == 0;
        if (isB1)
        {
            bg1.DOColor(nmColor, ALPHA_CHANGE_TIME);
            bg2.DOColor(tpColor, ALPHA_CHANGE_TIME);
            bg1.sprite = GetBackGround(chapter, curBgIndex);
        }
        else
        {
            bg1.DOColor(tpColor, ALPHA_CHANGE_TIME);
            bg2.DOColor(nmColor, ALPHA_CHANGE_TIME);
            bg2.sprite = GetBackGround(chapter, curBgIndex);
        }

        SetLineColor(chapter, curBgIndex);
    }

    private Sprite GetBackGround(int chapterIndex, int backIndex)
    {
        // Logs the index and segment count before mapList is indexed by backIndex below.
        Debug.Log(">>>backIndex:" + backIndex);
        Debug.Log(">>>mapList.Count:" + mapList.Count);
        // A locked slice uses the blurred variant: in chapter 1 the second half stays locked while
        // unLockedLv is below 8, and later chapters use the isLocked flag of the segment matching
        // the background index, one per segment.
        if ((chapterIndex == 1 && backIndex > 0 && Singleton<LevelManager>.Instance.unLockedLv < 8) ||
            (chapterIndex > 1 && mapList[backIndex].isLocked)
            )
        {
            curIsLocked = true;
        }
        else
        {
            curIsLocked = false;
        }
        // The chosen name and the blur state are published to GlobalRunningData whatever the
        // outcome.
        GlobalRunningData.curBgStr = string.Format("Bg{0}_{1}", chapterIndex, backIndex);
        if (curIsLocked)
        {
            GlobalRunningData.curBgBlur = true;
            return ResourceManager.LoadSprite(string.Format("{0}Bg{1}_{2}", ResourceDef.RES_BACKGROUND_BLUR_PATH, chapterIndex, backIndex), true);
        }
        else
        {
            GlobalRunningData.curBgBlur = false;
            return ResourceManager.LoadSprite(string.Format("{0}Bg{1}_{2}", ResourceDef.RES_BACKGROUND_PATH, chapterIndex, backIndex), true);
        }
    }

    private void SetLineColor(int chapterIndex, int backIndex)
    {
        // Looks up a colour by "chapter_background", e.g. "3_1"; with no entry the segments keep
        // their current line colour.
        string key = string.Format("{0}_{1}", chapterIndex, backIndex);
        if (!SingletonManager<ConfigManager>.Instance.mapLineColorDic.ContainsKey(key))
        {
            return;
        }
        Color c = SingletonManager<ConfigManager>.Instance.mapLineColorDic[key];
        for (int i = 0; i < mapList.Count; i++)
        {
            mapList[i].SetLineColor(c);
        }
    }

    //宝箱倒计时减少到0，播放时钟变大动画，开启可领取按钮（蓝币领取）
    public void HarvestSpeedUp()
    {
        // Runs each time CheckHarvest finds no time left, which stops once canHarvest is true.
        Singleton<SoundManager>.Instance.PlaySound("H10");
        leftTime = 0.0f;
        canHarvest = true;
        aniHBox.Play(BOX_TOOPEN);

        // Storing 1 instead of a real time makes the next OnShow find the countdown already
        // expired; the lastStartTime field itself is left unchanged.
        GameData.GetInstance().SetLong("last_harvest_start_time", 1);

        // In the harvest guide, the cover is dropped so the player can tap the box, and guide step
        // 5 is shown.
        if (GlobalRunningData.isInHarvestGuide)
        {
            objCover.SetActive(false);
            EventSingleton<GuideController>.Instance.ShowView(5);
        }
    }

    public void AddCoins(Vector3 pos, int num, bool needDouble)
    {
        // A pooled popup is placed under the mask at pos and returned to the pool after 1 second;
        // needDouble only changes the text to "num x 2", not the amount credited.
        GameObject go = SingletonManager<ObjectPool>.Instance.GetObject("Item/AddCoinBig");
        ExtendFun.InitParent(go, transMask);
        go.transform.localPosition = pos;

        if (!needDouble)
        {
            ExtendFun.GetChildComponent<Text>(go, "Num").text = num.ToString();
        }
        else
        {
            ExtendFun.GetChildComponent<Text>(go, "Num").text = string.Format("{0} x 2", num);
        }

        Singleton<TimeManager>.Instance.AddOnceTimer(1f, false, delegate (object[] param)
        {
            SingletonManager<ObjectPool>.Instance.RecyleObject("Item/AddCoinBig", go);
        });
    }

    private void UploadHarvest()
    {
        // Counts harvest taps per day: a new day stores and uploads 1, while the third tap on the
        // same day uploads 3.
        int tempCount = 0;
        int today = TimeUtils.DateToInt(System.DateTime.Today);

        int lastUploadDay = GameData.GetInstance().GetInt("last_harvest_upload_day", 0);
        if (today != lastUploadDay)
        {
            tempCount = 1;
            GameData.GetInstance().SetInt("last_harvest_upload_day", today);
        }
        else
        {
            tempCount = GameData.GetInstance().GetInt("last_harvest_upload_count", 0) + 1;
        }

        GameData.GetInstance().SetInt("last_harvest_upload_count", tempCount);

        // The day count is the whole days since the stored first play time plus one, so a tap on
        // the first day reports 1.
        int dayCount = (DateTime.UtcNow - TimeUtils.ConvertLongToDateTime(GameData.GetInstance().GetLong("first_play_game_time", 0))).Days + 1;
        StaticsUploader.Upload103("tripeaks_timebonus_click", tempCount.ToString(), string.Empty, dayCount.ToString());
    }

    private void UploadStarBox()
    {
        // The lifetime count is incremented before being read, so the first opening uploads 1.
        GameData.GetInstance().AddInt("open_starbox_times", 1);
        StaticsUploader.Upload103("tripeaks_starbonus_click", GameData.GetInstance().GetInt("open_starbox_times", 1).ToString(), string.Empty, GlobalRunningData.lastPlayLv.ToString());
    }

    //收集一个星星
    public void OnAddStarBox()
    {
        // Adds one star and refreshes the box; the tip is shown only on the first star ever, and
        // storing the flag keeps it from showing again.
        GameData.GetInstance().AddInt("cur_starbox_count", 1);
        RefreshStarBox();
        if (!GameData.GetInstance().GetBool("has_show_starbox_tip", false))
        {
            objStarTip.SetActive(true);
            inTips = true;
            GameData.GetInstance().SetBool("has_show_starbox_tip", true);
        }
    }

    private void RefreshStarBox()
    {
        // The count is clamped to the threshold, 10 before the first opening and 20 after, so
        // extra stars beyond it are not shown.
        int curNum = GameData.GetInstance().GetInt("cur_starbox_count", 0);
        int maxNum = GameData.GetInstance().GetBool("cur_has_open_starbox") ? STARBOX_SEC_COUNT : STARBOX_MIN_COUNT;

        if (curNum > maxNum)
        {
            curNum = maxNum;
        }

        // At the threshold the box becomes openable, and on the first fill outside a daily dialog
        // it cancels the automatic level panel and shows guide step 10; the counter text is only
        // updated below the threshold.
        if (curNum == maxNum)
        {
            canStarBox = true;
            aniSBox.Play(BOX_TOOPEN);

            if (!GameData.GetInstance().GetBool("cur_has_open_starbox", false) && !GlobalRunningData.inDailyDialog)
            {
                GlobalRunningData.clickNextLevel = false;
                EventSingleton<GuideController>.Instance.ShowView(10);
                GlobalRunningData.inGuideMask = true;
            }
        }
        else
        {
            canStarBox = false;
            aniSBox.Play(BOX_IDLE);
            txtStarCount.text = string.Format("{0}/{1}", curNum, maxNum);
        }
    }

    public override string GetViewPath()
    {
        // Resource path from which this view's prefab is loaded.
        return "Prefab/View/MapView";
    }

    public override Layer GetLayer()
    {
        return Layer.First;
    }
}
