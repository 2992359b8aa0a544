/// <summary>
/// 控制器基类, globalDispatcher 为全局事件管理器
/// </summary>
public class SingletonController<T> : EventSingleton<T> where T : class, new()
{
    protected EventManager globalDispatcher
    {
        // Looks up the event manager singleton on each access.
        get { return EventSingleton<EventManager>.Instance; }
    }

    /// <summary>
    /// Does nothing unless overridden.
    /// </summary>
    public virtual void UnInitialize()
    {
    }
}
