/*
 * Drives one chapter card in a horizontal row of chapters. It fills the card from level and
 * chapter data and places it at a fixed slot. A drag moves the card directly and reports the
 * offset to SmoothScroll, which moves the other cards through ScrollBeginDrag and ScrollDrag. On
 * release a tween flings the card on while a coroutine keeps feeding its offset to the scroll;
 * after 0.3 s JudgeBorder clamps the target and every card snaps to even spacing through
 * RecoverPosX. SetEffect picks an animator state from the gap to neighbouring cards.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChapterItem : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// Pointer travel, in viewRect units, below which a press still counts as a click rather than a
    /// drag.
    /// </summary>
    private const int DRAG_LEAST_DIS = 5;
    /// <summary>
    /// Cards sit CHAPTER_WIDTH (350) apart and card i rests at 175 + 350 * i, so card 0 sits at 175
    /// and card 3 at 1225.
    /// </summary>
    private const int HALF_WIDTH = 175;
    private const int CHAPTER_WIDTH = HALF_WIDTH * 2;

    //界面组件
    private GameObject objStarB;
    private GameObject objStarD;
    private Image imgBG;
    private Text txtLevelRange;
    private Text txtStarCount;
    private Text txtTitle;
    private GameObject objLock;
    private GameObject objHand;

    private int chapterIndex;
    private bool isLocked;
    private float startX;

    private Animator animator;
    private Canvas canvas;
    public int index;
    /// <summary>
    /// Distance the dragged card must travel before this card starts to follow it; set in
    /// ScrollBeginDrag.
    /// </summary>
    private float damp;
    private float lastDragPosX;
    private bool dragRight;
    private SmoothScroll scroll;
    private RectTransform viewRect;

    /// <summary>
    /// Pointer position in viewRect space at drag start; OnDrag measures the offset from here.
    /// </summary>
    private Vector2 m_PointerStartLocalCursor;
    /// <summary>
    /// This card's position when any drag began; ScrollBeginDrag records it on every card.
    /// </summary>
    private Vector3 m_StartPos;

    private long startTime;
    private long endTime;

    /// <summary>
    /// True while the fling runs; EndDragTween loops on it and InvokeTest clears it.
    /// </summary>
    private bool isInEndDrag;
    private float startDragPosX;

    private float targetX;

    private float moveDis; // 实际的拖动距离
    /// <summary>
    /// Set once a drag passes DRAG_LEAST_DIS so the following click is ignored; cleared on each
    /// pointer down.
    /// </summary>
    private bool hasDrag;

    /// <summary>
    /// Last state sent to the animator, so the animator is set only when the state changes.
    /// </summary>
    private int curEffectState;
    private int tmpEffectState;

    private bool needShow;

    //初始化组件
    public void Awake()
    {
        objStarB = ExtendFun.FindChild(gameObject, "chaptereffect/Rever/StarB");
        objStarD = ExtendFun.FindChild(gameObject, "chaptereffect/Rever/StarD");
        imgBG = ExtendFun.GetChildComponent<Image>(gameObject, "chaptereffect/Image");
        txtLevelRange = ExtendFun.GetChildComponent<Text>(gameObject, "chaptereffect/Rever/LevelRange");
        txtStarCount = ExtendFun.GetChildComponent<Text>(gameObject, "chaptereffect/Rever/StarCount");
        txtTitle = ExtendFun.GetChildComponent<Text>(gameObject, "chaptereffect/Rever/Title");
        objLock = ExtendFun.FindChild(gameObject, "chaptereffect/Rever/Lock");
        objHand = ExtendFun.FindChild(gameObject, "chaptereffect/Rever/Hand");
    }

    //初始化
    public void Init(Canvas _canvas, RectTransform _viewRect, int _index, SmoothScroll _scroll, bool unLock)
    {
        viewRect = _viewRect;
        index = _index;
        scroll = _scroll;
        animator = transform.Find("chaptereffect").GetComponent<Animator>();
        animator.SetInteger("state", 0);
        canvas = _canvas;

        startX = HALF_WIDTH + CHAPTER_WIDTH * index;

        // Chapters are numbered from 1 for level data and sprite names, while index stays 0-based
        // for name arrays and layout.
        chapterIndex = index + 1;

        imgBG.sprite = ResourceManager.LoadSprite(ResourceDef.RES_SPRITE_CHAPTER_PATH + chapterIndex, true);

        int levelCount;
        int startLvl = Singleton<LevelManager>.Instance.GetStartLevel(chapterIndex, out levelCount);

        // A chapter is locked while its first level is above the highest unlocked level.
        isLocked = Singleton<LevelManager>.Instance.unLockedLv < startLvl;

        int sumStar = Singleton<LevelManager>.Instance.GetChapterStar(chapterIndex);

        txtTitle.text = Singleton<ChapterModel>.Instance.chapterNames[index];
        txtTitle.color = isLocked ? Color.white : ColorUtil.HexToColor(Singleton<ChapterModel>.Instance.chapterNameColors[index]);


        objStarB.SetActive(!isLocked);
        objStarD.SetActive(isLocked);
        // Each level is worth up to 3 stars, so a 16-level chapter with 20 stars shows 20/48.
        txtStarCount.text = string.Format("{0}/{1}", sumStar, 3 * levelCount);
        // With startLvl 17 and 16 levels this reads Levels 17~32.
        txtLevelRange.text = string.Format("Levels {0}~{1}", startLvl, startLvl + levelCount - 1);


        // Without unLock the card slides in from one screen width to the right over 1 s; with it
        // the card is placed at once.
        if (!unLock)
        {
            transform.SetLocalPosX(startX + GlobalRunningData.screenWidth);
            transform.DOLocalMoveX(startX, 1f).SetEase(Ease.OutBack);
        }
        else
        {
            transform.SetLocalPosX(startX);
        }

        objHand.SetActive(false);

        // After an unlock, if this chapter starts exactly at the newly unlocked level, the lock
        // fades out after 0.5 s. It is then hidden with its colour restored to half-transparent
        // black so the pooled card looks right next time, and the hand is shown.
        if (unLock && startLvl == Singleton<LevelManager>.Instance.unLockedLv)
        {
            Debug.Log(">>>解锁章节：" + index);
            Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false, x =>
            {
                Singleton<SoundManager>.Instance.PlaySound(SoundName.H8);

                objLock.transform.Find("Image").GetComponent<Image>().DOFade(0, 1.5f);
                objLock.GetComponent<Image>().DOFade(0, 1.5f).OnComplete(delegate
                {
                    objLock.SetActive(false);
                    objLock.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
                    objHand.SetActive(true);
                });
            });
        }
        else
        {
            objLock.SetActive(isLocked);
        }

        // When unLockedLv equals 192, chapters after the fourth hide their stars and star count
        // and show placeholder text instead of a level range.
        if (Singleton<LevelManager>.Instance.unLockedLv == 192 && chapterIndex > 4)
        {
            objStarB.SetActive(false);
            objStarD.SetActive(false);
            txtStarCount.gameObject.SetActive(false);
            txtLevelRange.text = "COMMING SOON";
        }
    }

    //响应点击
    public void OnPointerDown(PointerEventData eventData)
    {
        hasDrag = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A release after a real drag, or a tap on a locked chapter, does nothing.
        if (hasDrag || isLocked)
        {
            return;
        }

        Debug.Log(">>>点击" + chapterIndex);

        Singleton<SoundManager>.Instance.PlaySound(SoundName.H1);

        // Leaves the chapter view and, once the change is done, asks for the map view of this
        // 1-based chapter.
        Singleton<UIManager>.Instance.ChangeView(View.ChapterView, delegate { EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowMapView, chapterIndex); });
    }

    //响应拖动
    public void OnBeginDrag(PointerEventData eventData)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundName.G2);

        startTime = TimeUtils.GetCurrentTimeStamp();

        // Kept so that EndDragTween can report the total offset, including the distance the fling
        // covers.
        startDragPosX = transform.localPosition.x;

        // 记录开始拖动时的坐标
        RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect,
            eventData.position,
            canvas.worldCamera,
            out m_PointerStartLocalCursor);

        // Makes every card, this one included, record its start position and damping before
        // anything moves.
        scroll.OnBeginDrag(index, transform);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect,
            eventData.position,
            eventData.pressEventCamera,
            out var localCursor))
        {
            return;
        }

        //相对开始拖动位置的偏移量
        var ptMove = localCursor - m_PointerStartLocalCursor;
        moveDis = Mathf.Abs(ptMove.x);

        // Small jitters neither move cards nor mark a drag, so a click still goes through.
        if (moveDis < DRAG_LEAST_DIS)
        {
            return;
        }

        hasDrag = true;

        // The card follows the pointer one to one from where it started, on the X axis only.
        transform.localPosition = new Vector3(ptMove.x, 0, 0) + m_StartPos;

        scroll.OnDrag(index, ptMove.x);

        // Direction changes only when the pointer really moved, so a still final frame keeps the
        // last direction for the fling.
        if (!Mathf.Approximately(eventData.position.x, lastDragPosX))
        {
            dragRight = eventData.position.x > lastDragPosX;
        }

        lastDragPosX = eventData.position.x;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // A press that never passed the threshold gets no fling and no snap.
        if (moveDis < DRAG_LEAST_DIS)
        {
            return;
        }

        Singleton<SoundManager>.Instance.PlaySound(SoundName.G2);

        endTime = TimeUtils.GetCurrentTimeStamp();
        // Fling distance is 100000 divided by the timestamp difference, so a difference of 500
        // gives 200 units and a slower gesture flings less.
        var speed = 1f / (endTime - startTime) * 2000 * 10 * 5;

        speed = dragRight ? speed : -speed;
        // dragRight gives the sign, so the fling continues in the last drag direction.
        targetX = transform.localPosition.x + speed;

        OnEndDragTween(speed);
    }

    public void OnEndDragTween(float toMoveX)
    {
        isInEndDrag = true;

        // This tween runs 0.5 s, but InvokeTest fires at 0.3 s and starts the snap through
        // JudgeBorder before it ends.
        transform.DOLocalMoveX(targetX, 0.5f).SetEase(Ease.OutQuad).OnComplete(delegate { });

        StartCoroutine(EndDragTween());
        // Invoke finds the method by its name string, so renaming InvokeTest stops this call from
        // reaching it.
        Invoke("InvokeTest", 0.3f);
    }

    IEnumerator EndDragTween()
    {
        while (isInEndDrag)
        {
            // Each physics step sends the total offset since drag start, so the other cards keep
            // following during the fling.
            scroll.OnDrag(index, this.transform.localPosition.x - startDragPosX);

            yield return new WaitForFixedUpdate();
        }
    }

    public void InvokeTest()
    {
        isInEndDrag = false;

        JudgeBorder();
    }

    public void RecoverPosX(int dragIndex, float posX)
    {
        // Places each card one CHAPTER_WIDTH per index away from the dragged card's target; with
        // dragIndex 2 at 875, card 0 goes to 175.
        transform.DOLocalMoveX(posX + (index - dragIndex) * CHAPTER_WIDTH, 0.5f).SetEase(Ease.OutBack);
    }

    private void JudgeBorder()
    {
        // dis is where card 0 would land for this target. At 175 or further right, the row is
        // pinned so card 0 lands exactly at 175.
        var dis = targetX - index * CHAPTER_WIDTH; //左边剩余长度

        // rightDis is where the last card would land. At 1745 or less the row is pinned with the
        // last card at 1745; with 10 chapters that puts card 0 at -1405.
        var rightDis = targetX + (Singleton<ChapterModel>.Instance.chapterCount - 1 - index) * CHAPTER_WIDTH; //右边剩余长度

        if (dis >= HALF_WIDTH)
        {
            targetX = HALF_WIDTH + index * CHAPTER_WIDTH;
        }
        else if (rightDis <= 1745)
        {
            targetX = 1745 - (Singleton<ChapterModel>.Instance.chapterCount - 1 - index) * CHAPTER_WIDTH;
        }

        // Moves every card relative to the clamped target and schedules their animator reset.
        scroll.RecoverAllItems(index, targetX);
    }

    public void ScrollBeginDrag(int dragIndex, Transform tf)
    {
        // Runs on every card from one drag start, so all of them share the same reference moment.
        m_StartPos = transform.localPosition;

        var dragIndexTmp = index < dragIndex ? 1 : 0;

        // Damping is 100 + 100 per step of distance from the dragged card, with one step fewer for
        // cards on its left. With dragIndex 3, card 4 gets 200, card 5 gets 300, card 2 gets 100
        // and card 1 gets 200.
        damp = 2 * Mathf.Abs(index + dragIndexTmp - dragIndex) * 50 + 100;
    }

    public void ScrollDrag(int dragIndex, float dragX)
    {
        var tempDis = Mathf.Abs(dragX);

        // The card lags the drag by damp: with damp 200, a drag of -350 moves it -150 from its
        // start, and a drag shorter than damp does not move it.
        var newDis = tempDis - damp;

        if (newDis < 0)
        {
            return;
        }


        var finalDis = newDis;

        if (dragX < 0)
        {
            finalDis = -finalDis;
        }

        transform.localPosition = new Vector3(finalDis, 0, 0) + m_StartPos;

    }

    public float GetPosX()
    {
        return transform.localPosition.x;
    }

    public void SetEffect(float dis)
    {
        // dis is the smaller gap to a neighbour, from SmoothScroll. Under 300 gives state 2, under
        // 350 (175 + 175) gives state 1, else state 0; at rest the gaps are exactly 350, so the
        // state is 0.
        if (dis < 300)
        {
            tmpEffectState = 2;
        }
        else if (dis < HALF_WIDTH + CHAPTER_WIDTH * (1 / 2f))
        {
            tmpEffectState = 1;
        }
        else
        {
            tmpEffectState = 0;
        }

        if (curEffectState != tmpEffectState)
        {
            curEffectState = tmpEffectState;

            //重新进入节点才会导致显示
            if (animator.gameObject.activeSelf)
            {
                animator.SetInteger("state", curEffectState);
            }
        }
    }

    public void ResetState()
    {
        // Sets only the animator and leaves curEffectState as it was, so SetEffect does not resend
        // a state equal to that stored value.
        if (animator.gameObject.activeSelf)
        {
            animator.SetInteger("state", 0);
        }
    }

    void Update()
    {
    }
}
