/// <summary>
/// 事件驱动类(事件管理器、各控制器)的单例基类
/// </summary>
public class EventSingleton<T> : Singleton<T> where T : class, new()
{
}
