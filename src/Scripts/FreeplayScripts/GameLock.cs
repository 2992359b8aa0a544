/*
 * Stores a level lock's id, position, direction and a '|'-separated content string, which
 * SetLockContentList parses into integers and CopyItem duplicates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 关卡锁数据
/// </summary>
[Serializable]
public class GameLock
{

    public int id;
    public bool isWorking;
    public float posX;
    public LockDir lockDir;
    public string lockContent;
    public List<int> lockContentList;

    public GameLock(int _id, GameObject _obj, float _posX, LockDir _lockDir, string _lockContent)
    {
        this.id = _id;
        this.posX = _posX;
        this.lockDir = _lockDir;
        this.lockContent = _lockContent;
    }

    public void SetLockContentList()
    {
        // Replaces any earlier list, so each call reparses from lockContent.
        lockContentList = new List<int>();

        // For example "3|7|12" yields 3, 7, 12; an empty or non-numeric part makes int.Parse
        // throw.
        string[] arrS = lockContent.Split('|');

        for (int i = 0; i < arrS.Length; i++)
        {
            lockContentList.Add(int.Parse(arrS[i]));
        }
    }

    /// <summary>
    /// Reads lockContentList, so SetLockContentList or an assignment must run first.
    /// </summary>
    public GameLock CopyItem()
    {
        GameLock tempLock = new GameLock(id, null, posX, lockDir, lockContent);
        // The copy gets its own list, so editing it leaves this lock's list unchanged.
        tempLock.lockContentList = new List<int>();
        for (int i = 0; i < this.lockContentList.Count; i++)
        {
            tempLock.lockContentList.Add(this.lockContentList[i]);
        }

        return tempLock;
    }

}
