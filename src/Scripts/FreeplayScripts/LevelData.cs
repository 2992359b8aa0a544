/*
 * Stores one level's card layout, targets, locks and pools as a Unity asset. Init copies a card
 * list into cardArr and sets cardNum to its length; a null or empty list leaves both unchanged.
 * CardGroup reads cardArr up to cardNum, along with randomGroup and poolList, when dealing.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 关卡数据(.asset)
/// </summary>
public class LevelData : ScriptableObject
{
    public int levelIndex;//关卡ID
    public int cardNum;//卡数量
    public CardData[] cardArr;//卡数据表

    public int bottomNum;//Bottom数量
    public int[] starScore = new int[3] { 0, 0, 0 };//关卡目标
    public int[] streakGroup = new int[3] { 0, 0, 0 };//连击

    public int randomGroup = 0;//普通随机牌组数量

    public List<GameLock> lockList = null;//锁数据
    public List<CardPool> poolList;//卡池

    public LevelData()
    {

    }

    public void Init(List<CardData> dataList)
    {
        if (dataList.IsListNullOrEmpty())
        {
            return;
        }

        cardNum = dataList.Count;
        cardArr = new CardData[cardNum];
        for (int i = 0; i < cardNum; i++)
        {
            cardArr[i] = dataList[i];
        }
    }
}
