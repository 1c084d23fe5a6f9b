// Stand-in for the Unity engine (UnityEngine.dll): Screen, Application, Profiler, Resources, asset bundles, textures, audio clips and colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width
        {
            get { return 1280; }
        }

        public static int height
        {
            get { return 720; }
        }
    }

    public static class Application
    {
        public static bool isPlaying
        {
            get { return true; }
        }
    }

    /// <summary>Memory figures in bytes, taken from the .NET garbage collector.</summary>
    public static class Profiler
    {
        public static long GetMonoUsedSize()
        {
            return GC.GetTotalMemory(false);
        }

        public static long GetTotalAllocatedMemory()
        {
            return GC.GetTotalMemory(false);
        }

        public static long GetTotalReservedMemory()
        {
            return Math.Max(GC.GetGCMemoryInfo().TotalCommittedBytes, GetTotalAllocatedMemory());
        }

        public static long GetTotalUnusedReservedMemory()
        {
            return Math.Max(0L, GetTotalReservedMemory() - GetTotalAllocatedMemory());
        }
    }

    /// <summary>
    /// There are no asset files: loading a GameObject gives a blank prefab named after the last
    /// part of the path (the same one for the same path), which can be instantiated; other types
    /// give null.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || systemTypeInstance == null || !systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
            {
                return null;
            }
            GameObject prefab;
            if (!s_Prefabs.TryGetValue(path, out prefab))
            {
                prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1), true);
                s_Prefabs[path] = prefab;
            }
            return prefab;
        }

        public static void UnloadUnusedAssets()
        {
            GC.Collect();
        }
    }

    /// <summary>A bundle of the game's art, which can't be had here: it holds nothing, and a texture it loads is a blank placeholder.</summary>
    public class AssetBundle : Object
    {
        public bool Contains(string name) => false;

        public Object Load(string name) => new Texture2D(1, 1) { name = name };
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        protected Texture()
        {
        }

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }
    }

    /// <summary>A pixel buffer with nothing to upload it to.</summary>
    public sealed class Texture2D : Texture
    {
        private readonly Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                m_Pixels[y * m_Width + x] = color;
            }
        }

        public void Apply()
        {
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }
}
