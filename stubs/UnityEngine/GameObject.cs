// Stand-in for the Unity engine (UnityEngine.dll): GameObject (components, activation, Find).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;

        public GameObject() : this("New Game Object", false)
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        /// <summary>An asset (a loaded prefab) is outside the scene: it never runs or is found.</summary>
        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            m_IsAsset = isAsset;
            var transform = new Transform();
            transform.m_GameObject = this;
            m_Transform = transform;
            m_Components.Add(transform);
            if (!isAsset)
            {
                EngineLoop.Register(this);
            }
        }

        private GameObject(object bare)
        {
        }

        /// <summary>A GameObject with no components and no registration, for the cloner.</summary>
        internal static GameObject CreateBare(string name)
        {
            var go = new GameObject((object)null);
            go.name = name;
            return go;
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_IsAsset || m_Destroyed)
                {
                    return false;
                }
                Transform parent = m_Transform.m_Parent;
                return (object)parent == null || parent.m_GameObject.activeInHierarchy;
            }
        }

        /// <summary>The Unity 4 shortcut for GetComponent&lt;Collider&gt;().</summary>
        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (before && !after)
            {
                EngineLoop.Deactivate(this);
            }
            else if (!before && after)
            {
                EngineLoop.Activate(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Creates the component (its field initializers and constructor run first); on an active
        /// object Awake and then OnEnable run at once.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type '" + componentType + "' on '" + name + "'");
                return null;
            }
            if (componentType == typeof(Transform))
            {
                Debug.LogError("Can't add component 'Transform' to " + name + " because it already has one");
                return null;
            }
            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(componentType, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            component.m_GameObject = this;
            m_Components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if ((object)behaviour != null && !m_IsAsset)
            {
                EngineLoop.Register(behaviour);
                if (activeInHierarchy)
                {
                    EngineLoop.Wake(behaviour);
                }
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (component is T found && !component.m_Destroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Finds an active object by name; a name with '/' is a path ("a/b", or "/a/b" from a root).
        /// </summary>
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            string first = name;
            string rest = null;
            bool rootOnly = name.StartsWith("/", StringComparison.Ordinal);
            string path = rootOnly ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            if (slash >= 0)
            {
                first = path.Substring(0, slash);
                rest = path.Substring(slash + 1);
            }
            else
            {
                first = path;
            }
            foreach (GameObject go in EngineLoop.s_Objects.ToArray())
            {
                if (go.m_Destroyed || go.name != first || (rootOnly && (object)go.m_Transform.m_Parent != null))
                {
                    continue;
                }
                GameObject target = go;
                if (rest != null)
                {
                    Transform found = go.m_Transform.Find(rest);
                    target = (object)found != null ? found.m_GameObject : null;
                }
                if ((object)target != null && target.activeInHierarchy)
                {
                    return target;
                }
            }
            return null;
        }
    }
}
