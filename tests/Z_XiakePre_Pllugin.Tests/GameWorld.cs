/*
 * Seeds the host game's tables with the rows tests need: characters with their routines, neigongs
 * and talents, and level-up passive nodes with their strings, talents and companion. AddNpc writes
 * each character twice, once into the raw character table and once into the live NPC list, as
 * separate objects, so code reading either place finds it. LevelUpNodes builds the node set the
 * roguelike tests draw from and then clears the roguelike state, so each call starts clean.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using Z_XiakePre_Pllugin.Roguelike;

namespace Z_XiakePre_Pllugin.Tests
{
    /// <summary>
    /// The host's game data: characters with their arts, as the game's tables would hold them.
    /// </summary>
    internal static class GameWorld
    {
        /// <summary>
        /// Repeated calls with the same id replace the earlier character in both lists, so tests
        /// can rebuild a character freely; the returned object is the one in the live NPC list.
        /// </summary>
        public static CharacterData AddNpc(int id, int[] routines, int[] neigongs, int[] talents)
        {
            foreach (int r in routines)
            {
                // Routine rows live in a private list, read by reflection, and are added only when
                // the id is absent, so existing rows keep their data.
                var rows = Traverse.Create(Game.RoutineNewData).Field("m_RoutineDataNodeList").GetValue<List<RoutineNewDataNode>>();
                if (rows.All(x => x.m_iRoutineID != r)) rows.Add(new RoutineNewDataNode { m_iRoutineID = r, m_strRoutineName = "routine" + r, m_strRoutineTip = "tip" + r });
            }
            foreach (int n in neigongs)
            {
                // Neigong rows are overwritten by id each call, wiping any level-up entries a test
                // added earlier.
                Game.NeigongData.m_Rows[n] = new NeigongNewDataNode { m_iNeigongID = n, m_strNeigongName = "neigong" + n, m_strNeigongTip = "tip" + n };
            }
            // Each call to Make builds a new object, so the raw table and the NPC list never share
            // one instance.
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

        /// <summary>
        /// The game's level-up passive nodes that the shipped LevelUpPassiveNodeExtension rows name, with
        /// what their cards show; node 901 recruits 210010. The roguelike state starts empty.
        /// </summary>
        public static void LevelUpNodes()
        {
            // The two attribute nodes point at string ids 110101 and 110103 below; node 101 with
            // values 1 and 3 is expected to describe itself as "STR+3".
            PassiveNode(101, PassiveNodeType.POOL_ID_OF_ATTRIBUTE, 1, 3);
            PassiveNode(102, PassiveNodeType.POOL_ID_OF_ATTRIBUTE, 3, 2);
            foreach (int i in new[] { 1, 2 })
            {
                // For i of 1 and 2 this makes talent-node cards 201 and 202 for talents 21 and 22,
                // neigong cards 301 and 302 and talent cards 401 and 402.
                PassiveNode(200 + i, PassiveNodeType.POOL_ID_OF_TALENT_NODE, 20 + i);
                PassiveNode(300 + i, PassiveNodeType.POOL_ID_OF_NEIGONG, 9140 + i);
                PassiveNode(400 + i, PassiveNodeType.POOL_ID_OF_TALENT, 9130 + i);
                // Removing before adding keeps a single talent 21 and 22 in the list when this
                // runs before every test.
                Game.TalentNewData.GetTalentList().RemoveAll(t => t.m_iTalentID == 20 + i);
                Game.TalentNewData.GetTalentList().Add(new TalentNewDataNode { m_iTalentID = 20 + i, m_strTalentName = "talent" + (20 + i), m_strTalentTip = "t" + (20 + i) });
            }
            PassiveNode(901, PassiveNodeType.POOL_ID_OF_TEAM, 210010);
            Game.StringTable.m_Strings[110101] = "STR";
            Game.StringTable.m_Strings[110103] = "CON";
            // Mission level 100001 carries 50 experience, the practice experience a recruited
            // companion is expected to start with.
            Game.MissionLeveData.m_Rows[100001] = new MissionLevelNode { iID = 100001, iExp = 50 };
            AddNpc(210010, new[] { 9131, 9132 }, new[] { 9141, 9142 }, new int[0]);
            // Loading from an empty save node resets the roguelike state to nothing picked.
            RoguelikeManager.Instance.OnAfterLoad(new SaveGameDataNodeDecorator());
        }
    }
}
