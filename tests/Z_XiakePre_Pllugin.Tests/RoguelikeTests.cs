/*
 * Tests the roguelike level-up cards: picking and assigning nodes, recruiting a companion from a
 * card, drawing offers by main type, and keeping picks through save and load. Each test starts
 * from the node set GameWorld.LevelUpNodes builds and an empty roguelike state. A card's main type
 * is its id divided by 100, so 301 is type 3; the offer tests pick cards and check which types
 * stay open.
 */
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
            // Rebuilding the nodes also clears the roguelike state, so no test sees another's
            // picks.
            GameWorld.LevelUpNodes();
        }

        [Fact]
        public void PickGainAssignAndRecruit()
        {
            var manager = RoguelikeManager.Instance;
            manager.AddAvailableNode(201);
            // Once 201 is picked it is no longer new, while the unpicked 301 still is.
            Assert.False(manager.IsNewNode(201));
            Assert.True(manager.IsNewNode(301));
            // The pick just made gets a GUID used below to assign that node to a character.
            int talentGuid = manager.LastSelectedNodeGUID;

            TeamStatus.m_Instance.Reset();
            // Picking node 901 is expected to recruit 210010, who starts with the 50 experience of
            // mission level 100001.
            manager.AddAvailableNode(901);
            Assert.True(TeamStatus.m_Instance.CheckTeamMember(210010));
            var companion = NPC.m_instance.GetCharacterData(210010);
            Assert.Equal(50, companion.GetNowPracticeCurExp());

            // Assigning the talent node's GUID gives the character talent 21 and records node 201
            // on it.
            companion.DLC_AddPassiveNode(talentGuid);
            Assert.Contains(21, companion.TalentList);
            Assert.Contains(201, companion.passiveNodeList);
            manager.AddAvailableNode(401);
            var nodes = new List<RoguelikeManager.NodeData>();
            manager.GetAllNodesWithoutCharacter(nodes, 210010);
            // One node is assigned to 210010 and the unassigned 401 shows user 0; both are
            // expected back.
            Assert.Equal(new[] { 210010, 0 }, nodes.Select(n => n.UserID));

            Assert.Equal("node201:talent21", Game.LevelUpPassiveData.GetLevelUpPassiveNode(201).GetTitle());
            Assert.Equal("STR+3", Game.LevelUpPassiveData.GetLevelUpPassiveNode(101).GetDesc());
        }

        [Fact]
        public void ShippedRowsOfferThreeTypesForTenWinsAndClosedTypesAreNotOffered()
        {
            var manager = RoguelikeManager.Instance;
            var offered = new List<LevelUpPassiveNode>();
            // The companion type is closed by its node's MaxTimes; then the rest of ten wins' picks,
            // each taking the card of the highest main type, which closes the small types first.
            manager.AddAvailableNode(901);
            // Nineteen picks after the companion: each offer must show three distinct main types
            // and never type 9.
            for (int pick = 1; pick < 20; pick++)
            {
                manager.RandomNodes(offered);
                var types = offered.Select(n => n.iID / 100).ToList();
                Assert.Equal(3, types.Distinct().Count());
                Assert.DoesNotContain(9, types);
                // Taking the highest id each time favours the highest main type, which the comment
                // above says closes the small types first.
                manager.AddAvailableNode(offered.Max(n => n.iID));
            }

            // Reset, then ten picks of node 101 close main type 1, so it is never offered.
            manager.OnAfterLoad(new SaveGameDataNodeDecorator());
            for (int i = 0; i < 10; i++)
            {
                manager.AddAvailableNode(101);
            }
            for (int i = 0; i < 5; i++)
            {
                manager.RandomNodes(offered);
                Assert.DoesNotContain(1, offered.Select(n => n.iID / 100));
            }

            // A smaller count, and fewer open main types than the count, give fewer cards.
            manager.RandomNodes(offered, 1);
            Assert.Single(offered);
            manager.AddAvailableNode(901);
            for (int i = 0; i < 5; i++)
            {
                manager.AddAvailableNode(201);
                manager.AddAvailableNode(202);
            }
            // With types 1, 2 and 9 closed only 3 and 4 remain, so the offer holds two cards
            // though three were asked for.
            manager.RandomNodes(offered);
            Assert.Equal(new[] { 3, 4 }, offered.Select(n => n.iID / 100).OrderBy(t => t));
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
            // The counter ability is changed after saving so the load can be seen to bring back
            // 31.
            CharacterDataPatch.SetCurrentCounterAbilityID(210010, 99);
            SaveManager.LoadGame(path);

            Assert.False(manager.IsNewNode(301));
            Assert.Equal(31, CharacterDataPatch.GetCurrentCounterAbilityID(210010));
            manager.AddAvailableNode(401);
            // The loaded 301 and the newly picked 401 make two nodes.
            Assert.Equal(2, manager.GetAllNodes().Count);

            // A new game clears the picked nodes and the saved counter choice.
            TeamStatus.m_Instance.StartNewGame(true);
            Assert.Empty(manager.GetAllNodes());
            Assert.NotEqual(31, CharacterDataPatch.GetCurrentCounterAbilityID(210010));
        }
    }
}
