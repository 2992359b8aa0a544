/*
 * Drives one level button on the map from the level's number and position. Awake caches child
 * objects by path; Init then sets the lock, star and current-level states and wires the click
 * events. It also plays the new-record star animation, which flies newly earned stars to the star
 * box, and the harvest clock animation. Init reads LevelManager and GlobalRunningData state and
 * writes counters through GameData. Delayed timers finish the animations and end with
 * RefreshStars, which settles the star display.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelItem : MonoBehaviour
{
    private int levelIndex;
    private GameObject objLocked;
    private GameObject btnUnlock;
    private Text txtTxtLv;

    private GameObject objStarGroup;
    private GameObject[] starDark;
    private GameObject[] starBright;
    private GameObject objPass;
    private GameObject[] passStarArr;

    private GameObject objCurrent;

    private GameObject objChoose;
    private GameObject objUnChoose;
    private Text txtChoose;
    private GameObject btnChoose;

    private GameObject objClock;
    private GameObject objkj;

    private int starCount;

    private int _centerX;
    private int _xPos;
    public int centerX
    {
        get { return _centerX; }
    }
    public int xPos
    {
        get { return _xPos; }
    }

    /// <summary>
    /// Every lookup here assumes the prefab has these child paths. Init depends on all of them
    /// being cached first.
    /// </summary>
    private void Awake()
    {
        txtTxtLv = gameObject.GetChildComponent<Text>("UnChoose/TxtLv");

        objLocked = gameObject.FindChild("UnChoose/Locked");
        btnUnlock = gameObject.FindChild("UnChoose/Unlock");

        objStarGroup = gameObject.FindChild("StarGroup");

        objCurrent = gameObject.FindChild("CurObj");

        objChoose = gameObject.FindChild("Choose");
        objUnChoose = gameObject.FindChild("UnChoose");
        txtChoose = gameObject.GetChildComponent<Text>("Choose/TxtChoose");
        btnChoose = objChoose.FindChild("ChooseBg");

        starDark = new GameObject[3];
        starBright = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            starDark[i] = objStarGroup.transform.Find(string.Format("Star{0}{1}", i + 1, "D")).gameObject;
            starBright[i] = objStarGroup.transform.Find(string.Format("Star{0}{1}", i + 1, "B")).gameObject;
        }

        objPass = gameObject.FindChild("Pass");
        passStarArr = new GameObject[3];
        passStarArr[0] = objPass.FindChild("Circle/Image L");
        passStarArr[1] = objPass.FindChild("Circle/Image M");
        passStarArr[2] = objPass.FindChild("Circle/Image R");

        objClock = gameObject.FindChild("Clock");
        objkj = gameObject.FindChild("Clock/kj");
    }

    /// <summary>
    /// Returns true when this level is the last one played. Example: posX 100 with screenWidth 1080
    /// gives centerX = -(100 + 60 - 540) = 380, using integer division on the width.
    /// </summary>
    public bool Init(int posX, int posY, int index)
    {
        transform.SetLocalPosX(posX);
        transform.SetLocalPosY(posY);
        _xPos = posX;
        _centerX = -(posX + 60 - GlobalRunningData.screenWidth / 2);
        levelIndex = index;
        txtTxtLv.text = levelIndex.ToString();
        txtChoose.text = levelIndex.ToString();
        // Locked levels get no click handlers and keep the star group hidden, so starCount is only
        // refreshed for unlocked levels.
        bool isUnLocked = levelIndex <= LevelManager.Instance.unLockedLv;

        objLocked.SetActive(!isUnLocked);
        btnUnlock.SetActive(isUnLocked);
        objStarGroup.SetActive(isUnLocked);

        bool isCur = levelIndex == GlobalRunningData.lastPlayLv;
        SetCurrent(isCur);
        if (isUnLocked)
        {
            // The handlers are assigned rather than added, so calling Init again replaces the
            // earlier ones instead of stacking them.
            UITrigger.Get(btnUnlock, true).onClick = (obj) =>
            {
                EventSingleton<EventManager>.Instance.dispatchEvent<int>(EventName.ToPlayLevel, levelIndex);
            };
            UITrigger.Get(btnUnlock, true).Sound = "H4";
            UITrigger.Get(btnChoose, true).onClick = (obj) =>
            {
                EventSingleton<EventManager>.Instance.dispatchEvent<int>(EventName.ToPlayLevel, levelIndex);
            };

            starCount = LevelManager.Instance.GetLevelStar(levelIndex);
            // On a new record, all stars start dark and the pass circle shows only the earned
            // stars. RefreshStars swaps in the final bright stars after the animation.
            if (GlobalRunningData.newRecordLevel == levelIndex)
            {
                objPass.SetActive(true);
                for (int i = 0; i < 3; i++)
                {
                    starDark[i].SetActive(true);
                    starBright[i].SetActive(false);
                    passStarArr[i].SetActive(i < starCount);
                }
                // Sounds S40, S41 and S42 play at 0.3 s, 0.45 s and 0.6 s, one for each earned
                // star.
                for (int i = 0; i < starCount; i++)
                {
                    string soundName = string.Format("S4{0}", i);
                    TimeManager.Instance.AddOnceTimer(0.3f + i * 0.15f, false, delegate
                    {
                        SoundManager.Instance.PlaySound(soundName);
                    });
                }
                if (GuideController.Instance.NeedShowStarBox())
                {
                    // Subtracts the newly earned stars from the stored star box count and clamps
                    // the result at zero. Each star that lands adds back through the AddStarBox
                    // event.
                    GameData.GetInstance().AddInt("cur_starbox_count", -GlobalRunningData.newAddStarCount);
                    Debug.Log(">>>减：" + GlobalRunningData.newAddStarCount);
                    if (GameData.GetInstance().GetInt("cur_starbox_count", 0) < 0)
                    {
                        GameData.GetInstance().SetInt("cur_starbox_count", 0);
                    }
                    // Animates only the newly added stars, which are the last ones earned.
                    // Example: starCount 3 and newAddStarCount 2 give i = 1 and 2, launched at
                    // 0.75 s and 0.9 s from the matching bright star's position.
                    for (int i = starCount - GlobalRunningData.newAddStarCount; i < starCount; i++)
                    {
                        GameObject star = ObjectPool.Instance.GetObject("Item/LevelStar");
                        star.InitParent(objStarGroup.transform);
                        star.transform.localPosition = starBright[i].transform.localPosition;
                        // Each pooled star is returned to the pool when its move completes, so the
                        // object is reused rather than left in the hierarchy.
                        star.transform.DOMove(GameConstants.STAR_BOX_POS, 1f).SetDelay(0.6f + i * 0.15f).OnComplete(() =>
                        {
                            ObjectPool.Instance.RecyleObject("Item/LevelStar", star);
                            EventSingleton<EventManager>.Instance.dispatchEvent(EventName.AddStarBox);
                        });
                        star.transform.DOLocalRotate(new Vector3(0, 0, 1080), 1f, RotateMode.FastBeyond360).SetDelay(0.6f + i * 0.15f);
                    }
                }
                // The 2 s delay lets the flights, which end by 1.9 s at most, finish before the
                // stars switch to their final state.
                TimeManager.Instance.AddOnceTimer(2f, false, RefreshStars);
            }
            else
            {
                RefreshStars(null);
            }
        }
        
        // A harvest entry exists only for levels that some entry's startLv names.
        LevelGrid harvestLv = null;
        Singleton<MapModel>.Instance.levelHarvestDic.TryGetValue(levelIndex, out harvestLv);
        if (harvestLv != null)
        {
            // At the unlock frontier, the clock flies away once per increment of cur_harvest_lv
            // until that count reaches the entry's arg2. Past that point it is simply hidden.
            if (LevelManager.Instance.unLockedLv == levelIndex)
            {
                if (GameData.GetInstance().GetInt("cur_harvest_lv", 0) >= harvestLv.arg2)
                {
                    objClock.SetActive(false);
                }
                else
                {
                    GlobalRunningData.clickNextLevel = false;
                    GameData.GetInstance().AddInt("cur_harvest_lv", 1);
                    TimeManager.Instance.AddOnceTimer(0.5f, false, delegate
                    {
                        objkj.SetActive(false);
                        GlobalRunningData.tweenManager.HarvestFlyTween(objClock, GameConstants.PIG_CLOCK_POS, delegate
                        {
                            EventSingleton<EventManager>.Instance.dispatchEvent(EventName.HarvestSpeedUp);
                            objClock.SetActive(false);
                            // Resets the clock's position after its flight, so a later Init that
                            // shows it finds it in place.
                            objClock.transform.SetLocalPosX(60);
                            objClock.transform.SetLocalPosY(0);
                        });
                    });
                }
                
            }
            else if (LevelManager.Instance.unLockedLv < levelIndex)
            {
                objClock.SetActive(true);
                objkj.SetActive(true);
            }
            else
            {
                objClock.SetActive(false);
            }
        }
        else
        {
            objClock.SetActive(false);
        }

        return isCur;
    }

    /// <summary>
    /// The object[] parameter matches the timer callback, so the method can be scheduled by the
    /// timer or called directly with null.
    /// </summary>
    private void RefreshStars(object[] obj)
    {
        objPass.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            starBright[i].SetActive(i < starCount);
            starDark[i].SetActive(i >= starCount);
        }
    }

    /// <summary>
    /// Switches between the chosen and unchosen views and shows the current-level marker only on
    /// the chosen one.
    /// </summary>
    public void SetCurrent(bool show)
    {
        objCurrent.SetActive(show);

        objChoose.SetActive(show);
        objUnChoose.SetActive(!show);
    }
}
