/// <summary>
/// TimeManager 的计时器: 到时回调一次, 或每隔 interval 回调一次, Dispose 后停止
/// </summary>
public class Timer
{
    private float interval;
    private bool repeat;
    private CallBack<object[]> callback;
    private object[] args;
    private float elapsed;

    internal bool IsDisposed { get; private set; }

    internal Timer(float interval, bool repeat, CallBack<object[]> callback, object[] args)
    {
        this.interval = interval;
        this.repeat = repeat;
        this.callback = callback;
        this.args = args;
    }

    internal void Tick(float deltaTime)
    {
        elapsed += deltaTime;
        // Below interval nothing happens; an interval of 0 or less fires on every Tick.
        if (elapsed < interval)
            return;
        if (repeat)
            elapsed -= interval;
        else
            IsDisposed = true;
        // IsDisposed is set before the callback, so a one-shot timer is already finished even if
        // the callback throws.
        callback(args);
    }

    public void Dispose()
    {
        IsDisposed = true;
    }
}
