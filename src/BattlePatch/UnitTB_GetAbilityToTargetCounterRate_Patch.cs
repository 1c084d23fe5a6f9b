/*
 * Replaces the chance that this unit counters an attack from srcUnit. A fixed order of checks can
 * force the rate to 0 or 1 before any arithmetic, and the first match wins. For example, an
 * attacker's ForceFailCounter buff beats the counterer's ForceSuccessCounter buff. Otherwise, the
 * counterer's rate plus direction bonuses from specific conditions, minus the attacker's counter
 * defence, is clamped to 0..1 and logged.
 */
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB),nameof(UnitTB.GetAbilityToTargetCounterRate))]
internal class UnitTB_GetAbilityToTargetCounterRate_Patch
{
    private static bool Prefix(UnitTB __instance, UnitTB srcUnit, UnitAbility unitAbility, ref float __result)
    {
        // Without an attacker there is nothing to counter, so the rate is 0.
        if (srcUnit == null)
        {
            __result = 0f;
            return false;
        }

        if (srcUnit.GetEffectPartAbsoluteBuff(_EffectPartType.ForceFailCounter,unitAbility))
        {
            __result = 0f;
            return false;
        }
        
        // Tile effects are checked after the unit's own effect of the same kind and give the same
        // forced value.
        if (srcUnit.occupiedTile != null && srcUnit.occupiedTile.GetEffectPartAbsoluteBuff(_EffectPartType.ForceFailCounter, __instance))
        {
            __result = 0f;
            return false;
        }
        if (__instance.GetEffectPartAbsoluteBuff(_EffectPartType.ForceSuccessCounter,unitAbility))
        {
            __result = 1f;
            return false;
        }
        
        if (__instance.occupiedTile != null && __instance.occupiedTile.GetEffectPartAbsoluteBuff(_EffectPartType.ForceSuccessCounter, __instance))
        {
            __result = 1;
            return false;
        }

        // A ForceSuccessCounter debuff works the opposite way from the buff and forces 0.
        if (__instance.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceSuccessCounter,unitAbility))
        {
            __result = 0f;
            return false;
        }
        
        if (__instance.occupiedTile != null && __instance.occupiedTile.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceSuccessCounter, __instance))
        {
            __result = 0;
            return false;
        }

        // A ForceFailCounter debuff on the attacker forces a counter, the reverse of the buff
        // checked first.
        if (srcUnit.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceFailCounter,unitAbility))
        {
            __result = 1f;
            return false;
        }
        
        if (srcUnit.occupiedTile != null && srcUnit.occupiedTile.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceFailCounter, __instance))
        {
            __result = 1f;
            return false;
        }

        // defenceCounterRate is the attacker's resistance to counters and counterRate is the
        // counterer's own rate. The direction is measured from the attacker's side toward the
        // counterer's tile.
        int distance = GridManager.Distance(srcUnit.occupiedTile, __instance.occupiedTile);
        var defenceCounterRate = srcUnit.GetAbilityDefanceCounterRate(unitAbility, distance);
        var counterRate = __instance.GetCounterRate(unitAbility, distance);
        var damageDirection = srcUnit.ProcessTargetDirection(__instance.occupiedTile);
        // Each direction adds the ForceSuccessCounter percents of two specific conditions, scaled
        // by 0.01. Any direction other than Back and Front uses the last pair.
        if (damageDirection == DamageDirection.Back)
        {
            counterRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCounter, 400003) *
                    0.01f;
            counterRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCounter, 400004) *
                    0.01f;
        }
        else if (damageDirection == DamageDirection.Front)
        {
            counterRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCounter, 400001) *
                    0.01f;
            counterRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCounter, 400002) *
                    0.01f;
        }
        else
        {
            counterRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCounter, 400005) *
                    0.01f;
            counterRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCounter, 400006) *
                    0.01f;
        }

        // For example, counterRate 0.3 with back bonuses of 20 and 10 becomes 0.6, and a defence
        // of 0.25 leaves 0.35. A defence above the rate gives 0.
        __result = Mathf.Clamp(counterRate - defenceCounterRate, 0.0f, 1f);
        Log.Info(StringUtility.Format("{0}->{1} 反击率 ： {2}", __instance.unitName, srcUnit.unitName, __result * 100));
        return false;
    }
}
