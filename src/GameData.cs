/*
 * Wraps PlayerPrefs with typed reads and writes keyed by string. Nothing is cached: each call goes
 * straight to PlayerPrefs, so a Set is seen by the next Get of the same key.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 本地存档: PlayerPrefs 上的类型化读写
/// (bool 存为 0/1, long 存为字符串, 列表存为以','连接的一个字符串)
/// </summary>
public class GameData : Singleton<GameData>
{
    public int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public void AddInt(string key, int value)
    {
        // A missing key counts as 0, so AddInt on an absent key with 2 stores 2, and a later
        // AddInt with -1 stores 1.
        SetInt(key, GetInt(key, 0) + value);
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    /// <summary>
    /// 存为 int 的数字(手工写入或 SetInt)也可读: 没有文本时按 int 读
    /// </summary>
    public long GetLong(string key, long defaultValue)
    {
        string text = PlayerPrefs.GetString(key, string.Empty);
        // A stored string wins; otherwise an existing key is read as int, so SetInt(5) reads back
        // as 5L. A non-numeric string makes long.Parse throw.
        return text.Length > 0 ? long.Parse(text) : PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : defaultValue;
    }

    public void SetLong(string key, long value)
    {
        PlayerPrefs.SetString(key, value.ToString());
    }

    public List<string> GetList(string key)
    {
        string str = PlayerPrefs.GetString(key, string.Empty);
        // An empty or absent value gives an empty list, not one empty entry; "a,,b" gives three
        // entries with an empty middle.
        return string.IsNullOrEmpty(str) ? new List<string>() : new List<string>(str.Split(','));
    }
}
