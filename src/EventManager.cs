/*
 * Keeps a list of delegates per event name. Each dispatch walks a copy of that list and calls
 * every delegate whose type fits the dispatch form.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 全局事件管理器: 监听者按事件名存放, 派发时以其注册时的参数类型调用
/// </summary>
public class EventManager : EventSingleton<EventManager>
{
    private Dictionary<EventName, List<Delegate>> listeners = new Dictionary<EventName, List<Delegate>>();

    public void addEventListener(EventName eventName, CallBack callback)
    {
        AddListener(eventName, callback);
    }

    public void addEventListener<T>(EventName eventName, CallBack<T> callback)
    {
        AddListener(eventName, callback);
    }

    public void removeEventListener<T>(EventName eventName, CallBack<T> callback)
    {
        RemoveListener(eventName, callback);
    }

    public void dispatchEvent(EventName eventName)
    {
        foreach (Delegate d in GetListeners(eventName))
        {
            // A parameterless dispatch reaches only CallBack listeners; typed listeners are
            // skipped.
            CallBack callback = d as CallBack;
            if (callback != null)
                callback();
        }
    }

    public void dispatchEvent<T>(EventName eventName, T arg)
    {
        foreach (Delegate d in GetListeners(eventName))
        {
            // A typed dispatch calls CallBack<T> listeners with the argument and plain CallBack
            // listeners without it. A listener registered with a different T is skipped with no
            // error.
            if (d is CallBack<T>)
                ((CallBack<T>)d)(arg);
            else if (d is CallBack)
                ((CallBack)d)();
        }
    }

    private void AddListener(EventName eventName, Delegate callback)
    {
        List<Delegate> list;
        if (!listeners.TryGetValue(eventName, out list))
        {
            list = new List<Delegate>();
            listeners.Add(eventName, list);
        }
        // Duplicates are not checked, so a callback added twice fires twice per dispatch.
        list.Add(callback);
    }

    private void RemoveListener(EventName eventName, Delegate callback)
    {
        List<Delegate> list;
        if (listeners.TryGetValue(eventName, out list))
            list.Remove(callback);
    }

    //复制一份, 回调中增删监听不影响本次派发
    private List<Delegate> GetListeners(EventName eventName)
    {
        List<Delegate> list;
        if (!listeners.TryGetValue(eventName, out list))
            return new List<Delegate>();
        return new List<Delegate>(list);
    }
}
