/*
 * Plays a sound on each click, then calls onClick. An optional press animation shrinks the object
 * to 90% scale over 0.1 s on pointer down, and pointer up restores the scale recorded at the
 * press. The pressed and tweening flags make the release wait until the shrink tween ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 按钮点击: 播放音效并回调 onClick; 可选按下缩小、抬起复原的按压效果
/// </summary>
public class UITrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public delegate void VoidDelegate(GameObject go);

    private const float PRESS_SCALE = 0.9f;
    private const float PRESS_TIME = 0.1f;

    public VoidDelegate onClick;
    public bool needSound = true;
    public string Sound = SoundName.H1;

    private bool pressEffect;
    private bool pressed;
    private bool tweening;
    private Vector3 pressScale;

    /// <summary>
    /// Reuses an existing component; calling Get again overwrites pressEffect.
    /// </summary>
    public static UITrigger Get(GameObject go, bool pressEffect = true)
    {
        UITrigger trigger = go.GetComponent<UITrigger>();
        if (trigger == null)
            trigger = go.AddComponent<UITrigger>();
        trigger.pressEffect = pressEffect;
        return trigger;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (needSound)
            Singleton<SoundManager>.Instance.PlaySound(Sound);
        if (onClick != null)
            onClick(gameObject);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A press during a running tween is ignored, so the recorded scale is never a mid-tween
        // value.
        if (!pressEffect || tweening)
            return;
        pressScale = transform.localScale;
        pressed = true;
        tweening = true;
        transform.DOScale(pressScale * PRESS_SCALE, PRESS_TIME).OnComplete(delegate
        {
            tweening = false;
            if (!pressed)
                Release();
        });
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!pressed)
            return;
        pressed = false;
        if (!tweening)
            Release();
    }

    //缩小动画结束后才复原, 两个动画不会同时改缩放
    private void Release()
    {
        tweening = true;
        transform.DOScale(pressScale, PRESS_TIME).OnComplete(delegate
        {
            tweening = false;
        });
    }
}
