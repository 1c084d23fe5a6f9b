/*
 * Drives the plugin's UI patches through real game UI objects built by the test host. It covers
 * the game-over billing flow with its level-up cards and reroll button, win experience, card
 * display, the expansion character screen and its counter popup, the talent tree, skill info, the
 * battle HUD, unit info and placement, the backpack and the camp menu. Every test starts from the
 * flags set in the constructor, and the helpers open screens, run engine frames and call NGUI
 * listener delegates directly rather than simulating input. Node ids used here are grouped by id /
 * 100, which the tests treat as a card's main type.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using UnityEngine;
using Xunit;
using Z_XiakePre_Pllugin.Data;
using Z_XiakePre_Pllugin.Roguelike;
using Z_XiakePre_Pllugin.UI;
using Decorator = Z_XiakePre_Pllugin.UI.UINGUIGameOverMenuPatch.UINGUIGameOverMenuDecorator;

namespace Z_XiakePre_Pllugin.Tests
{
    public class UITests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every test:
        /// expansion and battle flags on, level-up nodes registered, the refresh hidden, and round
        /// 1 as the start.
        /// </summary>
        public UITests()
        {
            Host.Boot();
            GameGlobal.m_bDLCMode = true;
            GameGlobal.m_bBattle = true;
            GameWorld.LevelUpNodes();
            UILevelUpSelect.ShowRefresh = false;
            YoungHeroTime.m_instance.m_iNowRound = 1;
        }

        /// <summary>The node behind each card, by the name it shows (its text for stat cards).</summary>
        private static readonly Dictionary<string, int> CardNames = new Dictionary<string, int>
        {
            ["STR+3"] = 101, ["CON+2"] = 102, ["talent21"] = 201, ["talent22"] = 202, ["neigong9141"] = 301, ["neigong9142"] = 302,
            ["routine9131"] = 401, ["routine9132"] = 402, ["npc210010"] = 901,
        };

        /// <summary>
        /// The two frames let the menu and the patch's decorator build LevelUpSelectUI before a
        /// test reads it.
        /// </summary>
        private static UINGUIGameOverMenu OpenGameOverMenu()
        {
            var menu = new GameObject("GameOver").AddComponent<UINGUIGameOverMenu>();
            EngineLoop.RunFrames(2);
            return menu;
        }

        /// <summary>
        /// Traverse writes the menu's private iVictoryFactionID before billing; in these tests 0 is
        /// the player's win, which opens the cards, and 1 is a loss, which ends the battle at once.
        /// </summary>
        private static void Bill(UINGUIGameOverMenu menu, int winner)
        {
            Traverse.Create(menu).Field("iVictoryFactionID").SetValue(winner);
            menu.OnBillingButton();
            EngineLoop.RunFrames(3);
        }

        /// <summary>
        /// LevelUpSelectUI is static on the decorator, so cards are found by their child names
        /// LevelUpSelectItem0, 1, 2 under it.
        /// </summary>
        private static Transform Card(int i) => Decorator.LevelUpSelectUI.transform.Find("LevelUpSelectItem" + i);

        private static string Label(Transform t, string path) => t.Find(path).GetComponent<UILabel>().text;

        /// <summary>The node a card offers, told by its name or, for stat cards, its text.</summary>
        private static int Offered(int i)
        {
            // Stat cards show no key in their name label, so the lookup falls back to the StrMsg
            // text, e.g. a card reading "STR+3" gives 101. If neither label matches, the indexer
            // throws KeyNotFoundException and the test fails.
            string name = Label(Card(i), "NameSprite/Name");
            return CardNames.TryGetValue(name, out int id) ? id : CardNames[Label(Card(i), "StrMsg")];
        }

        /// <summary>
        /// Calls the registered onClick delegate directly, so no collider or raycast is needed to
        /// press a widget.
        /// </summary>
        private static void Click(Transform t) => UIEventListener.Get(t.gameObject).onClick(t.gameObject);

        /// <summary>
        /// A win shows three cards of different main types; the first pick keeps the battle and the
        /// panel open, and the second pick ends both.
        /// </summary>
        [Fact]
        public void ExpansionWinOffersThreeCardsAndTwoPicksEndTheBattle()
        {
            var menu = OpenGameOverMenu();
            Assert.False(Decorator.LevelUpSelectUI.activeSelf);

            Bill(menu, 0);
            Assert.True(Decorator.LevelUpSelectUI.activeInHierarchy);
            var offered = Enumerable.Range(0, 3).Select(Offered).ToList();
            // Distinct hundreds digits prove three main types, e.g. 101, 201 and 401 give 1, 2 and
            // 4.
            Assert.Equal(3, offered.Select(id => id / 100).Distinct().Count());

            Click(Card(0));
            EngineLoop.RunFrames(2);
            // A picked node must no longer count as new in the roguelike manager.
            Assert.False(RoguelikeManager.Instance.IsNewNode(offered[0]));
            Assert.True(GameGlobal.m_bBattle);
            Assert.True(Decorator.LevelUpSelectUI.activeSelf);

            // The second card's node is read before the click, because the click closes the panel.
            int second = Offered(1);
            Click(Card(1));
            Assert.False(RoguelikeManager.Instance.IsNewNode(second));
            Assert.Equal(2, RoguelikeManager.Instance.GetAllNodes().Count);
            Assert.False(Decorator.LevelUpSelectUI.activeSelf);
            Assert.False(GameGlobal.m_bBattle);
            // Ending the battle copies the winning faction, 0, into BattleControl.
            Assert.Equal(0, BattleControl.instance.m_iVictoryFactionID);

            // With main types 1-3 closed, only the two open ones get a new card, and the refresh
            // goes on to show the reroll of this interval round.
            YoungHeroTime.m_instance.m_iNowRound = 3;
            RoguelikeManager.Instance.OnAfterLoad(new SaveGameDataNodeDecorator());
            // Ten rounds add ten entries to each of types 1, 2 and 3, alternating between two ids
            // for types 2 and 3 by i % 2.
            for (int i = 0; i < 10; i++)
            {
                RoguelikeManager.Instance.AddAvailableNode(101);
                RoguelikeManager.Instance.AddAvailableNode(201 + i % 2);
                RoguelikeManager.Instance.AddAvailableNode(301 + i % 2);
            }
            Bill(menu, 0);
            // Sorting the two types makes the check independent of card order; only 4 and 9 remain
            // open.
            Assert.Equal(new[] { 4, 9 }, new[] { Offered(0), Offered(1) }.Select(id => id / 100).OrderBy(t => t));
            Assert.True(Decorator.LevelUpSelectUI.transform.Find("BtnPractice").gameObject.activeSelf);
        }

        /// <summary>
        /// A loss skips the cards, and the reroll button shows once, only when the refresh after a
        /// pick happens on round 3.
        /// </summary>
        [Fact]
        public void LossEndsBattleAtOnceAndRerollShowsOnceOnIntervalRound()
        {
            var menu = OpenGameOverMenu();
            Bill(menu, 1);
            Assert.False(GameGlobal.m_bBattle);
            Assert.Equal(1, BattleControl.instance.m_iVictoryFactionID);
            Assert.False(Decorator.LevelUpSelectUI.activeSelf);

            // On round 4 billing opens the cards but keeps the reroll button hidden.
            YoungHeroTime.m_instance.m_iNowRound = 4;
            Bill(menu, 0);
            var reroll = Decorator.LevelUpSelectUI.transform.Find("BtnPractice");
            Assert.False(reroll.gameObject.activeSelf);

            // The round is changed before the pick so the refresh that follows it sees round 3.
            YoungHeroTime.m_instance.m_iNowRound = 3;
            Click(Card(0));
            EngineLoop.RunFrames(2);
            Assert.True(reroll.gameObject.activeSelf);
            Assert.Equal("重新随机", Label(reroll, "Label"));
            Click(reroll);
            EngineLoop.RunFrames(2);
            Assert.False(reroll.gameObject.activeSelf);
            // Rerolling adds no node: only the node picked from card 0 is held, and the panel
            // stays open for the new cards.
            Assert.Single(RoguelikeManager.Instance.GetAllNodes());
            Assert.True(Decorator.LevelUpSelectUI.activeSelf);
        }

        /// <summary>
        /// Five allies beyond the result screen's slots share the level's 40 experience, with flat
        /// and percent talent bonuses set on the shared TeamStatus.
        /// </summary>
        [Fact]
        public void ResultGivesWinExperienceToAlliesBeyondDisplaySlots()
        {
            BattleControl.instance.m_iDLCLevelID = 7001;
            Game.MissionLeveData.m_Rows[7001] = new MissionLevelNode { iID = 7001, iExp = 40 };
            TeamStatus.m_Instance.m_TalentValues[TalentEffect.INCREASING_FIGHT_EXP] = 10;
            TeamStatus.m_Instance.m_TalentPercentValues[TalentEffect.INCREASING_FIGHT_EXP] = 0.5f;
            // Ids 210021 to 210025 give five allies, each starting with 5 practice experience and
            // an entry in the exploits list.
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
            // After the loss the fifth ally reads 0.
            Assert.Equal(0, allies[4].GetNowPracticeCurExp());
            Bill(menu, 0);
            menu.DLCMenuButton();
            // 75 matches the level's 40 plus the flat 10, scaled by 1 + 0.5: (40 + 10) × 1.5 = 75.
            Assert.Equal(75, allies[4].GetNowPracticeCurExp());
            // The fourth ally keeps its 5, so this path changes only the ally past it.
            Assert.Equal(5, allies[3].GetNowPracticeCurExp());

            // A slot's SetCharacterDataDLC both sets the ally's experience to the given 30 and
            // shows it in the slot's LblValue.
            menu.tmGroup[0].SetCharacterDataDLC(allies[0], 30);
            Assert.Equal(30, allies[0].GetNowPracticeCurExp());
            Assert.Equal("30", Label(menu.tmGroup[0].transform, "LblValue"));
            // The talent dictionaries live on the shared TeamStatus instance, so they are emptied
            // to keep the bonuses out of later tests.
            TeamStatus.m_Instance.m_TalentValues.Clear();
            TeamStatus.m_Instance.m_TalentPercentValues.Clear();
        }

        /// <summary>
        /// Hovering a routine card shows the tips panel with the routine's name, a stat card hides
        /// it and shows its stat text, and a manual-item node is titled by its node name and
        /// description.
        /// </summary>
        [Fact]
        public void CardsHideTipOnStatCardsAndTitleManualItemsByName()
        {
            // Registers node 701 with the manual-item pool type so the third refresh goes down the
            // manual-item path.
            GameWorld.PassiveNode(701, PassiveNodeType.POOL_ID_OF_MANUALITEM, 5);
            Bill(OpenGameOverMenu(), 0);
            var card = Card(0);
            var item = card.GetComponent<UILevelUpSelectItem>();
            var tips = Decorator.LevelUpSelectUI.transform.Find("GoTips");

            item.Refresh(Game.LevelUpPassiveData.GetLevelUpPassiveNode(401));
            // One frame lets the card redraw before the hover reads it.
            EngineLoop.RunFrames(1);
            UIEventListener.Get(card.gameObject).onHover(card.gameObject, true);
            Assert.True(tips.gameObject.activeSelf);
            Assert.Equal("routine9131", Label(tips, "ItemName"));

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

        /// <summary>A hero with routines 9131, 9132 in use and 9133 not, inner arts 9141 in use and 9142 not.</summary>
        private static CharacterData Hero(int id)
        {
            var npc = GameWorld.AddNpc(id, new[] { 9131, 9132, 9133 }, new[] { 9141, 9142 }, new int[0]);
            // Data rows are loaded for each routine and inner art before the in-use flags are
            // cleared on 9133 and 9142.
            npc.RoutineList.ForEach(r => r.SetRoutine());
            npc.NeigongList.ForEach(n => n.SetNeigongData(id));
            npc.RoutineList[2].bUse = false;
            npc.NeigongList[1].bUse = false;
            return npc;
        }

        private static Transform CharacterScreen(CharacterData npc)
        {
            // The screen gets a frame to build, then the character is set and updated, and another
            // frame lets the patch add its widgets to Group.
            var screen = Game.UI.Get<UIDLCCharacter>();
            EngineLoop.RunFrames(1);
            screen.m_CtrlCharacter.m_CurCaraData = npc;
            screen.m_CtrlCharacter.UpdateCaracterData();
            EngineLoop.RunFrames(1);
            return screen.transform.Find("Group");
        }

        /// <summary>
        /// Only active children are kept, so hidden template rows and unused slots are left out.
        /// </summary>
        private static List<Transform> Children(Transform t) => t.Cast<Transform>().Where(c => c.gameObject.activeSelf).ToList();

        /// <summary>
        /// The counter entry shows the chosen routine with its level; its popup lists only routines
        /// in use, and clicking a row makes that routine the counter.
        /// </summary>
        [Fact]
        public void CounterEntryShowsRoutineAndAPopupRowSetsIt()
        {
            var npc = Hero(210031);
            npc.RoutineList[0].iLevel = 4;
            CharacterDataPatch.SetCurrentCounterAbilityID(210031, 9131);
            var group = CharacterScreen(npc);
            var entry = group.Find("NowPractice(Clone)");
            Assert.Equal("routine9131   4", Label(entry, "LblNowPractice"));

            Click(entry.Find("IconPracticeOpen"));
            EngineLoop.RunFrames(1);
            var popup = group.Find("PracticeTwoForm(Clone)");
            Assert.True(popup.gameObject.activeSelf);
            var rows = Children(popup.Find("PracticeScrollView/GridPractice"));
            // 9133 is not listed because its bUse flag was cleared in Hero.
            Assert.Equal(new[] { "routine9131", "routine9132" }, rows.Select(r => Label(r, "LblPracticeName")));
            // SpriteUsing marks the current counter, 9131, not every routine in use.
            Assert.Equal(new[] { true, false }, rows.Select(r => r.Find("SpriteUsing").gameObject.activeSelf));

            Click(rows[1]);
            EngineLoop.RunFrames(1);
            Assert.Equal(9132, CharacterDataPatch.GetCurrentCounterAbilityID(210031));
            // The level shown follows the new routine; 9132 was never raised, so it shows 1.
            Assert.Equal("routine9132   1", Label(entry, "LblNowPractice"));
            Assert.False(popup.gameObject.activeSelf);
        }

        /// <summary>
        /// The expansion screen shows six inner-art slots, the attack types for each weapon, and
        /// the inner art being practised; a hero with no arts shows blanks.
        /// </summary>
        [Fact]
        public void ExpansionCharacterScreenShowsInnerArtSlotsAttackTypesAndPractice()
        {
            var npc = Hero(210032);
            npc.WeaponTypeList = new List<WeaponType> { WeaponType.Sword, WeaponType.Fist };
            npc._TotalProperty._MartialArts.Set((CharacterData.PropertyType)21, 620);
            npc._TotalProperty._MartialArts.Set((CharacterData.PropertyType)24, 30);
            var group = CharacterScreen(npc);

            var slots = group.Find("GridTalentl(Clone)").Cast<Transform>().ToList();
            Assert.Equal(6, slots.Count);
            // Slots follow the inner-art list in order, and a slot past the list's end gets an
            // empty name.
            Assert.Equal(new[] { "neigong9141", "neigong9142", "" }, slots.Take(3).Select(t => Label(t, "LblSkillName")));
            Assert.Equal(new[] { true, false, false }, slots.Take(3).Select(t => t.Find("SpriteUsing").gameObject.activeSelf));
            var attackTypes = Children(group.Find("GridAtk(Clone)"));
            Assert.Equal(new[] { "120", "30" }, attackTypes.Select(t => Label(t, "LblAtkValue")));
            Assert.Equal("neigong9141", Label(group, "Neigong/LblNeigongName"));
            // With no practice set, the first in-use inner art, 9141, becomes the one practised.
            Assert.Equal(9141, npc.NowPractice);

            group = CharacterScreen(GameWorld.AddNpc(210036, new int[0], new int[0], new int[0]));
            Assert.Equal("", Label(group.Find("GridTalentl(Clone)").GetChild(0), "LblSkillName"));
            Assert.Equal("", Label(group, "Neigong/LblNeigongName"));
        }

        /// <summary>
        /// The practice arrows step through the two inner arts and wrap at both ends; hovering
        /// shows the art in use, which can differ from the one practised.
        /// </summary>
        [Fact]
        public void PractiseArrowsWrapAndHoverShowsTheInnerArtInUse()
        {
            var npc = Hero(210033);
            var group = CharacterScreen(npc);
            var neigong = group.Find("Neigong");
            // Left from the first art wraps to the last, 9142; right from there wraps back to
            // 9141.
            Click(neigong.Find("BtnLeft(Clone)"));
            Assert.Equal(9142, npc.NowPractice);
            Assert.Equal("neigong9142", Label(neigong, "LblNeigongName"));
            Click(neigong.Find("BtnRight(Clone)"));
            Assert.Equal(9141, npc.NowPractice);

            // The in-use flags are swapped while NowPractice stays 9141, so the hover must follow
            // bUse to show 9142.
            npc.NeigongList[0].bUse = false;
            npc.NeigongList[1].bUse = true;
            var info = group.Find("SkillInfoForm");
            UIEventListener.Get(neigong.gameObject).onHover(neigong.gameObject, true);
            Assert.True(info.gameObject.activeSelf);
            Assert.Equal("neigong9142", Label(info, "SkillInfoTitle"));
            UIEventListener.Get(neigong.gameObject).onHover(neigong.gameObject, false);
            Assert.False(info.gameObject.activeSelf);
        }

        /// <summary>
        /// The tree lists available nodes grouped by type, and confirming a node assigns it to the
        /// hero and records the hero as its user.
        /// </summary>
        [Fact]
        public void TalentTreeListsNodesByTypeAndLearningOneAssignsIt()
        {
            var npc = Hero(210034);
            var manager = RoguelikeManager.Instance;
            manager.AddAvailableNode(101);
            // The GUID of the stat node is kept so the assignment can be checked on it at the end.
            int stat = manager.LastSelectedNodeGUID;
            manager.AddAvailableNode(401);
            manager.AddAvailableNode(201);
            // Node 201 is assigned to the hero at once, so only 101 and 401 are still free to
            // learn.
            npc.DLC_AddPassiveNode(manager.LastSelectedNodeGUID);
            Game.StringTable.m_Strings[990090] = "learned";
            var form = new GameObject("TalentForm").AddComponent<WgTalentTwoForm>();

            form.SetTalent(new UpgradeNode(), npc);
            var nodes = form.transform.Find("Talent").Cast<Transform>().ToList();
            // Rows step down by 110 units from 250.
            Assert.Equal(new[] { 250f, 140f, 30f }, nodes.Select(n => n.localPosition.y));
            Assert.Equal(new[] { Color.gray, Color.gray, Color.white }, nodes.Select(n => n.GetComponent<UISprite>().color));
            Assert.False(form.transform.Find("TalentPoint/TalentPointText").gameObject.activeSelf);

            Click(nodes[0]);
            var upgrade = form.transform.Find("UpgradeTalent");
            Assert.True(upgrade.gameObject.activeSelf);
            Assert.Equal("node101", Label(upgrade, "LblSkill"));
            Click(upgrade.Find("BtnOK"));
            Assert.False(upgrade.gameObject.activeSelf);
            // After confirming, the map message shows string 990090, set above to "learned".
            Assert.Equal("learned", Label(Game.UI.Get<UIMapMessage>().transform, "LblMsg"));
            Assert.Contains(101, npc.passiveNodeList);
            Assert.Equal(210034, manager.GetNodeData(stat).UserID);
        }

        /// <summary>
        /// Clicks on a node the hero already has do nothing, a routine node needs a weapon the hero
        /// can use, and skill info describes a node by its GUID.
        /// </summary>
        [Fact]
        public void TalentNodeClicksSkipTakenNodesAndUnusableWeaponsAndShowDetail()
        {
            var npc = Hero(210035);
            Game.RoutineNewData.GetRoutineNewData(9131).m_RoutineType = WeaponType.Sword;
            // Empty upgrade notes keep the routine's text out of the upgrade dialog's label.
            Game.RoutineNewData.GetRoutineNewData(9131).m_strUpgradeNotes = "";
            Game.StringTable.m_Strings[600002] = "cannot wield";
            var manager = RoguelikeManager.Instance;
            manager.AddAvailableNode(401);
            manager.AddAvailableNode(101);
            // LastSelectedNodeGUID now belongs to 101, so the stat node becomes taken and node 401
            // stays free.
            npc.DLC_AddPassiveNode(manager.LastSelectedNodeGUID);
            var form = new GameObject("TalentForm").AddComponent<WgTalentTwoForm>();
            form.SetTalent(new UpgradeNode(), npc);
            var nodes = form.transform.Find("Talent").Cast<Transform>().ToList();
            var upgrade = form.transform.Find("UpgradeTalent");

            // The first row is the taken node, so its click opens nothing.
            Click(nodes[0]);
            Assert.False(upgrade.gameObject.activeSelf);
            Click(nodes[1]);
            Assert.False(upgrade.gameObject.activeSelf);
            // Without a sword the routine node shows string 600002 instead of opening the dialog.
            Assert.Equal("cannot wield", Label(Game.UI.Get<UIMapMessage>().transform, "LblMsg"));
            npc.WeaponTypeList.Add(WeaponType.Sword);
            Click(nodes[1]);
            Assert.Equal("node401:routine9131", Label(upgrade, "LblSkill"));

            var info = new GameObject("Info").AddComponent<WgSkillInfoForm>();
            // Row objects are named by node GUID, so parsing the name gives the id the info form
            // expects.
            info.UpdateSkillTowFormDLC(int.Parse(nodes[0].name));
            Assert.Equal("node101", Label(info.transform, "SkillInfoTitle"));
            Assert.Equal("STR+3", Label(info.transform, "SkillInfoExplain"));
            info.UpdateSkillTowFormDLC(int.Parse(nodes[1].name));
            Assert.Equal("routine9131", Label(info.transform, "SkillInfoTitle"));
        }

        /// <summary>
        /// Skill info shows the routine's damage, cost, notes and effects, names the linked inner
        /// art, and marks an inner-art effect whose check fails.
        /// </summary>
        [Fact]
        public void SkillInfoShowsDamageCostAndUnlearnedEffects()
        {
            var conditions = BattleControl.instance.m_battleAbility.m_ConditionList;
            // Ids 5000 to 5009 give 500 under / 10, so this removes any earlier copy of the two
            // conditions before they are added again.
            conditions.RemoveAll(c => c.m_iConditionID / 10 == 500);
            conditions.Add(new ConditionNode { m_iConditionID = 5001, m_strName = "cond5001", m_strDesp = "d5001" });
            conditions.Add(new ConditionNode { m_iConditionID = 5002, m_strName = "cond5002", m_strDesp = "d5002" });
            var routine = new NpcRoutine { iSkillID = 9131, iLevel = 10 };
            routine.SetRoutine();
            routine.m_Routine.m_iDamage = 50;
            routine.m_Routine.m_iRequestSP = 20;
            routine.m_Routine.m_strUpgradeNotes = "a<br>b";
            routine.m_Routine.m_iConditionIDList = new List<int> { 5001, 5002 };
            routine.m_Routine._NeigonLinkID = 9141;
            var neigong = new NpcNeigong { iSkillID = 9141 };
            neigong.SetNeigongData(0);
            neigong.m_Neigong.m_strUpgradeNotes = "up";
            neigong.m_Neigong.m_ConditionEffectList = new List<ConditionEffect>
            {
                new ConditionEffect { m_iBattleConditionID = 5001 },
                new ConditionEffect { m_iBattleConditionID = 5002, m_ConditionList = { new CheckConditionNode { m_bPass = false } } },
            };
            var info = new GameObject("Info").AddComponent<WgSkillInfoForm>().transform;

            info.GetComponent<WgSkillInfoForm>().UpdateMartialTwoFormData(routine, 1000);
            // The tip text comes first, then a blank line, and each <br> in the notes becomes a
            // newline.
            Assert.Equal("tip9131\n\na\nb", Label(info, "SkillInfoExplain"));
            Assert.Equal("2000", Label(info, "LblDamage"));
            Assert.Equal("200", Label(info, "LblRequestSP"));
            Assert.Equal("cond5001", Label(info, "MartialEffects/MartialEffect0/LblMartialEffectName"));
            // A zero condition, and one past the list, hide their bars; the linked art is named once.
            routine.m_Routine.m_iConditionIDList = new List<int> { 0 };
            // SetMartialData is called alone to check that the effect bars are hidden for the zero
            // id and for the slot past the one-element list.
            info.GetComponent<WgSkillInfoForm>().SetMartialData(routine, 1000);
            Assert.Equal(new[] { false, false }, new[] { 0, 1 }.Select(i => info.Find("MartialEffects/MartialEffect" + i).gameObject.activeSelf));
            info.GetComponent<WgSkillInfoForm>().UpdateMartialTwoFormData(routine, 1000);
            Assert.Equal("neigong9141", Label(info, "LblNeigonLink"));

            info.GetComponent<WgSkillInfoForm>().UpdateNeigongTwoFormData(neigong);
            Assert.Equal("tip9141\n\nup", Label(info, "SkillInfoExplain"));
            Assert.Equal("cond5001", Label(info, "NeigongEffects/NeigongEffect0/LblNeigongEffectName"));
            // Effect 5002 carries a check with m_bPass false, so its name gets the 未领悟 suffix.
            Assert.Equal("cond5002(未领悟)", Label(info, "NeigongEffects/NeigongEffect1/LblNeigongEffectName"));
            // An inner art with fewer effects hides the rows past them.
            neigong.m_Neigong.m_ConditionEffectList.RemoveAt(1);
            info.GetComponent<WgSkillInfoForm>().UpdateNeigongTwoFormData(neigong);
            Assert.False(info.Find("NeigongEffects/NeigongEffect1/LblNeigongEffectName").gameObject.activeSelf);
        }

        /// <summary>A battle with one unit holding ability 9101 (range 3) and a buff.</summary>
        private static UnitTB HudUnit()
        {
            // A fresh battle world holds one unit with ability 9101, which deals 40, reaches 3 and
            // costs 10, plus condition 5003.
            BattleWorld.New();
            var config = BattleWorld.Ability(9101, 40, range: 3, cost: 10);
            config.targetArea = _TargetArea.LINE;
            config.targetType = _AbilityTargetType.ENEMY;
            var unit = BattleWorld.Unit(210040, 0, 0, 9101);
            unit.unitConditionList.Add(new ConditionNode { m_iConditionID = 5003, m_strName = "guard", m_strDesp = "holds", m_strIconName = "icon5003" });
            // These strings supply the target word, the description format, the empty-status text
            // and the cost suffix used by the HUD tooltip.
            Game.StringTable.m_Strings[263030] = "enemy";
            Game.StringTable.m_Strings[263038] = "{0} {1}";
            Game.StringTable.m_Strings[263041] = "none";
            Game.StringTable.m_Strings[263042] = " SP";
            return unit;
        }

        private static void Hover(GameObject go, bool state) => UIEventListener.Get(go).onHover(go, state);

        /// <summary>
        /// The ability bar grows to seven buttons with tooltips, a condition icon shows a coloured
        /// tooltip, and the battle log scrolls when its label is dragged.
        /// </summary>
        [Fact]
        public void BattleHudAddsAbilityButtonTooltipsAndDraggableLog()
        {
            var unit = HudUnit();
            var ui = UINGUI.Ensure();
            EngineLoop.RunFrames(1);
            var bar = ui.uiAbilityButtons;
            Assert.Equal(7, bar.buttonList.Count);
            Assert.Equal(new Vector3(1560, 0, 0), bar.buttonList[6].rootObj.transform.localPosition);
            Assert.Equal(new Vector3(850, 180, 0), bar.buttonItem.transform.localPosition);

            // Range is lowered to 2 after the ability was built with 3, so the tooltip shows the
            // current 2 in red, then the base 3 and the difference 3 - 1.
            unit.unitAbilityList[0].range = 2;
            Traverse.Create(bar).Field("selectedUnit").SetValue(unit);
            Hover(bar.buttonList[0].rootObj, true);
            Assert.True(bar.InfoBoxObj.activeSelf);
            Assert.Equal(new[] { "ability9101", "40", "none", "[FF3030]2[-]([FFC880]3[-]-[FF3030]1[-]) enemy", "10 SP" },
                new[] { bar.lbAbilityName, bar.lbAbilityDamage, bar.lbAbilityStatus, bar.lbAbilityDesp, bar.lbAbilityCost }.Select(l => l.text));
            Hover(bar.buttonList[0].rootObj, false);
            // Button 6 has no ability behind it for this one-ability unit, so hovering it leaves
            // the info box closed.
            Hover(bar.buttonList[6].rootObj, true);
            Assert.False(bar.InfoBoxObj.activeSelf);

            var hudUnit = new GameObject("HUDUnit").AddComponent<UINGUIHUDUnit>();
            Traverse.Create(hudUnit).Field("m_currentUnit").SetValue(unit);
            Hover(hudUnit.conditionItems[0].rootObj, true);
            Assert.True(hudUnit.m_tooltipObj.activeSelf);
            Assert.Equal("[40FF40]guard[-]\n[FFFFFF]holds[-]", hudUnit.m_lbTooltip.text);
            Hover(hudUnit.conditionItems[0].rootObj, false);
            Assert.False(hudUnit.m_tooltipObj.activeSelf);

            var log = ui.uiHUD.battleMessageObj.GetComponent<UITextList>();
            // The patch adds a BoxCollider to the log label so it can receive drag events.
            Assert.NotNull(log.textLabel.GetComponent<BoxCollider>());
            float scroll = log.scrollValue;
            UIEventListener.Get(log.textLabel.gameObject).onDrag(log.textLabel.gameObject, new Vector2(0, 12));
            // A drag of 12 on y moves scrollValue by the same 12.
            Assert.Equal(scroll + 12f, log.scrollValue);
        }

        /// <summary>
        /// Unit info gets a damage-reduction row and condition icons with tooltips; the placement
        /// screen moves its start button and shows the first unplaced starting unit.
        /// </summary>
        [Fact]
        public void UnitInfoShowsDamageReductionAndConditionsAndPlacementShowsUnplacedUnit()
        {
            var unit = HudUnit();
            var info = new GameObject("UnitInfo").AddComponent<UINGUIUnitInfo>();
            EngineLoop.RunFrames(1);
            var row = info.transform.Find("Armor/ArmorTitle8(Clone)");
            Assert.Equal(-270f, row.localPosition.y);
            info.Show(unit);
            EngineLoop.RunFrames(1);
            Assert.Equal("减伤", row.GetComponent<UILabel>().text);
            Assert.Equal("[FFFFFF]0[-]", Label(row, "ArmorVal8"));
            // The unit holds one condition, so only the first effect slot is shown.
            Assert.Equal(new[] { true, false }, info.effectItems.Take(2).Select(e => e.rootObj.activeSelf));
            Assert.Equal("icon5003", info.effectItems[0].spIcon.spriteName);
            Hover(info.effectItems[0].rootObj, true);
            Assert.Equal("[40FF40]guard[-]", info.lbTooltip.text);
            Assert.Equal("holds", info.lbTooltipDesc.text);
            Hover(row.Find("ArmorVal8").gameObject, true);
            // Hovering the value shows the name of the DAMAGE_REDUCE part type.
            Assert.Equal(_EffectPartType.DAMAGE_REDUCE.ToString(), info.lbTooltip.text);

            var placement = new GameObject("Placement").AddComponent<UINGUIUnitPlacement>();
            EngineLoop.RunFrames(1);
            Assert.Equal(new Vector3(546, -360, 0), placement.buttonStart.transform.localPosition);
            Assert.Equal("AnchorBottom", placement.buttonStart.transform.parent.name);
            // Clearing the unit's tile and opening tile 5 makes it an unplaced starting unit with
            // somewhere to go.
            unit.occupiedTile = null;
            BattleWorld.Tiles[5].openForPlacement = true;
            UnitControl.instance.playerUnitsList = new List<PlayerUnits> { new PlayerUnits(0) { starting = { unit } } };
            placement.UpdateUnitInfo();
            Assert.Equal("unit210040", placement.lbUnitName.text);
            Assert.Equal(new[] { true, false }, placement.abilityList.Take(2).Select(l => l.gameObject.activeSelf));
            Assert.True(placement.controlObj.activeSelf);
            // Placement index 1 is past the only starting unit, so the unit controls hide and the
            // start button stays.
            UnitControl.instance.unitPlacementID = 1;
            placement.UpdateUnitInfo();
            Assert.False(placement.controlObj.activeSelf);
            Assert.True(placement.buttonStart.gameObject.activeSelf);
        }

        /// <summary>
        /// The backpack grid gains a sixth member slot, shrunk to 0.8 scale, and the camp menu
        /// keeps Treasury and Trade shown, with Info moved to y -160.
        /// </summary>
        [Fact]
        public void BackpackGetsAnExtraPartySlotAndCampMenuKeepsShopEntries()
        {
            var backpack = new GameObject("Backpack").AddComponent<UIBackpack>();
            EngineLoop.RunFrames(1);
            var grid = backpack.transform.Find("Group/GridMember");
            Assert.Equal(6, grid.childCount);
            Assert.Equal(new Vector3(0, -900, 0), grid.GetChild(5).localPosition);
            Assert.Equal(0.8f, grid.localScale.x);
            // The private member list must hold the sixth slot as well, not only the grid.
            Assert.Equal(6, Traverse.Create(backpack).Field("m_MemberList").GetValue<System.Collections.IList>().Count);

            var menu = new GameObject("CombatMenu").AddComponent<WgCombatMenu>();
            menu.ResetShopAndInfo();
            var entries = menu.transform.Find("OptionGroup");
            Assert.True(entries.Find("Treasury").gameObject.activeSelf);
            Assert.True(entries.Find("Trade").gameObject.activeSelf);
            Assert.Equal(-160f, entries.Find("Info").localPosition.y);
        }
    }
}
