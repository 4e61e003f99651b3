using UnityEngine.Events;

/// <summary>
/// An object kept by a Pool. It raises Expired when it is done, and the pool frees it for reuse.
/// </summary>
public interface IPoolable<T>
{
    event UnityAction<T> Expired;

    void OnPooledInstanceCreated();
    void OnPooledInstanceRestored();
    void OnPooledInstanceFreed();
}
