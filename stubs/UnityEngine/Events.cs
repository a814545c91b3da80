// Stand-in for UnityEngine.Events (UnityAction, UnityEvent) (the engine is not available here).
using System;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

public abstract class UnityEventBase
{
    /// <summary>
    /// Only listeners added through AddListener are held here; Unity's events also keep persistent
    /// listeners set in the Inspector, which this stub lacks.
    /// </summary>
    protected Delegate calls;
    public void RemoveAllListeners() => calls = null;
}

public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => calls = Delegate.Combine(calls, call);
    public void RemoveListener(UnityAction call) => calls = Delegate.Remove(calls, call);
    public void Invoke() => (calls as UnityAction)?.Invoke();
}

public class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => calls = Delegate.Combine(calls, call);
    public void RemoveListener(UnityAction<T0> call) => calls = Delegate.Remove(calls, call);
    public void Invoke(T0 arg0) => (calls as UnityAction<T0>)?.Invoke(arg0);
}
