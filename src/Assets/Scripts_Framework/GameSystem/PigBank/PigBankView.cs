/*
 * Shows the piggy bank dialog. RefreshView reads fill state, current and max coins, price and free
 * status from the shared PigBankModel and lays out the body, progress bar and buttons from them.
 * Pressing Open on a full bank either runs OpenPiggy directly when the model reports it free, or
 * raises BuyPiggy and waits for an outside call to OpenPiggy or BuyFail. OpenPiggy records the
 * open in the model, then uses timers to play sounds, fly coins that credit the player, and
 * release the click lock. The inAni flag blocks the buttons while a purchase or the opening
 * animation runs, and closing plays DialogOut before UIManager hides the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class PigBankView : UIBase
{
    private PigBankModel model;

    private const string CONTENT_NOT_FULL = "Collect more coins to open it!";
    private const string CONTENT_FULL = "The piggy bank is FULL!\nBreak the piggy bank now to get rewards!";
    private const string CONTENT_FIRST = "You've got a Piggy Bank!";

    private GameObject objBtnOK;
    private Image imgBar;
    private GameObject objRule;
    private GameObject objBtnOpen;
    private GameObject objBtnClose;
    private GameObject objPig;

    private Text txtMaxNum;
    private GameObject objCurNum;
    private Text txtCurNum;

    private Text txtPrice;
    private GameObject objBtnHelp;
    private GameObject objBtnRuleMask;
    private Text txtContent;

    private Animator aniPig;
    private Animator rootAnimator;

    private Text txtFree;
    private GameObject objFree;
    private Text txtCoins;
    private GameObject objFull;
    private Transform objCoin04;
    private GameObject[] objCoins;
    private Vector3[] objCoinsPos;
    private GameObject objCoinIcon;

    private GameObject objBtnCloseRule;
    private GameObject objProgressBar;
    private GameObject objExplain;

    /// <summary>
    /// Caches the model's fill state; OnShow and RefreshView both reread it.
    /// </summary>
    private bool isFull;
    /// <summary>
    /// Set when Open is pressed and cleared only by the 3.67 second timer in OpenPiggy or by
    /// BuyFail; while it is true, OK, Open, Close and Help clicks are ignored.
    /// </summary>
    private bool inAni = false;

    private int showFrom;
    /// <summary>
    /// True once a paid open has gone through during this showing; DoAnimationOut then reports stay
    /// code "3".
    /// </summary>
    private bool hasBuy = false;
    private int openTimes;

    /// <summary>
    /// Local copy of the saved flag. It stays false through the first showing even after
    /// RefreshView saves true, so the intro text remains until OK is pressed.
    /// </summary>
    private bool hasEverShown;

    public override void OnInit()
    {
        base.OnInit();

        objBtnOK = Root.FindChild("Body/BtnGroups/BtnOK");
        UITrigger.Get(objBtnOK, true).onClick = OnClickBtnOK;

        imgBar = Root.GetChildComponent<Image>("Body/ProgressBar/Bar");

        objRule = Root.FindChild("Rule");

        objBtnOpen = Root.FindChild("Body/BtnGroups/BtnOpen");
        UITrigger.Get(objBtnOpen, true).onClick = OnClickBtnOpen;

        objBtnClose = Root.FindChild("Body/BtnGroups/BtnClose");
        UITrigger.Get(objBtnClose, true).onClick = OnClickBtnClose;

        objPig = Root.FindChild("Body/Pig");

        objCurNum = Root.FindChild("Body/ProgressBar/Cur");
        txtMaxNum = Root.GetChildComponent<Text>("Body/ProgressBar/Max/MaxNum");
        txtCurNum = Root.GetChildComponent<Text>("Body/ProgressBar/Cur/CurNum");

        txtPrice = Root.GetChildComponent<Text>("Body/BtnGroups/BtnOpen/Price");

        objBtnHelp = Root.FindChild("Body/BtnHelp");
        UITrigger.Get(objBtnHelp, true).onClick = OnClickBtnHelp;

        objBtnRuleMask = Root.FindChild("Rule/BtnRuleMask");
        UITrigger.Get(objBtnRuleMask, true).onClick = OnClickBtnRuleMask;

        txtContent = Root.GetChildComponent<Text>("Body/Content");
        aniPig = objPig.GetComponent<Animator>();
        rootAnimator = Root.GetComponent<Animator>();

        txtFree = Root.GetChildComponent<Text>("Body/BtnGroups/BtnOpen/Free/Free");
        objFree = Root.FindChild("Body/BtnGroups/BtnOpen/Free");

        txtCoins = Root.GetChildComponent<Text>("Body/Pig/Button/Coins");
        objFull = Root.FindChild("Body/Pig/Pig/Full");

        objBtnCloseRule = Root.FindChild("Rule/BtnCloseRule");
        UITrigger.Get(objBtnCloseRule, true).onClick = OnClickBtnRuleMask;

        objProgressBar = Root.FindChild("Body/ProgressBar");
        objExplain = Root.FindChild("Body/Explain");

        // The children of Coin04 are the coins that fly out on opening; their start positions are
        // stored so OpenPiggy can put them back before each flight.
        objCoin04 = Root.FindChild("Body/Pig/Coin04").transform;
        objCoins = new GameObject[objCoin04.childCount];
        objCoinsPos = new Vector3[objCoin04.childCount];
        for (int i = 0; i < objCoin04.childCount; i++)
        {
            objCoins[i] = objCoin04.GetChild(i).gameObject;
            objCoinsPos[i] = objCoins[i].transform.localPosition;
        }
        objCoinIcon = Root.FindChild("Body/CoinIcon");

        model = Singleton<PigBankModel>.Instance;
    }

    public override void OnShow(object param = null)
    {
        base.OnShow(param);

        // param must be a boxed int, because the unboxing cast throws on null or any other type;
        // the value is sent with the pay stats.
        showFrom = (int)param;

        // Resets per-showing state so a lock or purchase from an earlier showing does not carry
        // over.
        inAni = false;
        hasBuy = false;

        aniPig.SetBool("full", true);

        isFull = model.GetIsFull();
        openTimes = model.GetOpenTimes();

        hasEverShown = GameData.GetInstance().GetBool("pig_has_ever_shown", false);

        // A full bank starts on the Pig3 animation, any other state on Pig1.
        if (isFull)
        {
            aniPig.Play("Pig3");
        }
        else
        {
            aniPig.Play("Pig1");
        }

        RefreshView();

        StaticsUploader.Upload103("tripeaks_piggy_show", (model.GetOpenTimes() + 1).ToString(), GlobalRunningData.piggyShowFrom.ToString(), GlobalRunningData.lastPlayLv.ToString());
    }

    private void RefreshView()
    {
        isFull = model.GetIsFull();
        // Price, free percent and the coin total on the pig are written only when full, since only
        // then are Open and its labels shown.
        if (isFull)
        {
            txtContent.text = CONTENT_FULL;
            txtPrice.text = model.GetCurPrice();

            txtFree.text = model.GetCurFreePercent();
            txtCoins.text = model.GetCurMaxNum().ToString();
        }
        else
        {
            txtContent.text = CONTENT_NOT_FULL;
        }

        objBtnOK.SetActive(!isFull);
        objBtnOpen.SetActive(isFull);
        // The free badge appears only on a full bank that is not free to open.
        objFree.SetActive(isFull && !model.GetIsFree());
        objCurNum.SetActive(!isFull);

        objFull.SetActive(isFull);

        // The saved flag is written on the first showing, but local hasEverShown is still false
        // here, so the first-show text replaces the content and the explanation shows in place of
        // the progress bar.
        if (!hasEverShown)
        {
            GameData.GetInstance().SetBool("pig_has_ever_shown", true);
            txtContent.text = CONTENT_FIRST;
        }

        objProgressBar.SetActive(hasEverShown);
        objExplain.SetActive(!hasEverShown);

        int max = model.GetCurMaxNum();
        int cur = model.GetCurNum();

        txtMaxNum.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(max);
        txtCurNum.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(cur);

        // Fill fraction. The marker moves across a 600-unit span centred on zero, e.g. cur 500 of
        // max 2000 gives 0.25 and X = -300 + 150 = -150.
        float percent = cur * 1f / max;
        imgBar.fillAmount = percent;

        objCurNum.transform.SetLocalPosX(-300f + 600 * percent);
    }

    private void OnClickBtnOK(GameObject obj)
    {
        if (inAni)
        {
            return;
        }

        // On the first showing, the first OK press only switches to the normal layout instead of
        // closing.
        if(!hasEverShown)
        {
            hasEverShown = true;
            RefreshView();
            return;
        }

        DoAnimationOut();
    }

    private void OnClickBtnOpen(GameObject obj)
    {
        if (inAni)
        {
            return;
        }

        // Locks input before the branch; on the paid path the lock stays until the purchase flow
        // calls OpenPiggy or BuyFail.
        inAni = true;

        StaticsUploader.Upload103("tripeaks_piggy_click", (openTimes + 1).ToString(), GlobalRunningData.piggyFullShowFrom.ToString(), GlobalRunningData.lastPlayLv.ToString());

        // A free open skips the store and pays out Max_Num[0] at once.
        if(model.GetIsFree())
        {
            OpenPiggy(model.Max_Num[0]);
        }
        else
        {
            // The current open count goes out with the event; ShopController subtracts one before
            // passing it to the model.
            EventSingleton<EventManager>.Instance.dispatchEvent<int>(EventName.BuyPiggy, model.GetOpenTimes());
            StaticsUploader.Upload103("tripeaks_pay_click", (openTimes + 13).ToString(), showFrom.ToString(), GlobalRunningData.lastPlayLv.ToString());
        }              
    }

    private void OnClickBtnClose(GameObject obj)
    {
        if (inAni)
        {
            return;
        }

        DoAnimationOut();
    }

    private void OnClickBtnHelp(GameObject obj)
    {
        if (inAni)
        {
            return;
        }

        objRule.SetActive(true);
    }

    /// <summary>
    /// Used by both the rule mask and the rule close button, and not blocked by inAni.
    /// </summary>
    private void OnClickBtnRuleMask(GameObject obj)
    {
        objRule.SetActive(false);
    }

    public void OpenPiggy(int coins)
    {
        // 0  First buy , 1... buy piggybank
        if(model.GetOpenTimes() > 0)
        {
            // An open count above zero, read before OpenOneTime runs, marks this open as paid, so
            // the buy stats are sent and hasBuy makes the close report code "3".
            hasBuy = true;
            StaticsUploader.Upload103("tripeaks_piggy_buy", GlobalRunningData.buyDefinitionId, GlobalRunningData.piggyFullShowFrom.ToString(), GlobalRunningData.lastPlayLv.ToString());
            StaticsUploader.Upload103("tripeaks_pay_buy", (openTimes + 13).ToString(), showFrom.ToString(), GlobalRunningData.lastPlayLv.ToString());
        }

        // The model is updated before RefreshView so the view shows the bank after opening;
        // UpdatePiggyState then tells other listeners.
        model.OpenOneTime();
        RefreshView();

        aniPig.Play("Pig4");
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.UpdatePiggyState);

        // Releases the click lock 3.67 seconds after opening, later than the coin flight at 1.5
        // seconds and the last sound at 2.5 seconds.
        Singleton<TimeManager>.Instance.AddOnceTimer(3.67f, false,
            (object[] x) => 
            {
                inAni = false;
            });

        // Puts the coins back at their stored positions and makes them opaque, since an earlier
        // flight left them moved and faded.
        for (var i = 0; i < objCoins.Length; i++)
        {
            objCoins[i].transform.localPosition = objCoinsPos[i];
            objCoins[i].SetAlpha(1.0f);
        }

        Singleton<TimeManager>.Instance.AddOnceTimer(1.5f, false,
            (object[] x) =>
            {
                for (var i = 0; i < objCoins.Length; i++)
                {
                    // Copies the coin into a local so each completion callback fades its own
                    // object rather than reading the shared loop variable.
                    GameObject coin = objCoins[i];
                    GlobalRunningData.tweenManager.HarvestCoinFly(coin, i+ 1, objCoinIcon, ()=> 
                    {
                        coin.SetAlpha(0.0f);
                        // Each arriving coin credits coins / 10 with integer division, e.g. 2500
                        // gives 250 per coin.
                        SingletonManager<CoinManager>.Instance.AddCoin(coins / 10);
                    });
                }
            });
        Singleton<TimeManager>.Instance.AddOnceTimer(2.5f, false,
            (object[] x) =>
            {
                Singleton<SoundManager>.Instance.PlaySound("S5");
            });
        // The sound cues play at 0.5 s (U4), 1.37 s (U3) and 2.5 s (S5) after opening.
        Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false,
            (object[] x) =>
            {
                Singleton<SoundManager>.Instance.PlaySound("U4");
            });
        Singleton<TimeManager>.Instance.AddOnceTimer(1.37f, false,
            (object[] x) =>
            {
                Singleton<SoundManager>.Instance.PlaySound("U3");
            });
    }

    /// <summary>
    /// Called from outside when a paid open does not go through; clearing inAni lets the buttons
    /// respond again with no payout.
    /// </summary>
    public void BuyFail()
    {
        inAni = false;
    }

    private void DoAnimationOut()
    {
        // Stay code for the close stat: "3" after a paid open in this showing, "2" when the bank
        // is still full, "1" otherwise.
        string stayTime = string.Empty;
        if (hasBuy)
        {
            stayTime = "3";
        }
        else
        {
            stayTime = model.GetIsFull() ? "2" : "1";
        }

        StaticsUploader.Upload103("tripeaks_piggy_close", (openTimes + 1).ToString(), stayTime, string.Empty);

        rootAnimator.Play("DialogOut");
        // The hide waits 0.5 seconds so the DialogOut animation can play first.
        Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false,
            (object[] x) =>
            {
                Singleton<UIManager>.Instance.HideView(View.PigBankView);
            });
    }

    public override string GetViewPath()
    {
        return "Prefab/View/PigBankView";
    }

    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }




}
