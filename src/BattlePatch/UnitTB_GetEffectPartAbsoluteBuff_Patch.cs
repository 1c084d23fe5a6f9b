/*
 * Replaces UnitTB.GetEffectPartAbsoluteBuff with a three-stage search for an absolute effect of
 * the given type. It checks the neigong conditions if the neigong runs for the current ability,
 * then the unit's own conditions, then GetUnitAbilityAbsoluteBuff for chained-ability and
 * equipment conditions. In the first two stages a condition counts only if
 * CheckAbsoluteEffectParts passes and its type is Normal or Global. The first hit returns true.
 */
using static Heluo.Wulin.Game;
using HarmonyLib;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "GetEffectPartAbsoluteBuff")]
internal class UnitTB_GetEffectPartAbsoluteBuff_Patch
{
    private static bool Prefix(UnitTB __instance, _EffectPartType typePart, UnitAbility currentAbility,
        ref bool __result)
    {
        var flag = false;
        if (UnitTBExtern.IsNeigongRunning(__instance, currentAbility))
        {
            for (var i = 0; i < __instance.unitNeigongConditionList.Count; i++)
            {
                var conditionNode = __instance.unitNeigongConditionList[i];
                if (!conditionNode.CheckAbsoluteEffectParts(__instance, typePart))
                {
                    continue;
                }

                // A passing condition of another type does not end the search; the loop moves on
                // to the next one.
                if (conditionNode.m_iCondType is _ConditionType.Normal or _ConditionType.Global)
                {
                    flag = true;
                    break;
                }
            }
        }

        if (flag)
        {
            __result = flag;
            return false;
        }

        foreach (var conditionNode2 in __instance.unitConditionList)
        {
            if (!conditionNode2.CheckAbsoluteEffectParts(__instance, typePart))
            {
                continue;
            }

            if (conditionNode2.m_iCondType is _ConditionType.Normal or _ConditionType.Global)
            {
                flag = true;
                break;
            }
        }

        if (flag)
        {
            __result = flag;
            return false;
        }

        // Reached only when neither condition list matched.
        __result = __instance.GetUnitAbilityAbsoluteBuff(typePart, currentAbility);
        return false;
    }
}
