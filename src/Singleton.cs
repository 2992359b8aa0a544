/// <summary>
/// 普通单例基类
/// </summary>
public class Singleton<T> where T : class, new()
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            // Created with new T() on the first access to Instance.
            if (_instance == null)
                _instance = new T();
            return _instance;
        }
    }

    public static T GetInstance()
    {
        return Instance;
    }

    /// <summary>
    /// Does nothing unless a subclass overrides it.
    /// </summary>
    public virtual void Initialize()
    {
    }
}
