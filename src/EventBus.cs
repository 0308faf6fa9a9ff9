using System;
using System.Collections.Generic;

/// <summary>
/// Named events: every listener of a name gets what Emit sends.
/// </summary>
public class EventBus
{
    private static EventBus _instance;
    private readonly Dictionary<string, List<Action<object>>> _listeners = new Dictionary<string, List<Action<object>>>();

    public static EventBus GetInstance()
    {
        if (_instance == null)
        {
            _instance = new EventBus();
        }
        return _instance;
    }

    public void AddListener(string eventName, Action<object> listener)
    {
        if (!_listeners.TryGetValue(eventName, out List<Action<object>> list))
        {
            list = new List<Action<object>>();
            _listeners[eventName] = list;
        }
        list.Add(listener);
    }

    public void Emit(string eventName, object param)
    {
        if (!_listeners.TryGetValue(eventName, out List<Action<object>> list))
        {
            return;
        }
        // A copy, so a listener may add listeners while the event runs.
        foreach (Action<object> listener in list.ToArray())
        {
            listener(param);
        }
    }
}
