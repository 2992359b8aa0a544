/// <summary>
/// 道具管理: 各道具数量存于存档, 键为道具名 (ownitem_undo, ownitem_wild, ownitem_addfive, ownitem_freeplay)
/// </summary>
public class OwnManager : SingletonManager<OwnManager>
{
    public int GetOwn(string item)
    {
        return GameData.GetInstance().GetInt(item, 0);
    }

    public void AddOwn(string item, int num)
    {
        GameData.GetInstance().AddInt(item, num);
        EventSingleton<EventManager>.Instance.dispatchEvent<string>(EventName.ChangeOwn, item);
    }
}
