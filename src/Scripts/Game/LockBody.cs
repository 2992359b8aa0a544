/*
 * Drives one entry of a lock's visual column. Awake caches the child images and the animator, and
 * Init loads the entry's sprite with the animator switched off. The owning column then moves and
 * tints the entry, and finally calls Unlock, which plays the break animation and drops the body
 * while a global busy flag is held.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LockBody : MonoBehaviour
{
    private Image imgImage;
    private GameObject objLink;
    private Image imgGlass;
    private GameObject objBroken;
    private GameObject objBody;
    private Animator animator;

    /// <summary>
    /// Target local Y of this entry. The column reads it to place its head and tail, so it holds
    /// the destination even while a move tween is still running.
    /// </summary>
    public int posY;

    private void Awake()
    {
        imgImage = ExtendFun.GetChildComponent<Image>(this.gameObject, "Glass/Image");
        objLink = ExtendFun.FindChild(this.gameObject, "Link");
        imgGlass = ExtendFun.GetChildComponent<Image>(this.gameObject, "Glass");
        objBroken = ExtendFun.FindChild(this.gameObject, "Broken");
        objBody = ExtendFun.FindChild(this.gameObject, "Body");
        animator = this.gameObject.GetComponent<Animator>();
    }

    public void Init(int data)
    {
        imgImage.sprite = ResourceManager.LoadSprite(ResourceDef.RES_SPRITE_LOCK_PATH + data, true);
        // Keeps the animator idle until Unlock turns it back on to play the break animation.
        animator.enabled = false;
    }

    public void Unlock()
    {
        GlobalRunningData.isLockAni = true;
        animator.enabled = true;
        animator.Play("unlock");
        objBroken.SetActive(true);
        // The body drops 315 units over one second, and the busy flag set above is cleared only in
        // the completion callback, so anything polling it waits for the whole drop.
        objBody.transform.DOLocalMoveY(objBody.transform.localPosition.y - 315f, 1).OnComplete(() =>
        {
            GlobalRunningData.isLockAni = false;
        });
        Singleton<SoundManager>.Instance.PlaySound("U1");
    }

    public void SetPosY(int _posY)
    {
        posY = _posY;
        ExtendFun.SetLocalPosY(this.transform, posY);
    }

    public void MovePosY(int _posY)
    {
        posY = _posY;
        // posY is updated before the tween starts, so a layout computed right away uses the new
        // target, not the current position.
        this.transform.DOLocalMoveY(_posY, 0.5f).SetDelay(0.2f);
    }

    /// <summary>
    /// Sets the whole color, tint included, on all four images. LockItem passes either plain white
    /// or white at half alpha.
    /// </summary>
    public void SetAlpha(Color aColor)
    {
        this.objBody.GetComponent<Image>().color = aColor;
        this.objLink.GetComponent<Image>().color = aColor;
        this.imgGlass.color = aColor;
        this.imgImage.color = aColor;
    }

    public Vector3 GetTransformPos()
    {
        return this.transform.position;
    }
}
