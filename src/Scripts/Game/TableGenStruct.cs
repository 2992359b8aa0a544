/// <summary>
/// Wraps one CardData with red and blue flags, which the constructor sets to false.
/// </summary>
public class TableGenStruct 
{
    public CardData cardData;
    public bool isRed;
    public bool isBlue;

    public TableGenStruct(CardData cd)
    {
        this.cardData = cd;
        this.isRed = false;
        this.isBlue = false;
    }
}
