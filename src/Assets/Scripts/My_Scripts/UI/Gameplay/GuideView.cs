/*
 * Shows one step of the guide, chosen by the integer passed to OnShow. OnInit runs once to cache
 * the child objects and collect the tips in their child order. OnShow turns on only the chosen
 * tip. For indices in showHoleArr it centres the hole and Area on a position read from the
 * controller and sets GlobalRunningData.inGuideMask. A click on the tips group hides the view and
 * then invokes the controller's callback, and OnHide clears the flag.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GuideView : UIBase
{
    private GuideController controller;
    private GameObject objHole;                                     //镂空图洞
    private GameObject objTipsGroup;                                //提示集合
    private Transform objArea;                                      //镂空的位置
    private Image imgBg;

    private GuideHole hole;                                         //镂空设置脚本
    private GameObject[] tipArr;
    private GameObject curShowTip;

    /// <summary>
    /// Each index listed here has its own case in the switch in OnShow; an index without a case
    /// falls to the default centre of zero.
    /// </summary>
    private int[] showHoleArr = new int[] { 1, 2, 5, 6, 7, 10, 11 };
    /// <summary>
    /// Indices whose tips-group image is drawn as the background; none of them also opens a hole.
    /// </summary>
    private int[] showBgMask = new int[] { 3, 4, 8, 9 };

    public override void OnInit()
    {
        controller = EventSingleton<GuideController>.Instance;
        objHole = ExtendFun.FindChild(Root, "Hole");
        hole = objHole.GetComponent<GuideHole>();
        // Called here so holeMat is set before OnShow calls SetCenter.
        hole.Init();
        objTipsGroup = ExtendFun.FindChild(Root, "TipsGroup");
        UITrigger.Get(objTipsGroup, false).onClick = OnClickBg;
        imgBg = objTipsGroup.GetComponent<Image>();
        objArea = ExtendFun.FindChild(Root, "Area").transform;
        // A tip's position in this array is its child order under TipsGroup, which is the index
        // OnShow expects.
        tipArr = new GameObject[objTipsGroup.transform.childCount];
        for (int i = 0; i < objTipsGroup.transform.childCount; i++)
        {
            tipArr[i] = objTipsGroup.transform.GetChild(i).gameObject;
        }
    }

    public override void OnShow(object param = null)
    {
        base.OnShow(param);
        // param must be a boxed int. A null or another type fails this cast, and an index at or
        // past tipArr.Length fails at tipArr[tempIndex].
        int tempIndex = (int)param;
        for (int i = 0; i < tipArr.Length; i++)
        {
            tipArr[i].SetActive(false);
        }
        curShowTip = tipArr[tempIndex];
        curShowTip.SetActive(true);
        bool needShowHole = IsItemInArr(showHoleArr, tempIndex);
        if (needShowHole)
        {
            GlobalRunningData.inGuideMask = true;               //参数不需要，目前是用来处理强制隐藏某些屏蔽的盒子
            Vector2 tempVec;
            switch (tempIndex)
            {
                case 1:
                    tempVec = controller.undoVec;
                    break;
                case 2:
                    tempVec = controller.supplyVec;
                    break;
                case 5:
                    tempVec = controller.harvestVec;
                    break;
                case 6:
                    tempVec = controller.map5Vec;
                    break;
                case 7:
                    tempVec = controller.superVec;
                    break;
                case 10:
                    tempVec = controller.starBoxVec;
                    break;
                case 11:
                    tempVec = controller.pigVec;
                    break;
                default:
                    tempVec = Vector2.zero;
                    break;
            }
            hole.SetCenter(tempVec);
            // Area is placed at the same vector, used as its local position, while the shader
            // receives it as _Center.
            objArea.localPosition = tempVec;
        }
        // For example, index 3 draws the background with no hole, and index 1 opens a hole with no
        // background.
        imgBg.enabled = IsItemInArr(showBgMask, tempIndex);
        // For indices outside showHoleArr the hole is hidden and inGuideMask keeps whatever value
        // it had.
        objHole.SetActive(needShowHole);
    }

    private bool IsItemInArr(int[] arr, int item)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            if (item == arr[i])
            {
                return true;
            }
        }
        return false;
    }

    private void OnClickBg(GameObject obj)
    {
        // The view is hidden before the callback runs, so OnHide has already cleared inGuideMask
        // when the callback starts.
        Singleton<UIManager>.Instance.HideView(View.GuideView);
        controller.OnClickBgCallBack?.Invoke();
    }

    public override void OnHide()
    {
        base.OnHide();
        // Cleared on every hide, whether or not the step that was shown opened a hole.
        GlobalRunningData.inGuideMask = false;
    }

    public override string GetViewPath()
    {
        return "Prefab/View/GuideView";
    }

    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }
}
