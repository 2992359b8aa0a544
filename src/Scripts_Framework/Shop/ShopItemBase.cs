/*
 * Base for shop entries that slide and fade in. Subclasses fill the fade lists after Init, SetPosY
 * records the resting height, ResetState drops the entry 100 units and makes it transparent, and
 * FadeShow tweens it back over 0.67 s.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemBase : MonoBehaviour
{
    protected List<Image> fadeList;
    protected List<Text> fadeTxtList;

    protected float posY;

    public virtual void Init(ShopData data)
    {
        fadeList = new List<Image>();
        fadeTxtList = new List<Text>();
    }

    /// <summary>
    /// Must be called while the entry sits at its resting height and before ResetState or FadeShow,
    /// since both work from posY.
    /// </summary>
    public void SetPosY()
    {
        posY = transform.localPosition.y;

        UnityEngine.Debug.Log(">>>POSY:" + posY);
    }

    public void ResetState()
    {
        transform.SetLocalPosY(posY - 100f);

        for (int i = 0; i < fadeList.Count; i++)
        {
            Color tempColor = fadeList[i].color;
            fadeList[i].color = new Color(tempColor.r, tempColor.g, tempColor.b, 0);
        }
        for (int i = 0; i < fadeTxtList.Count; i++)
        {
            fadeTxtList[i].color = GameConstants.TRANSPARENT_COLOR;
        }

    }

    public void FadeShow(float delay, bool active)
    {
        // Showing targets the resting height at full alpha; hiding targets 100 units below it at
        // zero alpha, the same state ResetState sets.
        float posY = active ? this.posY : this.posY - 100f;
        float alpha = active ? 1 : 0;

        transform.DOLocalMoveY(posY, 0.67f).SetDelay(delay);
        for (int i = 0; i < fadeList.Count; i++)
        {
            fadeList[i].DOFade(alpha, 0.67f).SetDelay(delay);
        }

        for (int i = 0; i < fadeTxtList.Count; i++)
        {
            fadeTxtList[i].DOFade(alpha, 0.67f).SetDelay(delay);
        }
    }
}
