/*
 * Records one operation: its type, plus the table card after it and the card before it.
 */
using PureMVC.Interfaces;
using UnityEngine;

public class OptionData
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public OptionType optionType;

    /// <summary>
    /// 操作后的牌
    /// </summary>
    public TableCard newCard;

    /// <summary>
    /// 操作前的牌
    /// </summary>
    public TableCard oldCard;

    /// <summary>
    /// The card after the operation comes before the card before it, so callers must pass the new
    /// card second.
    /// </summary>
    public OptionData(OptionType _optionType, TableCard _newCard, TableCard _oldCard)
    {
        this.optionType = _optionType;
        this.newCard = _newCard;
        this.oldCard = _oldCard;
    }
}
