/*
 * Gives each subclass one lazily created instance. The first read of Instance constructs it, calls
 * Initialize and registers it with SingletonSystem. Release reverses those steps, so the next read
 * builds a fresh instance.
 */
namespace Z_XiakePre_Pllugin.Design
{
    public abstract class Singleton<T> : ISingleton where T : Singleton<T>, new()
    {
        protected static T _instance;
        public static T Instance
        {
            get
            {
                if (Singleton<T>._instance == null)
                {
                    Singleton<T>._instance = new T();
                    Singleton<T>._instance.Initialize();
                    SingletonSystem.Retain(Singleton<T>._instance);
                }
                return Singleton<T>._instance;
            }
        }

        /// <summary>
        /// Reports whether an instance exists without creating one, unlike Instance and
        /// CreateInstance.
        /// </summary>
        public static bool IsValid
        {
            get
            {
                return Singleton<T>._instance != null;
            }
        }

        protected Singleton() { }
            

        protected virtual void Initialize()
        {
        }

        protected virtual void UnInitialize()
        {
        }
        public static T CreateInstance()
        {
            return Singleton<T>.Instance;
        }
        public static void DestroyInstance()
        {
            if (Singleton<T>._instance != null)
            {
                Singleton<T>._instance.Release();
            }
        }
        /// <summary>
        /// Acts on the static instance of T, not on the object it is called on. A second call does
        /// nothing because the field is already null.
        /// </summary>
        public void Release()
        {
            if (Singleton<T>._instance != null)
            {
                UnInitialize();
                SingletonSystem.Release(Singleton<T>._instance);
                Singleton<T>._instance = default(T);
            }
        }
    }
}
