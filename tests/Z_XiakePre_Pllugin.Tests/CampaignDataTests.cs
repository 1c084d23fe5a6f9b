/*
 * Tests the plug-in's expansion-mode campaign data against the host game's tables: the starting
 * party, how stored NPCs are reshaped when the NPC list or team is loaded, the zeroing of some
 * character table properties on load, stat formulas, the routine and talent text parsers, and
 * condition checks. Each test builds its characters through GameWorld.AddNpc, which writes both
 * the raw character table and the live NPC list, and then calls the game method under test. The
 * constructor boots the plug-in once and turns on expansion mode before every test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using Xunit;
using Z_XiakePre_Pllugin.Config;
using Z_XiakePre_Pllugin.Data;

namespace Z_XiakePre_Pllugin.Tests
{
    public class CampaignDataTests
    {
        public CampaignDataTests()
        {
            // Touching Host runs its static constructor, which loads the plug-in a single time for
            // the whole test run.
            Host.Boot();
            // Every test here runs with the expansion flag set, so the plug-in's expansion-only
            // paths are taken.
            GameGlobal.m_bDLCMode = true;
        }

        [Fact]
        public void ExpansionNewGameStartsWithGlobalDataParty()
        {
            // Starting a new game with true is expected to replace the party with exactly these
            // four ids, in this order.
            TeamStatus.m_Instance.StartNewGame(true);
            Assert.Equal(new[] { 210001, 210002, 210003, 210004 }, TeamStatus.m_Instance.m_TeamMemberList);
        }

        [Fact]
        public void SetNpcListDrawsCountsFromExtensionRow()
        {
            // Three routines, neigongs and talents go in, yet the expected result is two routines,
            // one active neigong, three talents and an attack of 77, so setNpcList is expected to
            // reshape the character by other data rather than copy the given lists.
            GameWorld.AddNpc(210005, new[] { 1, 2, 3 }, new[] { 11, 12, 13 }, new[] { 21, 22, 23 });
            NPC.m_instance.setNpcList();
            var npc = NPC.m_instance.GetCharacterData(210005);
            Assert.Equal(2, npc.RoutineList.Count);
            Assert.Single(npc.NeigongList);
            // The single neigong left is expected to be in use and also to be the one the
            // character practises.
            Assert.True(npc.NeigongList[0].bUse);
            Assert.Equal(3, npc.TalentList.Count);
            Assert.Equal(77, npc.iAttack);
            Assert.Equal(npc.NeigongList[0].iSkillID, npc.NowPractice);
        }

        [Fact]
        public void LoadTeamMemberKeepsAllArtsWithoutExtensionRowAndCapsActiveOnes()
        {
            // Eight routines, three neigongs and one talent go in; the team loaded holds only
            // 210001, yet 210006 is still expected to be reshaped.
            var npc = GameWorld.AddNpc(210006, new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new[] { 11, 12, 13 }, new[] { 21 });
            TeamStatus.m_Instance.LoadTeamMember(new List<int> { 210001 });
            npc = NPC.m_instance.GetCharacterData(210006);
            Assert.Equal(8, npc.RoutineList.Count);
            // All eight routines are kept but only six are expected to stay active, and two of the
            // three neigongs.
            Assert.Equal(6, npc.RoutineList.Count(r => r.bUse));
            Assert.Equal(3, npc.NeigongList.Count);
            Assert.Equal(2, npc.NeigongList.Count(n => n.bUse));
            Assert.Equal(new[] { 21 }, npc.TalentList);
        }

        [Fact]
        public void CharacterTableLoadZeroesPropertyTypes22To28InExpansionMode()
        {
            GameWorld.AddNpc(210007, new int[0], new int[0], new int[0]);
            // Reads the private NPCList table by reflection; Last() is the row AddNpc just
            // appended.
            var raw = Traverse.Create(CharacterDataManager.Singleton).Field("NPCList").GetValue<List<CharacterDataBase>>().Last();
            raw._MartialArts.Set((CharacterData.PropertyType)22, 5);
            raw._MartialArts.Set((CharacterData.PropertyType)29, 5);
            // Reloading the character table is expected to set property type 22 back to 0 while
            // type 29 keeps its 5, the edges of the 22 to 28 range the test names.
            CharacterDataManager.Singleton.LoadFile("CharacterData");
            Assert.Equal(0, raw._MartialArts.Get((CharacterData.PropertyType)22));
            Assert.Equal(5, raw._MartialArts.Get((CharacterData.PropertyType)29));
        }

        [Fact]
        public void StatFormulasOfInnerArtRoutineAndEquipment()
        {
            var npc = GameWorld.AddNpc(210008, new[] { 31 }, new[] { 41 }, new int[0]);
            var str = CharacterData.PropertyType.STR;
            var neigong = Game.NeigongData.GetNeigongData(41);
            // Gives neigong 41 a per-level STR gain of 2 and a max-level INT gain of 5; at level
            // 12 the test expects 18 STR and the full 5 INT.
            neigong.m_LevelUP.Add(new LevelUp { m_Type = str, m_iValue = 2 });
            neigong.m_MaxLevelUP.Add(new LevelUp { m_Type = CharacterData.PropertyType.INT, m_iValue = 5 });
            npc.NeigongList[0].SetNeigongData(210008);
            npc.NeigongList[0].iLevel = 12;
            var inner = npc.SetNeigongProperty();
            Assert.Equal(18, inner.Get(str));
            Assert.Equal(5, inner.Get(CharacterData.PropertyType.INT));

            npc.RoutineList[0].SetRoutine();
            // A per-level STR gain of 3 on routine 31 is expected to total 30 STR in the routine
            // properties.
            npc.RoutineList[0].m_Routine.m_iLevelUP.Add(new LevelUp { m_Type = str, m_iValue = 3 });
            Assert.Equal(30, npc.SetRoutineProperty()._MartialArts.Get(str));

            var armour = new ItemDataNode { m_iItemID = 501, m_iItemType = (int)ItemDataNode.ItemType.Cloth };
            // Armour with 110 in AmsArmor is expected to give 55, half its table value, when
            // equipped.
            armour.m_Property.Set(CharacterData.PropertyType.AmsArmor, 110);
            Game.ItemData.m_Rows[501] = armour;
            Assert.Equal(55, npc.SetEquipProperty(501).Get(CharacterData.PropertyType.AmsArmor));

            npc.SetNowPracticeExp(40);
            npc.iNowPracticeNextExp = 90;
            // The DLC experience getters are expected to return the practice experience and
            // next-level experience set just above, 40 and 90.
            Assert.Equal(40, npc.DLC_NowLevelExp());
            Assert.Equal(90, npc.DLC_NowLevelUpExp());
        }

        [Fact]
        public void RoutineParserSkipsCommentsDropsBadRowsAndSortsById()
        {
            // A fresh temporary folder per run, ending in a slash because the paths below are
            // built by plain string concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "xiake-" + System.Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir + "Config/TextFiles");
            // Builds a full tab-separated routine row whose tip holds a break tag, expected to
            // become a newline once parsed.
            string row(int id) => string.Join("\t", new[] { id.ToString(), "name" + id, "a<br>b", "up", "icon", "1", "3", "0", "1*5", "0", "1", "1", "1", "1", "2", "0", "100", "10", "0", "0,5", "7,0" });
            // Holds a comment line, a row with too few columns, an empty line and two good rows
            // out of id order; only rows 4 and 9 are expected to survive, sorted.
            File.WriteAllLines(dir + "Config/TextFiles/RoutineNewData.txt", new[] { "# header", row(9), "8\tbroken", "", row(4) });
            File.WriteAllLines(dir + "Config/TextFiles/TalentNewData.txt", new[] { "1\tt\tx<br>y" });
            Directory.CreateDirectory(dir + "Mods/" + GameGlobal.m_strVersion + "/Config/TextFiles");
            // An empty routine file at the mod path of the same name; the rows asserted below
            // still come from the base file.
            File.WriteAllText(dir + "Mods/" + GameGlobal.m_strVersion + "/Config/TextFiles/RoutineNewData.txt", "");
            // The data path and console are swapped for the test and put back in finally, so later
            // tests read the real data and write to the real console.
            string old = Game.g_strDataPathToApplicationPath;
            Game.g_strDataPathToApplicationPath = dir;
            var output = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                var manager = new RoutineNewManager();
                manager.LoadFile("RoutineNewData");
                Assert.Contains("ExtractTextFile_Patch: RoutineNewData.txt", output.ToString());
                // The dropped row is expected to be echoed to the console output as it was read.
                Assert.Contains("8\tbroken", output.ToString());
                var rows = Traverse.Create(manager).Field("m_RoutineDataNodeList").GetValue<List<RoutineNewDataNode>>();
                Assert.Equal(new[] { 4, 9 }, rows.Select(r => r.m_iRoutineID));
                Assert.Equal("a\nb", rows[0].m_strRoutineTip);
                Assert.Equal((CharacterData.PropertyType)14, rows[0].m_AdditonType);
                // The condition column "0,5" is expected to yield only 5, while the effect column
                // "7,0" keeps both values.
                Assert.Equal(new[] { 5 }, rows[0].m_iConditionIDList);
                Assert.Equal(new[] { 7, 0 }, rows[0].m_iSkillEffectIDList);

                var talents = new TalentNewManager();
                talents.LoadFile("TalentNewData");
                Assert.Equal("x\ny", talents.GetTalentData(1).m_strTalentTip);
            }
            finally
            {
                System.Console.SetOut(console);
                Game.g_strDataPathToApplicationPath = old;
            }
        }

        [Fact]
        public void ConditionOperatorsAndLogicTypes()
        {
            // Neigong 1001 at level 5 is the value each condition below compares against.
            var npc = GameWorld.AddNpc(210009, new int[0], new[] { 1001 }, new int[0]);
            npc.NeigongList[0].iLevel = 5;
            // With level 5 against "5", GreaterThen is expected to pass while NotEqual fails, and
            // LessThen against "4" fails.
            var running = new Condition { Type = ConditionType.Neigong_Running, Value1 = 1001, Value2 = "5", Operator = Operator.GreaterThen };
            Assert.True(running.CheckCondition(210009));
            running.Operator = Operator.NotEqual;
            Assert.False(running.CheckCondition(210009));
            var learned = new Condition { Type = ConditionType.Neigong_Learned, Value1 = 1001, Value2 = "4", Operator = Operator.LessThen };
            Assert.False(learned.CheckCondition(210009));
            // An Npc condition with Value1 0 is expected to pass once the party is emptied.
            var notInParty = new Condition { Type = ConditionType.Npc, Value1 = 0 };
            TeamStatus.m_Instance.Reset();
            Assert.True(notInParty.CheckCondition(210009));

            Assert.True(Z_XiaPre_Plugin.DataManager.Get<DLC_NeigongDataExtension>(100101).CheckCondition(210009));
            // With logicType 1 one passing condition is enough: learned fails alone but learned
            // with notInParty passes; logicType 0 then needs both and fails.
            var row = new DLC_NeigongDataExtension { logicType = 1 };
            row.linkCondition = new List<Condition> { learned };
            Assert.False(row.CheckCondition(210009));
            row.linkCondition = new List<Condition> { learned, notInParty };
            Assert.True(row.CheckCondition(210009));
            row.logicType = 0;
            Assert.False(row.CheckCondition(210009));

            var routineRow = Z_XiaPre_Plugin.DataManager.Get<DLC_RoutineNewDataExtension>(100101);
            // The shipped routine row 100101 is checked with the battle level id set to 1.
            BattleControl.instance.m_iDLCLevelID = 1;
            Assert.True(routineRow.CheckCondition(210009));
        }
    }
}
