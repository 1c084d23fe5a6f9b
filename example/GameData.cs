// The host's game data for the session: the characters and arts the game's tables would hold.
using System.Collections.Generic;
using HarmonyLib;
using Heluo.Wulin;

namespace Example
{
    internal static class GameData
    {
        private static readonly string[] Names = { "Swordsman", "Monk", "Archer", "Healer", "Rogue" };

        public static void Build()
        {
            var routines = Traverse.Create(Game.RoutineNewData).Field("m_RoutineDataNodeList").GetValue<List<RoutineNewDataNode>>();
            var raw = Traverse.Create(CharacterDataManager.Singleton).Field("NPCList").GetValue<List<CharacterDataBase>>();
            for (int i = 0; i < Names.Length; i++)
            {
                int id = 210001 + i;
                Game.NpcData.m_Rows[id] = new NpcDataNode { iNpcID = id, m_strNpcName = Names[i] };
                routines.Add(new RoutineNewDataNode { m_iRoutineID = 100 + i, m_strRoutineName = Names[i] + " strike", m_iDamage = 100 + 10 * i, m_iRange = 1 });
                routines.Add(new RoutineNewDataNode { m_iRoutineID = 150 + i, m_strRoutineName = Names[i] + " sweep", m_iDamage = 80, m_iRange = 1, m_iAOE = 1 });
                Game.NeigongData.m_Rows[200 + i] = new NeigongNewDataNode { m_iNeigongID = 200 + i, m_strNeigongName = Names[i] + " breath" };
                var character = new CharacterData
                {
                    iNpcID = id,
                    iMaxHp = 500,
                    iMaxSp = 100,
                    iMoveStep = 3,
                    RoutineList = new List<NpcRoutine> { new NpcRoutine { iSkillID = 100 + i, bUse = true }, new NpcRoutine { iSkillID = 150 + i, bUse = true } },
                    NeigongList = new List<NpcNeigong> { new NpcNeigong { iSkillID = 200 + i, bUse = true } },
                };
                raw.Add(character.Clone());
                NPC.m_instance.NpcList.Add(character);
            }
        }
    }
}
