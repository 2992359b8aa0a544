/*
 * Treats the chapter cards as one row. The dragged card calls in here and these methods fan out to
 * every card, so the others follow with damping and all of them snap back together. Each
 * LateUpdate it measures the gaps between neighbouring cards and gives each card the smaller one
 * to pick its effect state. Init must run before any drag or LateUpdate, since they use itemList
 * and itemDisArr.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmoothScroll : MonoBehaviour
{
    private RectTransform viewPort;
    private Canvas canvas;
    private List<ChapterItem> itemList;

    private float[] itemDisArr;

    public void OnInit(Canvas _canvas)
    {
        viewPort = transform.Find("Viewport").GetComponent<RectTransform>();

        canvas = _canvas;
    }

    public void Init(List<ChapterItem> list, bool unLock)
    {
        itemList = list;

        for (int i = 0; i < itemList.Count; i++)
        {
            itemList[i].Init(canvas, viewPort, i, this, unLock);
        }

        Singleton<ChapterModel>.Instance.chapterCount = itemList.Count;

        // One slot per card except the last, which reuses the slot before it.
        itemDisArr = new float[itemList.Count - 1];
    }

    public void OnBeginDrag(int dragIndex, Transform tf)
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            itemList[i].ScrollBeginDrag(dragIndex, tf);
        }
    }

    public void OnDrag(int dragIndex, float dragX)
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            // The dragged card moves itself in OnDrag, so it is skipped here.
            if (i != dragIndex)
            {
                itemList[i].ScrollDrag(dragIndex, dragX);
            }
        }
    }

    public void OnEndDrag(float toMoveX)
    {
    }

    public void RecoverAllItems(int dragIndex, float posX)
    {
        // Animator states reset after 0.5 s, matching the 0.5 s snap tweens started below.
        Singleton<TimeManager>.Instance.AddOnceTimer(0.5f, false, delegate
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                itemList[i].ResetState();
            }
        });

        for (int i = 0; i < itemList.Count; i++)
        {
            itemList[i].RecoverPosX(dragIndex, posX);
        }
    }

    private void CheckItemEffect()
    {
        if (itemList.Count < 2)
        {
            return;
        }

        // The first card has only a right neighbour; inner cards take the smaller of both gaps.
        // For X values 175, 400 and 875, card 1 gets min(225, 475) = 225.
        itemDisArr[0] = itemList[1].GetPosX() - itemList[0].GetPosX();

        var disL = 0f;
        float disR;

        for (int i = 1; i < itemList.Count - 1; i++)
        {
            disL = itemList[i].GetPosX() - itemList[i - 1].GetPosX();
            disR = itemList[i + 1].GetPosX() - itemList[i].GetPosX();

            itemDisArr[i] = Mathf.Min(disL, disR);
        }

        for (int i = 0; i < itemList.Count - 1; i++)
        {
            itemList[i].SetEffect(itemDisArr[i]);
        }

        // The last card reuses the gap stored for the card before it; with exactly two cards, both
        // use the one gap.
        itemList[itemList.Count - 1].SetEffect(itemDisArr[itemList.Count - 2]);
    }

    void LateUpdate()
    {
        CheckItemEffect();
    }
}
