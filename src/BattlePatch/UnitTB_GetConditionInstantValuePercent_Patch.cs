/*
 * Replaces UnitTB.GetConditionInstantValuePercent. It looks up a condition by ID and totals the
 * m_iValueSum of its percent effect parts of the requested type. The total is positive for Global
 * conditions and negative for Invisible ones. Each matching part is first recomputed through
 * UnitTB's private CalculateEffectPart via a Harmony Traverse: range-type parts use the given
 * range, and other parts use 0.
 */
using System;
using static Heluo.Wulin.Game;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "GetConditionInstantValuePercent")]
internal class UnitTB_GetConditionInstantValuePercent_Patch
{
    private static bool Prefix(UnitTB __instance, _EffectPartType typePart, int ConditionID, int iRange,
        ref float __result)
    {
        var total = 0f;
        var conditionNode = g_BattleControl.m_battleAbility.GetConditionNode(ConditionID);
        if (conditionNode == null)
        {
            // A missing ID is logged and yields 0.
            Debug.LogError(ConditionID + " 狀態找不到");
            __result = total;
            return false;
        }

        // Any condition type other than Global or Invisible contributes nothing.
        if (conditionNode.m_iCondType is not _ConditionType.Global and not _ConditionType.Invisible)
        {
            __result = total;
            return false;
        }

        var traverse = UnitTBExtern.GetTraverse(__instance);
        foreach (var current in conditionNode.m_effectPartList)
        {
            // Skips accumulate types strictly between Absolute and Range, parts of another effect
            // type, and non-percent parts. Types at or below Absolute, or at or above Range, pass.
            if (current.m_effectAccumulateType > _EffectAccumulateType.Absolute &&
                current.m_effectAccumulateType < _EffectAccumulateType.Range
                || typePart != current.m_effectPartType || !current.m_bPercent)
            {
                continue;
            }

            if (current.m_effectAccumulateType >= _EffectAccumulateType.Range)
            {
                traverse.Method("CalculateEffectPart", current, iRange).GetValue();
            }
            else
            {
                traverse.Method("CalculateEffectPart", current, 0).GetValue();
            }

            // Example: two matching parts with sums 5 and 3 give 8 for a Global condition and -8
            // for an Invisible one.
            if (conditionNode.m_iCondType == _ConditionType.Global)
            {
                total += current.m_iValueSum;
            }
            else if (conditionNode.m_iCondType == _ConditionType.Invisible)
            {
                total -= current.m_iValueSum;
            }
        }

        __result = total;
        return false;
    }
}
