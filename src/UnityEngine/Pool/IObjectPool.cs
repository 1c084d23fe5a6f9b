namespace UnityEngine.Pool;

/// <summary>
/// Defines an interface for managing an object pool.
/// </summary>
/// <typeparam name="T">Type of the object pool.</typeparam>
/// <remarks>
/// If the pool is empty, <see cref="Get"/>  creates a new instance of <see cref="T"/>.
/// </remarks>
public interface IObjectPool<T> where T : class
{
    /// <summary>
    /// The number of instances currently stored in the pool.
    /// </summary>
    int CountInactive { get; }

    /// <summary>
    /// Get an instance.
    /// </summary>
    /// <returns>An instance from the pool.</returns>
    T Get();

    /// <summary>
    /// Gets an instance and a <see cref="PooledObject{T}"/> used to return it.
    /// </summary>
    /// <param name="v">Instance to get.</param>
    /// <returns>A <see cref="PooledObject{T}"/> that is used to release the instance.</returns>
    PooledObject<T> Get(out T v);

    /// <summary>
    /// Release an instance.
    /// </summary>
    /// <param name="element">The instance to release.</param>
    void Release(T element);

    /// <summary>
    /// Clear the pool.
    /// </summary>
    void Clear();
}
