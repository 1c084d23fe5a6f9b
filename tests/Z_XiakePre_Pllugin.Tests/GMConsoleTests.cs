using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;
using Xunit;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.GM;

namespace Z_XiakePre_Pllugin.Tests
{
    /// <summary>The GM console, used through its own OnGUI in frames, as a player clicks it.</summary>
    public class GMConsoleTests : IDisposable
    {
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
            if (GUIInput.Drawn.Contains("Toggle:GM窗口=True"))
            {
                Frame(() => GUIInput.Press("GM窗口"));
            }
            Console.SetOut(m_Console);
            UnityEngine.Time.timeScale = 1f;
            GMConsle.EablePrintCell = false;
        }

        /// <summary>Plays the input into the next frame and runs it.</summary>
        private static void Frame(Action input = null)
        {
            input?.Invoke();
            EngineLoop.RunFrames(1);
        }

        private static void Open()
        {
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
            return FieldIndex(drawn.Skip(drawn.IndexOf(entry)).First(d => d.StartsWith("TextField#")));
        }

        /// <summary>Index of the last text field drawn before the entry (e.g. "Button:侠客入队").</summary>
        private static int FieldBefore(string entry)
        {
            var drawn = GUIInput.Drawn.ToList();
            return FieldIndex(drawn.Take(drawn.IndexOf(entry)).Last(d => d.StartsWith("TextField#")));
        }

        private static int FieldIndex(string drawn) => int.Parse(drawn.Substring(10, drawn.IndexOf(':') - 10));

        [Fact]
        public void NormalPanelRecruitsTeachesAndStartsBattle()
        {
            GameGlobal.m_bBattle = false;
            GameWorld.AddNpc(210031, new[] { 31 }, new[] { 1001 }, new int[0]);
            var npc = GameWorld.AddNpc(210030, new int[0], new int[0], new int[0]);
            TeamStatus.m_Instance.Reset();
            Open();
            Assert.Contains("Window:GM窗口", GUIInput.Drawn);
            Assert.Contains(GUIInput.Drawn, d => d.StartsWith("Label:FPS: ") && d.Contains("Mono Used: "));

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
            var tile = new GameObject("Tile7").AddComponent<Tile>();
            Traverse.Create(tile).Method("OnTouchMouseEnter").GetValue();
            Assert.Contains("当前格子: Tile7", m_Log.ToString());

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
            Assert.Contains("] 删除内功", m_Log.ToString());
        }
    }
}
