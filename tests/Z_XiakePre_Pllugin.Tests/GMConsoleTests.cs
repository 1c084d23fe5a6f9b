/*
 * Drives the GM console the way a player would, frame by frame through its own OnGUI: inputs are
 * queued by GUIInput, a frame is run, and the asserts read the controls drawn in that frame from
 * GUIInput.Drawn. Text fields are found by their position relative to a label or button, so the
 * helpers depend on the draw order of the panels. One test covers the normal panel for recruiting,
 * teaching, time scale and battle start; another covers the battle panel that edits units,
 * conditions and ends the battle; the last two cover field hints and text that does not parse.
 * Dispose closes the window if a test left it open and restores the console and every global flag
 * the tests change.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;
using Xunit;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.GM;
using Z_XiakePre_Pllugin.UI;

namespace Z_XiakePre_Pllugin.Tests
{
    /// <summary>The GM console, used through its own OnGUI in frames, as a player clicks it.</summary>
    public class GMConsoleTests : IDisposable
    {
        /// <summary>
        /// Collects console output so tests can check what the console logged.
        /// </summary>
        private readonly StringWriter m_Log = new StringWriter();
        private readonly TextWriter m_Console = Console.Out;

        public GMConsoleTests()
        {
            Host.Boot();
            GUIInput.Clear();
            Console.SetOut(m_Log);
        }

        public void Dispose()
        {
            // Closes the window only if it was drawn open, so the next test starts from a closed
            // console.
            if (GUIInput.Drawn.Contains("Toggle:GM窗口=True"))
            {
                Frame(() => GUIInput.Press("GM窗口"));
            }
            Console.SetOut(m_Console);
            // Puts back the globals the tests change: time scale and the two flags toggled by
            // buttons.
            UnityEngine.Time.timeScale = 1f;
            GMConsle.EnablePrintCell = false;
            AIManager_AIRoutine_Patch.IsUseThread = true;
        }

        /// <summary>Plays the input into the next frame and runs it.</summary>
        private static void Frame(Action input = null)
        {
            // Input is queued before the frame so the console's OnGUI sees it while drawing that
            // frame.
            input?.Invoke();
            EngineLoop.RunFrames(1);
        }

        private static void Open()
        {
            // One bare frame first so Drawn shows whether the toggle is on or off before deciding
            // to press it.
            Frame();
            if (GUIInput.Drawn.Contains("Toggle:GM窗口=False"))
            {
                Frame(() => GUIInput.Press("GM窗口"));
            }
        }

        /// <summary>Index of the first text field drawn after the entry (e.g. "Label:气血").</summary>
        private static int FieldAfter(string entry)
        {
            var drawn = GUIInput.Drawn.ToList();
            // Takes the first text field at or after the entry's first drawing, so it suits a
            // label that sits before its field.
            return FieldIndex(drawn.Skip(drawn.IndexOf(entry)).First(d => d.StartsWith("TextField#")));
        }

        /// <summary>Index of the text field drawn last before the entry's last drawing (e.g. "Button:侠客入队").</summary>
        private static int FieldBefore(string entry)
        {
            var drawn = GUIInput.Drawn.ToList();
            // Takes the last text field before the entry's last drawing, so it suits a field that
            // sits before its button.
            return FieldIndex(drawn.Take(drawn.LastIndexOf(entry)).Last(d => d.StartsWith("TextField#")));
        }

        /// <summary>
        /// Drawn text fields read "TextField#N:text"; the 10 characters of "TextField#" are skipped
        /// and the digits up to the colon are parsed, so "TextField#3:210030" gives 3.
        /// </summary>
        private static int FieldIndex(string drawn) => int.Parse(drawn.Substring(10, drawn.IndexOf(':') - 10));

        [Fact]
        public void NormalPanelRecruitsTeachesAndStartsBattle()
        {
            // Out of battle the console draws the normal panel rather than the battle panel.
            GameGlobal.m_bBattle = false;
            GameWorld.AddNpc(210031, new[] { 31 }, new[] { 1001 }, new int[0]);
            var npc = GameWorld.AddNpc(210030, new int[0], new int[0], new int[0]);
            TeamStatus.m_Instance.Reset();
            Open();
            Assert.Contains("Window:GM窗口", GUIInput.Drawn);
            Assert.Contains(GUIInput.Drawn, d => d.StartsWith("Label:FPS: ") && d.Contains("Mono Used: "));

            // All fields are filled and every button pressed within one frame, so each button
            // reads the text set in that same frame.
            Frame(() =>
            {
                GUIInput.SetText(FieldBefore("Button:侠客入队"), "210030");
                GUIInput.SetText(FieldBefore("Button:添加天赋"), "21");
                GUIInput.SetText(FieldBefore("Button:添加招式"), "31");
                GUIInput.SetText(FieldBefore("Button:添加内功"), "1001");
                GUIInput.SetText(FieldBefore("Button:时间缩放"), "2");
                GUIInput.SetText(FieldAfter("Label:战斗ID"), "105003");
                foreach (var b in new[] { "侠客入队", "添加天赋", "添加招式", "添加内功", "时间缩放", "进入战斗", "打印格子" })
                {
                    GUIInput.Press(b);
                }
            });
            Assert.True(TeamStatus.m_Instance.CheckTeamMember(210030));
            Assert.Equal(new[] { 21 }, npc.TalentList);
            Assert.Equal(31, Assert.Single(npc.RoutineList).iSkillID);
            Assert.Equal(1001, Assert.Single(npc.NeigongList).iSkillID);
            Assert.Equal(2f, UnityEngine.Time.timeScale);
            Assert.Equal(105003, Game.g_BattleControl.m_iBattleID);
            Assert.True(GMConsle.EnablePrintCell);

            // The remove buttons are expected to undo the recruit and the three additions, leaving
            // the lists empty.
            Frame(() =>
            {
                foreach (var b in new[] { "侠客离队", "删除天赋", "删除招式", "删除内功" })
                {
                    GUIInput.Press(b);
                }
            });
            Assert.False(TeamStatus.m_Instance.CheckTeamMember(210030));
            Assert.Empty(npc.TalentList);
            Assert.Empty(npc.RoutineList);
            Assert.Empty(npc.NeigongList);
            // Removing a neigong is expected to write a log line ending in this text.
            Assert.Contains("] 删除内功", m_Log.ToString());
        }

        [Fact]
        public void BattlePanelEditsUnitsConditionsAndEndsBattle()
        {
            BattleWorld.New();
            var conditions = Game.g_BattleControl.m_battleAbility.m_ConditionList;
            // Removes any earlier 5001 before adding it, so exactly one condition with this id
            // exists across tests.
            conditions.RemoveAll(c => c.m_iConditionID == 5001);
            conditions.Add(new ConditionNode { m_iConditionID = 5001, m_strName = "poison" });
            var ally = BattleWorld.Unit(210040, 0, 0);
            var enemy = BattleWorld.Unit(210041, 1, 3);
            // The max HP of 300 is what the unit added from the panel is expected to start with.
            GameWorld.AddNpc(210042, new int[0], new int[0], new int[0]).iMaxHp = 300;
            ally.unitNeigong = new NeigongNewDataNode { m_iNeigongID = 1001, m_strNeigongName = "neigong1001" };
            ally.unitNeigongConditionList.Add(new ConditionNode { m_iConditionID = 5002, m_strName = "calm" });
            // The game-over menu must exist for its reroll button to be found and toggled below.
            var gameOver = new GameObject("GameOver");
            gameOver.AddComponent<UINGUIGameOverMenu>();
            UILevelUpSelect.ShowRefresh = false;
            // The unit is marked as spent so pressing the act-again button can be seen to reset it
            // to not moved with one attack.
            ally.moved = true;
            ally.attackRemain = 0;
            Open();
            // Pressing the unit's button opens the battle GM window, which first shows the unit's
            // neigong condition as status 1.
            Frame(() => GUIInput.Press("unit210040(210040)"));
            Assert.Contains("Window:战斗GM窗口", GUIInput.Drawn);
            Assert.Contains("Box:状态1: calm(5002)", GUIInput.Drawn);

            var rates = new[] { "基础命中", "基础闪避", "基础暴击", "基础反击", "基础抗暴", "基础抗反" };
            Frame(() =>
            {
                GUIInput.SetText(FieldAfter("Label:单位ID"), "210042");
                GUIInput.SetText(FieldAfter("Label:阵营ID"), "1");
                GUIInput.SetText(FieldAfter("Label:格子ID"), "5");
                GUIInput.SetText(FieldAfter("Label:气血"), "123");
                GUIInput.SetText(FieldAfter("Label:内力"), "45");
                GUIInput.SetText(FieldAfter("Label:基础移动距离"), "4");
                for (int i = 0; i < rates.Length; i++)
                {
                    // Rates are typed as percentages, 12.5, 25 and so on up to 75, and are
                    // expected to be stored as fractions, 12.5 becoming 0.125.
                    GUIInput.SetText(FieldAfter("Label:" + rates[i]), (12.5f * (i + 1)).ToString());
                }
                GUIInput.SetText(FieldAfter("Label:攻击力"), "77");
                GUIInput.SetText(FieldBefore("Button:添加状态"), "5001");
                foreach (var b in new[] { "添加单位", "再次行动", "添加状态", "AI是否使用线程", "显示刷新按钮" })
                {
                    GUIInput.Press(b);
                }
            });
            // One more frame runs before the added unit is looked up among all units.
            Frame();
            var backup = UnitControl.instance.allUnits.Single(u => u.iUnitID == 210042);
            // The added unit is expected in faction 1 on tile 5 with HP equal to its max HP of
            // 300.
            Assert.Equal((1, BattleWorld.Tiles[5], 300), (backup.factionID, backup.occupiedTile, backup.HP));
            Assert.Equal((123, 45, 4), (ally.HP, ally.SP, ally.movementRange));
            Assert.Equal(new[] { 0.125f, 0.25f, 0.375f, 0.5f, 0.625f, 0.75f },
                new[] { ally.fHitRate, ally.fDodgeRate, ally.fCriticalRate, ally.fCounterRate, ally.fDefCriticalRate, ally.fDefCounterRate });
            Assert.Equal(77, ally.characterData._TotalProperty.Get(CharacterData.PropertyType.ATTACK_RATE));
            Assert.Equal((false, 1), (ally.moved, ally.attackRemain));
            Assert.False(AIManager_AIRoutine_Patch.IsUseThread);
            var reroll = UINGUIGameOverMenuPatch.UINGUIGameOverMenuDecorator.LevelUpSelectUI.transform.Find("BtnPractice").gameObject;
            Assert.True(reroll.activeSelf);
            Assert.Contains("Box:状态1: poison(5001)", GUIInput.Drawn);

            // The first remove takes the neigong condition shown as status 1; once it is gone, the
            // next remove takes the unit's own condition.
            Frame(() => { GUIInput.Press("移除"); GUIInput.Press("显示刷新按钮"); });
            Assert.Empty(ally.unitNeigongConditionList);
            Assert.False(reroll.activeSelf);
            Frame(() => GUIInput.Press("移除"));
            Assert.Empty(ally.unitConditionList);

            // Backup is in faction 1 with the enemy, so the all-enemies button gives both one
            // condition and the ally none.
            Frame(() => GUIInput.Press("全体敌方添加状态"));
            Assert.Equal(new[] { 0, 1, 1 }, new[] { ally, enemy, backup }.Select(u => u.unitConditionList.Count));
            Frame(() => { GUIInput.Press("全体友方添加状态"); GUIInput.Press("全体单位添加状态"); });
            // Then the all-friends and all-units buttons give ally 0+1+1=2 and each enemy 1+0+1=2.
            Assert.Equal(new[] { 2, 2, 2 }, new[] { ally, enemy, backup }.Select(u => u.unitConditionList.Count));

            Frame(() => { GUIInput.SetText(FieldBefore("Button:时间缩放"), "0.5"); GUIInput.Press("时间缩放"); });
            Assert.Equal(0.5f, UnityEngine.Time.timeScale);
            // Pausing sets the time scale to 0, and ending in defeat is expected to name faction 1
            // the winner; ending in victory names faction 0.
            Frame(() => { GUIInput.Press("时间暂停"); GUIInput.Press("失败结束战斗"); });
            Assert.Equal((0f, true, 1), (UnityEngine.Time.timeScale, GameControlTB.battleEnded, GameControlTB.victoryFactionID));
            Frame(() => GUIInput.Press("胜利结束战斗"));
            Assert.Equal(0, GameControlTB.victoryFactionID);
            UnityEngine.Object.DestroyImmediate(gameOver);
        }

        [Fact]
        public void NewConsoleShowsEachIdFieldsHint()
        {
            GameGlobal.m_bBattle = false;
            var go = new GameObject("GM");
            // A console created afresh is used so the id fields still show their hint text, not
            // text left by earlier tests.
            go.AddComponent<GMConsle>();
            try
            {
                Frame(() => { GUIInput.Press("GM窗口"); GUIInput.Press("GM窗口"); });
                var drawn = GUIInput.Drawn;
                Assert.Contains("TextField#" + FieldBefore("Button:添加内功") + ":输入内功id", drawn);
                Assert.Contains("TextField#" + FieldBefore("Button:添加招式") + ":输入招式id", drawn);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        [Fact]
        public void TextThatDoesNotParseGivesZeroOrIsIgnored()
        {
            BattleWorld.New();
            var unit = BattleWorld.Unit(210050, 0, 0);
            unit.fHitRate = 0.5f;
            Open();
            Frame(() => GUIInput.Press("unit210050(210050)"));
            Frame(() =>
            {
                // "12a" and an empty field are expected to set 0, while "fast" is ignored and
                // leaves the time scale at 1.
                GUIInput.SetText(FieldAfter("Label:气血"), "12a");
                GUIInput.SetText(FieldAfter("Label:基础命中"), "");
                GUIInput.SetText(FieldBefore("Button:时间缩放"), "fast");
                GUIInput.Press("时间缩放");
            });
            Assert.Equal((0, 0f, 1f), (unit.HP, unit.fHitRate, UnityEngine.Time.timeScale));

            GameGlobal.m_bBattle = false;
            TeamStatus.m_Instance.Reset();
            // The battle id starts at -1 so that setting it to 0 from "x" can be told apart.
            Game.g_BattleControl.m_iBattleID = -1;
            // A bare frame lets the console redraw the normal panel after leaving battle before
            // its fields are looked up.
            Frame();
            Frame(() =>
            {
                GUIInput.SetText(FieldBefore("Button:侠客入队"), "npc");
                GUIInput.SetText(FieldAfter("Label:战斗ID"), "x");
                GUIInput.Press("侠客入队");
                GUIInput.Press("进入战斗");
            });
            // Unparsable text recruits nobody, while the unparsable battle id still sets 0.
            Assert.Empty(TeamStatus.m_Instance.m_TeamMemberList);
            Assert.Equal(0, Game.g_BattleControl.m_iBattleID);
        }
    }
}
