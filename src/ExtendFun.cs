/*
 * Extension helpers for child lookup, transform and color tweaks, sibling ordering and list
 * access.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 常用扩展方法
/// </summary>
public static class ExtendFun
{
    public static GameObject FindChild(this GameObject go, string path)
    {
        // Transform.Find returns null for a wrong path, so this throws rather than returning null.
        return go.transform.Find(path).gameObject;
    }

    public static T GetChildComponent<T>(this GameObject go, string path) where T : Component
    {
        return go.transform.Find(path).GetComponent<T>();
    }

    /// <summary>
    /// 挂到 parent 下, 位置、旋转、缩放归零
    /// </summary>
    public static void InitParent(this GameObject go, Transform parent)
    {
        // Passing false keeps the local values, which are then reset so the object sits exactly at
        // the parent's origin with no rotation and unit scale.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// 铺满父物体: 尺寸取父物体的尺寸
    /// </summary>
    public static void InitSizeDelta(this GameObject go)
    {
        // Copies the parent's sizeDelta, which equals its real size only when the anchors are not
        // stretched.
        go.GetComponent<RectTransform>().sizeDelta = go.transform.parent.GetComponent<RectTransform>().sizeDelta;
    }

    public static void SetAlpha(this GameObject go, float alpha)
    {
        Graphic graphic = go.GetComponent<Graphic>();
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void SetLocalPosX(this Transform t, float x)
    {
        Vector3 pos = t.localPosition;
        pos.x = x;
        t.localPosition = pos;
    }

    public static void SetLocalPosY(this Transform t, float y)
    {
        Vector3 pos = t.localPosition;
        pos.y = y;
        t.localPosition = pos;
    }

    public static void SetPosY(this Transform t, float y)
    {
        Vector3 pos = t.position;
        pos.y = y;
        t.position = pos;
    }

    public static void SetRotationZ(this Transform t, float z)
    {
        Vector3 euler = t.localEulerAngles;
        euler.z = z;
        t.localEulerAngles = euler;
    }

    /// <summary>
    /// 放到同级中第 index 个激活物体的位置 (只数激活的兄弟), 超出则放最后
    /// </summary>
    public static void SetSiblingActiveIndex(this Transform t, int index)
    {
        // Moving t to the end first keeps it out of the loop, which stops before the last child.
        // Example: children A (active), B (inactive), C (active), then t, with index 1. B is
        // skipped, A counts as 0, C matches at i=2, so t moves to slot 2, just before C. With too
        // few active siblings, t stays last.
        t.SetAsLastSibling();
        Transform parent = t.parent;
        int active = 0;
        for (int i = 0; i < parent.childCount - 1; i++)
        {
            Transform child = parent.GetChild(i);
            if (!child.gameObject.activeSelf)
                continue;
            if (active == index)
            {
                t.SetSiblingIndex(i);
                return;
            }
            active++;
        }
    }

    public static bool IsListNullOrEmpty<T>(this List<T> list)
    {
        return list == null || list.Count == 0;
    }

    public static T GetLast<T>(this List<T> list)
    {
        // Throws on an empty list, so callers must check Count first.
        return list[list.Count - 1];
    }

    public static void RemoveLast<T>(this List<T> list)
    {
        list.RemoveAt(list.Count - 1);
    }

    public static T GetRandomAndRemove<T>(this List<T> list)
    {
        // The int overload of Random.Range excludes the maximum, so the index stays in 0..Count-1.
        // An empty list throws.
        int index = Random.Range(0, list.Count);
        T item = list[index];
        list.RemoveAt(index);
        return item;
    }

    public static Color HexToColor(this string hex)
    {
        return ColorUtil.HexToColor(hex);
    }
}
