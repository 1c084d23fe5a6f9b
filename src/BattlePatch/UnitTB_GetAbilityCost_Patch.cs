/*
 * Replaces the ability SP cost: a multiplier (1 plus iDeadPlus, two team talent percents and the
 * AbilitySpCost effect in hundredths) scales cost percent of fullSP. With multiplier 1.2, cost 10
 * and fullSP 500 the result is 60; with bOrig set the multiplier is ignored and the result is 50.
 */
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB),nameof(UnitTB.GetAbilityCost))]
internal class UnitTB_GetAbilityCost_Patch
{
    private static bool Prefix(UnitTB __instance, UnitAbility uab, bool bOrig, ref int __result)
    {
        float num = (1f * __instance.iDeadPlus + 1f + __instance.CheckTeamTalentPercent(TalentEffect.HaterBoss, false, false, true) + __instance.CheckTeamTalentPercent(TalentEffect.HaterHundreds, true, false, false)  + __instance.GetEffectPartValuePercent(_EffectPartTypeEx.AbilitySpCost.GetValue(),uab)* 0.01f );

        num = !bOrig ? num * uab.cost * 0.01f * __instance.fullSP  : uab.cost * 0.01f * __instance.fullSP;
        __result = Mathf.RoundToInt(num);
        return false;
    }
}
