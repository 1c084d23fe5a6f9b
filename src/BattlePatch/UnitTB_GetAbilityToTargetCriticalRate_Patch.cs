/*
 * Replaces the critical chance of this unit's ability uab against target when attacking from
 * origTile. Eight checks in a fixed order can force the result to 1 or 0, and the first match
 * wins. Forced-success buffs on the attacker or origTile come before the target's forced-fail
 * buffs. Otherwise, the attacker's critical rate plus direction bonuses, minus the target's
 * critical defence and possibly doubled, is clamped to 0..1 and logged.
 */
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), nameof(UnitTB.GetAbilityToTargetCriticalRate))]
internal class UnitTB_GetAbilityToTargetCriticalRate_Patch
{
    private static bool Prefix(UnitTB __instance, UnitTB target, UnitAbility uab, Tile origTile, ref float __result)
    {
        // A missing target gets 0 before any effect lookup.
        if (target == null)
        {
            __result = 0f;
            return false;
        }

        if (__instance.GetEffectPartAbsoluteBuff(_EffectPartType.ForceSuccessCritical,uab))
        {
            __result = 1f;
            return false;
        }
        
        // origTile is used for the attacker's position throughout: it drives this check, the
        // distance and the direction, rather than the attacker's occupied tile.
        if (origTile != null && origTile.GetEffectPartAbsoluteBuff(_EffectPartType.ForceSuccessCritical, __instance))
        {
            __result = 1f;
            return false;
        }

        if (target.GetEffectPartAbsoluteBuff(_EffectPartType.ForceFailCritical,uab))
        {
            __result = 0.0f;
            return false;
        }
        
        if (target.occupiedTile != null && target.occupiedTile.GetEffectPartAbsoluteBuff(_EffectPartType.ForceFailCritical, __instance))
        {
            __result = 0f;
            return false;
        }

        // On the target, a ForceFailCritical debuff inverts the buff and forces a critical.
        if (target.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceFailCritical,uab))
        {
            __result = 1f;
            return false;
        }
        
        if (target.occupiedTile != null && target.occupiedTile.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceFailCritical, __instance))
        {
            __result = 1f;
            return false;
        }
        
        // A ForceSuccessCritical debuff on the attacker or origTile forces 0, but only after all
        // the target checks have passed.
        if (__instance.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceSuccessCritical,uab))
        {
            __result = 0.0f;
            return false;
        }
        if (origTile != null && origTile.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceSuccessCritical, __instance))
        {
            __result = 0f;
            return false;
        }

        int distance = GridManager.Distance(origTile, target.occupiedTile);
        var criticalRate = __instance.GetAbilityCriticalRate(uab, distance, origTile);

        // Direction is judged by the target relative to origTile. Back and Front each add two
        // specific conditions' ForceSuccessCritical percents in hundredths, and any other
        // direction uses the third pair. With a base of 0.2 and front bonuses of 10 and 5, the
        // rate becomes 0.35 before defence.
        var damageDirection = target.ProcessTargetDirection(origTile);
        if (damageDirection == DamageDirection.Back)
        {
            criticalRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCritical, 400003) * 0.01f;
            criticalRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCritical, 400004) * 0.01f;
        }
        else if (damageDirection == DamageDirection.Front)
        {
            criticalRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCritical, 400001) * 0.01f;
            criticalRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCritical, 400002) * 0.01f;
        }
        else
        {
            criticalRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCritical, 400005) * 0.01f;
            criticalRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessCritical, 400006) * 0.01f;
        }

        criticalRate -= target.GetDefanceCriticalRate(uab, distance);
        // Doubling comes after the subtraction, so a doubled value only grows when it was already
        // positive. For example, (0.3-0.1)*2 = 0.4.
        if (target.GetEffectPartAbsoluteDebuff(_EffectPartType.DoubleBeCriticalDamage) ||
            target.occupiedTile != null && target.occupiedTile.GetEffectPartAbsoluteDebuff(_EffectPartType.DoubleBeCriticalDamage, target))
        {
            criticalRate *= 2f;
        }

        // Clamping happens last, so a doubled rate of 1.2 still ends at 1.
        __result = Mathf.Clamp(criticalRate, 0f, 1f);
        Log.Info(StringUtility.Format("{0}->{1} 暴击率 ： {2}", __instance.unitName, target.unitName, __result * 100));
        return false;
    }
}
