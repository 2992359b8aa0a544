using System;
using UnityEngine;

/// <summary>
/// 时间工具. 没有时间服务器: 以首次使用时的设备时间为起点, 加上引擎时钟 Time.realtimeSinceStartup
/// </summary>
public static class TimeUtils
{
    private static long startMilliseconds = -1;

    /// <summary>
    /// 对时: 取设备时间
    /// </summary>
    public static void RequestServerTime()
    {
        startMilliseconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (long)(Time.realtimeSinceStartup * 1000);
    }

    /// <summary>
    /// 当前时间戳(秒)
    /// </summary>
    public static long GetNowTimeStamp()
    {
        return GetCurrentTimeStamp() / 1000;
    }

    /// <summary>
    /// 当前时间戳(毫秒)
    /// </summary>
    public static long GetCurrentTimeStamp()
    {
        if (startMilliseconds < 0)
            RequestServerTime();
        return startMilliseconds + (long)(Time.realtimeSinceStartup * 1000);
    }

    /// <summary>
    /// 秒级时间戳转 UTC 时间
    /// </summary>
    public static DateTime ConvertLongToDateTime(long timeStamp)
    {
        return DateTimeOffset.FromUnixTimeSeconds(timeStamp).UtcDateTime;
    }

    /// <summary>
    /// 日期转 yyyyMMdd
    /// </summary>
    public static int DateToInt(DateTime date)
    {
        return date.Year * 10000 + date.Month * 100 + date.Day;
    }
}
