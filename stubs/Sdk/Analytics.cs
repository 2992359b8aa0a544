// Stand-in for the maker's SDKs and GameAnalytics (not available here): analytics only, each call writes one log line.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Start,
        Complete,
        Fail
    }

    public static class GameAnalytics
    {
        /// <summary>
        /// This stub only logs the event, while the GameAnalytics SDK records it and sends it to
        /// its servers.
        /// </summary>
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
        {
            Debug.Log("[GameAnalytics] NewProgressionEvent " + progressionStatus + " " + progression01);
        }
    }
}

namespace CompanySDKInterfaces
{
    public static class Statistics
    {
        public static void Init()
        {
            Debug.Log("[Statistics] Init");
        }

        public static void EnableLog(bool enable)
        {
            Debug.Log("[Statistics] EnableLog " + enable);
        }

        public static void Upload103Statistics(int id, string key, string arg1, string arg2, string arg3)
        {
            Debug.Log("[Statistics] Upload103Statistics " + id + " " + key + StaticsUploader.Args(arg1, arg2, arg3));
        }
    }

    public static class BuySDK
    {
        public static void Init(int platform, string gameId, string appKey, string appSecret, bool debug)
        {
            Debug.Log("[BuySDK] Init " + platform + " " + gameId);
        }
    }
}

public class CompanySDK
{
    public static CompanySDK Instance { get; } = new CompanySDK();

    public void Init(bool enableDebug)
    {
        Debug.Log("[CompanySDK] Init " + enableDebug);
    }
}

public static class StaticsUploader
{
    public static void Upload103(string eventKey, string arg1 = "", string arg2 = "", string arg3 = "")
    {
        Debug.Log("[StaticsUploader] Upload103 " + eventKey + Args(arg1, arg2, arg3));
    }

    public static void Upload59(string iapId, string action, int value, string arg4 = "", string arg5 = "")
    {
        Debug.Log("[StaticsUploader] Upload59 " + iapId + " " + action + " " + value + Args(arg4, arg5));
    }

    public static void Upload59(List<string> iapIds, string action, int value)
    {
        Debug.Log("[StaticsUploader] Upload59 " + string.Join(",", iapIds) + " " + action + " " + value);
    }

    // " a,b,c" without the trailing empty arguments; "" when all are empty.
    internal static string Args(params string[] args)
    {
        string joined = string.Join(",", args).TrimEnd(',');
        return joined.Length == 0 ? "" : " " + joined;
    }
}

public static class GG0Util
{
    public static void sendEmailWithCommonInfo(string address, string title, string body)
    {
        Debug.Log("[GG0Util] sendEmailWithCommonInfo " + address);
        Application.OpenURL("mailto:" + Uri.EscapeDataString(address ?? "") + "?subject="
            + Uri.EscapeDataString(title ?? "") + "&body=" + Uri.EscapeDataString(body ?? ""));
    }
}
