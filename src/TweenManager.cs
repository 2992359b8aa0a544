/*
 * Drives card and coin animations through DOTween tweens and fixed-step coroutines, reporting
 * completion through CallBack delegates. Card deals, supplies and undo move and rotate in
 * parallel, and any callback runs when its chosen tween ends. Eliminated cards get a DOTween
 * horizontal move and spin plus a coroutine that simulates a vertical jump using the speed and
 * gravity set in Awake. Coin paths are quadratic Bézier curves built from nested Vector3.Lerp
 * calls and advanced each FixedUpdate, so the object must stay active for its coroutines to
 * finish.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TweenManager : MonoBehaviour
{

    public const int DEAL_START_POS_Y = 640;//最上一排的高度
    public const float DEAL_DELAY_TIMESPAN = 0.1f;
    public const int DEAL_BOTTOM_START_POS_X = 420;//底牌开始x
    public const int DEAL_BOTTOM_START_POS_Y = -134;//底牌开始y
    public const float DEAL_BOTTOM_DELAY_TIMESPAN = 0.04f;
    public const float DEAL_TIME = 1f;
    public const float SUPPLY_TIME_SPAN = 0.15f;

    private float speed;
    private float gravity;

    private Color defaultColor = Color.white;
    private Vector3 leftRot = new Vector3(0, 0, -360);
    private Vector3 rightRot = new Vector3(0, 0, 360);

    void Awake() {
        // Awake must run before TweenEliminate, whose time formula and jump coroutine both read
        // these values.
        speed = 20;
        gravity = 80;
    }

    /// <summary>
    /// 发牌抖动效果
    /// </summary>
    public void TweenTrembling(Transform trans, float rot) {
        // Five 0.1 s rotations form a 0.5 s wobble that overshoots by +30, -20, +12 and -5 degrees
        // and then settles on rot.
        Sequence s = DOTween.Sequence();
        Tweener t1 = trans.DOLocalRotate(new Vector3(0, 0, rot + 30), DEAL_DELAY_TIMESPAN);
        Tweener t2 = trans.DOLocalRotate(new Vector3(0, 0, rot - 20), DEAL_DELAY_TIMESPAN);
        Tweener t3 = trans.DOLocalRotate(new Vector3(0, 0, rot + 12), DEAL_DELAY_TIMESPAN);
        Tweener t4 = trans.DOLocalRotate(new Vector3(0, 0, rot - 5), DEAL_DELAY_TIMESPAN);
        Tweener t5 = trans.DOLocalRotate(new Vector3(0, 0, rot), DEAL_DELAY_TIMESPAN);
        s.Append(t1);
        s.Append(t2);
        s.Append(t3);
        s.Append(t4);
        s.Append(t5);
        s.Play();
    }

    //消除
    public void TweenEliminate(Transform trans, Vector3 desPos, CallBack callback) {
        Vector3 curPos = trans.position;
        float height = curPos.y - desPos.y;

        // For a drop of height 5: sqrt(2*(400 + 5*80))/80 = 40/80 = 0.5 s, and TIME_UP is added on
        // top.
        float time = Mathf.Sqrt(2 * (speed * speed + height * gravity)) / gravity;
        time += GameConstants.TIME_UP;
        // Only the horizontal tween carries the callback; the rotation and vertical coroutine
        // share the same duration.
        trans.DOMoveX(desPos.x, time).OnComplete(() =>
        {
            callback();
        });

        bool dir = curPos.x > desPos.x;
        EliminateRotate(trans, dir, time, dir ? 360 : -360);

        StartCoroutine(EliminateMoveY(trans, time, desPos.y));
    }
    private IEnumerator EliminateMoveY(Transform trans, float time, float desY) {
        float jumpHeight = 0;
        float curSpeed = speed;
        float curTime = 0;
        float curPosY = trans.position.y;

        while (curTime < time) {
            curTime += Time.fixedDeltaTime;
            // Per fixed step the displacement is v*dt - g*dt²/2, and then v drops by g*dt, so the
            // card rises first and then falls.
            jumpHeight = curSpeed * Time.fixedDeltaTime - 0.5f * gravity * Mathf.Pow(Time.fixedDeltaTime, 2);
            curSpeed -= gravity * Time.fixedDeltaTime;
            curPosY += jumpHeight;

            // Clamping keeps the card from sinking below desY once it lands, and caps it at 10
            // above.
            curPosY = Mathf.Clamp(curPosY, desY, 10);

            trans.SetPosY(curPosY);
            yield return new WaitForFixedUpdate();
        }
    }
    private void EliminateRotate(Transform trans, bool dir, float time, int finalRot) {
        // The spin is 0.1 s shorter than the move, so it finishes before the card arrives.
        time -= DEAL_DELAY_TIMESPAN;
        // From an angle above 180 the target gains a full turn, e.g. 360 becomes 720;
        // FastBeyond360 lets the tween spin past 360.
        if (trans.localRotation.eulerAngles.z > 180) {
            finalRot += 360;
        }

        trans.DOLocalRotate(new Vector3(0, 0, finalRot), time, RotateMode.FastBeyond360);
    }
    /// <summary>
    /// 放回牌  碰撞被弹出动画
    /// </summary>
    public void TweenCrushLock(Transform trans, UnLockData lockData, Vector3 des, CallBack callback) {
        bool dir = lockData.lockDir == LockDir.Right;
        // The card is knocked one world unit away from the lock side: left for a right lock, right
        // otherwise.
        Vector3 crushPos = dir ? lockData.pos + Vector3.left : lockData.pos + Vector3.right;
        int targetRot = dir ? -400 : 400;

        EliminateRotate(trans, true, 0.5f, targetRot);
        // Two 0.5 s phases run in sequence: spin to ±400 while knocked aside, then spin to 360
        // while moving to des, with the callback after the second.
        trans.DOMove(crushPos, 0.5f).OnComplete(() => {

            EliminateRotate(trans, false, 0.5f, 360);
            trans.DOMove(des, 0.5f).OnComplete(() => {
                callback();
            });
        });

    }

    public void TweenDealCard(Transform trans, Vector2 des, float rotZ, float delay, CallBack callback) {
        // Move and rotation share delay and DEAL_TIME; the callback is attached to the move only.
        trans.DOLocalMove(new Vector3(des.x, des.y, 0f), DEAL_TIME, false).SetDelay(delay).OnComplete(() => {
            callback();
        });
        trans.DOLocalRotate(new Vector3(0, 0, rotZ), DEAL_TIME).SetDelay(delay);
    }

    public void TweenDealBottomCard(Transform trans, float desX, float delay, CallBack callback) {
        trans.DOLocalMove(new Vector3(desX, 0f, 0f), DEAL_TIME, false).SetDelay(delay).OnComplete(() => {
            callback();
        });
        trans.DOLocalRotate(Vector3.zero, DEAL_TIME).SetDelay(delay);
    }

    public void TweenSupplyCard(Transform trans, CallBack changeCallBack, CallBack completeCallBack) {
        // The rotation runs in two 0.15 s phases; changeCallBack fires between them, at the 88° Y
        // tilt.
        trans.DORotate(new Vector3(30, 88, 15), SUPPLY_TIME_SPAN).OnComplete(() => {
            changeCallBack();
            trans.DORotate(Vector3.zero, SUPPLY_TIME_SPAN).OnComplete(() => {
                completeCallBack();
            });
        });

        // The position path runs beside the rotation: to (352, 50), then to (497, 0).
        trans.DOLocalMove(new Vector3(352, 50, 0), SUPPLY_TIME_SPAN, false).OnComplete(() => {
            trans.DOLocalMove(new Vector3(497, 0, 0), SUPPLY_TIME_SPAN, false);
        });
    }

    public void TweenUndoSupplyCard(Transform trans, CallBack changeCallBack, CallBack completeCallback) {
        trans.DORotate(new Vector3(0, 88, 0), SUPPLY_TIME_SPAN).OnComplete(() => {
            changeCallBack();
            trans.DORotate(Vector3.zero, SUPPLY_TIME_SPAN).OnComplete(() => {
                completeCallback();
            });
        });
        // This 0.3 s slide spans both 0.15 s rotation phases.
        trans.DOLocalMoveX(262, 0.3f, false);
    }

    //清空下方手牌
    public void TweenOverBottom(TableCard card, int index, int order, CallBack callback) {
        GameObject obj = card.GetObj();
        // Cards leave in a stagger 0.5 s apart by index: each rises for 0.5 s, then its face fades
        // for 0.5 s.
        obj.transform.DOLocalMoveY(140, 0.5f, false).SetDelay(0.5f * index).OnComplete(() => {
            card.GetFace().DOFade(0, 0.5f).OnComplete(() => {
                obj.SetActive(false);
                // Restoring the Image color after deactivation means the object is not left faded.
                obj.GetComponent<Image>().color = defaultColor;
                // Only the card with order 0 triggers the callback, so it fires once for the whole
                // group.
                if (order == 0) {
                    callback();
                }
            });
        });
    }

    //金币飞舞
    public void CoinFlyTween(GameObject obj, GameObject target, CallBack callback) {     
        float timeSpan = UnityEngine.Random.Range(1.5f, 2.0f);

        obj.GetComponent<Image>().DOFade(1, 0.67f);
        obj.transform.localScale = UnityEngine.Random.Range(0.6f, 1f) * Vector3.one;
        // The int overload of Random.Range gives a whole angle from 0 to 179.
        float randomrot = UnityEngine.Random.Range(0, 180);
        obj.transform.DOLocalRotate(new Vector3(0, 0, randomrot), timeSpan);

        StartCoroutine(CoinMove(obj, target, timeSpan, callback));
    }
    IEnumerator CoinMove(GameObject startObj, GameObject desObj, float time, CallBack callback) {
        float curTime = 0;
        Vector3 startPos = startObj.transform.position;
        Vector3 desPos = desObj.transform.position;
        float oX = UnityEngine.Random.Range(0.75f, 0.95f);
        float oY = UnityEngine.Random.Range(5, 8);
        // The control point's x is the sum of both x values scaled by 0.75–0.95; y sits 5–7 units
        // below the start.
        Vector3 otherPoint = new Vector3((startPos.x + desPos.x) * oX, startPos.y - oY, startPos.z);

        while (curTime < time) {
            curTime += Time.fixedDeltaTime;
            // Nested Lerps evaluate a quadratic Bézier; Lerp clamps t at 1, so the last step ends
            // exactly on desPos.
            Vector3 p1 = Vector3.Lerp(startPos, otherPoint, curTime / time);
            Vector3 p2 = Vector3.Lerp(otherPoint, desPos, curTime / time);
            Vector3 newPos = Vector3.Lerp(p1, p2, curTime / time);
            startObj.transform.position = newPos;
            yield return new WaitForFixedUpdate();
        }
        if (callback != null)
            callback();
    }

    //金币收获
    public void HarvestFlyTween(GameObject obj, Vector3 desPos, CallBack callback) {
        StartCoroutine(HarvestTimeMove(obj, desPos, callback));
    }
    IEnumerator HarvestTimeMove(GameObject startObj, Vector3 desPos, CallBack callback) {
        float time = 1.0f;
        float curTime = 0;
        Vector3 startPos = startObj.transform.position;

        // The control point sits midway in x and 5 units above the start, which arcs the path
        // upward.
        Vector3 otherPoint = new Vector3((startPos.x + desPos.x) * 0.5f, startPos.y + 5, startPos.z);

        while (curTime < time) {
            curTime += Time.fixedDeltaTime;
            // The raw time serves as the curve parameter, which matches the normalized time only
            // because time is 1.
            Vector3 p1 = Vector3.Lerp(startPos, otherPoint, curTime);
            Vector3 p2 = Vector3.Lerp(otherPoint, desPos, curTime);
            Vector3 newPos = Vector3.Lerp(p1, p2, curTime);
            startObj.transform.position = newPos;
            yield return new WaitForFixedUpdate();
        }

        if (callback != null)
            callback();
    }

    //金币收获
    public void HarvestCoinFly(GameObject obj, int order, GameObject target, CallBack callback) {
        float flyTime = 0.8f;
        float randomrot = UnityEngine.Random.Range(0, 180);
        obj.transform.DOLocalRotate(new Vector3(0, 0, randomrot), flyTime);

        // Each coin's flight starts 0.02 s later per order, but its rotation begins at once.
        Singleton<TimeManager>.Instance.AddOnceTimer(0.02f * order, false, (x) => {
            StartCoroutine(HarvestCoinMove(obj, target, flyTime, callback));
        });
    }
    IEnumerator HarvestCoinMove(GameObject startObj, GameObject desObj, float time, CallBack callback) {
        float curTime = 0;
        Vector3 startPos = startObj.transform.position;
        Vector3 desPos = desObj.transform.position;
        // A control point at the target's x and the start's y makes coins move mostly sideways
        // first, then curve toward the target.
        Vector3 otherPoint = new Vector3(desPos.x, startPos.y, startPos.z);

        while (curTime < time) {
            curTime += Time.fixedDeltaTime;
            Vector3 p1 = Vector3.Lerp(startPos, otherPoint, curTime / time);
            Vector3 p2 = Vector3.Lerp(otherPoint, desPos, curTime / time);
            Vector3 newPos = Vector3.Lerp(p1, p2, curTime / time);
            startObj.transform.position = newPos;


            yield return new WaitForFixedUpdate();
        }
        if (callback != null)
            callback();
    }
}
