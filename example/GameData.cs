// The host's game data for the session: the characters and arts the game's tables would hold.
using System.Collections.Generic;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Fills the game's tables and singletons with a small cast for the run. Build has to run
    /// before anything looks up these NPC, routine, inner-art, talent or passive-node rows.
    /// BuildBattle then places two of the Build characters on a board.
    /// </summary>
    internal static class GameData
    {
        /// <summary>
        /// The index i sets every id used below: NPC 210001+i, routines 100+i and 150+i, inner art
        /// 200+i. BuildBattle maps an NPC id back to its name by subtracting 210001, so the order
        /// here matters; for example, "Rogue" at index 4 is NPC 210005 with strike routine 104.
        /// </summary>
        private static readonly string[] Names = { "Swordsman", "Monk", "Archer", "Healer", "Rogue", "Wanderer" };

        public static void Build()
        {
            // The routine list is a private field, so it is reached through Traverse, and rows are
            // appended to the game's own list object.
            var routines = Traverse.Create(Game.RoutineNewData).Field("m_RoutineDataNodeList").GetValue<List<RoutineNewDataNode>>();
            var raw = Traverse.Create(CharacterDataManager.Singleton).Field("NPCList").GetValue<List<CharacterDataBase>>();
            for (int i = 0; i < Names.Length; i++)
            {
                // This gives the six ids 210001 to 210006; the last one, 210006, is the id the GM
                // console later recruits.
                int id = 210001 + i;
                Game.NpcData.m_Rows[id] = new NpcDataNode { iNpcID = id, m_strNpcName = Names[i] };
                // Strike damage climbs by 10 per index: Swordsman 100, Monk 110, up to Wanderer
                // 150, all with range 1.
                routines.Add(new RoutineNewDataNode { m_iRoutineID = 100 + i, m_strRoutineName = Names[i] + " strike", m_iDamage = 100 + 10 * i, m_iRange = 1 });
                // The sweep has the same flat 80 damage for every character and is the only
                // routine here with an AOE value set.
                routines.Add(new RoutineNewDataNode { m_iRoutineID = 150 + i, m_strRoutineName = Names[i] + " sweep", m_iDamage = 80, m_iRange = 1, m_iAOE = 1 });
                Game.NeigongData.m_Rows[200 + i] = new NeigongNewDataNode { m_iNeigongID = 200 + i, m_strNeigongName = Names[i] + " breath" };
                // Each character gets its two routines and one inner art, all marked bUse, with
                // ids matching the rows added above.
                var character = new CharacterData
                {
                    iNpcID = id,
                    iMaxHp = 500,
                    iMaxSp = 100,
                    iMoveStep = 3,
                    RoutineList = new List<NpcRoutine> { new NpcRoutine { iSkillID = 100 + i, bUse = true }, new NpcRoutine { iSkillID = 150 + i, bUse = true } },
                    NeigongList = new List<NpcNeigong> { new NpcNeigong { iSkillID = 200 + i, bUse = true } },
                };
                raw.Add(character.Clone());
                NPC.m_instance.NpcList.Add(character);
            }

            // The level-up passive nodes that the plug-in's LevelUpPassiveNodeExtension table names.
            Node(101, "Strength", PassiveNodeType.BasicValue, 1, 3);
            // value2 defaults to 0; only the two BasicValue nodes pass a second value.
            Node(102, "Constitution", PassiveNodeType.BasicValue, 3, 2);
            // Talent id 21 is the "Iron skin" row added after these nodes, and node 202 uses
            // talent 22, "Swift step".
            Node(201, "Talent", PassiveNodeType.Talent, 21);
            // Inner art 200 is "Swordsman breath" and routine 100 is "Swordsman strike"; the
            // "second" nodes point at the Monk's 201 and 101.
            Node(301, "Inner art", PassiveNodeType.Neigong, 200);
            Node(401, "Manual", PassiveNodeType.Routine, 100);
            Node(202, "Second talent", PassiveNodeType.Talent, 22);
            Node(302, "Second inner art", PassiveNodeType.Neigong, 201);
            Node(402, "Second manual", PassiveNodeType.Routine, 101);
            // 210005 is the Rogue's NPC id.
            Node(901, "Companion", PassiveNodeType.POOL_ID_OF_TEAM, 210005);
            Game.TalentNewData.GetTalentList().Add(new TalentNewDataNode { m_iTalentID = 21, m_strTalentName = "Iron skin", m_strTalentTip = "takes less damage" });
            Game.TalentNewData.GetTalentList().Add(new TalentNewDataNode { m_iTalentID = 22, m_strTalentName = "Swift step", m_strTalentTip = "moves further" });
            Game.StringTable.m_Strings[110101] = "STR";
            Game.StringTable.m_Strings[110103] = "CON";
            Game.MissionLeveData.m_Rows[100001] = new MissionLevelNode { iID = 100001, iExp = 50 };
        }

        /// <summary>The battle: a row of linked tiles, the battle controllers and two units facing each other.</summary>
        public static List<UnitTB> BuildBattle()
        {
            // The four controllers share one root object and are added before the tile loop, which
            // reads GridManager.instance.
            var root = new GameObject("Battle");
            root.AddComponent<GridManager>();
            root.AddComponent<UnitControl>();
            root.AddComponent<GameControlTB>();
            root.AddComponent<AIManager>();
            UINGUI.Ensure();
            var tiles = new List<Tile>();
            // Six tiles sit at x = 0 to 5, and each one is linked both ways to the tile before it.
            // The result is a straight chain in which tile 1 and tile 3 are two steps apart.
            for (int i = 0; i < 6; i++)
            {
                var tile = new GameObject("Tile" + i).AddComponent<Tile>();
                // pos and the transform position are kept equal, because direction checks read a
                // tile's pos against a unit's transform position.
                tile.pos = tile.transform.position = new Vector3(i, 0, 0);
                if (i > 0)
                {
                    tile.neighbours.Add(tiles[i - 1]);
                    tiles[i - 1].neighbours.Add(tile);
                }
                GridManager.instance.AddTile(tile);
                tiles.Add(tile);
            }
            foreach (int id in new[] { 400001, 400002 })
            {
                // The direction conditions the rate rules read.
                BattleControl.instance.m_battleAbility.m_ConditionList.Add(new ConditionNode { m_iConditionID = id, m_strName = "direction" + id });
            }
            // The Swordsman strike has range 2, which reaches the foe two tiles away; the Rogue
            // strike has range 1. Each skillID matches a routine id from Build.
            AbilityManagerTB.unitAbilityList.Add(new UnitAbility { ID = 100, name = "Swordsman strike", damageMin = 60, damageMax = 60, range = 2, cost = 10, skillID = 100, targetArea = _TargetArea.Line });
            AbilityManagerTB.unitAbilityList.Add(new UnitAbility { ID = 104, name = "Rogue strike", damageMin = 40, damageMax = 40, range = 1, cost = 10, skillID = 104, targetArea = _TargetArea.Line });
            var units = new List<UnitTB>();
            // Each tuple is (NPC id, faction, tile index): the Swordsman is faction 0 on tile 1,
            // and the Rogue is faction 1 on tile 3.
            foreach (var (npcId, faction, tileIndex) in new[] { (210001, 0, 1), (210005, 1, 3) })
            {
                var unit = BattleControl.instance.GenerateBattleUnit(npcId);
                // For example, 210005 − 210001 = 4 gives "Rogue".
                unit.unitName = Names[npcId - 210001];
                unit.factionID = faction;
                unit.occupiedTile = tiles[tileIndex];
                unit.transform.position = tiles[tileIndex].pos;
                tiles[tileIndex].SetUnit(unit);
                // A faction is created and registered the first time one of its units appears.
                var factionData = UnitControl.GetFaction(faction);
                if (factionData == null)
                {
                    factionData = new Faction { factionID = faction };
                    UnitControl.instance.allFactionList.Add(factionData);
                }
                factionData.allUnitList.Add(unit);
                UnitControl.instance.allUnits.Add(unit);
                units.Add(unit);
            }
            // The battle flag is set only after every unit is placed.
            GameGlobal.m_bBattle = true;
            return units;
        }

        private static void Node(int id, string name, PassiveNodeType type, int value1, int value2 = 0)
        {
            var node = new LevelUpPassiveNode { iID = id, strName = name, strDesc = name };
            node.m_PassiveNodeList.Add(new PassiveNode { pNodeType = type, iValue1 = value1, iValue2 = value2 });
            Game.LevelUpPassiveData.m_Rows[id] = node;
        }
    }
}
