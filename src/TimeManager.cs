/*
 * Keeps a list of timers that Update ticks with the frame delta; disposed timers are removed after
 * each pass.
 */
using System.Collections.Generic;

/// <summary>
/// 计时器管理, 由主场景每帧 Update 驱动. 游戏不改 timeScale, ignoreTimeScale 不影响计时
/// </summary>
public class TimeManager : Singleton<TimeManager>
{
    private List<Timer> timers = new List<Timer>();

    public Timer AddOnceTimer(float delay, bool ignoreTimeScale, CallBack<object[]> callback, params object[] args)
    {
        return AddTimer(new Timer(delay, false, callback, args));
    }

    public Timer AddRepeatTimer(float interval, bool ignoreTimeScale, CallBack<object[]> callback, params object[] args)
    {
        return AddTimer(new Timer(interval, true, callback, args));
    }

    //回调中新加的计时器从下一帧开始计时, 回调中 Dispose 的不再触发
    public void Update(float deltaTime)
    {
        // ToArray takes a snapshot, because changing a list while a foreach walks it would throw.
        foreach (Timer timer in timers.ToArray())
        {
            if (!timer.IsDisposed)
                timer.Tick(deltaTime);
        }
        timers.RemoveAll(t => t.IsDisposed);
    }

    private Timer AddTimer(Timer timer)
    {
        timers.Add(timer);
        return timer;
    }
}
