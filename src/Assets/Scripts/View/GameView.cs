/*
 * Drives the in-game screen of a card level, where table cards are dealt, bottom cards are added,
 * and the streak bonus chart, star progress bar, prop fees, locks and clouds are shown. OnInit
 * caches every child widget once and wires the buttons to GameController. RefreshView then resets
 * the screen through Init and deals the table after a one-second timer. GameController and
 * GameModel call the public methods while play goes on, and many of them run timed DOTween or
 * TimeManager sequences. Those sequences set and clear the shared GlobalRunningData flags
 * (isInAni, isInBonusAni, isInAddBottomAni, isLockBroken) that gate input and the win check.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.Object;
public class GameView : UIBase
{
    private Animator rootAnimator;
    private Transform transBg;
    private GameObject objTable;
    private GameObject objCardGroup;
    private Image imgCurCard;
    private GameObject btnSupply;
    private GameObject btnUndo;
    private GameObject btnSuper;
    private GameObject btnEndGame;
    private GameObject maskImg;
    private GameObject btnAddFive;
    private GameObject objAddFive;
    private Animator aniAddFive;
    private GameObject objFiveCoin;
    private Transform objFrontPanel;
    private GameObject objCoinGroup;
    private Text txtCurLv;
    private Text txtSuperFee;
    private Text txtUndoFee;
    private Text txtSupplyFee;
    private GameObject objDotGroup;
    private Animator aniStreakJump;
    private Animator aniStreakSlide;
    private GameObject objBtnMenu;
    private GameObject objBtnCoin;
    private GameObject transBar;
    private Image[] barArr;
    private Transform transStarB;
    private GameObject[] starBArr;
    private Transform transBright;
    private GameObject[] brightArr;
    private GameObject objUndoFeeG;
    private Text txtSuperFree;
    private Text txtUndoFree;
    private GameObject objSuperFeeG;
    private GameObject objSupplyFeeG;
    private Text txtSupplyFree;
    private GameObject objBombBlow;
    private GameController controller;
    private GameModel model;
    private GuideController guide;
    private GameObject objStreak;
    private GameObject objBonusGroup;
    private GameObject[] objBonusArr;
    private Animator animator1;
    private Animator animator2;
    /// <summary>
    /// Hash of the integer Animator parameter "arg" that the bonus chart animators
    /// (animator1/animator2) switch states on; the numbers written to it are read by the chart's
    /// Animator controller.
    /// </summary>
    private readonly int streakAnimatorHash = Animator.StringToHash("arg");
    /// <summary>
    /// Hash of the integer "State" parameter on the streak dot animators; 0 is written whenever no
    /// jump or slide effect should play.
    /// </summary>
    private readonly int stateStrHash = Animator.StringToHash("State");
    /// <summary>
    /// Number of coin sprites flown to the coin icon in each wave of a streak coin payout.
    /// </summary>
    private const int STREAK_COIN_NUM = 30;
    /// <summary>
    /// Duration in seconds of each progress bar fill tween in SetProgress.
    /// </summary>
    private float fillSpeed = 0.5f;
    private Sprite[] bonusSpriteArr;
    private Sprite[] dotSpriteArr;
    private Image[] dotImageArr;
    private Transform wildTrans;
    private GameObject objCoinIcon;
    private GameObject[] coinGroup;
    private GameObject objUndo;
    private GameObject objSuper;
    private GameObject objStreakLight;
    private Transform objBonusStart;
    private List<GameObject> cardObjList;
    private bool waitStreakBonus;
    /// <summary>
    /// Deferred streak payout stored by AddBottomCardByStreak while a bonus card animation is
    /// running; AddBottomCardByBonus invokes it after its last card lands, when waitStreakBonus is
    /// set.
    /// </summary>
    private CallBack bonusCallback;
    private Transform transLockArea;
    private GameObject lockPrefab;
    private GameObject cloudPrefab;
    private Transform transWild;
    private Image imgWildMat;
    private Animator wildAnimator;
    private GameObject objRoad;
    private GameObject objCloud;
    private GameObject objLeft;
    private GameObject objRight;
    private GameObject objOther;
    private GameObject objHand;
    /// <summary>
    /// Star count from the previous SetProgress call, used so the star sound plays only when the
    /// count goes up; Init resets it to 0.
    /// </summary>
    private int lastProgress;
    /// <summary>
    /// Whether the guide allows the Undo button; ShowUndo can show the button only when this is
    /// true, and ForceShowUndo sets it.
    /// </summary>
    private bool guideNeedShowUndo;
    private int curCoin;
    /// <summary>
    /// Lock items and their covering clouds keyed by lock index; both are rebuilt by RenderLock and
    /// read by UnLock and GetLockPos.
    /// </summary>
    private Dictionary<int, LockItem> lockDic;
    private Dictionary<int, GameObject> cloundDic;
    private string IN_ANIMATION = "Game_View_Enter";
    private string OUT_ANIMATION = "Game_View_Out";
    private string OUT_IDLE_ANIMATION = "Game_View_Out_Idle";
    /// <summary>
    /// Centre anchor applied to the background on narrow screens, so it is sized explicitly rather
    /// than stretched.
    /// </summary>
    private Vector2 Narrow_Anchor = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Runs once when the view is created: it finds and caches every widget by hierarchy path,
    /// binds the button callbacks, loads sprites and prefabs, and preloads GuideView. The bar, star
    /// and bright loops take the first three children of their parents, so each parent needs at
    /// least three.
    /// </summary>
    public override void OnInit()
    {
        base.OnInit();
        this.cardObjList = new List<GameObject>();
        this.rootAnimator = this.Root.GetComponent<Animator>();
        this.transBg = this.Root.FindChild("Bg").transform;
        this.objTable = this.Root.FindChild("CoreArea/Table");
        this.txtCurLv = this.Root.GetChildComponent<Text>("TopArea/CurLv");
        this.objCardGroup = this.Root.FindChild("BottomArea/CardGroup");
        this.imgCurCard = this.Root.GetChildComponent<Image>("BottomArea/CurCard");
		// These world positions are captured only here at init, so other code reading coreCardPos
		// or supplyPos sees where the widgets sat at that moment.
		GlobalRunningData.coreCardPos = this.imgCurCard.transform.position;
        this.btnSupply = this.Root.FindChild("BottomArea/BtnSupply");
        GlobalRunningData.supplyPos = this.btnSupply.transform.position;
        this.btnUndo = this.Root.FindChild("BottomUI/ButtonGroup/Undo/BtnUndo");
        this.btnSuper = this.Root.FindChild("BottomUI/ButtonGroup/Super/BtnSuper");
        this.btnEndGame = this.Root.FindChild("BottomUI/BtnEndGame");
        this.btnAddFive = this.Root.FindChild("BottomArea/ObjFive/BtnAddFive");
        this.objAddFive = this.Root.FindChild("BottomArea/ObjFive");
        this.objFiveCoin = this.Root.FindChild("BottomArea/ObjFive/FiveCoin");
        this.aniAddFive = this.objAddFive.GetComponent<Animator>();
        UITrigger.Get(this.btnSupply, false).onClick = delegate (GameObject arg)
        {
            this.controller.OnClickSupply(true);
        };
        // The supply button turns off the trigger's click sound, and the end-game button swaps in
        // the H1 sound.
        UITrigger.Get(this.btnSupply, true).needSound = false;
        UITrigger.Get(this.btnUndo, true).onClick = delegate (GameObject arg)
        {
            this.controller.OnClickUndo();
        };
        UITrigger.Get(this.btnSuper, true).onClick = delegate (GameObject arg)
        {
            this.controller.OnClickSuper();
        };
        UITrigger.Get(this.btnEndGame, true).onClick = delegate (GameObject arg)
        {
            this.controller.OnClickEndGame();
        };
        UITrigger.Get(this.btnEndGame, true).Sound = SoundName.H1;
        UITrigger.Get(this.btnAddFive, false).onClick = this.OnClickBtnAddFive;
        this.maskImg = this.Root.FindChild("Mask/Image");
        // Stretches the mask image to the root's current width while keeping its own height, so
        // the mask spans the screen on every aspect ratio.
        float width = this.Root.GetComponent<RectTransform>().rect.width;
        Debug.Log(">>>GameView:" + this.Root.GetComponent<RectTransform>().rect.width);
        Debug.Log(">>>GameView:" + this.Root.GetComponent<RectTransform>().rect.height);
        this.maskImg.GetComponent<RectTransform>().sizeDelta = new Vector2(width, maskImg.GetComponent<RectTransform>().sizeDelta.y);
        this.objFrontPanel = this.Root.FindChild("FrontPanel").transform;
        this.objCoinGroup = this.Root.FindChild("TopArea/CoinGroup");
        this.objBombBlow = this.Root.FindChild("FrontPanel/BombBlow");
        this.txtSuperFee = this.Root.GetChildComponent<Text>("BottomUI/ButtonGroup/Super/SuperCoin/SuperFeeG/SuperFee");
        this.objSuper = this.Root.FindChild("BottomUI/ButtonGroup/Super");
        this.objUndo = this.Root.FindChild("BottomUI/ButtonGroup/Undo");
        this.transWild = this.Root.FindChild("BottomUI/ButtonGroup/Super/wnp").transform;
        this.imgWildMat = this.Root.GetChildComponent<Image>("BottomUI/ButtonGroup/Super/wnp/wnp MATERIALS");
        this.wildAnimator = this.Root.GetChildComponent<Animator>("BottomUI/ButtonGroup/Super");
        this.txtUndoFee = this.Root.GetChildComponent<Text>("BottomUI/ButtonGroup/Undo/UndoFeeG/UndoFee");
        this.txtSupplyFee = this.Root.GetChildComponent<Text>("BottomArea/ObjFive/FiveCoin/SupplyFeeG/SupplyFee");
        this.objUndoFeeG = this.Root.FindChild("BottomUI/ButtonGroup/Undo/UndoFeeG");
        this.txtSuperFree = this.Root.GetChildComponent<Text>("BottomUI/ButtonGroup/Super/SuperCoin/SuperFree");
        this.txtUndoFree = this.Root.GetChildComponent<Text>("BottomUI/ButtonGroup/Undo/UndoFree");
        this.objSuperFeeG = this.Root.FindChild("BottomUI/ButtonGroup/Super/SuperCoin/SuperFeeG");
        this.objSupplyFeeG = this.Root.FindChild("BottomArea/ObjFive/FiveCoin/SupplyFeeG");
        this.txtSupplyFree = this.Root.GetChildComponent<Text>("BottomArea/ObjFive/FiveCoin/SupplyFree");
        this.objDotGroup = this.Root.FindChild("TopArea/LevelStreak/StreakDot/DotGroup");
        this.objBtnMenu = this.Root.FindChild("BottomUI/Menu/BtnMenu");
        UITrigger.Get(this.objBtnMenu, true).onClick = this.OnClickBtnMenu;
        this.objBtnCoin = this.Root.FindChild("TopArea/CoinGroup/BtnCoin");
        UITrigger.Get(this.objBtnCoin, true).onClick = this.OnClickBtnCoin;
        this.objCoinIcon = this.Root.FindChild("TopArea/CoinGroup/CoinIcon");
        // Only an empty five-slot array is allocated here; nothing in this class fills it.
        this.coinGroup = new GameObject[5];
        this.aniStreakJump = this.Root.GetChildComponent<Animator>("TopArea/LevelStreak/StreakDot");
        this.aniStreakSlide = this.objDotGroup.GetComponent<Animator>();
        this.objStreakLight = this.Root.FindChild("TopArea/LevelStreak/Light");
        this.objBonusStart = this.Root.FindChild("TopArea/LevelStreak/BonusStart").transform;
        this.transBar = this.Root.FindChild("TopArea/Progress/Bar");
        this.barArr = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            this.barArr[i] = this.transBar.transform.GetChild(i).GetComponent<Image>();
        }
        this.transStarB = this.Root.FindChild("TopArea/Progress/StarB").transform;
        this.starBArr = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            this.starBArr[i] = transStarB.GetChild(i).gameObject;
        }
        this.transBright = this.Root.FindChild("TopArea/Progress/Bright").transform;
        this.brightArr = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            this.brightArr[i] = transBright.GetChild(i).gameObject;
        }
        this.objStreak = this.Root.FindChild("TopArea/LevelStreak");
        this.objBonusGroup = this.Root.FindChild("TopArea/LevelStreak/BonusGroup");
        this.bonusSpriteArr = new Sprite[3];
        this.dotSpriteArr = new Sprite[3];
        for (int i = 0; i < 3; i++)
        {
            this.bonusSpriteArr[i] = ResourceManager.LoadSprite("Sprites/Game/bonus" + i, false);
            this.dotSpriteArr[i] = ResourceManager.LoadSprite("Sprites/Game/dot" + i, false);
        }
        // One dot image per child of the dot group; its size caps how many streak dots
        // RefreshStreak and RefreshStreakNext can show.
        this.dotImageArr = new Image[objDotGroup.transform.childCount];
        for (int i = 0; i < objDotGroup.transform.childCount; i++)
        {
            dotImageArr[i] = objDotGroup.transform.GetChild(i).gameObject.GetChildComponent<Image>("Image");
        }
        this.controller = EventSingleton<GameController>.Instance;
        this.model = Singleton<GameModel>.Instance;
        this.guide = EventSingleton<GuideController>.Instance;
        this.transLockArea = this.Root.FindChild("CoreArea/LockArea").transform;
        this.lockPrefab = ResourceManager.LoadPrefab("Prefab/Item/Lock", false);
        this.cloudPrefab = ResourceManager.LoadPrefab("Prefab/Item/Cloud", false);
        this.objRoad = this.Root.FindChild("CoreArea/Road");
        this.objCloud = this.Root.FindChild("CoreArea/Road/CloudParent/Cloud");
        this.objLeft = this.Root.FindChild("CoreArea/Road/Left");
        this.objRight = this.Root.FindChild("CoreArea/Other/Right");
        this.objOther = this.Root.FindChild("CoreArea/Other");
        this.objHand = this.Root.FindChild("FrontPanel/Hand");
        Singleton<UIManager>.Instance.PreLoadView<GuideView>(View.GuideView, null);
    }

    /// <summary>
    /// Starts a level: Init resets the widgets and background, the enter animation plays, and one
    /// second later the table is dealt. InitLR on the model returns the local x of the right edge
    /// marker, which SetEndPos applies.
    /// </summary>
    public void RefreshView()
    {
        this.Init();
        // The fade-in happens only once per request; clearing the flag first means a later refresh
        // goes straight to the enter animation.
        if(GlobalRunningData.needEnterAnimation)
        {
            GlobalRunningData.needEnterAnimation = false;
            Image bgImg = transBg.GetChild(0).GetComponent<Image>();
            bgImg.color = new Color(bgImg.color.r, bgImg.color.g, bgImg.color.b, 0f);
            bgImg.DOFade(1f, 1f);
        }
        this.rootAnimator.Play(IN_ANIMATION);
        Singleton<TimeManager>.Instance.AddOnceTimer(1f, false, delegate (object[] x)
        {
            Debug.Log(">>>播放发牌");
            Singleton<SoundManager>.Instance.PlaySound("S1");
            this.ShowTable();
            float rPos = this.model.InitLR();
            this.SetEndPos(rPos);
        });
    }

    private void SetEndPos(float pos)
    {
        // The right marker is shown only for levels whose table extends outside the screen.
        objRight.SetActive(model.hasOutside);
        objRight.transform.SetLocalPosX(pos);
    }

    public void DealBottom()
    {
        AddBottomCard(this.model.levelData.bottomNum);
    }

    /// <summary>
    /// Resets the screen for the current level. The previous background child goes back to the pool
    /// under its own name, and the chapter and part background is fetched from it. All cards are
    /// cleared, the streak and progress widgets are zeroed, guide-gated buttons are applied, and
    /// the fee labels are refreshed.
    /// </summary>
    private void Init()
    {
        int chapter = Singleton<LevelManager>.Instance.GetChapter();
        int part = Singleton<LevelManager>.Instance.GetPart(chapter, this.model.curLv);
        txtCurLv.text = string.Format("LEVEL {0}", model.curLv);
        this.guideNeedShowUndo = this.guide.NeedShowUndo();
        // Only child 0 is recycled, so the background container holds at most one background at a
        // time.
        if (transBg.childCount != 0)
        {
            GameObject toRecyle = transBg.GetChild(0).gameObject;
            SingletonManager<ObjectPool>.Instance.RecyleObject(toRecyle.name, toRecyle);
        }
        GlobalRunningData.curBgStr = string.Format("Bg{0}_{1}", chapter, part);
        GlobalRunningData.curBgBlur = false;
        GameObject bgGo = SingletonManager<ObjectPool>.Instance.GetObject(string.Format("BackGround/Bg{0}_{1}", chapter, part));
        bgGo.InitParent(transBg);
        bgGo.InitSizeDelta();
        // On narrow screens the background is centred and given the fixed narrow width and full
        // screen height, rather than the size InitSizeDelta gave it.
        if(GameConstants.IS_NARROW_SCREEN)
        {
            RectTransform rt = bgGo.GetComponent<RectTransform>();
            rt.anchorMin = Narrow_Anchor;
            rt.anchorMax = Narrow_Anchor;
            rt.sizeDelta = new Vector2(GlobalRunningData.screeenNarrowWidth, (float)GlobalRunningData.screenHeight);
        }
        this.ClearCard();
        this.imgCurCard.enabled = false;
        this.objAddFive.SetActive(false);
        this.btnSupply.SetActive(true);
        this.objHand.SetActive(false);
        this.objStreakLight.SetActive(false);
        this.btnEndGame.SetActive(false);
        this.objRight.SetActive(false);
        this.objRoad.SetActive(false);
        this.objBombBlow.SetActive(false);
        this.aniStreakJump.SetInteger(stateStrHash, 0);
        this.aniStreakSlide.SetInteger(stateStrHash, 0);
        for (int i = 0; i < starBArr.Length; i++)
        {
            barArr[i].fillAmount = 0f;
            starBArr[i].SetActive(false);
            brightArr[i].SetActive(false);
        }
        this.lastProgress = 0;
        this.CheckGuide();
        this.SetUndoFee(model.curUndoFee);
        this.SetSuperFee(model.curSuperFee);
        this.ShowUndo(false);
    }

    /// <summary>
    /// Fades the current background out over one second; it expects a background child, so it
    /// should come after Init.
    /// </summary>
    public void ViewOut()
    {
        Image bgImg = transBg.GetChild(0).GetComponent<Image>();
        bgImg.DOFade(0f, 1f);
    }

    public void DoAnimationOut()
    {
        this.rootAnimator.Play(OUT_ANIMATION);
    }

    public void ForceShowUndo()
    {
        this.guideNeedShowUndo = true;
        this.ShowUndo(true);
    }

    /// <summary>
    /// Returns early when the button already matches the request. Showing also needs
    /// guideNeedShowUndo, so ShowUndo(true) keeps the button hidden until the guide allows it.
    /// </summary>
    public void ShowUndo(bool show)
    {
        if (show == this.objUndo.activeInHierarchy)
        {
            return;
        }
        this.objUndo.SetActive(show && this.guideNeedShowUndo);
    }

    /// <summary>
    /// The ShowCoinView event is sent only on the hidden-to-visible change, so repeated calls don't
    /// send it again.
    /// </summary>
    public void ShowCoinGroup()
    {
        if (this.objCoinGroup.activeInHierarchy)
        {
            return;
        }
        this.objCoinGroup.SetActive(true);
        EventSingleton<EventManager>.Instance.dispatchEvent<bool>(EventName.ShowCoinView, true);
    }

    /// <summary>
    /// Turns each guide-gated widget on or off from the guide's current step; the coin group
    /// follows the menu flag and announces itself when shown.
    /// </summary>
    private void CheckGuide()
    {
        this.objUndo.SetActive(this.guideNeedShowUndo);
        this.objSuper.SetActive(this.guide.NeedShowSuper());
        this.objBtnMenu.SetActive(this.guide.NeedShowMenu());
        this.objStreak.SetActive(this.guide.NeedShowStreak());
        this.objCoinGroup.SetActive(this.guide.NeedShowMenu());
        if (this.guide.NeedShowMenu())
        {
            EventSingleton<EventManager>.Instance.dispatchEvent<bool>(EventName.ShowCoinView, true);
        }
    }

    #region
    /// <summary>
    /// Slides the table, lock area and the Other group to tarPos over one second. Other keeps its
    /// 150 offset from the table, the same offset ShowTable sets. Nothing moves for levels with no
    /// outside area.
    /// </summary>
    public void MoveTable(float tarPos)
    {
        if(!model.hasOutside)
        {
            return;
        }
        objTable.transform.DOLocalMoveX(tarPos, 1f);
        transLockArea.DOLocalMoveX(tarPos, 1f);
        objOther.transform.DOLocalMoveX(tarPos + 150f, 1f);
		GlobalRunningData.tableX = tarPos;
        // The left marker is hidden when -tarPos equals rx - MAX_AREA_WIDTH/2, meaning the table
        // has been scrolled to that edge of the area. Mathf.Approximately is used because the
        // positions are floats.
        objLeft.SetActive(!Mathf.Approximately(-tarPos, model.rx - model.MAX_AREA_WIDTH * 0.5f));
        // The cloud slides off to x=400 once every card can be clicked; otherwise it returns to
        // x=0 to cover the area.
        bool areAllClickable = model.IsAllCardClickable();
        if (areAllClickable)
        {
            objCloud.transform.DOLocalMoveX(400f, 0.5f);
        }
        else
        {
            objCloud.transform.DOLocalMoveX(0f, 0.5f);
        }
    }

    /// <summary>
    /// Creates a card for each entry in the level's card array, then puts the table, lock area and
    /// Other group back at their starting offsets. The road, left marker and cloud are shown only
    /// when the level has an outside area.
    /// </summary>
    private void ShowTable()
    {
        for (int i = 0; i < this.model.levelData.cardArr.Length; i++)
        {
            this.CreateNewTableCard(this.model.levelData.cardArr[i]);
        }
        objTable.transform.SetLocalPosX(0f);
        transLockArea.SetLocalPosX(0f);
        objOther.transform.SetLocalPosX(150f);
        objRoad.SetActive(model.hasOutside);
        if (model.hasOutside)
        {
            objLeft.SetActive(true);
            objCloud.SetActive(true);
            objCloud.transform.SetLocalPosX(0f);
        }
    }

    /// <summary>
    /// Toggles the add-five offer and end-game button together, with the supply button showing
    /// whenever they are hidden. Before the guide reaches add-five, both are forced off whatever
    /// show is. Showing also plays H2 and refreshes the supply fee label.
    /// </summary>
    private void RefreshEndGameGroup(bool show)
    {
        if (!this.guide.NeedShowAddFive())
        {
            this.objAddFive.SetActive(false);
            this.btnEndGame.SetActive(false);
            return;
        }
        this.objAddFive.SetActive(show);
        this.btnSupply.SetActive(!show);
        this.btnEndGame.SetActive(show);
        if (show)
        {
            Singleton<SoundManager>.Instance.PlaySound(SoundName.H2);
            this.objFiveCoin.SetActive(true);
            this.SetSupplyFee(model.curSupplyFee);
        }
    }

    /// <summary>
    /// Reverses a streak payout. The current chart and the next chart each get their own "arg"
    /// state, then the current chart is moved into the next slot. A new chart for sD's bonus type
    /// becomes the current one, and input is blocked through isInAni for 0.5 seconds.
    /// </summary>
    public void UndoStreakBonus(StreakData sD)
    {
        animator1.SetInteger(streakAnimatorHash, 5);
        animator2.SetInteger(streakAnimatorHash, 4);
        animator2 = animator1;
        GameObject newAniChart = SingletonManager<ObjectPool>.Instance.GetObject(string.Format("Item/Bonus{0}", (int)sD.bonusType));
        newAniChart.InitParent(objBonusGroup.transform);
        newAniChart.InitSizeDelta();
        animator1 = newAniChart.GetComponent<Animator>();
        animator1.SetInteger(streakAnimatorHash, 6);
        GlobalRunningData.isInAni = true;
        Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false, delegate (object[] arg)
        {
            GlobalRunningData.isInAni = false;
        });
    }

    /// <summary>
    /// Pays a coin streak bonus over about two seconds. After 0.33 s the coin waves start, 0.5 s
    /// apart; at 0.83 s the used chart is recycled and the next one is promoted; at 1.83 s the
    /// coins are credited; at 2.33 s isInAni is cleared and the win check may run. The popup shows
    /// num before doubling, so num=50 with needDouble shows "50 x 2", credits 100 and flies 60
    /// coins.
    /// </summary>
    public void OnAddStreakCoin(StreakData sD, int num, bool needDouble)
    {
        RefreshStreak(sD, 0, true);
        animator1.SetInteger(streakAnimatorHash, 2);
        AddCoins(objBonusGroup.transform.position - new Vector3(1f, 2f, 0f), num, needDouble);
        if (needDouble)
        {
            num *= 2;
        }
        Singleton<TimeManager>.Instance.AddOnceTimer(0.33f, false, delegate (object[] arg)
        {
            // With needDouble there are two waves (at 0 s and 0.5 s) of STREAK_COIN_NUM coins
            // each; otherwise there is one.
            int flyTimes = needDouble ? 2 : 1;
            for (int i = 0; i < flyTimes; i++)
            {
                Singleton<TimeManager>.Instance.AddOnceTimer(i * 0.5f, false, delegate (object[] x)
                {
                    for (int j = 0; j < STREAK_COIN_NUM; j++)
                    {
                        GameObject coin = SingletonManager<ObjectPool>.Instance.GetObject("Item/AddStreakCoin");
                        coin.InitParent(objBonusStart);
                        GlobalRunningData.tweenManager.CoinFlyTween(coin, objCoinIcon, delegate
                        {
                            coin.SetAlpha(0f);
                            SingletonManager<ObjectPool>.Instance.RecyleObject("Item/AddStreakCoin", coin);
                        });
                    }
                });
            }
            Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false, delegate (object[] x)
            {
                // The chart is forced to Idle and updated at once before pooling, so it comes out
                // of the pool in its base state; animator2, the next chart, then becomes current.
                animator1.Play("Idle");
                animator1.Update(0);
                SingletonManager<ObjectPool>.Instance.RecyleObject("Item/Bonus0", animator1.gameObject);
                animator1 = animator2;
                animator1.SetInteger(streakAnimatorHash, 1);
                EventSingleton<EventManager>.Instance.dispatchEvent(EventName.RefreshStreak);
            });
            Singleton<TimeManager>.Instance.AddOnceTimer(1.5f, false, delegate (object[] x)
            {
                SingletonManager<CoinManager>.Instance.AddCoin(num);
                Singleton<SoundManager>.Instance.PlaySound("S5");
            });
            Singleton<TimeManager>.Instance.AddOnceTimer(2f, false, delegate (object[] x)
            {
				GlobalRunningData.isInAni = false;
                if (needDouble)
                {
                    Singleton<SoundManager>.Instance.PlaySound("S5");
                }
                if (GlobalRunningData.hasWon)
                {
                    EventSingleton<EventManager>.Instance.dispatchEvent(EventName.BeginWinCalculate);
                }
            });
        });
    }

    /// <summary>
    /// Pays a streak bonus that adds bottom cards. If a bonus card animation is running, the call
    /// is stored in bonusCallback and replayed when AddBottomCardByBonus finishes. Otherwise, after
    /// 1.2 s the used chart goes back to its pool key, the next chart is promoted, and num cards
    /// are flown from wildTrans into the bottom row.
    /// </summary>
    public void AddBottomCardByStreak(StreakData sD, int num)
    {
        if (GlobalRunningData.isInBonusAni)
        {
            this.waitStreakBonus = true;
            this.bonusCallback = delegate
            {
                this.AddBottomCardByStreak(sD, num);
            };
            return;
        }
        this.waitStreakBonus = false;
        RefreshEndGameGroup(false);
        RefreshStreak(sD, 0, true);
        animator1.SetInteger(streakAnimatorHash, 2);
        Singleton<TimeManager>.Instance.AddOnceTimer(1.2f, false, delegate (object[] arg)
        {
            animator1.Play("Idle");
            animator1.Update(0);
            SingletonManager<ObjectPool>.Instance.RecyleObject("Item/Bonus" + (int)sD.bonusType, animator1.gameObject);
            animator1 = animator2;
            animator1.SetInteger(streakAnimatorHash, 1);
            for (int i = 0; i < num; i++)
            {
                AddMoreBottomCard(sD, i, num);
            }
            EventSingleton<EventManager>.Instance.dispatchEvent(EventName.RefreshStreak);
        });
    }

    /// <summary>
    /// Appends addNum cards from the shared more-five group to the right end of the bottom row.
    /// They are spaced 20 apart so the last one sits at x=262; with addNum=5 the cards land at 182,
    /// 202, 222, 242 and 262.
    /// </summary>
    public void AddBottomCardByMoreFive(int addNum)
    {
        Singleton<SoundManager>.Instance.PlaySound("S18");
        for (int i = 0; i < addNum; i++)
        {
            GameObject go = GenerateBottomObj();
            go.transform.SetAsLastSibling();
            TableCard tc = go.GetComponent<TableCard>();
            tc.InitBonusBottom(go, Singleton<CardGroup>.Instance.moreFiveGroup[i]);
            go.transform.SetLocalPosX(262 - (addNum - i - 1) * 20);
            this.model.AddBottomListAtLast(tc);
            this.cardObjList.Add(go);
        }
    }

    /// <summary>
    /// Flies one bonus card in from (386,475): it rises to y=795 and falls back to 0 while turning
    /// a full circle, and slides to x=262 over one second. Sorting order 201 keeps it above other
    /// cards until it lands.
    /// </summary>
    public void AddBottomCardByBonus(int bIndex, int bonusId, int totalNum)
    {
        RefreshEndGameGroup(false);
        GameObject go = GenerateBottomObj();
        go.transform.SetAsLastSibling();
        TableCard tc = go.GetComponent<TableCard>();
        tc.InitBonusBottom(go, Singleton<CardGroup>.Instance.bonusCardDic[bonusId][bIndex]);
        tc.canvas.overrideSorting = true;
        tc.canvas.sortingOrder = 201;
        go.transform.localPosition = new Vector3(386, 475, 0);

        // The card joins the model at 0.7 s, before the move ends. The bottom count before
        // appending is pushed onto addBottomList to record where it went in.
        Singleton<TimeManager>.Instance.AddOnceTimer(0.7f, false, delegate (object[] x) 
        {
            Singleton<SoundManager>.Instance.PlaySound("S8");
            model.addBottomList.Push(model.bottomList.Count);
            model.AddBottomListAtLast(tc, true);
            cardObjList.Add(go);
        });

        go.transform.DOLocalMoveX(262, 1f).OnComplete(delegate ()
        {
            tc.canvas.overrideSorting = false;
            // Only the last card of the batch (bIndex == totalNum - 1) ends the bonus animation.
            // It then runs, in priority order, the next queued bonus call, the deferred streak
            // payout, or the win calculation if the game is already won. isInAni is set again
            // whenever another animation is about to start.
            if (bIndex == totalNum - 1)
            {
                GlobalRunningData.isInAni = false;
                GlobalRunningData.isInBonusAni = false;
                if (this.model.bonusCallQueue.Count > 0)
                {
                    GlobalRunningData.isInAni = true;
                    CallBack bonusCall = this.model.bonusCallQueue.Dequeue();
                    bonusCall();
                } else
                {
                    if (this.waitStreakBonus)
                    {
                        GlobalRunningData.isInAni = true;
                        this.bonusCallback();
                    } else
                    {
                        if (GlobalRunningData.hasWon)
                        {
                            EventSingleton<EventManager>.Instance.dispatchEvent(EventName.BeginWinCalculate);
                        }
                    }
                }
            }
        });
        go.transform.DOLocalMoveY(795f, 0.5f).OnComplete(delegate ()
        {
            go.transform.DOLocalMoveY(0f, 0.5f);
        });
        go.transform.DOLocalRotate(new Vector3(0f, 0f, 180f), 0.5f).OnComplete(delegate ()
        {
            go.transform.DOLocalRotate(new Vector3(0f, 0f, 360f), 0.5f);
        });
    }

    /// <summary>
    /// Deals num plain bottom cards, each appended to the model and given its deal tween.
    /// </summary>
    public void AddBottomCard(int num)
    {
        for (int i = 0; i < num; i++)
        {
            this.CreateNewBottomCard();
        }
    }

    /// <summary>
    /// Resets and returns every card this view created to the "Card" pool. Table cards, bottom
    /// cards and bonus cards all live in cardObjList, so one pass clears them all.
    /// </summary>
    public void ClearCard()
    {
        for (int i = 0; i < this.cardObjList.Count; i++)
        {
            GameObject card = this.cardObjList[i];
            card.GetComponent<TableCard>().Reset();
            SingletonManager<ObjectPool>.Instance.RecyleObject("Card", card);
        }
        this.cardObjList.Clear();
    }

    /// <summary>
    /// Walks the bonus charts from the last child down, so a chart leaving the parent doesn't shift
    /// the indices still to be visited.
    /// </summary>
    private void ClearBonus()
    {
        for (int i = objBonusGroup.transform.childCount - 1; i >= 0; i--)
        {
            SingletonManager<ObjectPool>.Instance.RecyleObject(string.Empty, objBonusGroup.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Places a table card at its level-data position and rotation with its own sorting, then
    /// registers it with the model's table list and id set and with cardObjList.
    /// </summary>
    private void CreateNewTableCard(CardData cardData)
    {
        GameObject go = SingletonManager<ObjectPool>.Instance.GetObject("Card");
        go.InitParent(this.objTable.transform);
        go.transform.SetRotationZ(cardData.cardRot);
        go.transform.localPosition = new Vector3(cardData.cardPos.x, cardData.cardPos.y, 0f);
        go.GetComponent<Canvas>().overrideSorting = true;
        TableCard tc = go.GetComponent<TableCard>();
        tc.Init(cardData.cardType, go, cardData);
        this.model.tableList.Add(tc);
        this.model.AddTableCard(cardData.id);
        this.cardObjList.Add(go);
    }

    /// <summary>
    /// Takes a pooled card, puts it in the bottom row with no rotation, and turns off its sorting
    /// override so it sorts with its siblings.
    /// </summary>
    private GameObject GenerateBottomObj()
    {
        GameObject go = SingletonManager<ObjectPool>.Instance.GetObject("Card");
        go.InitParent(this.objCardGroup.transform);
        go.transform.SetRotationZ(0f);
        go.GetComponent<Canvas>().overrideSorting = false;
        return go;
    }

    private void CreateNewBottomCard()
    {
        GameObject go = GenerateBottomObj();
        TableCard tc = go.GetComponent<TableCard>();
        tc.Init(CardType.BOTTOM, go, null);
        this.model.AddBottomListAtLast(tc);
        tc.BottomDealTween();
        this.cardObjList.Add(go);
    }

    /// <summary>
    /// Flies one streak-bonus card from the chart's WILD or Coin5 anchor into the bottom row. Cards
    /// are staggered 0.3 s by addOrder and grow from half scale to full over 1 s. When the 0.6 s x
    /// move ends, a random index is chosen and the card is inserted there in the model and the
    /// hierarchy, then slides to its slot.
    /// </summary>
    private void AddMoreBottomCard(StreakData sD, int addOrder, int totalNum)
    {
        float waitTime = addOrder * 0.3f;

        GameObject go = SingletonManager<ObjectPool>.Instance.GetObject("Card");
        go.transform.SetParent(objCardGroup.transform);
        go.transform.position = wildTrans.position;
        go.transform.localScale = 0.5f * Vector3.one;
        go.transform.localRotation = Quaternion.Euler(Vector3.zero);
        TableCard tc = go.GetComponent<TableCard>();
        // A SuperCard bonus adds a super card; any other bonus type adds a random card from
        // CardGroup.
        if (sD.bonusType == StreakBonusType.SuperCard)
        {
            tc.InitBonusBottom(go, new CardInfo(0, 0), true);
        }
        else
        {
            CardInfo ci = Singleton<CardGroup>.Instance.GetRandomCard();
            tc.InitBonusBottom(go, ci);
        }
        tc.canvas.overrideSorting = true;
        tc.canvas.sortingOrder = 201;
        Singleton<SoundManager>.Instance.PlaySound("G1");
        go.transform.DOLocalMoveY(0f, 1f).SetDelay(waitTime).OnComplete(delegate ()
        {
            // Only the last card's y tween ends the batch. It clears isInAni and isInAddBottomAni,
            // and fires the win calculation if the game has already been won.
            if (addOrder == totalNum - 1)
            {
                GlobalRunningData.isInAni = false;
                GlobalRunningData.isInAddBottomAni = false;
                if (GlobalRunningData.hasWon)
                {
                    Debug.Log(">>>已经胜利");
                    EventSingleton<EventManager>.Instance.dispatchEvent(EventName.BeginWinCalculate);
                }
            }
        });
        go.transform.DOLocalMoveX(262, 0.6f).SetDelay(waitTime).OnComplete(delegate ()
        {
            GlobalRunningData.isInAddBottomAni = true;
            int newOrder = GetInsertBottomIndex();
            // The sibling index is taken relative to the first of the last 23 bottom cards
            // (clamped at 0), the same window GetInsertBottomIndex keeps the insert index inside.
            int actOrder = model.bottomList.Count - 23;
            if (actOrder < 0) { actOrder = 0;}
            go.transform.SetSiblingActiveIndex(newOrder-actOrder);
            model.addBottomList.Push(newOrder);

            // This runs before AddBottomListMid, so the count is still the pre-insert one; with 10
            // cards and newOrder 5 the target is 262 - 5*20 = 162.
            float posOffsetX = 262 - (model.bottomList.Count - newOrder) * 20;
            Singleton<SoundManager>.Instance.PlaySound("S8");
            go.transform.DOLocalMoveX(posOffsetX, 0.4f);

            model.AddBottomListMid(newOrder, tc, true);
            cardObjList.Add(go);
            tc.canvas.overrideSorting = false;
        });
        go.transform.DOScale(Vector3.one, 1f).SetDelay(waitTime);
    }

    /// <summary>
    /// Picks a random insert index in the middle third of the bottom row, limited to the last 23
    /// positions. With 30 cards Range(11, 21) gives 11..20, which is kept. With 90 cards Range(31,
    /// 61) might give 40, and since 40 - 90 &lt; -23 it becomes 67. Fewer than two cards inserts at
    /// the end.
    /// </summary>
    private int GetInsertBottomIndex()
    {
        int bottomCount = this.model.bottomList.Count;
        if (bottomCount < 2)
        {
            return bottomCount;
        }
        int i = UnityEngine.Random.Range(bottomCount / 3 + 1, 2 * bottomCount / 3 + 1);
        if (i - bottomCount < -23)
        {
            i = bottomCount - 23;
        }
        return i;
    }

    /// <summary>
    /// The super card shows its dedicated face; any other card loads its sprite path under the card
    /// resource folder.
    /// </summary>
    public void RefreshCoreCard()
    {
        if (this.model.curCoreCard.GetCardType() == CardType.SUPER)
        {
            this.RefreshCoreCard(ResourceDef.CARD_FACE_SUPER);
            return;
        }
        this.RefreshCoreCard(ResourceDef.RES_CARD_PATH + this.model.curCoreCard.GetSpritePath());
    }

    public void RefreshCoreCard(string path)
    {
        this.imgCurCard.enabled = true;
        this.imgCurCard.sprite = ResourceManager.LoadSprite(path, true);
    }

    /// <summary>
    /// Replaces every chart in the bonus group with a single chart for the current bonus type and
    /// makes it animator1. It also picks the anchor the added cards fly from: the Coin5 child for
    /// coin bonuses, otherwise WILD.
    /// </summary>
    public void InitStreakView(StreakData sD)
    {
        ClearBonus();
        GameObject initView = SingletonManager<ObjectPool>.Instance.GetObject(string.Format("Item/Bonus{0}", (int)sD.bonusType));
        initView.InitParent(this.objBonusGroup.transform);
        initView.InitSizeDelta();
        animator1 = initView.GetComponent<Animator>();
        if (sD.bonusType == StreakBonusType.Coin)
        {
            wildTrans = initView.FindChild("Coin5").transform;
        } else
        {
            wildTrans = initView.FindChild("WILD").transform;
        }
    }

    /// <summary>
    /// Restarts the current and next chart animations when the view resumes. If the game is no
    /// longer in play, the root stays on its out-idle pose.
    /// </summary>
    public override void DoContinue()
    {
        base.DoContinue();
        this.animator1.Play("ready");
        this.animator2.Play("next");
        if (this.controller.state != GameState.InGame)
        {
            this.rootAnimator.Play(OUT_IDLE_ANIMATION);
        }
    }

    /// <summary>
    /// Shows the next streak chart and redraws the dots. Each dot gets its progress value from
    /// StreakController plus one, or 1 when that array is null. Dots past streakNum are hidden, and
    /// the jump and slide effects are reset to state 0.
    /// </summary>
    public void RefreshStreakNext(StreakData sD, int nextType, bool isFirst)
    {
        aniStreakJump.SetInteger(stateStrHash, 0);
        aniStreakSlide.SetInteger(stateStrHash, 0);
        DoChangeStreak(sD, nextType);
        int[] curProgressArr = new int[6];
        if (Singleton<StreakController>.Instance.curProgressArr == null)
        {
            for (int i = 0; i < 6; i++)
            {
                curProgressArr[i] = 1;
            }
        }
        else
        {
            for (int i = 0; i < sD.streakNum; i++)
            {
                curProgressArr[i] = Singleton<StreakController>.Instance.curProgressArr[i] + 1;
            }
        }
        
        for (int i=0;i<sD.streakNum;i++)
        {
            dotImageArr[i].transform.parent.gameObject.SetActive(true);
            dotImageArr[i].sprite = dotSpriteArr[curProgressArr[i]];
        }
        for (int i = sD.streakNum; i < dotImageArr.Length; i++)
        {
            dotImageArr[i].transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pulls the chart for nextType from the pool as animator2 with "arg" 0, and sets the current
    /// chart's "arg" to 1.
    /// </summary>
    public void DoChangeStreak(StreakData sD, int nextType)
    {
        GameObject newChart = SingletonManager<ObjectPool>.Instance.GetObject(string.Format("Item/Bonus{0}", nextType));
        newChart.InitParent(objBonusGroup.transform);
        newChart.InitSizeDelta();
        animator2 = newChart.GetComponent<Animator>();
        animator2.SetInteger(streakAnimatorHash, 0);
        animator1.SetInteger(streakAnimatorHash, 1);
    }

    /// <summary>
    /// Redraws the streak dots from sD.progress, with each value offset by one into the dot
    /// sprites, and hides unused dots. The slide effect plays only for three or more matching
    /// leading dots. The jump effect's state is set to streakNum when only the last dot is still
    /// empty.
    /// </summary>
    public void RefreshStreak(StreakData sD, int nextType, bool addDot)
    {
        for (int i = 0; i < sD.streakNum; i++)
        {
            dotImageArr[i].transform.parent.gameObject.SetActive(true);
            dotImageArr[i].sprite = dotSpriteArr[sD.progress[i] + 1];
        }
        for (int i = sD.streakNum; i < dotImageArr.Length; i++)
        {
            dotImageArr[i].transform.parent.gameObject.SetActive(false);
        }

        int sameColor = GetStreakSameColor(sD);
        if (sameColor > 2)
        {
            this.aniStreakSlide.SetInteger(stateStrHash, sameColor);
        }
        else
        {
            this.aniStreakSlide.SetInteger(stateStrHash, 0);
        }
        if (IsStreakLeftOne(sD))
        {
            this.aniStreakJump.SetInteger(stateStrHash, sD.streakNum);
        }
        else
        {
            this.aniStreakJump.SetInteger(stateStrHash, 0);
        }
    }

    /// <summary>
    /// Counts the leading progress entries that match the first one, stopping at the first zero. A
    /// different non-zero value gives 0, and a zero first entry gives 0. For example [2,2,0,...]
    /// gives 2, [1,2,...] gives 0, and a full array of one value gives its length.
    /// </summary>
    private int GetStreakSameColor(StreakData sd)
    {
        int color = sd.progress[0];
        int count = 0;
        for (int i = 0; i < sd.progress.Length; i++)
        {
            if (sd.progress[i] == 0)
            {
                return count;
            }
            if (sd.progress[i] != color)
            {
                return 0;
            }
            count++;
        }
        return count;
    }

    /// <summary>
    /// True when the first streakNum-1 entries are all non-zero and the last one is zero. With
    /// streakNum 4, [1,2,1,0] gives true and [1,0,1,0] gives false.
    /// </summary>
    private bool IsStreakLeftOne(StreakData sd)
    {
        for (int i = 0; i < sd.streakNum - 1; i++)
        {
            if (sd.progress[i] == 0)
            {
                return false;
            }
        }
        return sd.progress[sd.streakNum - 1] == 0;
    }

    /// <summary>
    /// Skips the work when the button already matches the request; before the guide reaches
    /// add-five, the button is kept hidden.
    /// </summary>
    public void ShowEndGame(bool show)
    {
        if (this.btnEndGame.activeInHierarchy == show)
        {
            return;
        }
        if (!this.guide.NeedShowAddFive())
        {
            this.btnEndGame.SetActive(false);
        }
        else
        {
            this.btnEndGame.SetActive(show);
        }
    }
    #endregion

    #region BTN
    private void OnClickBtnMenu(GameObject obj)
    {
        this.controller.OnClickMenu();
    }

    private void OnClickBtnCoin(GameObject obj)
    {
        this.controller.OnClickShop();
    }

    /// <summary>
    /// Ignored outside play. UseProp charges the add-five item or the current supply fee. The
    /// delegate passed to it adds the fee to addFiveCost and advances the fee, and a false return
    /// aborts. On success the confirm animation plays and OnClickAddFive runs 0.5 s later, with
    /// input blocked until then.
    /// </summary>
    private void OnClickBtnAddFive(GameObject obj)
    {
        if (controller.state != GameState.InGame)
        {
            return;
        }
		GlobalRunningData.showShopFrom = 5;
        if (!controller.UseProp("ownitem_addfive", model.curSupplyFee, delegate
        {
			GlobalRunningData.addFiveCost += model.curSupplyFee;
			model.ChangeSupplyFee();
		}))
        {
            return;
        }
        objFiveCoin.SetActive(false);
        btnEndGame.SetActive(false);
        aniAddFive.Play("confirmAddFive");
        GlobalRunningData.isInAni = true;
        Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false, delegate (object[] arg)
        {
            controller.OnClickAddFive();
            GlobalRunningData.isInAni = false;
        });
    }

    /// <summary>
    /// Colours each fee label red when that fee is more than num, the coin amount passed in, and
    /// white otherwise.
    /// </summary>
    public void UpdatePropAfford(int num)
    {
        txtUndoFee.color = model.curUndoFee > num ? Color.red : Color.white;
        txtSuperFee.color = model.curSuperFee > num ? Color.red : Color.white;
        txtSupplyFee.color = model.curSupplyFee > num ? Color.red : Color.white;
    }


    #endregion


    /// <summary>
    /// Swaps between the supply button and the add-five offer; both the offer and the end-game
    /// button stay hidden until the guide reaches add-five. Showing the offer refreshes its fee and
    /// plays H2.
    /// </summary>
    public void SetSupplyShow(bool showSupply)
    {
        if (!guide.NeedShowAddFive())
        {
            objAddFive.SetActive(false);
            btnEndGame.SetActive(false);
            return;
        }
        btnSupply.SetActive(showSupply);
        objAddFive.SetActive(!showSupply);
        if (!showSupply)
        {
            objFiveCoin.SetActive(true);
            SetSupplyFee(model.curSupplyFee);
            Singleton<SoundManager>.Instance.PlaySound(SoundName.H2);
        }
    }

    /// <summary>
    /// progress is the number of filled stars (0..3) and percent is the fill of the next bar. For
    /// progress=1, percent=0.4, bar 0 fills with star 0 lit, bar 1 tweens to 0.4, and stars 1..2 go
    /// dark with bar 2 at 0. At 3 the method returns after filling everything, which also keeps
    /// barArr[progress] in range.
    /// </summary>
    public void SetProgress(int progress, float percent)
    {
        // When the count rises, the star sound plays progress times, 0.2 s apart, counting from
        // the first star rather than from lastProgress.
        if (progress > lastProgress)
        {
            for (int i = 0; i < progress; i++)
            {
                Singleton<TimeManager>.Instance.AddOnceTimer(i * 0.2f, false, delegate (object[] x)
                {
                    Singleton<SoundManager>.Instance.PlaySound("U6");
                });
            }
        }
        lastProgress = progress;
        for (int i = 0; i < progress; i++)
        {
            barArr[i].DOFillAmount(1f, fillSpeed);
            brightArr[i].SetActive(true);
            starBArr[i].SetActive(true);
        }
        if (progress == 3)
        {
            return;
        }
        barArr[progress].DOFillAmount(percent, fillSpeed);
        for (int i = progress; i < 3; i++)
        {
            brightArr[i].SetActive(false);
            starBArr[i].SetActive(false);
        }
        for (int i = progress + 1; i < 3; i++)
        {
            barArr[i].fillAmount = 0f;
        }
    }

    /// <summary>
    /// If the player owns undo items, the coin fee is hidden and "FREE x n" is shown instead;
    /// otherwise the coin fee is shown.
    /// </summary>
    public void SetUndoFee(int num)
    {
        if (SingletonManager<OwnManager>.Instance.GetOwn("ownitem_undo") > 0)
        {
            this.objUndoFeeG.SetActive(false);
            txtUndoFree.gameObject.SetActive(true);
            txtUndoFree.text = string.Format("FREE x {0}", SingletonManager<OwnManager>.Instance.GetOwn("ownitem_undo"));
            return;
        }
        this.objUndoFeeG.SetActive(true);
        txtUndoFree.gameObject.SetActive(false);
        SetFee(this.txtUndoFee, num);
    }

    /// <summary>
    /// If the player owns wild items, a free count is shown in place of the coin fee, as in
    /// SetUndoFee.
    /// </summary>
    public void SetSuperFee(int num)
    {
        if (SingletonManager<OwnManager>.Instance.GetOwn("ownitem_wild") > 0)
        {
            this.objSuperFeeG.SetActive(false);
            this.txtSuperFree.gameObject.SetActive(true);
            this.txtSuperFree.text = string.Format("FREE x {0}", SingletonManager<OwnManager>.Instance.GetOwn("ownitem_wild"));
        }
        else
        {
            this.objSuperFeeG.SetActive(true);
            this.txtSuperFree.gameObject.SetActive(false);
            this.SetFee(this.txtSuperFee, num);
        }
    }

    /// <summary>
    /// If the player owns add-five items, a free count is shown in place of the coin fee, as in
    /// SetUndoFee.
    /// </summary>
    public void SetSupplyFee(int num)
    {
        if (SingletonManager<OwnManager>.Instance.GetOwn("ownitem_addfive") > 0)
        {
            this.objSupplyFeeG.SetActive(false);
            this.txtSupplyFree.gameObject.SetActive(true);
            this.txtSupplyFree.text = string.Format("FREE x {0}", SingletonManager<OwnManager>.Instance.GetOwn("ownitem_addfive"));
        }
        else
        {
            this.objSupplyFeeG.SetActive(true);
            this.txtSupplyFree.gameObject.SetActive(false);
            this.SetFee(this.txtSupplyFee, num);
        }
    }

    /// <summary>
    /// Writes the fee and turns the label red when the player's coins are below it.
    /// </summary>
    public void SetFee(Text txt, int num)
    {
        if (SingletonManager<CoinManager>.Instance.GetCoin() < num)
        {
            txt.color = Color.red;
        }
        txt.text = num.ToString();
    }

    /// <summary>
    /// Destroys every lock and cloud under the lock area, walking from the last child down.
    /// </summary>
    public void ClearLock()
    {
        for (int i = transLockArea.childCount - 1; i >= 0; i--)
        {
            GameObject go = transLockArea.GetChild(i).gameObject;
            Destroy(go);
        }
    }

    /// <summary>
    /// Rebuilds the lock area: for each lock, a lock item at its x and a cloud beside it, both
    /// stored under the lock's key. A Left lock's cloud pivots on its right edge and sits 50 to the
    /// left, so posX 300 puts it at 250, extending left. A Right lock's cloud pivots left at
    /// posX+50. Only locks listed in workingLocks are set to work.
    /// </summary>
    public void RenderLock(Dictionary<int, GameLock> dic, List<int> workingLocks)
    {
        ClearLock();
        lockDic = new Dictionary<int, LockItem>();
        cloundDic = new Dictionary<int, GameObject>();
        foreach(KeyValuePair<int, GameLock> kv in dic)
        {
            GameObject go = Instantiate(lockPrefab);
            go.InitParent(transLockArea);
            go.transform.SetLocalPosX(kv.Value.posX);
            LockItem li = go.GetComponent<LockItem>();
            li.Init(kv.Value);
            lockDic.Add(kv.Key, li);

            int cloudOffsetLocal = (kv.Value.lockDir == LockDir.Left ? 1 : 0);
            GameObject cloudGo = Instantiate(cloudPrefab);
            cloudGo.InitParent(transLockArea);
            cloudGo.GetComponent<RectTransform>().pivot = new Vector2(cloudOffsetLocal, 0.5f);
            int cloudOffsetPos = (kv.Value.lockDir == LockDir.Left ? -50 : 50);
            cloudGo.transform.SetLocalPosX(kv.Value.posX + cloudOffsetPos);
            cloundDic.Add(kv.Key, cloudGo);

            li.SetWork(workingLocks.Contains(kv.Key));
        }
    }

    /// <summary>
    /// After 0.5 s, opens item itemIndex of the lock. When that was the lock's last item, its cloud
    /// grows to 1.2x and fades over one second with isLockBroken set. Then the lock controller
    /// refreshes and the model rechecks bonuses. lockIndex must be a key given to RenderLock.
    /// </summary>
    public void UnLock(int lockIndex, int itemIndex)
    {
        Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false, delegate (object[] x)
        {
            bool isLast = lockDic[lockIndex].UnLock(itemIndex);
            if (isLast)
            {
                GameObject clGo = cloundDic[lockIndex];
                clGo.transform.DOScale(1.2f * Vector3.one, 1f);
                GlobalRunningData.isLockBroken = true;
                clGo.GetComponent<Image>().DOFade(0f, 1f).OnComplete(delegate ()
                {
                    EventSingleton<LockController>.Instance.Refresh();
                    GlobalRunningData.isLockBroken = false;
                    model.CheckBonusWithoutF(null);
                });
            }
        });
    }

    /// <summary>
    /// World position of one item on a rendered lock; it throws if lockIndex wasn't rendered.
    /// </summary>
    public Vector3 GetLockPos(int lockIndex, int itemIndex)
    {
        return lockDic[lockIndex].GetItemPos(itemIndex);
    }

    /// <summary>
    /// Plays the super prop. The wild runs for 0.75 s, flies to 2 units above the core card in 0.5
    /// s, fades while dropping back to local y 0, and then the core card turns super. isInAni and
    /// inPropAni block input for the whole sequence. The wild is reset to its resting local
    /// position so it is ready for the next use.
    /// </summary>
    public void StartSuperAnimation()
    {
        GlobalRunningData.isInAni = true;
        GlobalRunningData.inPropAni = true;
        transWild.gameObject.SetActive(true);
        wildAnimator.Play("run");
        imgWildMat.DOColor(Color.white, 0.33f);
        Singleton<TimeManager>.Instance.AddOnceTimer(0.75f, false, delegate (object[] x)
        {
            transWild.DOMove(imgCurCard.transform.position + new Vector3(0f,2f,0f), 0.5f).OnComplete(delegate ()
            {
                imgWildMat.DOColor(GameConstants.TRANSPARENT_COLOR, 0.45f);
                Singleton<TimeManager>.Instance.AddOnceTimer(0.2f, false, delegate (object[] y)
                {
                    Singleton<SoundManager>.Instance.PlaySound("S15");
                });
                transWild.DOLocalMoveY(0f, 0.3f).SetDelay(0.2f).OnComplete(delegate ()
                {
                    model.curCoreCard.SetSuper();
                    RefreshCoreCard(ResourceDef.CARD_FACE_SUPER);
                    transWild.gameObject.SetActive(false);
                    wildAnimator.Play("idle");
                    transWild.localPosition = new Vector3(195.3f, 36.4f, 0);
                    GlobalRunningData.isInAni = false;
                    GlobalRunningData.inPropAni = false;
                });
            });
        });
    }

    /// <summary>
    /// Shows a floating "+num" label at a world position, with " x 2" added when doubled, and
    /// returns it to the pool after one second.
    /// </summary>
    public void AddCoins(Vector3 pos, int num, bool needDouble)
    {
        GameObject go = SingletonManager<ObjectPool>.Instance.GetObject("Item/AddCoin");
        go.InitParent(objFrontPanel);
        go.transform.position = pos;
        if (!needDouble)
        {
            go.GetChildComponent<Text>("Num").text = num.ToString();
        }
        else
        {
            go.GetChildComponent<Text>("Num").text = string.Format("{0} x 2", num);
        }
        Singleton<TimeManager>.Instance.AddOnceTimer(1f, false, delegate (object[] x)
        {
            SingletonManager<ObjectPool>.Instance.RecyleObject("Item/AddCoin", go);
        });
    }

    /// <summary>
    /// Reveals the super button and opens guide step 7.
    /// </summary>
    public void ShowSuperFistly()
    {
        this.objSuper.SetActive(true);
        this.guide.ShowView(7);
    }

    public void SetHandGuide(bool show)
    {
        this.objHand.SetActive(show);
    }

    /// <summary>
    /// Places the hand pointer 0.5 world units right of and below pos, then shows it.
    /// </summary>
    public void ShowHandGuide(Vector3 pos)
    {
        this.objHand.transform.position = new Vector3(pos.x + 0.5f, pos.y- 0.5f, pos.z);
        this.SetHandGuide(true);
    }

    public void BombBlow()
    {
        objBombBlow.SetActive(true);
    }

    public override string GetViewPath()
    {
        return "Prefab/View/GameView";
    }

    public override Layer GetLayer()
    {
        return Layer.Second;
    }

}
