/*
 * Shows the coin balance on the fourth layer and animates gains. AddCoin first shows the balance
 * minus the gain, then counts up in five steps 0.1 s apart before settling on the real balance.
 * Every SetCoin also dispatches the amount so prop affordability can refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CoinView : UIBase
{
    private int curCoin;

    //组件
    private Text txtCoinNum;

    public override void OnInit()
    {
        base.OnInit();
        txtCoinNum = ExtendFun.GetChildComponent<Text>(Root, "Top/CoinGroup/CoinNum");
    }

    public override void OnShow(object param = null)
    {
        curCoin = SingletonManager<CoinManager>.Instance.GetCoin();
        txtCoinNum.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(curCoin);
    }

    public void AddCoin(int num)
    {
        SetCoin(SingletonManager<CoinManager>.Instance.GetCoin() - num);

        // Stops every coroutine on the shared CoroutineManager, so a new gain cancels any count-up
        // still running, and any other coroutine running there too.
        SingletonManager<CoroutineManager>.Instance.StopAllCoroutines();
        SingletonManager<CoroutineManager>.Instance.StartCoroutine(IAddCoin(num));
    }

    IEnumerator IAddCoin(int num)
    {
        if (num < 5)
        {
            SetCoin(SingletonManager<CoinManager>.Instance.GetCoin());
            yield return null;
        }

        int addTime = 0;
        // Integer division: a gain of 12 adds 2 five times, and the final SetCoin shows the exact
        // balance, which covers the remainder.
        int addPer = num / 5;

        while (addTime < 5)
        {
            addTime++;

            curCoin += addPer;
            txtCoinNum.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(curCoin);

            yield return new WaitForSeconds(0.1f);
        }

        SetCoin(SingletonManager<CoinManager>.Instance.GetCoin());
        yield return null;
    }

    public void SetCoin(int num)
    {
        curCoin = num;
        txtCoinNum.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(num);

        //通知刷新道具
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.UpdatePropAfford, num);
    }

    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }

    public override string GetViewPath()
    {
        return "Prefab/View/CoinView";
    }
}
