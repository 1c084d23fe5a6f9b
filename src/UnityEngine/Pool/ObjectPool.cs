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
    private readonly Action<T> m_ActionOnGet;
    private readonly Action<T> m_ActionOnRelease;

    public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null)
    {
        m_CreateFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
        m_ActionOnGet = actionOnGet;
        m_ActionOnRelease = actionOnRelease;
    }

    public int CountInactive => m_Stack.Count;

    public T Get()
    {
        T element = m_Stack.Count == 0 ? m_CreateFunc() : m_Stack.Pop();
        m_ActionOnGet?.Invoke(element);
        return element;
    }

    public PooledObject<T> Get(out T v) => new PooledObject<T>(v = Get(), this);

    public void Release(T element)
    {
        if (m_Stack.Count > 0 && m_Stack.Contains(element))
        {
            throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
        }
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
    internal static readonly ObjectPool<TCollection> s_Pool = new ObjectPool<TCollection>(() => new TCollection(), null, l => l.Clear());

    public static TCollection Get() => s_Pool.Get();

    public static PooledObject<TCollection> Get(out TCollection value) => s_Pool.Get(out value);

    public static void Release(TCollection toRelease) => s_Pool.Release(toRelease);
}
