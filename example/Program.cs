// The host's part of a session: does what BepInEx and the game do, and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Runs one scripted session whose stages depend on state left by earlier ones: plug-in load,
    /// new game, one battle round, the victory picker, and then a GM recruit.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine("== BepInEx loads the plug-in ==");
            // The plug-in DLL is loaded from the run's base directory, and one frame lets it
            // start.
            Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "Z_XiakePre_Pllugin.dll"));
            EngineLoop.RunFrames(1);

            Console.WriteLine();
            Console.WriteLine("== The game starts a new game in the expansion mode ==");
            // The tables must exist, and expansion mode must be on, before StartNewGame builds the
            // party.
            GameData.Build();
            GameGlobal.m_bDLCMode = true;
            TeamStatus.m_Instance.StartNewGame(true);
            NPC.m_instance.setNpcList();
            // For each party member, this prints the routine names and the inner arts, marking the
            // ones in use.
            foreach (int id in TeamStatus.m_Instance.m_TeamMemberList)
            {
                var character = NPC.m_instance.GetCharacterData(id);
                Console.WriteLine($"party member {id} {character._NpcDataNode.m_strNpcName}: routines [{string.Join(", ", character.RoutineList.Select(r => r.m_Routine.m_strRoutineName))}], inner arts [{string.Join(", ", character.NeigongList.Select(n => n.m_Neigong.m_strNeigongName + (n.bUse ? " (in use)" : "")))}]");
            }

            Console.WriteLine();
            Console.WriteLine("== A battle round: the player's unit attacks, then the AI takes its turn ==");
            // units[0] is the Swordsman (faction 0) and units[1] is the Rogue (faction 1), in the
            // order BuildBattle places them.
            var units = GameData.BuildBattle();
            UnitTB hero = units[0], foe = units[1];
            EngineLoop.RunFrames(2);
            hero.OnNextTurn();
            var ability = hero.unitAbilityList[0];
            // The ability is activated before Attack. The 200 frames that follow let the attack
            // and its hit events finish before HP and SP are read.
            hero.AbilityActivated(ability, false);
            hero.Attack(new List<Tile> { foe.occupiedTile }, ability);
            EngineLoop.RunFrames(200);
            Console.WriteLine($"{hero.unitName} uses {ability.name} on {foe.unitName}: {foe.unitName} HP {foe.fullHP} -> {foe.HP}, {hero.unitName} SP {hero.fullSP} -> {hero.SP}");
            foe.OnNextTurn();
            var enemies = UnitControl.GetFaction(1);
            // Index 0 is the Rogue, the only unit in faction 1, so the AI has exactly one unit
            // left to move.
            enemies.unitYetToMove.Add(0);
            int heroHp = hero.HP;
            AIManager.AIRoutine(1);
            // The planner's workers run in real time while frames are run at once.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // The wait is capped at 30 seconds of wall time, so a planner that never finishes
            // cannot hang the run.
            while (!enemies.allUnitMoved && clock.Elapsed.TotalSeconds < 30)
            {
                EngineLoop.RunFrames(1);
            }
            EngineLoop.RunFrames(200);
            Console.WriteLine($"AI turn: {foe.unitName} attacked: {foe.attacked}; {hero.unitName} HP {heroHp} -> {hero.HP}");

            Console.WriteLine();
            Console.WriteLine("== The battle ends in a win; the level-up picker offers three cards ==");
            GameControlTB.BattleEnded(0);
            var menu = new GameObject("GameOverMenu").AddComponent<UINGUIGameOverMenu>();
            EngineLoop.RunFrames(2);
            // The menu's private victory field is set by reflection to the winner that BattleEnded
            // recorded.
            Traverse.Create(menu).Field("iVictoryFactionID").SetValue(GameControlTB.victoryFactionID);
            menu.OnBillingButton();
            EngineLoop.RunFrames(3);
            var picker = menu.transform.GetChild(0).Find("LevelUpSelectUI");
            var cards = Enumerable.Range(0, 3).Select(i => picker.Find("LevelUpSelectItem" + i)).ToList();
            foreach (var card in cards)
            {
                Console.WriteLine($"card: {card.Find("NameSprite/Name").GetComponent<UILabel>().text} - {card.Find("StrMsg").GetComponent<UILabel>().text}");
            }
            // The first card is clicked twice. After each pick, the run prints whether the picker
            // is still open and whether the battle flag is still set.
            for (int pick = 1; pick <= 2; pick++)
            {
                string title = cards[0].Find("NameSprite/Name").GetComponent<UILabel>().text;
                UIEventListener.Get(cards[0].gameObject).onClick(cards[0].gameObject);
                EngineLoop.RunFrames(2);
                Console.WriteLine($"pick {pick}: \"{title}\"; picker open: {picker.gameObject.activeSelf}, battle on: {GameGlobal.m_bBattle}");
            }

            Console.WriteLine();
            Console.WriteLine("== The GM console recruits an NPC ==");
            GUIInput.Press("GM窗口");
            EngineLoop.RunFrames(2);
            var drawn = GUIInput.Drawn.ToList();
            // This takes the last text field drawn before the recruit button. Its entry looks like
            // "TextField#7:…", and the id sits between the 10-character "TextField#" prefix and
            // the colon, so that example gives 7.
            string field = drawn.Take(drawn.LastIndexOf("Button:侠客入队")).Last(d => d.StartsWith("TextField#"));
            // 210006 is the Wanderer, the one character not in the battle.
            GUIInput.SetText(int.Parse(field.Substring(10, field.IndexOf(':') - 10)), "210006");
            GUIInput.Press("侠客入队");
            EngineLoop.RunFrames(1);
            Console.WriteLine("party: " + string.Join(", ", TeamStatus.m_Instance.m_TeamMemberList.Select(id => NPC.m_instance.GetCharacterData(id)._NpcDataNode.m_strNpcName)));
        }
    }
}
