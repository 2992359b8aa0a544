/*
 * Lazily resolves a MonoBehaviour singleton. An existing scene component of type T is reused;
 * otherwise a new GameObject named after T gets one.
 */
using UnityEngine;

/// <summary>
/// 挂在场景物体上的管理器单例: 场景中已有则用之, 否则新建一个物体挂上
/// </summary>
public class SingletonManager<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            // Unity's == treats a destroyed component as null, so a destroyed instance is looked
            // up again.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return _instance;
        }
    }
}
