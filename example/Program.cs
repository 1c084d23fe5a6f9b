// The host's part of a session: does what BepInEx and the game do, and no more.
using System;
using System.IO;
using BepInEx.Bootstrap;
using UnityEngine;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine("== BepInEx loads the plug-in ==");
            Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "Z_XiakePre_Pllugin.dll"));
            EngineLoop.RunFrames(1);
        }
    }
}
