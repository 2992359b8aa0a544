/*
 * Keeps the lock state for a level and decides which locks currently block cards. Every lock is
 * copied into two dictionaries: lockDic holds the live locks and drops a lock once its last entry
 * is matched, while curLockDic keeps every lock so an undo can bring a removed one back.
 * workingList holds the ids of the active locks, and CheckLocked tests card positions against
 * them. ElimateCard matches an eliminated card against their entries and pushes one LockOption per
 * call onto lockStack, and OnUndo pops that record to put entries back and re-render the view.
 */
using DG.Tweening;
using strange.extensions.dispatcher.eventdispatcher.api;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Undo record for one ElimateCard call. dataList stays null until an entry is actually removed, so
/// readers check hasEliminate first.
/// </summary>
public class LockOption
{
    public bool hasEliminate;
    public List<LockData> dataList;

    public LockOption()
    {
        this.hasEliminate = false;
    }

    public void AddData(LockData data)
    {
        if (this.dataList == null)
        {
            dataList = new List<LockData>();
        }
        this.dataList.Add(data);
    }

}

/// <summary>
/// One removed lock entry: the lock's id, the value removed and the position it held, so undo can
/// reinsert it in place.
/// </summary>
public class LockData
{
    public int lockId;
    public int lockNum;
    public int index;

    public LockData(int _lockId, int _lockNum, int _index)
    {
        this.lockId = _lockId;
        this.lockNum = _lockNum;
        this.index = _index;
    }
}

public struct UnLockData
{
    public bool isUnlock;
    public LockDir lockDir;
    public Vector3 pos;

    public void SetData(bool _isUnlock, LockDir _dir, Vector3 _pos)
    {
        this.isUnlock = _isUnlock;
        this.lockDir = _dir;
        this.pos = _pos;
    }
}



//检查牌是否上锁
public class LockController : SingletonController<LockController>
{
    private LevelData data;
    private GameView view;

    private Dictionary<int, GameLock> curLockDic;
    private Dictionary<int, GameLock> lockDic;
    private List<int> workingList;
    /// <summary>
    /// Gets one entry for each ElimateCard call, matched or not, so each OnUndo pops the record of
    /// the most recent elimination.
    /// </summary>
    private Stack<LockOption> lockStack;

    private UnLockData curUnLockData;

    public LockController()
    { }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void UnInitialize()
    {
        base.UnInitialize();
    }

    public void StartNewGame(LevelData levelData, GameView gv)
    {
        this.data = levelData;
        this.view = gv;
        this.Init();
    }

    private void Init()
    {
        curLockDic = new Dictionary<int, GameLock>();
        lockDic = new Dictionary<int, GameLock>();
        workingList = new List<int>();
        lockStack = new Stack<LockOption>();

        // With no locks the view is cleared and workingList stays empty, so CheckLocked and
        // ElimateCard return false for every card.
        if (ExtendFun.IsListNullOrEmpty(this.data.lockList))
        {
            this.view.ClearLock();
            return;
        }
        for (int i = 0; i < this.data.lockList.Count; i++)
        {
            // The two dictionaries are filled from separate CopyItem calls, and OnUndo takes a
            // removed lock back from curLockDic. A duplicate id makes Dictionary.Add throw.
            GameLock curLock = this.data.lockList[i].CopyItem();
            this.curLockDic.Add(curLock.id, curLock);
            GameLock gameLock = this.data.lockList[i].CopyItem();
            this.lockDic.Add(gameLock.id, gameLock);
        }

        this.RefreshWorking();

        Debug.Log(">>>锁控制器");
        for (int i = 0; i < this.workingList.Count; i++)
        {
            Debug.Log(">>>工作中的锁" + workingList[i]);
        }

        this.view.RenderLock(lockDic, workingList);
    }

    /// <summary>
    /// Visits every live lock. While workingList is empty, the lock being visited becomes working
    /// outright; otherwise CheckWork decides whether it replaces a working lock of the same
    /// direction. Runs again whenever a working lock is removed or a removed lock is restored.
    /// </summary>
    private void RefreshWorking()
    {
        List<int> dicKeys = new List<int>(this.lockDic.Keys);
        for (int i = 0; i < dicKeys.Count; i++)
        {
            if (ExtendFun.IsListNullOrEmpty(workingList))
            {
                this.lockDic[dicKeys[i]].isWorking = true;
                this.workingList.Add(dicKeys[i]);
            }
            else
            {
                this.CheckWork(this.lockDic[dicKeys[i]]);
            }
        }
    }

    /// <summary>
    /// Keeps one working lock per direction: among Left locks the larger posX wins, among Right
    /// locks the smaller one, and a lock of the other direction never displaces gl. Example: with a
    /// working Left lock at posX 100 and gl a Left lock at 300, the lock at 100 is dropped and gl
    /// is added; had gl been at 50, gl would be marked not working and the loop would stop.
    /// </summary>
    private void CheckWork(GameLock gl)
    {
        bool needAdd = false;
        for (int i = 0; i < this.workingList.Count; i++)
        {
            GameLock valueGl = this.lockDic[this.workingList[i]];
            if (gl.id == valueGl.id)
            {
                continue;
            }
            if (valueGl.lockDir == gl.lockDir)
            {
                if (gl.lockDir == LockDir.Left)
                {
                    if (gl.posX > valueGl.posX)
                    {
                        valueGl.isWorking = false;
                        this.workingList.RemoveAt(i);
                        // Steps back because RemoveAt shifted the next id into slot i.
                        i--;
                        needAdd = true;
                    }
                    else
                    {
                        gl.isWorking = false;
                        needAdd = false;
                        break;
                    }
                }
                else
                {
                    if (gl.posX < valueGl.posX)
                    {
                        valueGl.isWorking = false;
                        this.workingList.RemoveAt(i);
                        i--;
                        needAdd = true;
                    }
                    else
                    {
                        gl.isWorking = false;
                        needAdd = false;
                        break;
                    }
                }
            }
            else
            {
                needAdd = true;
            }
        }
        
        if (needAdd)
        {
            gl.isWorking = true;
            this.workingList.Add(gl.id);
        }
    }

    /// <summary>
    /// A Left lock blocks cards left of its posX and a Right lock blocks cards right of it; the
    /// first working lock that covers cardX is reported through lockId. Example: with a working
    /// Left lock at 300, a card at 250 returns true with that lock's id, and a card at 350 passes.
    /// Since the working Left lock has the largest posX, it covers every card an inactive Left lock
    /// would.
    /// </summary>
    public bool CheckLocked(float cardX, out int lockId)
    {
        lockId = 0;
        if (ExtendFun.IsListNullOrEmpty(this.workingList))
        {
            return false;
        }
        for (int i = 0; i < this.workingList.Count; i++)
        {
            GameLock gl = this.lockDic[this.workingList[i]];
            if (gl.lockDir == LockDir.Left)
            {
                if (cardX < gl.posX)
                {
                    lockId = this.workingList[i];
                    return true;
                }
            }
            else
            {
                if (cardX > gl.posX)
                {
                    lockId = this.workingList[i];
                    return true;
                }
            }
        }
        return false;
    }

    public bool ElimateCard(TableCard card)
    {
        if (this.lockStack == null)
        {
            return false;
        }
        LockOption curOption = new LockOption();
        // Pushed before any early exit, so every elimination has an undo record, even one that
        // touched no lock. At most one entry is removed per call, because the first match returns.
        this.lockStack.Push(curOption);
        if (ExtendFun.IsListNullOrEmpty(this.workingList))
        {
            return false;
        }
        this.curUnLockData.isUnlock = true;
        for (int i = 0; i < this.workingList.Count; i++)
        {
            GameLock gl = this.lockDic[this.workingList[i]];
            if (gl.posX > Singleton<GameModel>.Instance.tableBorder)
            {
                continue;
            }
            for (int j = 0; j < gl.lockContentList.Count; j++)
            {
                int num = gl.lockContentList[j];
                // The entry value selects the match rule. Below 13 it must equal the card's
                // number; 13 to 16 it must equal the card's color plus 13; 17 or more compares the
                // color's parity with the value minus 17. Example: entry 15 matches a card whose
                // GetColor is 2, and entry 18 matches any card with an odd color.
                if (num < 13)
                {
                    if (num == card.GetNum())
                    {
                        this.curUnLockData.SetData(true, gl.lockDir, this.GetLockPos(this.workingList[i], j));
                        if (this.UnLock(curOption, i, j, num))
                        {
                            i--;
                        }

                        return true;
                    }
                }
                else if (num < 17)
                {
                    if (num == card.GetColor() + 13)
                    {
                        this.curUnLockData.SetData(true, gl.lockDir, this.GetLockPos(this.workingList[i], j));
                        if (this.UnLock(curOption, i, j, num))
                        {
                            i--;
                        }
                        return true;
                    }
                }
                else
                {
                    if (card.GetColor() % 2 == num - 17)
                    {
                        this.curUnLockData.SetData(true, gl.lockDir, this.GetLockPos(this.workingList[i], j));
                        if (this.UnLock(curOption, i, j, num))
                        {
                            i--;
                        }
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public UnLockData GetCurUnLockData()
    {
        return this.curUnLockData;
    }

    /// <summary>
    /// Pops the latest elimination record and reinserts each removed value at its old index. A lock
    /// that had been fully removed is taken back from curLockDic with its contents cleared first,
    /// so it ends up holding only the restored entries. The working list is then rebuilt from
    /// scratch, because the returning lock may take over from a working one. Example: a lock whose
    /// last entry, 5, was matched comes back with content [5].
    /// </summary>
    public void OnUndo()
    {
        if (this.lockStack == null || this.lockStack.Count < 1)
        {
            return;
        }
        LockOption option = this.lockStack.Pop();
        // An elimination that matched nothing leaves hasEliminate false and dataList null, so
        // there is nothing to restore.
        if (!option.hasEliminate)
        {
            return;
        }
        for (int i = 0; i < option.dataList.Count; i++)
        {
            LockData ld = option.dataList[i];
            GameLock gl;
            if (!this.lockDic.ContainsKey(ld.lockId))
            {
                gl = this.curLockDic[ld.lockId];
                gl.lockContentList.Clear();
                this.lockDic.Add(ld.lockId, gl);
                this.workingList.Clear();
                this.RefreshWorking();
            }
            else
            {
                gl = this.lockDic[ld.lockId];
            }

            gl.lockContentList.Insert(ld.index, ld.lockNum);
        }
        this.globalDispatcher.dispatchEvent(EventName.ChangeLock, 0);
        this.view.RenderLock(this.lockDic, this.workingList);

        Debug.Log(">>>2激活锁个数：" + this.workingList.Count);
        for (int i = 0; i < this.workingList.Count; i++)
        {
            Debug.Log(">>>激活锁：" + workingList[i]);
        }
    }

    /// <summary>
    /// lockIndex is the position in workingList and itemIndex the position in that lock's content.
    /// Returns true only when this removal emptied the lock. In that case the lock leaves lockDic
    /// and workingList, another lock of the same direction may become working, and ChangeLock
    /// carries the removed lock's id.
    /// </summary>
    private bool UnLock(LockOption option, int lockIndex, int itemIndex, int lockNum)
    {
        bool isAllUnlock = false;
        int id = this.workingList[lockIndex];
        GameLock gl = this.lockDic[id];

        option.hasEliminate = true;
        option.AddData(new LockData(id, lockNum, itemIndex));
        gl.lockContentList.RemoveAt(itemIndex);

        if (ExtendFun.IsListNullOrEmpty(gl.lockContentList))
        {
            gl.isWorking = false;
            this.lockDic.Remove(id);
            this.workingList.RemoveAt(lockIndex);
            this.RefreshWorking();
            this.globalDispatcher.dispatchEvent(EventName.ChangeLock, gl.id);
            isAllUnlock = true;
        }
        Debug.Log(">>>解锁：" + id);
        this.view.UnLock(id, itemIndex);

        return isAllUnlock;
    }

    public void MoveCheck()
    {
    }

    public void Refresh()
    {
        this.view.RenderLock(this.lockDic, this.workingList);
    }

    private Vector3 GetLockPos(int lockId, int itemIndex)
    {
        return this.view.GetLockPos(lockId, itemIndex);
    }
}
