// Stand-in for the Unity engine (UnityEngine.dll): Object (names, null semantics, Destroy, Instantiate) and HideFlags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and converts
    /// to false, as in Unity.
    /// </summary>
    public class Object
    {
        private string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value;
        }

        internal static bool IsAlive(Object obj)
        {
            return (object)obj != null && !obj.m_Destroyed;
        }

        internal Object ShallowCopy()
        {
            return (Object)MemberwiseClone();
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x);
            bool yAlive = IsAlive(y);
            if (!xAlive || !yAlive)
            {
                return xAlive == yAlive;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return !IsAlive(this);
            }
            Object o = other as Object;
            return (object)o != null && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>
        /// Destroys the object at the end of the current frame (or at the start of the next one
        /// when called between frames), as Unity does.
        /// </summary>
        public static void Destroy(Object obj)
        {
            EngineLoop.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.DestroyNow(obj);
        }

        /// <summary>The stand-in never loads scenes, so every object already survives.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent);
        }
    }

    /// <summary>
    /// Copies a GameObject hierarchy: every object and component is cloned, component fields are
    /// copied shallowly, and references into the copied hierarchy are pointed at the copies.
    /// </summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            Component sourceComponent = original as Component;
            if ((object)source == null && (object)sourceComponent != null)
            {
                source = sourceComponent.m_GameObject;
            }
            if ((object)source == null)
            {
                Object copy = original.ShallowCopy();
                copy.m_Destroyed = false;
                copy.m_DestroyPending = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var created = new List<GameObject>();
            GameObject clone = CloneTree(source, map, created);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component component = pair.Value as Component;
                if ((object)component != null)
                {
                    RemapFields(component, map);
                }
            }
            clone.name = source.name + "(Clone)";

            Transform from = source.m_Transform;
            Transform to = clone.m_Transform;
            if (Object.IsAlive(parent))
            {
                to.m_Parent = parent;
                parent.m_Children.Add(to);
            }
            else
            {
                to.localPosition = from.position;
                to.localRotation = from.rotation;
            }

            foreach (GameObject go in created)
            {
                EngineLoop.Register(go);
                foreach (Component component in go.m_Components)
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if ((object)behaviour != null)
                    {
                        EngineLoop.Register(behaviour);
                    }
                }
            }
            if (clone.activeInHierarchy)
            {
                EngineLoop.Activate(clone);
            }
            return (object)sourceComponent != null ? map[sourceComponent] : clone;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<GameObject> created)
        {
            GameObject clone = GameObject.CreateBare(source.name);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.layer = source.layer;
            clone.hideFlags = source.hideFlags;
            map[source] = clone;
            created.Add(clone);
            foreach (Component component in source.m_Components)
            {
                if (component.m_Destroyed)
                {
                    continue;
                }
                Component copy = component.CloneFor(clone);
                map[component] = copy;
                clone.m_Components.Add(copy);
                Transform transform = copy as Transform;
                if ((object)transform != null)
                {
                    clone.m_Transform = transform;
                }
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                if (child.m_Destroyed)
                {
                    continue;
                }
                GameObject childClone = CloneTree(child.m_GameObject, map, created);
                childClone.m_Transform.m_Parent = clone.m_Transform;
                clone.m_Transform.m_Children.Add(childClone.m_Transform);
            }
            return clone;
        }

        /// <summary>
        /// Walks the fields declared by the user's classes (the engine's own bookkeeping is reset
        /// by CloneFor): Unity object references are remapped, arrays and lists are copied with
        /// their Unity object elements remapped.
        /// </summary>
        private static void RemapFields(Component component, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = component.GetType(); type != null && type.Assembly != engine; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    object value = field.GetValue(component);
                    if (value == null)
                    {
                        continue;
                    }
                    Object reference = value as Object;
                    if ((object)reference != null)
                    {
                        Object mapped;
                        if (map.TryGetValue(reference, out mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                        continue;
                    }
                    Array array = value as Array;
                    if (array != null)
                    {
                        Array copy = (Array)array.Clone();
                        if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType)
                        {
                            RemapElements(copy, map);
                        }
                        field.SetValue(component, copy);
                        continue;
                    }
                    // Fields are handled whatever their serialization attributes. A field holding
                    // any other reference type, such as an instance of a plain serializable class,
                    // keeps pointing at the original's object, so the clone and the original share
                    // it. Unity's Instantiate copies only serialized fields and gives each clone
                    // its own copy of serializable class instances.
                    Type valueType = value.GetType();
                    if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        IList copy = (IList)Activator.CreateInstance(valueType, value);
                        RemapElements(copy, map);
                        field.SetValue(component, copy);
                    }
                }
            }
        }

        private static void RemapElements(IList list, Dictionary<Object, Object> map)
        {
            for (int i = 0; i < list.Count; i++)
            {
                Object reference = list[i] as Object;
                Object mapped;
                if ((object)reference != null && map.TryGetValue(reference, out mapped))
                {
                    list[i] = mapped;
                }
            }
        }
    }
}
