using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;

namespace Z_XiakePre_Pllugin.Tests
{
    /// <summary>
    /// The host's game data: characters with their arts, as the game's tables would hold them.
    /// </summary>
    internal static class GameWorld
    {
        public static CharacterData AddNpc(int id, int[] routines, int[] neigongs, int[] talents)
        {
            foreach (int r in routines)
            {
                var rows = Traverse.Create(Game.RoutineNewData).Field("m_RoutineDataNodeList").GetValue<List<RoutineNewDataNode>>();
                if (rows.All(x => x.m_iRoutineID != r)) rows.Add(new RoutineNewDataNode { m_iRoutineID = r, m_strRoutineName = "routine" + r, m_strRoutineTip = "tip" + r });
            }
            foreach (int n in neigongs)
            {
                Game.NeigongData.m_Rows[n] = new NeigongNewDataNode { m_iNeigongID = n, m_strNeigongName = "neigong" + n, m_strNeigongTip = "tip" + n };
            }
            CharacterData Make() => new CharacterData
            {
                iNpcID = id,
                RoutineList = routines.Select(r => new NpcRoutine { iSkillID = r, bUse = true }).ToList(),
                NeigongList = neigongs.Select(n => new NpcNeigong { iSkillID = n, bUse = true }).ToList(),
                TalentList = talents.ToList(),
            };
            var raw = Traverse.Create(CharacterDataManager.Singleton).Field("NPCList").GetValue<List<CharacterDataBase>>();
            raw.RemoveAll(x => x.iNpcID == id);
            raw.Add(Make());
            NPC.m_instance.NpcList.RemoveAll(x => x.iNpcID == id);
            var character = Make();
            NPC.m_instance.NpcList.Add(character);
            Game.NpcData.m_Rows[id] = new NpcDataNode { iNpcID = id, m_strNpcName = "npc" + id };
            return character;
        }

        /// <summary>A level-up passive node of the game's table with one passive entry.</summary>
        public static LevelUpPassiveNode PassiveNode(int id, PassiveNodeType type, int value1, int value2 = 0)
        {
            var node = new LevelUpPassiveNode { iID = id, strName = "node" + id, strDesc = "desc" + id };
            node.m_PassiveNodeList.Add(new PassiveNode { pNodeType = type, iValue1 = value1, iValue2 = value2 });
            Game.LevelUpPassiveData.m_Rows[id] = node;
            return node;
        }
    }
}
