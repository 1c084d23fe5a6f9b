/*
 * Replaces UnitTB.GetUnitAbilityAbsoluteBuff. It gathers the condition IDs chained to the given
 * ability, if there is one, and those from the unit's equipment. It returns true at the first
 * Global condition whose CheckAbsoluteEffectParts passes for the requested type.
 */
using System.Collections.Generic;
using static Heluo.Wulin.Game;
using HarmonyLib;
using UnityEngine;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "GetUnitAbilityAbsoluteBuff")]
internal class UnitTB_GetUnitAbilityAbsoluteBuff_Patch
{
    private static bool Prefix(UnitTB __instance, _EffectPartType typePart, UnitAbility uAb, ref bool __result)
    {
        var found = false;
        var list = new List<int>();
        // A null ability, or one with no chained IDs, contributes nothing; only equipment
        // conditions are checked.
        if (uAb != null && uAb.chainedAbilityIDList.Count > 0)
        {
            list.AddRange(uAb.chainedAbilityIDList);
        }

        list.AddRange(__instance.GetEquipCondition());
        for (var i = 0; i < list.Count; i++)
        {
            // ID 0 is skipped without a lookup or a log entry.
            if (list[i] == 0)
            {
                continue;
            }

            var conditionNode = g_BattleControl.m_battleAbility.GetConditionNode(list[i]);
            if (conditionNode == null)
            {
                // A missing ID is logged and skipped rather than ending the search.
                Debug.LogError(list[i] + " 狀態找不到");
            }
            else
            {
                var condType = conditionNode.m_iCondType;
                // Only Global conditions count here, stricter than the Normal-or-Global test in
                // GetEffectPartAbsoluteBuff.
                if (condType != _ConditionType.Global)
                {
                    continue;
                }

                if (conditionNode.CheckAbsoluteEffectParts(__instance, typePart))
                {
                    found = true;
                    break;
                }
            }
        }

        // False when the list is empty or nothing matched.
        __result = found;
        return false;
    }
}
