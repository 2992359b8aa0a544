/*
 * Shows the daily login reward panel: it greys out the days already claimed, highlights today's
 * slot, then plays the claim animation and grants the reward. OnInit caches child objects, the
 * coin prefab and the coin target position. OnShow picks today's slot from the controller's
 * dayIndex and stores its images in fields that GetRewardDetail later animates. The Collect, OK
 * and Double buttons all go to controller.GetReward, Double only after a reward video.
 * GetRewardDetail then either flies coins to the target or shows an item reward, and
 * AnimationFinish clears the dialog flag and hides the view.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 每日奖励
public class DailyLoginView : UIBase
{
    GameObject objBtnCollect;
    GameObject objBtnDouble;
    Transform objContent;
    GameObject objBtnOK;
    GameObject objReward;
    Image imgwnp;
    Text txtRewardNumText;
    DailyLoginController controller;
    GameObject todayObj;//当天obj
    Image imgBg;//底下的框
    Image imgDayHead;
    GameObject objBorder;
    Image imgHook;

    GameObject coinPrefab;

    Vector3 vecDes;
    Color passColor;
    /// <summary>
    /// Set when GetRewardDetail starts; both click handlers return early while it is true, so the
    /// reward cannot be claimed again during the animation.
    /// </summary>
    bool inAni = false;

    /// <summary>
    /// Local slots around today's slot where coins first land; DoCoinAnimation uses the first count
    /// entries, so its count may not exceed the ten added in OnInit.
    /// </summary>
    List<Vector3> coinPosList = new List<Vector3>();

    public DailyLoginView()
    {
    }

    public override void OnInit()
    {
        base.OnInit();

        controller = DailyLoginController.Instance;

        objContent = Root.FindChild("Body/Content").transform;
        objBtnOK = Root.FindChild("Body/BtnGroup/BtnOK");
        // The OK button, shown on the last day, claims the same way as Collect.
        UITrigger.Get(objBtnOK).onClick = OnClickBtnCollect;

        objBtnCollect = Root.FindChild("Body/BtnGroup/BtnCollect");
        UITrigger.Get(objBtnCollect).onClick = OnClickBtnCollect;

        objReward = Root.FindChild("Body/Reward");
        objBtnDouble = Root.FindChild("Body/BtnGroup/BtnDouble");
        UITrigger.Get(objBtnDouble).onClick = OnClickBtnDouble;

        imgwnp = Root.GetChildComponent<Image>("Body/Reward/wnp");

        txtRewardNumText = Root.GetChildComponent<Text>("Body/Reward/Text");

        coinPrefab = ResourceManager.LoadPrefab("Prefab/Item/RewardCoin");

        passColor = new Color(0.5f, 0.5f, 0.5f);

        coinPosList.Add(new Vector3(-129, -42));
        coinPosList.Add(new Vector3(-62, -22));
        coinPosList.Add(new Vector3(32, -11));
        coinPosList.Add(new Vector3(39, -122));
        coinPosList.Add(new Vector3(132, -67));

        coinPosList.Add(new Vector3(-81, -2));
        coinPosList.Add(new Vector3(-36, -52));
        coinPosList.Add(new Vector3(0, -112));
        coinPosList.Add(new Vector3(66, -82));
        coinPosList.Add(new Vector3(119, -18));

        // A world position, so coins fly there with DOMove rather than DOLocalMove.
        vecDes = Root.FindChild("Des").transform.position;
    } 

    public override void OnShow(object param = null)
    {
        // dayIndex 6 is the last slot: only OK is offered there, with no doubling; on earlier days
        // Collect and Double both show.
        objBtnOK.SetActive(controller.dayIndex == 6);
        objBtnDouble.SetActive(controller.dayIndex < 6);
        objBtnCollect.SetActive(controller.dayIndex < 6);

        GameObject dayObj;
        // Every day before today is greyed and its hook shown at full size; for example, dayIndex
        // 3 greys children 0, 1 and 2 and marks child 3 as today.
        for (int i = 0; i < controller.dayIndex; i++)
        {
            dayObj = objContent.GetChild(i).gameObject;
            dayObj.GetChildComponent<Image>("Title").color = passColor;
            dayObj.GetChildComponent<Image>("Bg").color = passColor;
            dayObj.GetChildComponent<Image>("Hook").color = Color.white;
            dayObj.FindChild("Hook").transform.localScale = Vector3.one;
        }

        // Past the last slot there is no today to mark, so the today fields are not set.
        if (controller.dayIndex > 6)
            return;
        todayObj = objContent.GetChild(controller.dayIndex).gameObject;
        objBorder = todayObj.FindChild("Border");
        imgBg = todayObj.GetChildComponent<Image>("Bg");
        imgDayHead = todayObj.GetChildComponent<Image>("Title");
        imgHook = todayObj.GetChildComponent<Image>("Hook");
        objBorder.SetActive(true);
    }

    private void OnClickBtnCollect(GameObject obj)
    {
        if (inAni)
            return;
        objBtnCollect.GetComponent<Image>().color = passColor;
        objBtnOK.GetComponent<Image>().color = passColor;
        GetReward(false);
    }

    private void OnClickBtnDouble(GameObject obj)
    {
        if (inAni)
            return;

        // Without a ready video a dialog is shown and the button stays clickable, since it is only
        // greyed after this check.
        if (!MyAdManager.Instance.IsRewardVidieoReady())
        {
            CommonDialogController.Instance.ShowOneDialog("CONNECT FAIL", "Please connect to the internet and \ntry again");
            return;
        }

        objBtnDouble.GetComponent<Image>().color = passColor;
        // GetReward(true) runs only when the controller invokes this callback.
        controller.OnWatchVideo(delegate () { GetReward(true); });
    }

    private void GetReward(bool needDouble)
    {
        controller.GetReward(needDouble);
    }

    /// <summary>
    /// Expects OnShow to have set todayObj, imgBg, imgDayHead and imgHook for the current day. At 0
    /// s the border hides and the background and title grow to 1.1 over 0.17 s, then shrink back
    /// and turn grey. At 0.3 s the hook pops to 1.3 and back, and the reward is granted.
    /// </summary>
    public void GetRewardDetail(DailyRewardData rewardData, bool needDouble)
    {
        inAni = true;

        todayObj.FindChild("Border").SetActive(false);
        imgBg.transform.DOScale(1.1f * Vector3.one, 0.17f);

        imgDayHead.transform.DOScale(1.1f * Vector3.one, 0.17f).OnComplete(delegate ()
        {
            imgBg.transform.DOScale(1 * Vector3.one, 0.17f);
            imgBg.DOColor(passColor, 0.17f);
            imgDayHead.transform.DOScale(1 * Vector3.one, 0.17f);
            imgDayHead.DOColor(passColor, 0.17f);
        });

        // getNum feeds only the item branch, where rewardNum 3 doubled shows x6 and adds 6 items;
        // coin rewards reach twice the amount by running a second coin batch instead.
        int getNum = needDouble ? rewardData.rewardNum * 2 : rewardData.rewardNum;

        TimeManager.Instance.AddOnceTimer(0.3f, false, delegate (object[] x)
        {
            imgHook.DOColor(Color.white, 0.17f);
            imgHook.transform.DOScale(1.3f * Vector3.one, 0.17f).OnComplete(delegate ()
            {
                imgHook.transform.DOScale(1 * Vector3.one, 0.17f);
            });

            if (rewardData.rewardType == 0)
            {
                // Before the last day, a doubled claim runs two five-coin batches 0.7 s apart,
                // each adding rewardNum, and only the second closes the view; a normal claim runs
                // one batch that closes it. The last day runs a single ten-coin batch of
                // rewardNum.
                if (controller.dayIndex < 6)
                {
                    DoCoinAnimation(5, rewardData.rewardNum, !needDouble);
                    if (needDouble)
                    {
                        TimeManager.Instance.AddOnceTimer(0.7f, false, delegate (object[] y)
                        {
                            DoCoinAnimation(5, rewardData.rewardNum, true);
                        });
                    }
                }
                else
                {
                    DoCoinAnimation(10, rewardData.rewardNum, true);
                }
            }
            else
            {
                // rewardType 1 grants freeplay items and any other non-zero type grants wilds; the
                // view closes 2 s later.
                imgwnp.sprite = ResourceManager.LoadSprite(string.Format("Sprites/Game/reward{0}", rewardData.rewardType));
                txtRewardNumText.text = string.Format("x{0}", getNum);
                if (rewardData.rewardType == 1)
                {
                    OwnManager.Instance.AddOwn("ownitem_freeplay", getNum);
                }
                else
                {
                    OwnManager.Instance.AddOwn("ownitem_wild", getNum);
                }
                objReward.SetActive(true);

                TimeManager.Instance.AddOnceTimer(2, false, delegate (object[] y)
                {
                    AnimationFinish();
                });
            }
        });
    }

    /// <summary>
    /// Each coin fades in while moving to its slot over 0.7 s, then after 0.1 s flies to vecDes in
    /// 0.5 + 0.1·i s. The last coin therefore lands last (0.9 s for five coins, 1.4 s for ten), and
    /// it is the one that may call AnimationFinish.
    /// </summary>
    private void DoCoinAnimation(int count, int getNum, bool needCallback)
    {
        TimeManager.Instance.AddOnceTimer(1.3f, false, delegate (object[] y)
        {
            SoundManager.Instance.PlaySound("S5");
        });

        for (int i = 0; i < count; i++)
        {
            GameObject objCoin = Object.Instantiate(coinPrefab);
            objCoin.InitParent(todayObj.transform);

            Vector3 posDes = coinPosList[i];
            // Copied per iteration so each closure keeps its own index rather than the final loop
            // value.
            int order = i;
            float time = 0.5f + 0.1f * i;

            objCoin.transform.DOLocalMove(posDes, 0.7f);
            objCoin.GetComponent<Image>().DOFade(1, 0.7f).OnComplete(delegate ()  {
                objCoin.transform.DOMove(vecDes, time).SetDelay(0.1f).OnComplete(delegate ()
                {
                    // Integer share per coin: rewardNum 100 over 5 coins adds 20 on each arrival.
                    CoinManager.Instance.AddCoin(getNum / count);
                    objCoin.SetActive(false);
                    if (needCallback)
                    {
                        if (order == count - 1)
                        {
                            AnimationFinish();
                        }
                    }
                });
            });
        }
    }

    private void AnimationFinish()
    {
        // Cleared before hiding so other code reading the flag sees the daily dialog as closed.
        GlobalRunningData.inDailyDialog = false;
        UIManager.Instance.HideView(View.DailyLoginView);
    }

    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }

    public override string GetViewPath()
    {
        return "Prefab/View/DailyLoginView";
    }
}
