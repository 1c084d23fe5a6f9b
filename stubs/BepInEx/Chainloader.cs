// Stand-in for the BepInEx loader (BepInEx.dll): finds the [BepInPlugin] classes in a plug-in DLL and
// creates each on a new GameObject, as the real chain loader does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        internal static PluginInfo PendingInfo;

        public static List<BaseUnityPlugin> LoadPlugins(string dllPath)
        {
            var assembly = Assembly.LoadFrom(Path.GetFullPath(dllPath));
            var loaded = new List<BaseUnityPlugin>();
            var types = assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            foreach (Type type in types)
            {
                var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                if (metadata == null || PluginInfos.ContainsKey(metadata.GUID))
                {
                    continue;
                }
                Console.WriteLine($"[Info   :   BepInEx] Loading [{metadata.Name} {metadata.Version}]");
                var info = new PluginInfo { Metadata = metadata, Location = assembly.Location };
                PluginInfos[metadata.GUID] = info;
                // Each plug-in gets its own GameObject named by its GUID here, whereas BepInEx 5
                // adds every plug-in as a component of one shared manager GameObject.
                var go = new GameObject(metadata.GUID);
                UnityEngine.Object.DontDestroyOnLoad(go);
                PendingInfo = info;
                try
                {
                    info.Instance = (BaseUnityPlugin)go.AddComponent(type);
                }
                finally
                {
                    PendingInfo = null;
                }
                loaded.Add(info.Instance);
            }
            return loaded;
        }
    }
}
