/// <summary>
/// Parameterless and one-argument callback types used by the event manager and timers.
/// </summary>
public delegate void CallBack();

public delegate void CallBack<T>(T arg);
