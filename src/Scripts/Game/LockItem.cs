/*
 * Builds and animates the on-screen column for one lock. Init spawns one LockBody per content
 * entry under Body, stacked from the top down, and places Head above the first and Tail below the
 * last. UnLock breaks one body, then either slides the rest and the caps into a re-centred layout
 * or, once none remain, drops and fades the caps. SetWork tints the column to half alpha when the
 * lock is not working.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LockItem : MonoBehaviour
{
    private Transform objBody;
    private Transform objTail;
    private Transform objHead;
    private GameObject lockBodyPrefab;
    private List<LockBody> itemList;

    private void Awake()
    {
        objBody = ExtendFun.FindChild(this.gameObject, "Body").transform;
        objTail = ExtendFun.FindChild(this.gameObject, "Tail").transform;
        objHead = ExtendFun.FindChild(this.gameObject, "Head").transform;
        lockBodyPrefab = ResourceManager.LoadPrefab("Prefab/Item/LockBody", true);
    }

    /// <summary>
    /// Expects at least one entry, since head and tail are placed from the first and last bodies.
    /// Body i is built from content entry i, so list order matches the lock's content.
    /// </summary>
    public void Init(GameLock gl)
    {
        int count = gl.lockContentList.Count;
        int midY = count % 2 == 0 ? -55 : -20;
        int mid = count / 2;

        this.itemList = new List<LockBody>();
        for (int i = 0; i < count; i++)
        {
            GameObject tmpObj = GameObject.Instantiate(this.lockBodyPrefab);
            LockBody lbTmp = tmpObj.GetComponent<LockBody>();
            ExtendFun.InitParent(tmpObj, this.objBody);

            lbTmp.SetPosY(this.GetPosY(i, midY, mid));
            lbTmp.Init(gl.lockContentList[i]);
            this.itemList.Add(lbTmp);
        }

        ExtendFun.SetLocalPosY(this.objHead, this.itemList[0].posY + 87);
        ExtendFun.SetLocalPosY(this.objTail, ExtendFun.GetLast(this.itemList).posY - 67);
    }

    /// <summary>
    /// Spaces bodies 110 apart, with a higher index lower on screen. Example: three bodies use midY
    /// -20 and mid 1, giving 90, -20 and -130, with the head at 177 and the tail at -197; two
    /// bodies use -55 and 1, giving 55 and -55.
    /// </summary>
    public int GetPosY(int index, int midY, int mid)
    {
        return midY - (index - mid) * 110;
    }

    public bool UnLock(int itemIndex)
    {
        this.itemList[itemIndex].Unlock();
        this.itemList.RemoveAt(itemIndex);
        if (ExtendFun.IsListNullOrEmpty(this.itemList))
        {
            this.objHead.DOLocalMoveY(this.objHead.localPosition.y - 400, 1f);
            this.objTail.DOLocalMoveY(this.objTail.localPosition.y - 400, 1f);
            this.objHead.GetComponent<Image>().DOFade(0, 1f);
            this.objTail.GetComponent<Image>().DOFade(0, 1f);
            return true;
        }

        // The remaining bodies are laid out again with the same rule as Init, so the column
        // re-centres around its new count.
        int midY = this.itemList.Count % 2 == 0 ? -55 : -20;
        int mid = this.itemList.Count / 2;

        for (int i = 0; i < this.itemList.Count; i++)
        {
            this.itemList[i].MovePosY(this.GetPosY(i, midY, mid));
        }

        this.MoveHeadTail(this.objHead, this.itemList[0].posY + 87);
        this.MoveHeadTail(this.objTail, ExtendFun.GetLast(this.itemList).posY - 67);

        return false;
    }

    private void MoveHeadTail(Transform trans, int _posY)
    {
        trans.DOLocalMoveY(_posY, 0.5f).SetDelay(0.2f);
    }

    public void SetWork(bool show)
    {
        Color tmpAlpha = show ? Color.white : new Color(1, 1, 1, 0.5f);
        this.objHead.GetComponent<Image>().color = tmpAlpha;
        this.objTail.GetComponent<Image>().color = tmpAlpha;
        for (int i = 0; i < this.itemList.Count; i++)
        {
            this.itemList[i].SetAlpha(tmpAlpha);
        }
    }

    /// <summary>
    /// An index past the end returns Vector3.zero instead of throwing.
    /// </summary>
    public Vector3 GetItemPos(int itemIndex)
    {
        if (this.itemList.Count <= itemIndex)
        {
            return Vector3.zero;
        }
        return this.itemList[itemIndex].GetTransformPos();
    }

}
