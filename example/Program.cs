// The host's part of a session: does what BepInEx and the game do, and no more.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Heluo.Wulin;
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

            Console.WriteLine();
            Console.WriteLine("== The game starts a new game in the expansion mode ==");
            GameData.Build();
            GameGlobal.m_bDLCMode = true;
            TeamStatus.m_Instance.StartNewGame(true);
            NPC.m_instance.setNpcList();
            foreach (int id in TeamStatus.m_Instance.m_TeamMemberList)
            {
                var character = NPC.m_instance.GetCharacterData(id);
                Console.WriteLine($"party member {id} {character._NpcDataNode.m_strNpcName}: routines [{string.Join(", ", character.RoutineList.Select(r => r.m_Routine.m_strRoutineName))}], inner arts [{string.Join(", ", character.NeigongList.Select(n => n.m_Neigong.m_strNeigongName + (n.bUse ? " (in use)" : "")))}]");
            }
        }
    }
}
