// Stand-in for the Unity engine (UnityEngine.dll): Component, Transform, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return (object)m_GameObject != null ? m_GameObject.m_Transform : null; }
        }

        internal override string GetName()
        {
            return (object)m_GameObject != null ? m_GameObject.name : base.GetName();
        }

        internal override void SetName(string value)
        {
            if ((object)m_GameObject != null)
            {
                m_GameObject.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public T GetComponent<T>()
        {
            return (object)m_GameObject != null ? m_GameObject.GetComponent<T>() : default(T);
        }

        /// <summary>A copy of this component for the cloned owner; the engine's own state is reset.</summary>
        internal virtual Component CloneFor(GameObject owner)
        {
            var copy = (Component)ShallowCopy();
            copy.m_GameObject = owner;
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            return copy;
        }
    }

    /// <summary>Position, rotation and scale relative to the parent, and the ordered list of children.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        protected internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 position
        {
            get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.PointToWorld(m_LocalPosition); }
            set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.PointToLocal(value); }
        }

        public Quaternion rotation
        {
            get { return (object)m_Parent == null ? m_LocalRotation : Quaternion.Multiply(m_Parent.rotation, m_LocalRotation); }
            set
            {
                Quaternion world = Quaternion.Normalize(value);
                m_LocalRotation = (object)m_Parent == null ? world : Quaternion.Multiply(Quaternion.Inverse(m_Parent.rotation), world);
            }
        }

        internal Vector3 LossyScale
        {
            get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.LossyScale, m_LocalScale); }
        }

        internal Vector3 PointToWorld(Vector3 point)
        {
            Vector3 inParent = m_LocalPosition + Quaternion.Rotate(m_LocalRotation, Vector3.Scale(m_LocalScale, point));
            return (object)m_Parent == null ? inParent : m_Parent.PointToWorld(inParent);
        }

        internal Vector3 PointToLocal(Vector3 world)
        {
            Vector3 inParent = (object)m_Parent == null ? world : m_Parent.PointToLocal(world);
            Vector3 unrotated = Quaternion.Rotate(Quaternion.Inverse(m_LocalRotation), inParent - m_LocalPosition);
            return Vector3.Divide(unrotated, m_LocalScale);
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// Moves this transform under parent as its last child. With worldPositionStays the world
        /// position, rotation and scale are kept; otherwise the local values are.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (!IsAlive(parent))
            {
                parent = null;
            }
            if ((object)parent == (object)m_Parent)
            {
                return;
            }
            for (Transform t = parent; (object)t != null; t = t.m_Parent)
            {
                if ((object)t == this)
                {
                    Debug.LogError("Cannot make '" + name + "' a child of its own descendant '" + parent.name + "'");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = LossyScale;
            bool wasActive = m_GameObject.activeInHierarchy;

            if ((object)m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = parent;
            if ((object)parent != null)
            {
                parent.m_Children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                m_LocalScale = (object)parent == null ? worldScale : Vector3.Divide(worldScale, parent.LossyScale);
            }

            bool isActive = m_GameObject.activeInHierarchy;
            if (wasActive && !isActive)
            {
                EngineLoop.Deactivate(m_GameObject);
            }
            else if (!wasActive && isActive)
            {
                EngineLoop.Activate(m_GameObject);
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                // Unity throws UnityException with this message, but this stub throws
                // ArgumentOutOfRangeException, so code that catches UnityException will not catch
                // it here.
                throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            }
            return m_Children[index];
        }

        /// <summary>Finds a descendant by a path of direct child names, "a/b/c"; inactive children count.</summary>
        public Transform Find(string n)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n");
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (!child.m_Destroyed && child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if ((object)next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            // The loop walks a copy of the child list taken when it starts, so reparenting or
            // removing children inside a foreach does not change what it visits. Unity's
            // enumerator reads the live children by index at each step.
            return m_Children.ToArray().GetEnumerator();
        }

        internal override Component CloneFor(GameObject owner)
        {
            var copy = (Transform)base.CloneFor(owner);
            copy.m_Parent = null;
            copy.m_Children = new List<Transform>();
            return copy;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                OnEnabledChanged();
            }
        }

        internal virtual void OnEnabledChanged()
        {
        }
    }

    /// <summary>
    /// Base of user scripts. Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable and
    /// OnDestroy are found by name on the script's class and called by the engine.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_Live;
        internal List<Coroutine> m_Coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs the routine at once up to its first yield, then each frame as its yields allow.
        /// Returns null (and logs an error) when the GameObject is inactive, as Unity does.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A null routine logs an error and returns null here, whereas Unity throws
            // NullReferenceException with the message "routine is null".
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (m_Destroyed || (object)m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }

        internal override void OnEnabledChanged()
        {
            if (m_Enabled && !m_Live && m_Awoken && (object)m_GameObject != null && m_GameObject.activeInHierarchy)
            {
                m_Live = true;
                EngineLoop.Send(this, "OnEnable");
            }
            else if (!m_Enabled && m_Live)
            {
                m_Live = false;
                EngineLoop.Send(this, "OnDisable");
            }
        }

        internal override Component CloneFor(GameObject owner)
        {
            var copy = (MonoBehaviour)base.CloneFor(owner);
            copy.m_Awoken = false;
            copy.m_Started = false;
            copy.m_Live = false;
            copy.m_Coroutines = new List<Coroutine>();
            return copy;
        }
    }
}
