using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using UnityEngine;
using Xunit;
using Z_XiakePre_Pllugin.Roguelike;
using Z_XiakePre_Pllugin.UI;
using Decorator = Z_XiakePre_Pllugin.UI.UINGUIGameOverMenuPatch.UINGUIGameOverMenuDecorator;

namespace Z_XiakePre_Pllugin.Tests
{
    public class UITests
    {
        private static void Node(int id, PassiveNodeType type, int value1, int value2 = 0)
        {
            var node = new LevelUpPassiveNode { iID = id, strName = "node" + id, strDesc = "desc" + id };
            node.m_PassiveNodeList.Add(new PassiveNode { pNodeType = type, iValue1 = value1, iValue2 = value2 });
            Game.LevelUpPassiveData.m_Rows[id] = node;
        }

        public UITests()
        {
            Host.Boot();
            GameGlobal.m_bDLCMode = true;
            GameGlobal.m_bBattle = true;
            Node(101, PassiveNodeType.POOL_ID_OF_ATTRIBUTE, 1, 3);
            Node(102, PassiveNodeType.POOL_ID_OF_ATTRIBUTE, 3, 2);
            Node(201, PassiveNodeType.POOL_ID_OF_TALENT_NODE, 21);
            Node(301, PassiveNodeType.POOL_ID_OF_NEIGONG, 1001);
            Node(401, PassiveNodeType.POOL_ID_OF_TALENT, 31);
            Node(901, PassiveNodeType.POOL_ID_OF_TEAM, 210010);
            Game.TalentNewData.GetTalentList().RemoveAll(t => t.m_iTalentID == 21);
            Game.TalentNewData.GetTalentList().Add(new TalentNewDataNode { m_iTalentID = 21, m_strTalentName = "talent21", m_strTalentTip = "t21" });
            Game.StringTable.m_Strings[110101] = "STR";
            Game.StringTable.m_Strings[110103] = "CON";
            Game.MissionLeveData.m_Rows[100001] = new MissionLevelNode { iID = 100001, iExp = 50 };
            GameWorld.AddNpc(210010, new[] { 31 }, new[] { 1001 }, new int[0]);
            RoguelikeManager.Instance.OnAfterLoad(new SaveGameDataNodeDecorator());
            UILevelUpSelect.ShowRefresh = false;
            YoungHeroTime.m_instance.m_iNowRound = 1;
        }

        /// <summary>What each node's card shows as its name.</summary>
        private static readonly Dictionary<string, int> CardNames = new Dictionary<string, int>
        {
            ["STR+3"] = 101, ["CON+2"] = 102, ["talent21"] = 201, ["neigong1001"] = 301, ["routine31"] = 401, ["npc210010"] = 901,
        };

        private static UINGUIGameOverMenu OpenGameOverMenu()
        {
            var menu = new GameObject("GameOver").AddComponent<UINGUIGameOverMenu>();
            EngineLoop.RunFrames(2);
            return menu;
        }

        private static void Bill(UINGUIGameOverMenu menu, int winner)
        {
            Traverse.Create(menu).Field("iVictoryFactionID").SetValue(winner);
            menu.OnBillingButton();
            EngineLoop.RunFrames(3);
        }

        private static Transform Card(int i) => Decorator.LevelUpSelectUI.transform.Find("LevelUpSelectItem" + i);

        private static string Label(Transform t, string path) => t.Find(path).GetComponent<UILabel>().text;

        /// <summary>The node a card offers, told by its name or, for stat cards, its text.</summary>
        private static int Offered(int i)
        {
            string name = Label(Card(i), "NameSprite/Name");
            return CardNames.TryGetValue(name, out int id) ? id : CardNames[Label(Card(i), "StrMsg")];
        }

        private static void Click(Transform t) => UIEventListener.Get(t.gameObject).onClick(t.gameObject);

        [Fact]
        public void ExpansionWinOffersThreeCardsAndTwoPicksEndTheBattle()
        {
            var menu = OpenGameOverMenu();
            Assert.False(Decorator.LevelUpSelectUI.activeSelf);

            Bill(menu, 0);
            Assert.True(Decorator.LevelUpSelectUI.activeInHierarchy);
            var offered = Enumerable.Range(0, 3).Select(Offered).ToList();
            Assert.Equal(3, offered.Select(id => id / 100).Distinct().Count());

            Click(Card(0));
            EngineLoop.RunFrames(2);
            Assert.False(RoguelikeManager.Instance.IsNewNode(offered[0]));
            Assert.True(GameGlobal.m_bBattle);
            Assert.True(Decorator.LevelUpSelectUI.activeSelf);

            int second = Offered(1);
            Click(Card(1));
            Assert.False(RoguelikeManager.Instance.IsNewNode(second));
            Assert.Equal(2, RoguelikeManager.Instance.GetAllNodes().Count);
            Assert.False(Decorator.LevelUpSelectUI.activeSelf);
            Assert.False(GameGlobal.m_bBattle);
            Assert.Equal(0, BattleControl.instance.m_iVictoryFactionID);
        }

        [Fact]
        public void LossEndsBattleAtOnceAndRerollShowsOnceOnIntervalRound()
        {
            var menu = OpenGameOverMenu();
            Bill(menu, 1);
            Assert.False(GameGlobal.m_bBattle);
            Assert.Equal(1, BattleControl.instance.m_iVictoryFactionID);
            Assert.False(Decorator.LevelUpSelectUI.activeSelf);

            YoungHeroTime.m_instance.m_iNowRound = 4;
            Bill(menu, 0);
            var reroll = Decorator.LevelUpSelectUI.transform.Find("BtnPractice");
            Assert.False(reroll.gameObject.activeSelf);

            YoungHeroTime.m_instance.m_iNowRound = 3;
            Click(Card(0));
            EngineLoop.RunFrames(2);
            Assert.True(reroll.gameObject.activeSelf);
            Assert.Equal("重新随机", Label(reroll, "Label"));
            Click(reroll);
            EngineLoop.RunFrames(2);
            Assert.False(reroll.gameObject.activeSelf);
            Assert.Single(RoguelikeManager.Instance.GetAllNodes());
            Assert.True(Decorator.LevelUpSelectUI.activeSelf);
        }

        [Fact]
        public void ResultGivesWinExperienceToAlliesBeyondDisplaySlots()
        {
            BattleControl.instance.m_iDLCLevelID = 7001;
            Game.MissionLeveData.m_Rows[7001] = new MissionLevelNode { iID = 7001, iExp = 40 };
            TeamStatus.m_Instance.m_TalentValues[TalentEffect.INCREASING_FIGHT_EXP] = 10;
            TeamStatus.m_Instance.m_TalentPercentValues[TalentEffect.INCREASING_FIGHT_EXP] = 0.5f;
            var allies = Enumerable.Range(210021, 5).Select(id => GameWorld.AddNpc(id, new int[0], new int[0], new int[0])).ToList();
            BattleControl.instance.m_teamExploitsList.Clear();
            foreach (var ally in allies)
            {
                ally.NpcType = eNPCType.ALLY;
                ally._NpcDataNode = Game.NpcData.GetNpcData(ally.iNpcID);
                ally.SetNowPracticeExp(5);
                BattleControl.instance.m_teamExploitsList.Add(new TeamExploits { iUnitID = ally.iNpcID });
            }
            var menu = OpenGameOverMenu();

            Bill(menu, 1);
            menu.DLCMenuButton();
            Assert.Equal(0, allies[4].GetNowPracticeCurExp());
            Bill(menu, 0);
            menu.DLCMenuButton();
            Assert.Equal(75, allies[4].GetNowPracticeCurExp());
            Assert.Equal(5, allies[3].GetNowPracticeCurExp());

            menu.tmGroup[0].SetCharacterDataDLC(allies[0], 30);
            Assert.Equal(30, allies[0].GetNowPracticeCurExp());
            Assert.Equal("30", Label(menu.tmGroup[0].transform, "LblValue"));
            TeamStatus.m_Instance.m_TalentValues.Clear();
            TeamStatus.m_Instance.m_TalentPercentValues.Clear();
        }

        [Fact]
        public void CardsHideTipOnStatCardsAndTitleManualItemsByName()
        {
            Node(701, PassiveNodeType.POOL_ID_OF_MANUALITEM, 5);
            Bill(OpenGameOverMenu(), 0);
            var card = Card(0);
            var item = card.GetComponent<UILevelUpSelectItem>();
            var tips = Decorator.LevelUpSelectUI.transform.Find("GoTips");

            item.Refresh(Game.LevelUpPassiveData.GetLevelUpPassiveNode(401));
            EngineLoop.RunFrames(1);
            UIEventListener.Get(card.gameObject).onHover(card.gameObject, true);
            Assert.True(tips.gameObject.activeSelf);
            Assert.Equal("routine31", Label(tips, "ItemName"));

            item.Refresh(Game.LevelUpPassiveData.GetLevelUpPassiveNode(101));
            EngineLoop.RunFrames(1);
            UIEventListener.Get(card.gameObject).onHover(card.gameObject, true);
            Assert.False(tips.gameObject.activeSelf);
            Assert.Equal("STR+3", Label(card, "StrMsg"));

            item.Refresh(Game.LevelUpPassiveData.GetLevelUpPassiveNode(701));
            EngineLoop.RunFrames(1);
            Assert.Equal("node701", Label(card, "NameSprite/Name"));
            Assert.Equal("desc701", Label(card, "StrMsg"));
        }
    }
}
