/*
 * Tracks engine-wide objects: registered singletons in a list and named GameObjects in a
 * dictionary, each created on its first Retain. Release() destroys the GameObjects, releases every
 * singleton and unloads unused assets. Root lazily finds or creates a persistent [SingletonMgr]
 * GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using Z_XiakePre_Pllugin.Design;


namespace Z_XiakePre_Pllugin.Design
{
    public static class SingletonSystem
    {
        private static List<ISingleton> _singletons;
        private static Dictionary<string, GameObject> _gameObjects;
        private static GameObject _root;
        public static GameObject Root
        {
            get
            {
                // Reuses an existing [SingletonMgr] object from the scene before creating one, and
                // marks it DontDestroyOnLoad either way.
                if (_root == null)
                {
                    _root = GameObject.Find("[SingletonMgr]");
                    if (_root == null)
                    {
                        _root = new GameObject("[SingletonMgr]");
                        _root.transform.position = Vector3.zero;
                    }
                    Object.DontDestroyOnLoad(_root);
                }
                return _root;
            }
        }
        public static void Retain(ISingleton singleton)
        {
            if (_singletons == null)
                _singletons = new List<ISingleton>();

            _singletons.Add(singleton);
        }
        public static void Retain(GameObject go)
        {
            if (_gameObjects == null)
                _gameObjects = new Dictionary<string, GameObject>();

            // Objects are keyed by name, so an object whose name is already present is ignored and
            // not marked persistent.
            if (!_gameObjects.ContainsKey(go.name))
            {
                _gameObjects.Add(go.name, go);
                if (Application.isPlaying)
                {
                    Object.DontDestroyOnLoad(go);
                }
            }
        }

        public static void Release(GameObject go)
        {
            // Only objects whose name is registered are removed and destroyed; any other object is
            // left alone.
            if(_gameObjects!=null && _gameObjects.ContainsKey(go.name))
            {
                _gameObjects.Remove(go.name);
                Object.Destroy(go);
            }
        }

        public static void Release(ISingleton singleton)
        {
            if (_singletons != null && _singletons.Contains(singleton))
                _singletons.Remove(singleton);
        }

        public static void Release()
        {
            if (_gameObjects != null)
            {
                foreach (var item in _gameObjects)
                {
                    Object.Destroy(item.Value);
                }
                _gameObjects.Clear();
            }

            if (_singletons != null)
            {
                // Runs backwards because each singleton's Release calls Release(ISingleton), which
                // removes it from _singletons. A forward loop would skip entries.
                for (int i = _singletons.Count - 1; i >= 0; i--)
                {
                    _singletons[i].Release();
                }
                _singletons.Clear();
            }
            Resources.UnloadUnusedAssets();
        }

        public static GameObject GetGameObject(string name)
        {
            GameObject gameObject = null;
            if (_gameObjects != null)
            {
                _gameObjects.TryGetValue(name, out gameObject);
            }
            return gameObject;
        }

        internal static bool ContainsKey(string name)
        {
            return _gameObjects != null && _gameObjects.ContainsKey(name);
        }

        internal static ISingleton GetSingleton(string name)
        {
            if (_singletons == null)
                return null;
            for (int i = 0; i < _singletons.Count; i++)
            {
                // Matches by ToString() text and returns the first match. Returns null when
                // nothing matches or nothing is registered.
                if (_singletons[i].ToString() == name)
                    return _singletons[i];
            }
            return null;
        }
    }
}
