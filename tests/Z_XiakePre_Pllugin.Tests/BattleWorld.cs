/*
 * Builds a fresh battle for tests. New tears down any earlier battle, attaches the grid, unit and
 * turn controllers to one root object, adds factions 0 and 1, and links a row of tiles. Condition
 * and Ability replace entries by ID in global tables, so repeating an ID leaves one entry. Unit
 * relies on the root and tiles from New, places a unit on a tile and registers it with the unit
 * controller and its faction.
 */
using System.Collections.Generic;
using System.Linq;
using Heluo.Wulin;
using UnityEngine;

namespace Z_XiakePre_Pllugin.Tests
{
    /// <summary>
    /// The host's part of a battle: a row of linked tiles, the battle controllers and units made
    /// from characters, as the game sets them up before the first round.
    /// </summary>
    internal static class BattleWorld
    {
        private static GameObject s_Root;

        public static List<Tile> Tiles { get; } = new List<Tile>();

        /// <summary>Ends any earlier battle and builds a new one on a row of tiles.</summary>
        public static void New(int tileCount = 8)
        {
            // Boot is empty; calling it runs Host's static constructor, which loads the plug-in
            // only once per process.
            Host.Boot();
            if (s_Root != null)
            {
                // Units recorded by the old unit controller are destroyed before the root they
                // were parented to.
                foreach (var unit in UnitControl.instance.allUnits)
                {
                    Object.DestroyImmediate(unit.gameObject);
                }
                Object.DestroyImmediate(s_Root);
            }
            Tiles.Clear();
            s_Root = new GameObject("Battle");
            s_Root.AddComponent<GridManager>();
            s_Root.AddComponent<UnitControl>();
            s_Root.AddComponent<GameControlTB>();
            // Only factions 0 and 1 exist, so Unit's faction lookup should use one of these IDs.
            UnitControl.instance.allFactionList.Add(new Faction { factionID = 0 });
            UnitControl.instance.allFactionList.Add(new Faction { factionID = 1 });
            for (int i = 0; i < tileCount; i++)
            {
                var tile = new GameObject("Tile" + i).AddComponent<Tile>();
                tile.transform.SetParent(s_Root.transform);
                tile.pos = new Vector3(i, 0, 0);
                tile.transform.position = tile.pos;
                // Neighbours link both ways to the previous tile. With three tiles, tile 1 links
                // to tiles 0 and 2, and the end tiles get one neighbour each.
                if (i > 0)
                {
                    tile.neighbours.Add(Tiles[i - 1]);
                    Tiles[i - 1].neighbours.Add(tile);
                }
                GridManager.instance.AddTile(tile);
                Tiles.Add(tile);
            }
            // Resets the flags a finished or interrupted battle may have left set.
            GameGlobal.m_bBattle = true;
            GameControlTB.battleEnded = false;
            GameControlTB.actionInProgress = false;
        }

        /// <summary>A condition in the battle's condition table.</summary>
        public static ConditionNode Condition(int id, _ConditionType type, params EffectPart[] parts)
        {
            var table = Game.g_BattleControl.m_battleAbility.m_ConditionList;
            // Removing by ID first makes a redefinition replace the old condition.
            table.RemoveAll(c => c.m_iConditionID == id);
            var node = new ConditionNode { m_iConditionID = id, m_strName = "condition" + id, m_iCondType = type };
            node.m_effectPartList.AddRange(parts);
            table.Add(node);
            return node;
        }

        /// <summary>An ability in the game's ability table.</summary>
        public static UnitAbility Ability(int id, int damage, int range = 1, int cost = 0)
        {
            AbilityManagerTB.unitAbilityList.RemoveAll(a => a.ID == id);
            var ability = new UnitAbility { ID = id, name = "ability" + id, damageMin = damage, damageMax = damage, range = range, cost = cost, skillID = id };
            AbilityManagerTB.unitAbilityList.Add(ability);
            return ability;
        }

        /// <summary>A unit of the character on the tile, with the abilities it lacks added, started like the game's units.</summary>
        public static UnitTB Unit(int npcId, int factionID, int tileIndex, params int[] abilityIds)
        {
            // Unknown NPC IDs get a bare character with no skill lists.
            var character = NPC.m_instance.GetCharacterData(npcId) ?? GameWorld.AddNpc(npcId, new int[0], new int[0], new int[0]);
            // A zero or negative maximum is replaced, e.g. 0 HP becomes 500, before the unit is
            // generated from it.
            character.iMaxHp = character.iMaxHp > 0 ? character.iMaxHp : 500;
            character.iMaxSp = character.iMaxSp > 0 ? character.iMaxSp : 100;
            var unit = BattleControl.instance.GenerateBattleUnit(npcId, character);
            unit.unitName = "unit" + npcId;
            unit.factionID = factionID;
            unit.transform.SetParent(s_Root.transform);
            // tileIndex must be below the tile count from New, or indexing throws.
            unit.occupiedTile = Tiles[tileIndex];
            unit.transform.position = Tiles[tileIndex].pos;
            Tiles[tileIndex].SetUnit(unit);
            // Except yields only new, distinct IDs. With 5 already present, requesting 5, 7, 7
            // adds just 7. ToList is needed because the loop changes abilityIDList while Except
            // reads it lazily.
            foreach (int id in abilityIds.Except(unit.abilityIDList).ToList())
            {
                unit.abilityIDList.Add(id);
                unit.unitAbilityList.Add(AbilityManagerTB.GetUnitAbility(id));
            }
            UnitControl.instance.allUnits.Add(unit);
            UnitControl.GetFaction(factionID).allUnitList.Add(unit);
            return unit;
        }
    }
}
