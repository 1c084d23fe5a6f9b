/*
 * Wraps UnitTB.CalculateUnitCondition. Before the original runs, each Condition-type effect part
 * whose m_iValueLimit is 12 has m_iValue1 decremented. Afterwards, a true result is reported to
 * BattleEventTrigger as a removed condition.
 */
using static Heluo.Wulin.Game;
using HarmonyLib;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "CalculateUnitCondition")]
internal class UnitTB_CalculateUnitCondition_Patch
{
    private static bool Prefix(UnitTB __instance, ConditionNode condition)
    {
        for (var i = 0; i < condition.m_effectPartList.Count; i++)
        {
            var effectPart = condition.m_effectPartList[i];
            // Only parts that match both the Condition type and a limit of exactly 12 are
            // adjusted. All others pass through unchanged.
            if (effectPart.m_effectPartType == _EffectPartTypeEx.Condition.GetValue() && effectPart.m_iValueLimit == 12)
            {
                effectPart.m_iValue1--;
            }
        }

        // Returning true lets the original method run after the adjustment.
        return true;
    }

    private static void Postfix(UnitTB __instance, ConditionNode condition, ref bool __result)
    {
        // Only a true result from the original fires OnRemoveCondition.
        if (__result)
        {
            BattleEventTrigger.Instance.OnRemoveCondition(__instance, condition);
        }
    }
}
