/*
 * Replaces the hit chance of ability uab against target from origTile. Forced results are checked
 * first, then the arithmetic. The first forced check that matches sets the result to 1 or 0; a
 * target's ForceFailHit debuff and an attacker's ForceSuccessHit debuff invert the meaning of the
 * matching buff. Otherwise, the attacker's hit rate plus direction bonuses minus the target's
 * dodge is clamped to 0..1 and logged.
 */
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "GetAbilityToTargetHitRate")]
internal class UnitTB_GetAbilityToTargetHitRate_Patch
{
    private static bool Prefix(UnitTB __instance, UnitTB target, UnitAbility uab, Tile origTile, ref float __result)
    {
        if (target == null)
        {
            __result = 0.0f;
            return false;
        }
        
        // This first check uses GetUnitTileAbsoluteBuff, unlike the GetEffectPartAbsoluteBuff
        // lookups that follow.
        if (__instance.GetUnitTileAbsoluteBuff(_EffectPartType.ForceSuccessHit, uab))
        {
            __result = 1f;
            return false;
        }
        
        if (origTile != null && origTile.GetEffectPartAbsoluteBuff(_EffectPartType.ForceSuccessHit, __instance))
        {
            __result = 1f;
            return false;
        }
        
        if (target.GetEffectPartAbsoluteBuff(_EffectPartType.ForceFailHit, uab))
        {
            __result = 0f;
            return false;
        }
        
        if (target.occupiedTile != null &&
            target.occupiedTile.GetEffectPartAbsoluteBuff(_EffectPartType.ForceFailHit, __instance))
        {
            __result = 0f;
            return false;
        }

        // Reaching here means no forced-success buff on the attacker and no forced-fail buff on
        // the target matched.
        if (target.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceFailHit, uab))
        {
            __result = 1f;
            return false;
        }
        
        if (target.occupiedTile != null &&
            target.occupiedTile.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceFailHit, __instance))
        {
            __result = 1f;
            return false;
        }

        if (__instance.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceSuccessHit, uab))
        {
            __result = 0f;
            return false;
        }
        
        if (origTile != null && origTile.GetEffectPartAbsoluteDebuff(_EffectPartType.ForceSuccessHit, __instance))
        {
            __result = 0f;
            return false;
        }
        
        // Distance and direction are taken from origTile, not from the attacker's occupied tile.
        int distance = GridManager.Distance(origTile, target.occupiedTile);
        var hitRate = __instance.GetAbilityHitRate(uab, distance, origTile);
        var dodgeRate = target.GetDodgeRate(uab, distance);

        var damageDirection = target.ProcessTargetDirection(origTile);
        // Back, Front and any other direction each add the ForceSuccessHit percents of a pair of
        // specific conditions, scaled by 0.01.
        if (damageDirection == DamageDirection.Back)
        {
            hitRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessHit, 400003) * 0.01f;
            hitRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessHit, 400004) * 0.01f;
        }
        else if (damageDirection == DamageDirection.Front)
        {
            hitRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessHit, 400001) * 0.01f;
            hitRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessHit, 400002) * 0.01f;
        }
        else
        {
            hitRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessHit, 400005) * 0.01f;
            hitRate += __instance.GetConditionInstantValuePercent(_EffectPartType.ForceSuccessHit, 400006) * 0.01f;
        }

        // For example, a hit rate of 0.9 with front bonuses of 5 and 0 gives 0.95; a dodge of 0.3
        // leaves 0.65, while a dodge of 1.2 gives 0.
        __result = Mathf.Clamp(hitRate - dodgeRate, 0.0f, 1f);
        Log.Info(StringUtility.Format("{0}->{1} 命中率 ： {2}",__instance.unitName,target.unitName,__result * 100));
        return false;
    }
}
