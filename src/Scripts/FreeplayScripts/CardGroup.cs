/*
 * Deals card faces for a level. It keeps two shuffled 52-card decks of rank 0–12 and suit 0–3: a
 * main deck (xGroup) and a reserve (yGroup) that refills it, plus per-card assignments keyed by
 * card id. Init must be called with the level before the getters: GenerateGroup rebuilds the
 * decks, then InitLevelGroup fixes faces for bonus, fixed, random-group and pool cards by drawing
 * matching cards out of xGroup. Later play draws from the end of xGroup through GetRandomCard,
 * GetCardIndexLast, ExchangeCard and GenerateMoreFive, and ReturnCard puts cards back on that end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 牌组
/// </summary>
public class CardInfo
{
    /// <summary>
    /// Rank 0–12 and suit 0–3 as GenerateGroup creates them; pool rules treat suit % 2 as a colour.
    /// </summary>
    public int num;
    public int color;

    public CardInfo(int _num, int _color)
    {
        this.num = _num;
        this.color = _color;
    }

    public string Print()
    {
        return string.Format("点数：{0}, 花色：{1}", num, color);
    }
}

public class CardGroup : Singleton<CardGroup>
{
    public List<CardInfo> xGroup;
    public List<CardInfo> yGroup;
    public List<CardInfo> streakGroup;
    /// <summary>
    /// The face fixed for each card id by InitLevelGroup or TakePoolCard; GetAssignCard reads it.
    /// </summary>
    public Dictionary<int, CardInfo> assignCard;
    /// <summary>
    /// The cards each BONUS card deals, drawn all at once per card id.
    /// </summary>
    public Dictionary<int, List<CardInfo>> bonusCardDic;
    public List<CardInfo> moreFiveGroup;

    //常规抽取牌组
    public int[] ranArr;
    /// <summary>
    /// Ranks 0–12 available for random groups, refilled by GenerateGroup.
    /// </summary>
    List<int> ranList;//抽取牌池

    private LevelData levelData;
    /// <summary>
    /// For each level pool, the ids of its cards in random order; indices match levelData.poolList.
    /// </summary>
    List<List<int>> poolDataList;

    public CardGroup()
    {

    }

    /// <summary>
    /// Only allocates the collections; Init fills them.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        xGroup = new List<CardInfo>();
        yGroup = new List<CardInfo>();
        assignCard = new Dictionary<int, CardInfo>();
        ranList = new List<int>();
        bonusCardDic = new Dictionary<int, List<CardInfo>>();
        moreFiveGroup = new List<CardInfo>();
        poolDataList = new List<List<int>>();
    }

    public void Init(LevelData _levelData)
    {
        GenerateGroup();
        levelData = _levelData;
        InitLevelGroup();
    }

    /// <summary>
    /// 将牌打乱放进牌组
    /// </summary>
    private void GenerateGroup()
    {
        xGroup.Clear();
        yGroup.Clear();
        assignCard.Clear();
        ranList.Clear();
        bonusCardDic.Clear();
        poolDataList.Clear();

        int index = 0;

        //先放进排序好的list，然后随机插入
        int index2 = 0; //yGroup(用来补xGroup的牌不够)
        // Random.Range with int bounds excludes the upper bound, so Count + 1 lets a card land
        // anywhere, including the end. Inserting each new card at a random spot shuffles both
        // decks independently.
        for(int i = 0; i < 13; i++)
        {
            ranList.Add(i);
            for(int j = 0; j < 4; j++)
            {
                index = UnityEngine.Random.Range(0, xGroup.Count + 1);
                xGroup.Insert(index, new CardInfo(i, j));

                index2 = UnityEngine.Random.Range(0, yGroup.Count + 1);
                yGroup.Insert(index2, new CardInfo(i, j));
            }
        }

        string sT = string.Empty;
        for (int i = 0; i < xGroup.Count; i++)
        {
            sT += xGroup[i].Print() + "\n";
        }
        Debug.Log(">>>卡组卡牌数：" + xGroup.Count);
        Debug.Log(">>>卡组：\n" + sT);
        

    }

    //卡牌预设定
    //获得卡牌时，如果有预设定卡牌，直接使用
    /// <summary>
    /// 从卡池中初始化预设数字性质卡
    /// </summary>
    private void InitLevelGroup()
    {
        if(!levelData.poolList.IsListNullOrEmpty())
        {
            for(int i = 0; i < levelData.poolList.Count; i++)
            {
                List<int> poolCardList = new List<int>();
                poolDataList.Add(poolCardList);
            }
        }

        // Each random group gets one rank taken from ranList; a level with n groups fills
        // ranArr[0..n-1].
        int ranGroupCount = levelData.randomGroup;
        if (ranGroupCount > 0)
        {
            ranArr = new int[ranGroupCount];
            for (int i = 0; i < ranGroupCount; i++)
            {
                ranArr[i] = ranList.GetRandomAndRemove();
            }
        }

        CardData tempData;
        bool numCheck = false;//抽取牌的点数是否已经确定下来
        
        for (int i = 0; i < levelData.cardNum; i++)
        {
            tempData = levelData.cardArr[i];

            // Bonus cards take their cards straight off the end of xGroup and get no assignCard
            // entry.
            if (tempData.cardType == CardType.BONUS)
            {
                //连击牌组是一次性抽完的
                List<CardInfo> bonusDataList = new List<CardInfo>();
                for (int j = 0; j < tempData.bonusNum; j++)
                {
                    bonusDataList.Add(GetRandomCard());
                }
                bonusCardDic.Add(tempData.id, bonusDataList);
            }
            else
            {
                // belongPool is 1-based. The id goes to a random place in that pool's list, so
                // which pool card receives each requirement later is random.
                if(tempData.belongPool != 0)
                {
                    poolDataList[tempData.belongPool - 1].Insert(
                        UnityEngine.Random.Range(0, poolDataList[tempData.belongPool - 1].Count + 1), tempData.id);
                }

                int num = 0;
                numCheck = false;

                //点数特殊处理
                if (tempData.isRandomNum)
                {
                    if (tempData.ranGroup > 0)
                    {
                        num = ranArr[tempData.ranGroup - 1];
                        numCheck = true;
                    }
                }
                else
                {
                    numCheck = true;
                    num = tempData.num;
                }

                //花色特殊处理
                if (numCheck)
                {
                    if (tempData.isRandomColor)
                    {
                        // CHANGE cards get a face without removing any card from xGroup; other
                        // cards take the matching card out of xGroup so it is not dealt twice.
                        if (tempData.cardType == CardType.CHANGE)
                        {
                            assignCard.Add(tempData.id, new CardInfo(num, UnityEngine.Random.Range(0, 4)));
                        }
                        else
                        {
                            assignCard.Add(tempData.id, GetAssignNum(num));
                        }
                    }
                    else
                    {
                        if (tempData.cardType == CardType.CHANGE)
                        {
                            assignCard.Add(tempData.id, new CardInfo(num, (int)tempData.colorType));
                        }
                        else
                        {
                            assignCard.Add(tempData.id, GetAsignNumandColor(num, (int)tempData.colorType));
                        }
                    }
                }
                
            }
        }

        //从卡池取牌之前，看按理说可能会重复的已经由其他两属性的卡牌赋值了
        for(int i = 0; i < poolDataList.Count; i++)
        {
            List<int> poolCardList = poolDataList[i];
            for(int j = 0; j < poolCardList.Count; j++)
            {
                if (assignCard.ContainsKey(poolCardList[j]))
                {
                    CardInfo targetInfo = assignCard[poolCardList[j]];
                    CheckPool(targetInfo, i);
                }
            }
        }

        //卡池的卡牌
        for (int i = 0; i < levelData.poolList.Count; i++)
        {
            CardPool poolData = levelData.poolList[i];

            //这里做个保险，如果pool是空的话就跳过
            if(poolData.content.IsListNullOrEmpty())
            {
                continue;
            }
            for (int j = 0; j < poolData.content.Count; j++)
            {
                SetPoolCard(i, poolData.content[j]);
            }
        }
    }

    /// <summary>
    /// 已经赋值的卡牌跳过
    /// </summary>
    /// <param name="info"></param>
    /// <param name="poolIndex"></param>
    void CheckPool(CardInfo info, int poolIndex)
    {
        // Removes the first requirement in the pool that info meets, using the same coding as
        // CheckCardSuitable; it edits the content list held by levelData itself. For example, rank
        // 5 suit 2 against content [13, 15, 5] removes 15, the first match.
        Debug.Log(">>>poolIndex:" + poolIndex);
        if(levelData.poolList.IsListNullOrEmpty())
        {
            return;
        }
        CardPool cardPool = levelData.poolList[poolIndex];

        for(int i = 0; i < cardPool.content.Count; i++)
        {
            int roolInt = cardPool.content[i];
            if (roolInt < 13)
            {
                if (info.num == roolInt)
                {
                    cardPool.content.RemoveAt(i);
                    break;
                }
            }
            else if (roolInt < 17)
            {
                if ((roolInt - 13) == info.color)
                {
                    cardPool.content.RemoveAt(i);
                    break;
                }
            }
            else
            {
                if (info.color % 2 == roolInt - 17)
                {
                    cardPool.content.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// 卡池选择
    /// </summary>
    /// <param name="poolIndex"></param>
    /// <param name="numToSet"></param>
    void SetPoolCard(int poolIndex, int numToSet)
    {
        // If every card in the pool already has a face, the requirement is dropped.
        List<int> poolCardList = poolDataList[poolIndex];

        for(int i = 0; i < poolCardList.Count; i++)
        {
            if(assignCard.ContainsKey(poolCardList[i]))
            {
                continue;
            }

            TakePoolCard(poolCardList[i], numToSet);
            break;
        }
    }

    //对应类型取牌
    void TakePoolCard(int cardId, int numToSet)
    {
        // Scans xGroup from its end and gives cardId the first card meeting numToSet, removing
        // that card; if none matches, cardId stays without a face. An empty xGroup first takes one
        // card from the end of yGroup.
        if(xGroup.Count < 1)
        {
            xGroup.Add(yGroup.GetLast());
            Debug.Log(">>>X不够了：Y补牌" + yGroup.GetLast().num);
            yGroup.RemoveLast();
        }
        for (int i = xGroup.Count - 1; i >= 0; i--)
        {
            CardInfo infoCheck = xGroup[i];
            if (CheckCardSuitable(infoCheck, numToSet))
            {
                assignCard.Add(cardId, infoCheck);
                xGroup.RemoveAt(i);
                break;
            }
            else
            {
                if (xGroup.Count < 1)
                {
                    xGroup.Add(yGroup.GetLast());
                    Debug.Log(">>>X不够了：Y补牌" + yGroup.GetLast().num);
                    yGroup.RemoveLast();
                }
            }
        }
    }

    bool CheckCardSuitable(CardInfo info, int numToSet)
    {
        // numToSet below 13 asks for that rank, 13 to 16 asks for suit numToSet - 13, and 17 or
        // more asks for suit % 2 equal to numToSet - 17. For example, 15 needs suit 2, and 18
        // accepts suits 1 and 3.
        if (numToSet < 13)
        {
            if (numToSet == info.num)
            {
                return true;
            }
        }
        else if (numToSet < 17)
        {
            if ((numToSet - 13) == info.color)
            {
                return true;
            }
        }
        else
        {
            if (info.color % 2 == numToSet - 17)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 额定点数
    /// </summary>
    /// <param name="num"></param>
    /// <returns></returns>
    public CardInfo GetAssignNum(int num)
    {
        // Takes the first xGroup card of that rank and keeps its suit; when none is left it
        // returns suit 0 without removing anything.
        int ranColor = 0;

        for (int i = 0; i < xGroup.Count; i++)
        {
            if (xGroup[i].num == num)
            {
                ranColor = xGroup[i].color;
                xGroup.RemoveAt(i);
                return new CardInfo(num, ranColor);
            }
        }

        return new CardInfo(num, ranColor);
    }

    /// <summary>
    /// 额定数字和颜色
    /// </summary>
    /// <param name="num"></param>
    /// <param name="color"></param>
    /// <returns></returns>
    CardInfo GetAsignNumandColor(int num, int color)
    {
        // Removes the exact card if xGroup still has it; the same face is returned either way.
        for (int i = 0; i < xGroup.Count; i++)
        {
            if (xGroup[i].num == num && xGroup[i].color == color)
            {
                xGroup.RemoveAt(i);
                return new CardInfo(num, color);
            }
        }
        return new CardInfo(num, color);
    }

    public CardInfo GetAssignCard(int id)
    {
        // Unassigned ids get a new rank 0, suit 0 card.
        if(assignCard.ContainsKey(id))
        {
            return assignCard[id];
        }

        return new CardInfo(0, 0);
    }

    /// <summary>
    /// 随机抽一张牌
    /// </summary>
    public CardInfo GetRandomCard()
    {
        // The end of xGroup is the top of the deck; when xGroup is empty, the last yGroup card is
        // moved over first.
        if(xGroup.IsListNullOrEmpty())
        {
            xGroup.Add(yGroup.GetLast());
            Debug.Log(">>>X不够了：Y补牌" + yGroup.GetLast().num);
            yGroup.RemoveLast();
        }

        CardInfo info = xGroup.GetLast();
        xGroup.RemoveLast();
        return info;
    }

    /// <summary>
    /// 获取指定数量的牌(从牌组最后开始数)
    /// </summary>
    /// <param name="index">从0开始</param>
    public CardInfo GetCardIndexLast(int index)
    {
        // Index 0 is xGroup's last card, and indexes past xGroup continue from the end of yGroup.
        // For example, with 3 cards in xGroup, index 4 gives yGroup[Count - 2]; an index past both
        // decks returns null.
        if (xGroup.Count <= index)
        {
            index -= xGroup.Count;
            
            if(index >= yGroup.Count)
            {
                return null;
            }
            return yGroup[yGroup.Count - index - 1];
        }
        else
        {
            return xGroup[xGroup.Count - index - 1];
        }
    }

    public void ExchangeCard(int index, int num, int color)
    {
        // Uses the same indexing as GetCardIndexLast. Inside xGroup the card is rewritten in
        // place; beyond it, the yGroup card at that position is removed and the new face is added
        // to the end of xGroup as its top. For example, with 3 cards in xGroup, index 3 removes
        // yGroup's last card.
        if(xGroup.Count <= index)
        {
            index -= xGroup.Count;
            xGroup.Add(new CardInfo(num, color));
            yGroup.RemoveAt(yGroup.Count - index - 1);
        }
        else
        {
            xGroup[xGroup.Count - index - 1].num = num;
            xGroup[xGroup.Count - index - 1].color = color;
        }
    }

    /// <summary>
    /// 从牌组抽取需要花色的牌
    /// </summary>
    /// <param name="color"></param>
    public CardInfo GetAssignColor(int color)
    {
        // Searches xGroup from its start, then yGroup; if neither holds that suit, it logs an
        // error and returns rank 0.
        int num = 0;

        for (int i = 0; i < xGroup.Count; i++)
        {
            if (xGroup[i].color == color)
            {
                num = xGroup[i].num;
                xGroup.RemoveAt(i);
                return new CardInfo(num, color);
            }
        }

        for (int i = 0; i < yGroup.Count; i++)
        {
            if (yGroup[i].color == color)
            {
                num = yGroup[i].num;
                yGroup.RemoveAt(i);
                return new CardInfo(num, color);
            }
        }
        Debug.LogError(">>>ERROR!");
        return new CardInfo(num, color);
    }

    /// <summary>
    /// 点击More5
    /// </summary>
    public void GenerateMoreFive()
    {
        // Makes sure xGroup holds at least five cards, then moves its last five into
        // moreFiveGroup. With five or more already, moreFiveCount reserve cards are shuffled in
        // first.
        moreFiveGroup.Clear();

        if(xGroup.Count >= 5)
        {
            for(int i = 0; i < GlobalRunningData.moreFiveCount; i++)
            {
                int index = UnityEngine.Random.Range(0, xGroup.Count + 1);
                xGroup.Insert(index, yGroup.GetLast());
                yGroup.RemoveLast();
            }
        }
        else
        {
            // Tops xGroup up to five. For example, 2 cards gives restNum 3, and if yGroup has
            // fewer than 3, a fresh shuffled 52-card set is added to it before the move.
            int restNum = 5 - xGroup.Count;

            if (yGroup.Count < restNum)
            {
                int index2;
                for (int i = 0; i < 13; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        index2 = UnityEngine.Random.Range(0, yGroup.Count + 1);
                        yGroup.Insert(index2, new CardInfo(i, j));
                    }
                }
            }

            //xGroup无牌不重排
            int index = 0;
            for (int i = 0; i < restNum; i++)
            {
                index = UnityEngine.Random.Range(0, xGroup.Count + 1);
                xGroup.Insert(index, yGroup.GetLast());
                yGroup.RemoveLast();
            }
        }

        for (int i = 0; i < 5; i++)
        {
            moreFiveGroup.Add(xGroup.GetLast());
            xGroup.RemoveLast();
        }
    }

    /// <summary>
    /// 归还牌(More5)
    /// </summary>
    public void ReturnCard(int num, int color)
    {
        // Added at the end, so the next GetRandomCard returns the most recently returned card
        // first.
        xGroup.Add(new CardInfo(num, color));
    }
}
