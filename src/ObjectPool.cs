/*
 * Reuses GameObjects per path. GetObject pops a pooled instance, or instantiates the prefab under
 * the prefab root and names it after the path. RecyleObject deactivates an instance, parents it
 * under the pool object and pushes it back.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 对象池: 按 key (Prefab/ 下的路径) 存取实例, 实例以 key 命名
/// </summary>
public class ObjectPool : SingletonManager<ObjectPool>
{
    private Dictionary<string, Stack<GameObject>> pool = new Dictionary<string, Stack<GameObject>>();

    public GameObject GetObject(string path)
    {
        Stack<GameObject> stack;
        GameObject go;
        if (pool.TryGetValue(path, out stack) && stack.Count > 0)
        {
            go = stack.Pop();
        }
        else
        {
            go = Instantiate(ResourceManager.LoadPrefab(ResourceDef.RES_PREFAB_PATH + path, true));
            go.name = path;
        }
        go.SetActive(true);
        return go;
    }

    public void RecyleObject(string path, GameObject obj)
    {
        // Callers must pass the same path they fetched with, or the instance lands in another
        // path's stack.
        obj.SetActive(false);
        obj.transform.SetParent(transform, false);
        Stack<GameObject> stack;
        if (!pool.TryGetValue(path, out stack))
        {
            stack = new Stack<GameObject>();
            pool.Add(path, stack);
        }
        stack.Push(obj);
    }
}
