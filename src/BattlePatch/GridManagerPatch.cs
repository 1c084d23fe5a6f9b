/*
 * Adjusts grid behavior and adds grid queries that battle effects use. A Harmony prefix returns an
 * empty list from the min-max GetTilesWithinRange when the root tile is null, and a hover postfix
 * can log tile names. GridManagerExtend reads the manager's non-public allTiles field to find
 * tiles by name. It also counts or collects units on the tiles that GetTilesWithinRange returns,
 * using CheckFriendFaction for friend or foe and the unit's NPC data node for gender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// 格子管理器
    /// </summary>
    class GridManagerPatch
    {
        [HarmonyPatch(typeof(GridManager), "GetTilesWithinRange",
            new Type[] { typeof(Tile), typeof(int), typeof(int) })]
        class GridManager_GetTilesWithinRange_Patch
        {
            // Returning false skips the original method, so the empty list set here becomes the
            // result. A non-null root returns true, and the game's own lookup runs unchanged.
            static bool Prefix(Tile rootHT, int rangeMin, int rangeMax, ref List<Tile> __result)
            {
                if (rootHT == null)
                {
                    __result = new List<Tile>();
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Tile), "OnTouchMouseEnter")]
        class Tile_OnTouchMouseEnter_Patch
        {
            /// <summary>
            /// Logs the hovered tile only when EnablePrintCell is on.
            /// </summary>
            static void Postfix(Tile __instance)
            {
                if (GM.GMConsle.EnablePrintCell)
                {
                    Log.Info(string.Format("当前格子: {0}", __instance.name));
                }
            }
        }
    }


    /// <summary>
    /// 格子管理扩展
    /// </summary>
    class GridManagerExtend
    {
        public static Tile GetTileByName(GridManager __instance, string strTileName)
        {
            // Traverse reads the allTiles field by name. The scan is linear and returns the first
            // tile whose name matches, or null when none does.
            List<Tile> allTiles = Traverse.Create(__instance).Field("allTiles").GetValue<List<Tile>>();
            foreach (Tile tile in allTiles)
            {
                if (tile.name == strTileName)
                {
                    return tile;
                }
            }
            return null;
        }
        /// <summary>
        /// Counts occupied tiles in range whose unit passes this unit's CheckFriendFaction test. A
        /// unit with no occupied tile counts 0.
        /// </summary>
        public static int GetAroundFriendCount(UnitTB unit, int range)
        {
            if (unit.occupiedTile == null)
            {
                return 0;
            }
            List<Tile> tilesWithinRange = GridManager.GetTilesWithinRange(unit.occupiedTile, range);
            int friendCount = 0;
            foreach (Tile tile in tilesWithinRange)
            {
                if (tile.unit != null)
                {
                    if (unit.CheckFriendFaction(tile.unit.factionID))
                    {
                        friendCount++;
                    }
                }
            }
            return friendCount;
        }

        /// <summary>
        /// Counts occupied tiles in range whose unit fails CheckFriendFaction, the opposite of
        /// GetAroundFriendCount's test.
        /// </summary>
        public static int GetAroundEnemyCount(UnitTB unit, int range)
        {
            List<Tile> tilesWithinRange = GridManager.GetTilesWithinRange(unit.occupiedTile, range);
            int enemyCount = 0;
            foreach (Tile tile in tilesWithinRange)
            {
                if (tile.unit != null)
                {
                    if (unit.CheckFriendFaction(tile.unit.factionID) == false)
                    {
                        enemyCount++;
                    }
                }
            }
            return enemyCount;
        }

        /// <summary>
        /// Appends to units without clearing it. For Friendly and Enemy, the root tile's unit decides
        /// friendship. Any other targetType adds nothing.
        /// </summary>
        public static void GetUnitsWithinRange(Tile rootHT, int range, List<UnitTB> units, UnitTB_EffectPartAfterSuccess_Patch.TargetType targetType)
        {
            if (rootHT == null)
            {
                return;
            }
            List<Tile> tilesWithinRange = GridManager.GetTilesWithinRange(rootHT, range);
            foreach (Tile tile in tilesWithinRange)
            {
                if (tile.unit != null)
                {
                    var isOk = false;
                    if (targetType == UnitTB_EffectPartAfterSuccess_Patch.TargetType.All)
                    {
                        isOk = true;
                    }
                    else if (targetType == UnitTB_EffectPartAfterSuccess_Patch.TargetType.Friendly)
                    {
                        // The unit on the root tile is the reference for friendship, so Friendly
                        // and Enemy need a unit standing on rootHT.
                        isOk = rootHT.unit.CheckFriendFaction(tile.unit.factionID);
                    }
                    else if (targetType == UnitTB_EffectPartAfterSuccess_Patch.TargetType.Enemy)
                    {
                        isOk = rootHT.unit.CheckFriendFaction(tile.unit.factionID) == false;
                    }
                    if (isOk)
                    {
                        units.Add(tile.unit);
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same filter as the single-range overload, but takes tiles from the min-max
        /// GetTilesWithinRange overload that the prefix above patches.
        /// </summary>
        public static void GetUnitsWithinRange(Tile rootHT, int range1, int range2, List<UnitTB> units, UnitTB_EffectPartAfterSuccess_Patch.TargetType targetType)
        {
            if (rootHT == null)
            {
                return;
            }
            List<Tile> tilesWithinRange = GridManager.GetTilesWithinRange(rootHT, range1, range2);
            foreach (Tile tile in tilesWithinRange)
            {
                if (tile.unit != null)
                {
                    var isOk = false;
                    if (targetType == UnitTB_EffectPartAfterSuccess_Patch.TargetType.All)
                    {
                        isOk = true;
                    }
                    else if (targetType == UnitTB_EffectPartAfterSuccess_Patch.TargetType.Friendly)
                    {
                        isOk = rootHT.unit.CheckFriendFaction(tile.unit.factionID);
                    }
                    else if (targetType == UnitTB_EffectPartAfterSuccess_Patch.TargetType.Enemy)
                    {
                        isOk = rootHT.unit.CheckFriendFaction(tile.unit.factionID) == false;
                    }
                    if (isOk)
                    {
                        units.Add(tile.unit);
                    }
                }
            }
        }


        /// <summary>
        /// Counts units of any faction on tiles in range whose NPC data gender is Male. A unit with
        /// no occupied tile counts 0.
        /// </summary>
        public static int GetAroundMaleCount(UnitTB unit, int range)
        {
            if (unit.occupiedTile == null)
            {
                return 0;
            }
            List<Tile> tilesWithinRange = GridManager.GetTilesWithinRange(unit.occupiedTile, range);
            int maleCount = 0;
            foreach (Tile tile in tilesWithinRange)
            {
                if (tile.unit != null)
                {
                    if (tile.unit.characterData._NpcDataNode.m_Gender == GenderType.Male)
                    {
                        maleCount++;
                    }
                }
            }
            return maleCount;
        }
        /// <summary>
        /// Does the same count for GenderType.Fmale. A unit whose gender is neither value is
        /// counted by neither method.
        /// </summary>
        public static int GetAroundFeMaleCount(UnitTB unit, int range)
        {
            if (unit.occupiedTile == null)
            {
                return 0;
            }
            List<Tile> tilesWithinRange = GridManager.GetTilesWithinRange(unit.occupiedTile, range);
            int femaleCount = 0;
            foreach (Tile tile in tilesWithinRange)
            {
                if (tile.unit != null)
                {
                    if (tile.unit.characterData._NpcDataNode.m_Gender == GenderType.Fmale)
                    {
                        femaleCount++;
                    }
                }
            }
            return femaleCount;
        }
    }

}
