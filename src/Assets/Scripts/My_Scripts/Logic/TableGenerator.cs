/*
 * Assigns a number and a color to every card of a level layout so that the table tends to hold
 * pairs that can be cleared. Cards are grouped into layers by the length of their father chain,
 * with cards without fathers in layer 0, and the layers are filled in ascending order. After each
 * layer is filled, CheckEliminate pairs cards inside that layer and puts the unpaired ones into
 * eliminableList as targets for deeper layers. A card in a later layer first tries to match a
 * target. If none matches, AREA_RATE decides whether a matching card is swapped in from CardGroup
 * or the head target is pushed aside to blockedList. The result is left in tableDict, keyed by
 * card id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//牌面生成器
public class TableGenerator : Singleton<TableGenerator>
{
    /// <summary>
    /// Level layout read by GenerateTableCard; Init sets it, and it must be set before generation.
    /// </summary>
    private LevelData lvData;                               //当前关卡
    /// <summary>
    /// Result of generation: card id to the number and color given to that card. It is rebuilt on
    /// each GenerateTableCard call.
    /// </summary>
    public Dictionary<int, CardInfo> tableDict = null;      //当前牌面
    /// <summary>
    /// Percent chance, compared with Random.Range(0, 100), that an unmatched card is swapped for a
    /// matching one from the deck. 0 never swaps, and 100 or more always tries. Init overwrites it.
    /// </summary>
    public int AREA_RATE = 70;              //获取消牌区的概率
    /// <summary>
    /// One entry per lvData.cardArr element, in the same order. Father ids are used as indexes into
    /// this list, so ids in father lists must equal positions in cardArr.
    /// </summary>
    private List<TableGenStruct> cardList = new List<TableGenStruct>();      //牌面结构信息
    private Dictionary<int, List<TableGenStruct>> layerDic = new Dictionary<int, List<TableGenStruct>>();       //层级信息

    /// <summary>
    /// Cards that already have values and still wait for a partner from a deeper layer. A card
    /// leaves when it is matched or when it is pushed to blockedList.
    /// </summary>
    private List<TableGenStruct> eliminableList;        //可消除的卡组集合
    /// <summary>
    /// Targets set aside when a card finds no match. CheckEliminate moves them back to the front of
    /// eliminableList once the current layer is done.
    /// </summary>
    private List<TableGenStruct> blockedList;        //不可消除的卡组集合

    /// <summary>
    /// Distinct layer numbers, sorted ascending before filling, so a father's layer is always
    /// filled before its children's.
    /// </summary>
    private List<int> layerList;

    public void Init(LevelData ld, LevelChangeData changeData)
    {
        // Stores the level and the rate, then regenerates at once, so tableDict is ready when Init
        // returns.
        lvData = ld;
        AREA_RATE = changeData.tableRate;
        GenerateTableCard();
    }

    public void GenerateTableCard()
    {
        // All working state is recreated, so each call starts from an empty table. The isRed flags
        // also start fresh because new TableGenStruct objects are built below.
        tableDict = new Dictionary<int, CardInfo>();
        cardList = new List<TableGenStruct>();
        layerDic = new Dictionary<int, List<TableGenStruct>>();
        eliminableList = new List<TableGenStruct>();
        blockedList = new List<TableGenStruct>();
        layerList = new List<int>();
        for (int i = 0; i < lvData.cardArr.Length; i++)
        {
            cardList.Add(new TableGenStruct(lvData.cardArr[i]));
        }
        int layer = 0;
        for (int i = 0; i < cardList.Count; i++)
        {
            // The layer is one more than the deepest father's layer. A card with fathers in layer
            // 2 and layer 0 lands in layer 3.
            layer = GetCardLayer(cardList[i].cardData);
            if (!layerDic.ContainsKey(layer))
            {
                layerDic.Add(layer, new List<TableGenStruct>());
                layerList.Add(layer);
            }
            layerDic[layer].Add(cardList[i]);
        }
        // Ascending order guarantees that targets from shallower layers exist before deeper cards
        // look for partners.
        layerList.Sort((x, y) => { return x - y; });
        layer = 0;
        // Layer 0 is read directly, so the layout needs at least one card without fathers for key
        // 0 to exist.
        var tempList = layerDic[0];
        for (int i = 0; i < tempList.Count; i++)
        {
            var data = tempList[i].cardData;
            CardInfo info;
            // Layer 0 cards take the configured card for their id if there is one, else a random
            // card or one of the configured color. No pairing logic is applied to them.
            if (CardGroup.Instance.assignCard.ContainsKey(data.id))
            {
                info = CardGroup.Instance.GetAssignCard(data.id);
            }
            else if (data.isRandomColor)
            {
                info = CardGroup.Instance.GetRandomCard();
            }
            else
            {
                info = CardGroup.Instance.GetAssignColor((int)data.colorType);
            }
            // The Add followed by the overwrite always ends with tableDict[id] = info, whether or
            // not the id was already present.
            if (!tableDict.ContainsKey(data.id))
            {
                tableDict.Add(data.id, new CardInfo(0, 0));
            }
            tableDict[data.id] = info;
        }

        // Pairs layer 0 cards among themselves and inserts the rest at random positions in
        // eliminableList.
        CheckEliminate(0, true);
        layer = 1;
        // Starts at j = 1 because layerList[0] is layer 0, which is already filled.
        for (int j = 1; j < layerList.Count; j++)
        {
            layer = layerList[j];
            tempList = layerDic[layer];
            for (int k = 0; k < tempList.Count; k++)
            {
                var data = tempList[k].cardData;
                CardInfo info;
                //如果这张牌有被配置过，则取配置的牌
                if (CardGroup.Instance.assignCard.ContainsKey(data.id))
                {
                    // Configured cards bypass matching: they are not marked red, and they remove
                    // no target.
                    info = CardGroup.Instance.GetAssignCard(data.id);
                    if (!tableDict.ContainsKey(data.id))
                    {
                        tableDict.Add(data.id, new CardInfo(0, 0));
                    }
                    tableDict[data.id] = info;
                }
                else
                {
                    //获取牌组中的牌
                    if (data.isRandomColor)
                    {
                        info = CardGroup.Instance.GetRandomCard();
                    }
                    else
                    {
                        info = CardGroup.Instance.GetAssignColor((int)data.colorType);
                    }
                    //消除区无消除组合则直接排到消除区
                    if (eliminableList.IsListNullOrEmpty())
                    {
                        if (!tableDict.ContainsKey(data.id))
                        {
                            tableDict.Add(data.id, new CardInfo(0, 0));
                        }
                        tableDict[data.id] = info;
                    }
                    else
                    {
                        bool hasPair = false;
                        // The first match wins. A match is a target whose number pairs with
                        // info.num and that is not among this card's direct or indirect fathers.
                        // The card keeps info and is marked red so CheckEliminate skips it, and
                        // the target leaves the pool.
                        for (int i = 0; i < eliminableList.Count; i++)
                        {
                            if (CanNumEliminate(info.num, tableDict[eliminableList[i].cardData.id].num) &&
                                !IsFathers(data, eliminableList[i].cardData))
                            {
                                if (!tableDict.ContainsKey(data.id))
                                {
                                    tableDict.Add(data.id, new CardInfo(0, 0));
                                }
                                tableDict[data.id] = info;
                                tempList[k].isRed = true;
                                eliminableList.RemoveAt(i);
                                hasPair = true;
                                break;
                            }
                        }

                        //池子里没有配对则根据概率取牌
                        if (!hasPair)
                        {
                            // rate is 0..99. With AREA_RATE 70, rolls of 0..69 search the deck and
                            // rolls of 70..99 take the blocked branch.
                            int rate = UnityEngine.Random.Range(0, 100);
                            if (rate < AREA_RATE)
                            {
                                bool findCard = false;
                                // Scans the targets in list order. For each target that is not an
                                // ancestor, it walks the deck through GetCardIndexLast from index
                                // 0 until null and takes the first card that pairs with that
                                // target.
                                for (int i = 0; i < eliminableList.Count; i++)
                                {
                                    if (!IsFathers(data, eliminableList[i].cardData))
                                    {
                                        int index = 0;
                                        CardInfo dataCard = null;
                                        while (true)
                                        {
                                            dataCard = CardGroup.Instance.GetCardIndexLast(index);
                                            if (dataCard == null)
                                            {
                                                break;
                                            }
                                            if (CanNumEliminate(dataCard.num, tableDict[eliminableList[i].cardData.id].num))
                                            {
                                                // The slot takes the deck card's number. Its color
                                                // comes from the deck card only for random-color
                                                // slots; otherwise the drawn info's color is kept.
                                                // The drawn info's number and color are passed to
                                                // ExchangeCard for that deck index.
                                                tableDict[data.id] = new CardInfo(dataCard.num, data.isRandomColor ? dataCard.color : info.color);
                                                CardGroup.Instance.ExchangeCard(index, info.num, info.color);
                                                tempList[k].isRed = true;
                                                eliminableList.RemoveAt(i);
                                                findCard = true;
                                                break;
                                            }
                                            index++;
                                        }
                                    }
                                    // Stops after the first successful swap. If no target and deck
                                    // card match, the slot stays unset until the end of this
                                    // branch.
                                    if (findCard)
                                    {
                                        break;
                                    }
                                }
                            }
                            //否则直接放入不可消除区拿一张牌来顶
                            else
                            {
                                if (!tableDict.ContainsKey(data.id))
                                {
                                    tableDict.Add(data.id, new CardInfo(0, 0));
                                }
                                tableDict[data.id] = info;
                                if (!eliminableList.IsListNullOrEmpty())
                                {
                                    // The head target is set aside instead of being matched.
                                    // CheckEliminate for this layer places it back at the front.
                                    var card = eliminableList[0];
                                    blockedList.Add(card);
                                    eliminableList.RemoveAt(0);
                                }
                            }
                        }
                        // Reached with no entry when neither a pair nor a deck swap was found in
                        // the rate branch; the card then keeps the drawn info.
                        if (!tableDict.ContainsKey(data.id))
                        {
                            tableDict.Add(data.id, info);
                        }
                    }
                }
            }
            // Pairs this layer's unmatched cards among themselves and appends the remaining ones
            // as targets for the next layer.
            CheckEliminate(layer, false);
        }
    }

    //是否为祖先牌 cd:当前牌  fcd:指定牌
    public bool IsFathers(CardData cd, CardData fcd)
    {
        // Depth-first walk up cd's father links. It returns true as soon as fcd's id is a father
        // of cd or of any of its ancestors; a card without fathers gives false.
        bool hasFather = false;
        if (!cd.father.IsListNullOrEmpty())
        {
            for (int i = 0; i < cd.father.Count; i++)
            {
                hasFather = hasFather || cd.father[i] == fcd.id || IsFathers(cardList[cd.father[i]].cardData, fcd);
                if (hasFather)
                {
                    return true;
                }
            }
        }
        return hasFather;
    }

    //获取当前牌所在层级
    public int GetCardLayer(CardData cd)
    {
        // Recursive: cards without fathers are layer 0. Father ids index cardList, so cardList
        // must be filled before this is called.
        if (cd.father.IsListNullOrEmpty())
        {
            return 0;
        }
        var layer = 1;
        for (int i = 0; i < cd.father.Count; i++)
        {
            layer = Math.Max(layer, GetCardLayer(cardList[cd.father[i]].cardData) + 1);
        }
        return layer;
    }

    //检查指定层级可否配置出能消除的牌，如果可以则放入消除区池子随机位置
    public void CheckEliminate(int layerCount, bool isFirst)
    {
        // A layer number with no cards does nothing.
        if (!layerDic.ContainsKey(layerCount))
        {
            return;
        }
        var tempList = layerDic[layerCount];
        //对指定层级所有牌判断是否可配对
        for (int i = 0; i < tempList.Count - 1; i++)
        {
            int pairIndex = -1;
            if (CanEliminate(i, tempList, out pairIndex))
            {
                tempList[i].isRed = true;
                tempList[pairIndex].isRed = true;
            }
        }

        //可消除的放入 消除区
        if (isFirst)
        {
            // Layer 0 leftovers are scattered at random positions from 0 to Count inclusive, which
            // shuffles the first targets. Deeper layers append at the end instead.
            for (int i = 0; i < tempList.Count; i++)
            {
                if (!tempList[i].isRed)
                {
                    int index = UnityEngine.Random.Range(0, eliminableList.Count + 1);
                    eliminableList.Insert(index, tempList[i]);
                }
            }
        }
        else
        {
            for (int i = 0; i < tempList.Count; i++)
            {
                if (!tempList[i].isRed)
                {
                    eliminableList.Add(tempList[i]);
                }
            }
        }

        //不可消除的放在数组0位置
        if (!blockedList.IsListNullOrEmpty())
        {
            // Walking i from the last entry to the first and inserting each at index 0 leaves the
            // blocked cards at the head of eliminableList in their original order.
            for (int i = blockedList.Count - 1; i >= 0; i--)
            {
                TableGenStruct data = blockedList[i];
                eliminableList.Insert(0, data);
                blockedList.RemoveLast();
            }
        }
    }

    //当前牌是否可配对  curIndex:当前牌要比较的下标开始位置，通常为当前层级的拥有数量
    public bool CanEliminate(int curIndex, List<TableGenStruct> list, out int pairIndex)
    {
        // Looks only at cards after curIndex. A card already marked red never pairs, and pairIndex
        // then stays -1.
        pairIndex = -1;
        if (list[curIndex].isRed)
        {
            return false;
        }

        // Every card checked here is expected to have been given a value in tableDict before the
        // check.
        if (!tableDict.ContainsKey(list[curIndex].cardData.id))
        {
            Debug.Log(">>>找不到ID:" + list[curIndex].cardData.id);
        }
        int numCur = tableDict[list[curIndex].cardData.id].num;
        for (int i = curIndex + 1; i < list.Count; i++)
        {
            if (list[i].isRed)
            {
                continue;
            }
            //numCur和num配对则返回true
            if (CanNumEliminate(numCur, tableDict[list[i].cardData.id].num))
            {
                pairIndex = i;
                return true;
            }
        }
        return false;
    }

    //两张牌数字是否能配对
    public bool CanNumEliminate(int num1, int num2)
    {
        // Equal numbers never pair. Otherwise the difference modulo 12 must be 0 or 1. For
        // example, 5 and 6 give 1, a pair; 1 and 13 give 12 % 12 = 0, a pair; 5 and 7 give 2, no
        // pair.
        if (num1 == num2)
        {
            return false;
        }
        int num = Mathf.Abs(num1 - num2) % 12;
        if (num <= 1)
        {
            return true;
        }
        return false;
    }
}
