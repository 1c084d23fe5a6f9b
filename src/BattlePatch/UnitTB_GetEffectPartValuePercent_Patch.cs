/*
 * Replaces UnitTB.GetEffectPartValuePercent by totalling percent effect parts of the requested
 * type from three sources. Neigong conditions count only when neigong runs for the ability and are
 * scaled by neigong level. The unit's own conditions are signed by condition type.
 * GetUnitAbilityValuePercent is added last. Range-type parts are recomputed through the private
 * CalculateEffectPart before m_iValueSum is read. Other parts use the stored sum.
 */
using System;
using static Heluo.Wulin.Game;
using HarmonyLib;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "GetEffectPartValuePercent")]
internal class UnitTB_GetEffectPartValuePercent_Patch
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
                    if (effectPart.m_effectAccumulateType > _EffectAccumulateType.Absolute &&
                        effectPart.m_effectAccumulateType < _EffectAccumulateType.Range
                        || typePart != effectPart.m_effectPartType || !effectPart.m_bPercent)
                    {
                        continue;
                    }

                    // Non-range parts are not recomputed here, unlike in the instant-value
                    // patches, which pass 0.
                    if (effectPart.m_effectAccumulateType >= _EffectAccumulateType.Range)
                    {
                        traverse.Method("CalculateEffectPart", effectPart, iRange).GetValue();
                    }

                    total += effectPart.m_iValueSum;
                }
            }

            // The zero test only skips a multiplication that would give 0 anyway.
            if (total != 0f)
            {
                // Scales by a tenth of the level: a raw sum of 20 at neigong level 7 becomes 20 *
                // 7 * 0.1 = 14. The scaled total then carries into the condition loop.
                total = total * __instance.iNeigongLv * 0.1f;
            }
        }

        foreach (var current in __instance.unitConditionList)
        {
            // Remove and RemoveDebuff conditions add nothing, and their range parts are not
            // recomputed.
            if (current.m_iCondType is _ConditionType.Remove or _ConditionType.RemoveDebuff)
            {
                continue;
            }

            foreach (var current2 in current.m_effectPartList)
            {
                if (current2.m_effectAccumulateType > _EffectAccumulateType.Absolute &&
                    current2.m_effectAccumulateType < _EffectAccumulateType.Range
                    || typePart != current2.m_effectPartType || !current2.m_bPercent)
                {
                    continue;
                }

                if (current2.m_effectAccumulateType >= _EffectAccumulateType.Range)
                {
                    traverse.Method("CalculateEffectPart", current2, iRange).GetValue();
                }

                // Normal, Global and Special add. Absolute, Invisible and DontCare subtract. Any
                // other type is skipped after its range parts have been recomputed.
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

        // The ability's percent is added unscaled after all conditions.
        __result = total + __instance.GetUnitAbilityValuePercent(typePart, currentAbility, iRange, true);
        return false;
    }
}
