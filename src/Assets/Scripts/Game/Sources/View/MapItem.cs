/*
 * Drives one map segment: its connecting line, its head and tail icons, and the label for the next
 * chapter. Init decides the lock state from the segment's starting level and loads the head and
 * tail sprites by chapter and part. Clicking the tail switches to the map view, opening either the
 * chapter view or the next chapter's map, depending on how far the player has unlocked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapItem : MonoBehaviour
{
    private int startI;
    private int chapterI;
    private Image imgLine;
    private Image imgLock;
    private Image imgTail;
    private Image imgHead;
    private GameObject objTail;
    private Text txtNextChapter;
    private GameObject objHeadTxt;
    public bool isLocked;

    private int _centerX;
    public int centerX
    {
        get { return _centerX; }
    }

    private void Awake()
    {
        imgLine = gameObject.GetChildComponent<Image>("Line");
        imgLock = gameObject.GetChildComponent<Image>("HeadTail/Lock");
        imgTail = gameObject.GetChildComponent<Image>("HeadTail/Tail");
        imgHead = gameObject.GetChildComponent<Image>("HeadTail/Head");
        objHeadTxt = gameObject.FindChild("HeadTail/HeadTxt");
        objTail = gameObject.FindChild("HeadTail/Tail");
        txtNextChapter = gameObject.GetChildComponent<Text>("HeadTail/Text");
        UITrigger.Get(objTail, true).onClick = OnClickTail;
    }

    /// <summary>
    /// Example: posX 200 with screenWidth 1080 gives centerX = -200 + 540 = 340. The float position
    /// is truncated to an int before the sum.
    /// </summary>
    public void Init(int mapKind, int startIndex, bool isHead, bool isTail, float posX, int chapter, int part)
    {
        _centerX = -(int)posX + GlobalRunningData.screenWidth / 2;
        transform.SetLocalPosX(posX);
        startI = startIndex;
        chapterI = chapter;

        isLocked = startIndex > LevelManager.Instance.unLockedLv;
        imgHead.gameObject.SetActive(!isLocked);
        imgLock.gameObject.SetActive(isLocked);
        imgTail.gameObject.SetActive(isTail);
        if (!isLocked)
        {
            // The head sprite is loaded only for unlocked segments. The tail shows the next
            // chapter's first part, H{chapter+1}_0.
            imgHead.sprite = ResourceManager.LoadSprite(ResourceDef.RES_SPRITE_PATH + "Map/" + string.Format("H{0}_{1}", chapter, part), true);
        }
        if (isTail)
        {
            imgTail.sprite = ResourceManager.LoadSprite(ResourceDef.RES_SPRITE_PATH + "Map/" + string.Format("H{0}_{1}", chapter + 1, 0), true);
        }
        // Only the head or tail image flagged for this segment keeps full scale. The other is
        // shrunk to 0.67.
        imgHead.transform.localScale = isHead ? Vector3.one : 0.67f * Vector3.one;
        imgTail.transform.localScale = isTail ? Vector3.one : 0.67f * Vector3.one;

        txtNextChapter.gameObject.SetActive(isTail);
        int lv = GameData.GetInstance().GetInt("unlock_level", 1);
        // The lv value here comes from the stored unlock_level rather than
        // LevelManager.unLockedLv.
        if (isTail && lv >= 192 && chapter == 4)
        {
            txtNextChapter.text = "COMMING SOON";
        }
        else
        {
            txtNextChapter.text = "NEXT CHAPTER";
        }

        // The head label shows only on the segment that starts exactly one level after the stored
        // unlock level. Example: lv 192 and startIndex 193 show it.
        if (lv >= 192 && startIndex - lv == 1)
        {
            objHeadTxt.SetActive(true);
        }
        else
        {
            objHeadTxt.SetActive(false);
        }
    }

    public void ClearLevelItems()
    {
    }

    public void SetLineColor(Color color)
    {
        imgLine.color = color;
    }

    private void OnClickTail(GameObject obj)
    {
        // A segment spans 16 levels. Example: startI 33 with unLockedLv 40 gives 40 < 49, so the
        // chapter view opens. Otherwise the next chapter's map opens, unless chapterI is above 3.
        if (LevelManager.Instance.unLockedLv < startI + 16)
        {
            Singleton<UIManager>.Instance.ChangeView(View.MapView, delegate
            {
                EventSingleton<EventManager>.Instance.dispatchEvent<bool>(EventName.ShowChapterView, false);
            }, null);
        }
        else
        {
            if(chapterI > 3)
            {
                return;
            }
            Singleton<UIManager>.Instance.ChangeView(View.MapView, delegate
            {
                EventSingleton<EventManager>.Instance.dispatchEvent<int>(EventName.ShowMapView, chapterI + 1);
            }, null);
        }
    }
}
