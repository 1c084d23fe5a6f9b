/*
 * Replaces UnitTB.GetEffectPartValue, the flat-value twin of the percent patch. It sums
 * non-percent parts of the requested type from the neigong conditions (scaled by neigong level,
 * only while neigong runs for the ability) and from the unit's own conditions (signed by condition
 * type). GetUnitAbilityValue is added last. Range-type parts are recomputed via the private
 * CalculateEffectPart before their sum is read.
 */
using System;
using static Heluo.Wulin.Game;
using HarmonyLib;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "GetEffectPartValue")]
internal class UnitTB_GetEffectPartValue_Patch
{
    private static bool Prefix(UnitTB __instance, _EffectPartType typePart, UnitAbility currentAbility, int iRange,
        ref float __result)
    {
        var total = 0f;
        var traverse = UnitTBExtern.GetTraverse(__instance);
        if (UnitTBExtern.IsNeigongRunning(__instance, currentAbility))
        {
            for (var i = 0; i < __instance.unitNeigongConditionList.Count; i++)
            {
                var conditionNode = __instance.unitNeigongConditionList[i];
                for (var j = 0; j < conditionNode.m_effectPartList.Count; j++)
                {
                    var effectPart = conditionNode.m_effectPartList[j];
                    // Percent parts are excluded here; the percent variant counts them.
                    if (effectPart.m_effectAccumulateType > _EffectAccumulateType.Absolute &&
                        effectPart.m_effectAccumulateType < _EffectAccumulateType.Range
                        || typePart != effectPart.m_effectPartType || effectPart.m_bPercent)
                    {
                        continue;
                    }

                    if (effectPart.m_effectAccumulateType >= _EffectAccumulateType.Range)
                    {
                        traverse.Method("CalculateEffectPart", effectPart, iRange).GetValue();
                    }

                    total += effectPart.m_iValueSum;
                }
            }

            if (total != 0f)
            {
                // Example: a raw neigong sum of 30 at level 4 becomes 30 * 4 * 0.1 = 12.
                total = total * __instance.iNeigongLv * 0.1f;
            }
        }

        foreach (var current in __instance.unitConditionList)
        {
            // Remove and RemoveDebuff conditions are ignored entirely.
            if (current.m_iCondType is _ConditionType.Remove or _ConditionType.RemoveDebuff)
            {
                continue;
            }

            foreach (var current2 in current.m_effectPartList)
            {
                if (current2.m_effectAccumulateType > _EffectAccumulateType.Absolute && current2.m_effectAccumulateType < _EffectAccumulateType.Range
                    || typePart != current2.m_effectPartType ||
                    current2.m_bPercent)
                {
                    continue;
                }

                if (current2.m_effectAccumulateType >= _EffectAccumulateType.Range)
                {
                    traverse.Method("CalculateEffectPart", current2, iRange).GetValue();
                }

                // Normal, Global and Special add. Absolute, Invisible and DontCare subtract. Other
                // types contribute nothing.
                if (current.m_iCondType is _ConditionType.Normal or _ConditionType.Global or _ConditionType.Special)
                {
                    total += current2.m_iValueSum;
                }
                else if (current.m_iCondType is _ConditionType.Absolute or _ConditionType.Invisible
                         or _ConditionType.DontCare)
                {
                    total -= current2.m_iValueSum;
                }
            }
        }

        // The ability's flat value is added without neigong scaling.
        __result = total + __instance.GetUnitAbilityValue(typePart, currentAbility, iRange, true);
        return false;
    }
}
