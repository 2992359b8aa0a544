/*
 * Loads Unity assets from Resources by path, optionally caching them in a static dictionary shared
 * by every caller. The typed helpers (sprite, prefab, audio clip) route through the untyped
 * LoadResource, which picks the Resources.Load variant from a type code and throws
 * FileNotFoundException when nothing loads. LoadSprite recovers from that by returning a cached
 * default sprite. LoadSheet and GetFiles read a JSON text asset and return the array stored under
 * a fixed key.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ResourceManager
{
    public const string RES_DIR = "Assets/Resources/";

    /// <summary>
    /// Keyed by the exact path string passed in; entries are added only when a caller asks for
    /// caching.
    /// </summary>
    private static Dictionary<string, UnityEngine.Object> sLoadedResources = new Dictionary<string, UnityEngine.Object>();

    static string[] FILE_EXT = new string[] { ".png", ".jpg" };

    public const string DEFAULT_SPRITE = "UIRes/default";
    public const int TYPE_SPRITE = 1;
    const int TYPE_GAMEOBJECT = 2;
    const int TYPE_TEXT = 3;
    const int TYPE_AUDIOCLIP = 4;

    /// <summary>
    /// File.Exists resolves this relative path against the process working directory, not through
    /// Resources.
    /// </summary>
    public static bool IsResourceExist(String path) {
        return File.Exists(RES_DIR + path);
    }

    /// <summary>
    /// A cache hit returns immediately; on a miss TryGetValue leaves ret null, so the switch runs.
    /// </summary>
    public static UnityEngine.Object LoadResource(String path, bool caching, int resType = 0) {
        UnityEngine.Object ret = null;
        sLoadedResources.TryGetValue(path, out ret);
        if (ret == null) {
            switch (resType) {
                case TYPE_SPRITE:
                    ret = Resources.Load<Sprite>(path);
                    break;
                case TYPE_AUDIOCLIP:
                    ret = Resources.Load(path) as AudioClip;
                    break;
                default:
                    ret = Resources.Load(path);
                    break;
            }
            // A missing asset, or one that is not the requested type, throws here, so nothing is
            // cached.
            if (ret == null)
                throw new FileNotFoundException(path);

            if (caching)
                sLoadedResources.Add(path, ret);
        }
        return ret;
    }

    public static T LoadResource<T>(String path, bool caching = false) where T : UnityEngine.Object {
        return Resources.Load<T>(path);
    }

    public static GameObject LoadPrefab(String path, bool caching = false) {
        return LoadResource(path, caching, 0) as GameObject;
    }

    public static Font LoadFont(string path) {
        return Resources.Load<Font>(path);
    }

    public static Sprite LoadSprite(String path, bool caching = false) {
        try {
            return LoadResource(path, caching, TYPE_SPRITE) as Sprite;
        } catch (FileNotFoundException e) {
            Debug.LogWarning(e);
            // A non-null plain load means the asset exists but is not a Sprite, which gets its own
            // warning.
            if (Resources.Load(path) != null) {
                Debug.LogWarning("Not a sprite: " + path);
            }
        }
        // Any failed sprite falls back to DEFAULT_SPRITE, which is cached after its first load.
        return LoadResource(DEFAULT_SPRITE, true, TYPE_SPRITE) as Sprite;
    }

    public static JSONArray LoadSheet(string name) {
        name = ResourceDef.SHEET_DIR + name;
        TextAsset textAsset = LoadResource(name, false) as TextAsset;
        // The text asset must be JSON whose EXCEL_KEY field holds an array.
        JSONNode node = JSON.Parse(textAsset.text);
        return node[ResourceDef.EXCEL_KEY].AsArray;
    }

    //使用Resources.Load  路径写在 Resources 下的一层目录或者多层目录
    public static AudioClip LoadAudioClip(string name, bool caching) {
        string path = "Sound/" + name;
        try {
            return LoadResource(path, caching, TYPE_AUDIOCLIP) as AudioClip;
        } catch (FileNotFoundException e) {
            Debug.LogWarning(e);
            if (Resources.Load(path) != null) {
                Debug.LogWarning("Not a AudioClip: " + path);
            }
        }
        return LoadResource(path, true, TYPE_AUDIOCLIP) as AudioClip;
    }

    public static string RemoveFileExtension(String name) {
        // Only .png and .jpg are stripped, matched case-insensitively: "Card.PNG" becomes "Card",
        // while "a.txt" is returned unchanged.
        if (name.IndexOf('.') >= 0) {
            foreach (var ext in FILE_EXT) {
                if (name.ToLower().EndsWith(ext)) {
                    return name.Substring(0, name.Length - ext.Length);
                }
            }
        }
        return name;
    }

    public static string[] GetFiles(String path) {
        // Slashes become underscores to form the sheet name, so "UI/Cards" reads sheet "UI_Cards".
        string spreadSheetId = path.Replace('/', '_');
        JSONArray files = LoadSheet(spreadSheetId);
        string[] ret = new string[files.Count];
        for (int i = 0; i < ret.Length; i++) {
            ret[i] = files[i];
        }
        return ret;
    }

}
