/*
 * Adds randomised extra enemies in DLC mode. The prefix clears the unit cache, empties the team
 * list and pulls every enemy with turn −1 out of the area's enemy list. It then picks the
 * configured number of them into a shared add list and lets the game build the map. The postfix
 * rebuilds the player start list from the cached units if the game produced none, then generates
 * and places each picked enemy on a free tile.
 */
using System.Collections.Generic;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;
using Z_XiaPre_Plugin;
using Z_XiakePre_Pllugin.Config;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// 造成随机数量随机敌人放置在地图上
    /// </summary>
    [HarmonyPatch(typeof(BattleControl), "BuildBattleMap")]
    class BattleControl_BuildBattleMap_Patch
    {
        /// <summary>
        /// The empty team list, the random pool and the picked list are static and shared across
        /// battles; the prefix clears the two it fills each time.
        /// </summary>
        static List<BattleJoinCharacterNode> m_EmptyTeamList = new List<BattleJoinCharacterNode>();
        static List<BattleJoinCharacterNode> m_RandomEnemyList = new List<BattleJoinCharacterNode>();
        static List<BattleJoinCharacterNode> m_AddEnemyList = new List<BattleJoinCharacterNode>();
        static bool Prefix(BattleControl __instance, BattleField bf, BattleAreaNode ban)
        {
            if (GameGlobal.m_bDLCMode)
            {
                // Cleared here so the GenerateBattleUnit postfix caches only units created for
                // this battle.
                BattleControl_GenerateBattleUnit_Patch.units.Clear();
                ban.m_TeamList = m_EmptyTeamList;
                m_RandomEnemyList.Clear();
                m_AddEnemyList.Clear();
                //重新随机敌人站位

                //如果担心存在其他mod 影响这里的话 可以改成非static数据
                foreach (var item in ban.m_EnemyList)
                {
                    if (item.m_iTurn == -1)
                    {
                        m_RandomEnemyList.Add(item);
                    }
                }
                foreach (var item in m_RandomEnemyList)
                {
                    _ = ban.m_EnemyList.Remove(item);
                }

                DLC_BattleAreaDataExtension config= DataManager.Get<DLC_BattleAreaDataExtension>(ban.m_iID);
                // With no extension config for this area, count is 0.
                var count = config == null ? 0 : config.RandomEnemyCount;
                // With an empty pool nothing is picked, and the add list stays empty from the
                // clear above.
                if (m_RandomEnemyList.Count > 0)
                {
                    m_RandomEnemyList.GetRandomElements(ref m_AddEnemyList, count);
                }

            }
            // The game's own method always runs after this prefix, using the trimmed enemy list.
            return true;
        }

        static void Postfix(BattleControl __instance, BattleField bf, BattleAreaNode ban)
        {
            if (!GameGlobal.m_bDLCMode)
            {
                return;
            }
            // The start list is rebuilt only when it is missing, empty, or its first entry has no
            // starting units.
            if (UnitControl.instance.playerUnitsList == null || UnitControl.instance.playerUnitsList.Count == 0 || UnitControl.instance.playerUnitsList[0].starting.Count == 0)
            {
                UnitControl.instance.playerUnitsList = new System.Collections.Generic.List<PlayerUnits>();
                UnitControl.instance.playerUnitsList.Add(new PlayerUnits(GameControlTB.instance.playerFactionID[0]));
                List<CharacterData> teamMemberList = TeamStatus.m_Instance.GetTeamMemberList();
                for (int i = 0, length = teamMemberList.Count; i < length; i++)
                {
                    CharacterData characterData = teamMemberList[i];
                    // Members with a positive iHurtTurn are left out.
                    if (characterData.iHurtTurn <= 0)
                    {
                        // The faction-0 tile is reopened for placement and unreserved once per
                        // member added.
                        Tile factionTile = GridManager.instance.GetFactionTile(0);
                        if (factionTile != null)
                        {
                            factionTile.openForPlacement = true;
                            factionTile.bUnitOrder = false;
                        }
                        // The lookup needs GenerateBattleUnit to have already cached a unit for
                        // this NPC ID in this battle.
                        UnitControl.instance.playerUnitsList[0].starting.Add(BattleControl_GenerateBattleUnit_Patch.units[characterData.iNpcID]);
                    }
                }
            }

            GridManager _gridManager = GridManager.instance;
            foreach (var item in m_AddEnemyList)
            {
                UnitTB unitTB = __instance.GenerateBattleUnit(item.m_iCharID);
                if (unitTB == null)
                {
                    Debug.LogError($"戰鬥角色產生失敗 ID = {item.m_iCharID}");
                    continue;
                }

                unitTB.factionID = item.m_iFaction;
                Tile tile;
                // Tile 0 means any tile of the unit's faction; otherwise the named tile is used,
                // but only if it has no unit.
                if (item.m_iTile == 0)
                {
                    tile = _gridManager.GetFactionTile(unitTB.factionID);
                }
                else
                {
                    string name = "Tile" + item.m_iTile.ToString();
                    tile = _gridManager.GetNoUnitOnTileByName(name);
                }

                // A picked enemy with no usable tile is logged and skipped, and the already
                // generated unit is not added to allUnits.
                if (tile == null)
                {
                    Debug.LogError("找不到空的Tile 放不下 ");
                    continue;
                }

                if (tile.unit != null)
                {
                    Debug.LogError(tile.name + " Already have unit");
                    continue;
                }
                unitTB.gameObject.transform.position = tile.transform.position;
                tile.SetUnit(unitTB);
                unitTB.occupiedTile = tile;
                Debug.Log("random Enemy "+unitTB.unitName+" place on "+tile.name + " faction "+ unitTB.factionID.ToString());

                UnitControl.instance.allUnits.Add(unitTB);
            }
        }
    }
}
