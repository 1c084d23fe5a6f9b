using System;
using System.Collections.Generic;

namespace UnityEngine.Pool;

/// <summary>
/// A stack-based pool: Get hands out a stored instance or a new one, Release stores it again.
/// </summary>
public class ObjectPool<T> : IObjectPool<T> where T : class
{
    private readonly Stack<T> m_Stack = new Stack<T>();
    private readonly Func<T> m_CreateFunc;
    private readonly Action<T> m_ActionOnRelease;

    public ObjectPool(Func<T> createFunc, Action<T> actionOnRelease = null)
    {
        m_CreateFunc = createFunc;
        m_ActionOnRelease = actionOnRelease;
    }

    public int CountInactive => m_Stack.Count;

    public T Get() => m_Stack.Count == 0 ? m_CreateFunc() : m_Stack.Pop();

    public PooledObject<T> Get(out T v) => new PooledObject<T>(v = Get(), this);

    public void Release(T element)
    {
        m_ActionOnRelease?.Invoke(element);
        m_Stack.Push(element);
    }

    public void Clear() => m_Stack.Clear();
}

/// <summary>
/// Gives its instance back to the pool when disposed, for use in a using block.
/// </summary>
public struct PooledObject<T> : IDisposable where T : class
{
    private readonly T m_ToReturn;
    private readonly IObjectPool<T> m_Pool;

    internal PooledObject(T value, IObjectPool<T> pool)
    {
        m_ToReturn = value;
        m_Pool = pool;
    }

    void IDisposable.Dispose() => m_Pool.Release(m_ToReturn);
}

/// <summary>
/// Pool of collections: Get hands out an empty collection, Release clears it and keeps it for reuse.
/// </summary>
public static class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
{
    internal static readonly ObjectPool<TCollection> s_Pool = new ObjectPool<TCollection>(() => new TCollection(), l => l.Clear());

    public static TCollection Get() => s_Pool.Get();

    public static void Release(TCollection toRelease) => s_Pool.Release(toRelease);
}
