// Stand-in for the Unity engine (UnityEngine.dll): EngineLoop, the frame runner, with the scene's object lists and life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: runs frames. Each frame advances Time by 1/30 s (times timeScale), calls
    /// Start on scripts that have not started, then Update, advances coroutines, calls
    /// LateUpdate, destroys what Destroy asked for, then runs one OnGUI pass recorded by GUIInput.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static bool s_InFrame;

        public static void RunFrames(int count = 1)
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("RunFrames cannot be called from inside a frame.");
            }
            for (int i = 0; i < count; i++)
            {
                s_InFrame = true;
                try
                {
                    RunFrame();
                }
                finally
                {
                    s_InFrame = false;
                }
            }
        }

        private static void RunFrame()
        {
            FlushDestroys();
            Time.BeginFrame();
            foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour.m_Live && !behaviour.m_Destroyed && !behaviour.m_Started)
                {
                    behaviour.m_Started = true;
                    Send(behaviour, "Start");
                }
            }
            // Only Update, LateUpdate and OnGUI are broadcast each frame, so a script's
            // FixedUpdate never runs in this stub, unlike Unity, which calls it on its fixed time
            // step.
            Broadcast("Update");
            CoroutineRunner.Advance();
            Broadcast("LateUpdate");
            FlushDestroys();
            GUIInput.BeginPass();
            // OnGUI runs exactly once per frame here, unlike Unity, which calls it at least twice
            // a frame (a layout pass and a repaint pass) and again for each input event.
            Broadcast("OnGUI");
            GUIInput.EndPass();
            FlushDestroys();
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour.m_Live && !behaviour.m_Destroyed && behaviour.m_Started)
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            s_Behaviours.Add(behaviour);
        }

        /// <summary>Awake (once) and then OnEnable, for a script whose object is active.</summary>
        internal static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.m_Awoken)
            {
                behaviour.m_Awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.m_Enabled && !behaviour.m_Live && !behaviour.m_Destroyed && behaviour.m_GameObject.activeInHierarchy)
            {
                behaviour.m_Live = true;
                Send(behaviour, "OnEnable");
            }
        }

        /// <summary>Called when root has just become active in the hierarchy.</summary>
        internal static void Activate(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component component in go.m_Components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if ((object)behaviour != null && !behaviour.m_Destroyed && go.activeInHierarchy)
                    {
                        Wake(behaviour);
                    }
                }
            }
        }

        /// <summary>Called when root has just become inactive: OnDisable runs and coroutines stop.</summary>
        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component component in go.m_Components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if ((object)behaviour == null)
                    {
                        continue;
                    }
                    if (behaviour.m_Live)
                    {
                        behaviour.m_Live = false;
                        Send(behaviour, "OnDisable");
                    }
                    CoroutineRunner.StopAll(behaviour);
                }
            }
        }

        /// <summary>root and its descendants whose own activeSelf is set, parents first.</summary>
        private static List<GameObject> Subtree(GameObject root)
        {
            var result = new List<GameObject>();
            var stack = new Stack<GameObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                result.Add(go);
                List<Transform> children = go.m_Transform.m_Children;
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    GameObject child = children[i].m_GameObject;
                    if (child.m_ActiveSelf && !child.m_Destroyed)
                    {
                        stack.Push(child);
                    }
                }
            }
            return result;
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!Object.IsAlive(obj) || obj.m_DestroyPending)
            {
                return;
            }
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(obj);
        }

        private static void FlushDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] pending = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in pending)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if ((object)go != null)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                obj.m_DestroyPending = false;
                Debug.LogError("Destroying the transform component of '" + obj.name + "' is not allowed; destroy the game object instead.");
            }
            else if ((object)component != null)
            {
                DestroyComponent(component);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            var all = new List<GameObject>();
            var stack = new Stack<GameObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                all.Add(go);
                foreach (Transform child in go.m_Transform.m_Children)
                {
                    stack.Push(child.m_GameObject);
                }
            }
            foreach (GameObject go in all)
            {
                go.m_DestroyPending = true;
                foreach (Component component in go.m_Components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if ((object)behaviour != null && behaviour.m_Live)
                    {
                        behaviour.m_Live = false;
                        Send(behaviour, "OnDisable");
                    }
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component component in go.m_Components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if ((object)behaviour != null)
                    {
                        CoroutineRunner.StopAll(behaviour);
                        if (behaviour.m_Awoken && !behaviour.m_Destroyed)
                        {
                            Send(behaviour, "OnDestroy");
                        }
                        s_Behaviours.Remove(behaviour);
                    }
                    component.m_Destroyed = true;
                }
                go.m_Destroyed = true;
                s_Objects.Remove(go);
            }
            Transform parent = root.m_Transform.m_Parent;
            if ((object)parent != null)
            {
                parent.m_Children.Remove(root.m_Transform);
            }
        }

        private static void DestroyComponent(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if ((object)behaviour != null)
            {
                if (behaviour.m_Live)
                {
                    behaviour.m_Live = false;
                    Send(behaviour, "OnDisable");
                }
                CoroutineRunner.StopAll(behaviour);
                if (behaviour.m_Awoken)
                {
                    Send(behaviour, "OnDestroy");
                }
                s_Behaviours.Remove(behaviour);
            }
            component.m_Destroyed = true;
            if ((object)component.m_GameObject != null)
            {
                component.m_GameObject.m_Components.Remove(component);
            }
        }

        /// <summary>
        /// Calls the script's parameterless instance method of that name, if it has one, logging
        /// any exception. A Start that returns IEnumerator runs as a coroutine.
        /// </summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message);
            if (method == null)
            {
                return;
            }
            object result;
            try
            {
                result = method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            if (routine != null && message == "Start")
            {
                behaviour.StartCoroutine(routine);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            Dictionary<string, MethodInfo> methods;
            if (!s_Messages.TryGetValue(type, out methods))
            {
                methods = new Dictionary<string, MethodInfo>();
                s_Messages[type] = methods;
            }
            MethodInfo method;
            if (methods.TryGetValue(message, out method))
            {
                return method;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method != null && !method.ContainsGenericParameters)
                {
                    break;
                }
                method = null;
            }
            methods[message] = method;
            return method;
        }
    }
}
