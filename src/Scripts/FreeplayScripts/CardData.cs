/*
 * Holds one card's layout and rule settings from a level, with helpers that read and write its
 * father and son id lists as '|'-separated text. SetArg fills every field at once and parses the
 * two lists; SFToString writes them back. CopyCard combines both to build a copy with id 0 and its
 * own lists.
 */
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 卡片数据
/// </summary>
[Serializable]
public class CardData
{
    const char SPLIT_CHAR = '|';

    public int id;//ID
    public CardType cardType;//牌类型

    public Vector2 cardPos;//位置

    public float cardRot;
    public bool positive;//正面

    public bool isRandomNum;//随机点数
    public bool isRandomColor;//随机花色
    public int num;//点数
    public ColorType colorType;//花色
    /// <summary>
    /// When above zero and isRandomNum is set, CardGroup uses ranGroup - 1 as an index into its
    /// ranArr to fix the rank.
    /// </summary>
    public int ranGroup;
    public List<int> father = null;
    public List<int> son = null;

    public bool changeType = false;

    public int bonusNum;

    public bool isBomb = false;
    public int bombNum;

    /// <summary>
    /// 0 means no pool; otherwise CardGroup treats it as a 1-based index into the level's pools.
    /// </summary>
    public int belongPool = 0;
    public int dealOrder = 0;

    public CardData(int _id)
    {
        this.id = _id;
    }

    public void SetCardType(CardType _type)
    {
        this.cardType = _type;
    }

    public void SetArg(int _id, CardType _cardType, float _x, float _y, float _cardRot, bool _positive, bool _isRandomNum, bool _isRandomColor,
        int _num, ColorType _colorType, int _ranGroup, bool _changeType, int _bonusNum, bool _isBomb, int _bombNum, int _belongPool, int _dealOrder, string _father, string _son)
    {
        this.id = _id;
        this.cardType = _cardType;
        this.cardPos = new Vector2(_x, _y);
        this.cardRot = _cardRot;
        this.positive = _positive;
        this.isRandomNum = _isRandomNum;
        this.isRandomColor = _isRandomColor;
        this.num = _num;
        this.colorType = _colorType;
        this.ranGroup = _ranGroup;
        this.changeType = _changeType;
        this.bonusNum = _bonusNum;
        this.isBomb = _isBomb;
        this.bombNum = _bombNum;
        this.belongPool = _belongPool;
        this.dealOrder = _dealOrder;
        this.father = GetListFromStr(_father);
        this.son = GetListFromStr(_son);
    }

    public override string ToString()
    {
        // A null father prints as an empty list.
        return string.Format("id:{0},cardType:{1},father:{2}", id, cardType, string.Join(",", father ?? new List<int>()));
    }

    /// <summary>
    /// For example, "3|7|12" gives [3, 7, 12]; null or empty gives an empty list, and a part that
    /// is not an integer makes int.Parse throw.
    /// </summary>
    public List<int> GetListFromStr(string str)
    {
        List<int> list = new List<int>();
        if (string.IsNullOrEmpty(str))
        {
            return list;
        }

        string[] strArr = str.Split(SPLIT_CHAR);
        for (int i = 0; i < strArr.Length; i++)
        {
            list.Add(int.Parse(strArr[i]));
        }
        return list;
    }

    /// <summary>
    /// Inverse of GetListFromStr: [3, 7, 12] gives "3|7|12", and a null or empty list gives an
    /// empty string, which parses back to an empty list.
    /// </summary>
    public string SFToString(bool isSon)
    {
        List<int> list = isSon ? son : father;
        if (list == null || list.Count < 1)
        {
            return string.Empty;
        }
        string str = string.Empty;
        for(int i = 0; i < list.Count - 1; i++)
        {
            str += list[i];
            str += SPLIT_CHAR;
        }
        str += list[list.Count - 1];

        return str;
    }

    /// <summary>
    /// 复制卡牌数据
    /// </summary>
    /// <returns></returns>
    public CardData CopyCard()
    {
        // The copy always gets id 0. Its lists are rebuilt through the string round trip, so edits
        // to them do not touch this card's lists.
        CardData data = new CardData(0);
        data.SetArg(0, cardType, cardPos.x, cardPos.y, cardRot, positive, isRandomNum, isRandomColor, 
            num, colorType, ranGroup, changeType, bonusNum, isBomb, bombNum, belongPool, dealOrder, SFToString(false), SFToString(true));
        return data;
    }
}
