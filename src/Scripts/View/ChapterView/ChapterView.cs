/*
 * Builds the chapter selection screen. On init it takes ten ChapterItem objects from the object
 * pool, parents them under the scroll content and wires the back and settings buttons. On show it
 * hands them to SmoothScroll, which fills and places them. The back button leaves this view and
 * opens the map at LevelManager's current chapter.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ChapterView : UIBase
{
    /// <summary>
    /// Sets how many cards OnInit creates; ChapterModel.chapterCount is later taken from the list
    /// length.
    /// </summary>
    public static int chapterCount = 10;

    private const string CHAPTER_ITEM_PATH = "ITEM/ChapterItem";

    //组件
    private SmoothScroll scroll;
    private Canvas canvas;

    private GameObject objBtnReturn;
    private Transform content;
    private GameObject objBtnSetting;

    //所有的章节
    private List<ChapterItem> chapterList;

    public override void OnInit()
    {
        canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        scroll = ExtendFun.GetChildComponent<SmoothScroll>(Root, "Scroll View");
        scroll.OnInit(canvas);

        objBtnReturn = ExtendFun.FindChild(Root, "TopArea/BtnBack");
        UITrigger.Get(objBtnReturn).onClick = OnClickBtnReturn;

        objBtnSetting = ExtendFun.FindChild(Root, "TopArea/BtnSetting");
        UITrigger.Get(objBtnSetting).onClick = OnClickBtnSetting;

        content = ExtendFun.FindChild(Root, "Scroll View/Viewport/Content").transform;

        chapterList = new List<ChapterItem>();

        for (int i = 0; i < chapterCount; i++)
        {
            GameObject chapterItem = SingletonManager<ObjectPool>.Instance.GetObject(CHAPTER_ITEM_PATH);
            ExtendFun.InitParent(chapterItem, content);
            chapterList.Add(chapterItem.GetComponent<ChapterItem>());
        }
    }

    public override void OnShow(object param = null)
    {
        // param must be a boxed bool, since casting null to bool throws. True places the cards
        // directly and may play an unlock; false slides them in.
        bool unLock = (bool)param;

        scroll.Init(chapterList, unLock);
    }

    private void OnClickBtnReturn(GameObject obj)
    {
        Singleton<UIManager>.Instance.ChangeView(View.ChapterView, delegate
        {
            EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowMapView, Singleton<LevelManager>.Instance.GetChapter());
        });
    }

    private void OnClickBtnSetting(GameObject obj)
    {
        EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowMenuView, (int)MenuView.MenuType.MENU_SETTING);
    }

    public override Layer GetLayer()
    {
        return Layer.Second;
    }

    public override string GetViewPath()
    {
        return "Prefab/View/ChapterView";
    }
}
