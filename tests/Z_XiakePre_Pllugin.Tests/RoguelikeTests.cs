using System.Collections.Generic;
using System.IO;
using System.Linq;
using Heluo.Wulin;
using Xunit;
using Z_XiakePre_Pllugin.Data;
using Z_XiakePre_Pllugin.Roguelike;

namespace Z_XiakePre_Pllugin.Tests
{
    public class RoguelikeTests
    {
        public RoguelikeTests()
        {
            Host.Boot();
            GameGlobal.m_bDLCMode = true;
            GameWorld.PassiveNode(101, PassiveNodeType.BasicValue, 1, 3);
            GameWorld.PassiveNode(102, PassiveNodeType.BasicValue, 3, 2);
            GameWorld.PassiveNode(201, PassiveNodeType.Talent, 21);
            GameWorld.PassiveNode(301, PassiveNodeType.Neigong, 1001);
            GameWorld.PassiveNode(401, PassiveNodeType.Routine, 31);
            GameWorld.PassiveNode(901, PassiveNodeType.BasicValue, 210010);
            Game.MissionLeveData.m_Rows[100001] = new MissionLevelNode { iID = 100001, iExp = 50 };
            Game.TalentNewData.GetTalentList().Add(new TalentNewDataNode { m_iTalentID = 21, m_strTalentName = "talent21", m_strTalentTip = "t21" });
            Game.StringTable.m_Strings[110101] = "STR";
            GameWorld.AddNpc(210010, new int[0], new int[0], new int[0]);
            RoguelikeManager.Instance.OnAfterLoad(new SaveGameDataNodeDecorator());
        }

        [Fact]
        public void PickGainAssignAndRecruit()
        {
            var manager = RoguelikeManager.Instance;
            var offered = new List<LevelUpPassiveNode>();
            manager.RandomNodes(offered);
            Assert.Equal(3, offered.Select(n => n.iID / 100).Distinct().Count());

            manager.AddAvailableNode(201);
            Assert.False(manager.IsNewNode(201));
            Assert.True(manager.IsNewNode(301));
            int talentGuid = manager.LastSelectedNodeGUID;

            TeamStatus.m_Instance.Reset();
            manager.AddAvailableNode(901);
            Assert.True(TeamStatus.m_Instance.CheckTeamMember(210010));
            var companion = NPC.m_instance.GetCharacterData(210010);
            Assert.Equal(50, companion.GetNowPracticeCurExp());

            companion.DLC_AddPassiveNode(talentGuid);
            Assert.Contains(21, companion.TalentList);
            Assert.Contains(201, companion.passiveNodeList);
            manager.AddAvailableNode(401);
            var nodes = new List<RoguelikeManager.NodeData>();
            manager.GetAllNodesWithoutCharacter(nodes, 210010);
            Assert.Equal(new[] { 210010, 0 }, nodes.Select(n => n.UserID));

            Assert.Equal("node201:talent21", Game.LevelUpPassiveData.GetLevelUpPassiveNode(201).GetTitle());
            Assert.Equal("STR+3", Game.LevelUpPassiveData.GetLevelUpPassiveNode(101).GetDesc());
        }

        [Fact]
        public void TypesAtMaxTimesOrLimitTimesAreNotOffered()
        {
            var manager = RoguelikeManager.Instance;
            manager.AddAvailableNode(201);
            manager.AddAvailableNode(901);
            var offered = new List<LevelUpPassiveNode>();
            for (int i = 0; i < 5; i++)
            {
                manager.RandomNodes(offered);
                Assert.Equal(new[] { 1, 3, 4 }, offered.Select(n => n.iID / 100).OrderBy(x => x));
            }

            manager.OnAfterLoad(new SaveGameDataNodeDecorator());
            for (int i = 0; i < 5; i++)
            {
                manager.AddAvailableNode(101);
            }
            for (int i = 0; i < 5; i++)
            {
                manager.RandomNodes(offered);
                Assert.DoesNotContain(1, offered.Select(n => n.iID / 100));
            }
        }

        [Fact]
        public void NodesAndCounterChoicesComeBackAfterLoad()
        {
            var manager = RoguelikeManager.Instance;
            manager.AddAvailableNode(301);
            CharacterDataPatch.SetCurrentCounterAbilityID(210010, 31);
            string path = Path.GetTempFileName();
            TeamStatus.m_Instance.Reset();
            TeamStatus.m_Instance.AddTeamMember(210001);
            SaveManager.SaveGame(path);

            manager.OnAfterLoad(new SaveGameDataNodeDecorator());
            CharacterDataPatch.SetCurrentCounterAbilityID(210010, 99);
            SaveManager.LoadGame(path);

            Assert.False(manager.IsNewNode(301));
            Assert.Equal(31, CharacterDataPatch.GetCurrentCounterAbilityID(210010));
            manager.AddAvailableNode(401);
            Assert.Equal(2, manager.GetAllNodes().Count);
        }
    }
}
