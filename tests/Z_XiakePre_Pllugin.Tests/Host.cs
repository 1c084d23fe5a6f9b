using System;
using System.IO;
using BepInEx.Bootstrap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Z_XiakePre_Pllugin.Tests
{
    /// <summary>
    /// Loads the plug-in once through the loader stand-in, as BepInEx does in the game.
    /// </summary>
    internal static class Host
    {
        public static readonly string PluginPath = Path.Combine(AppContext.BaseDirectory, "Z_XiakePre_Pllugin.dll");

        static Host()
        {
            Chainloader.LoadPlugins(PluginPath);
        }

        public static void Boot()
        {
        }
    }
}
