/*
 * Replaces UnitTB.GetEffectPartAurasAbsoluteBuff. It reports whether any neigong condition (only
 * while neigong runs) or regular condition supplies an aura absolute effect of the given type at
 * the given range. Each check is told whether the tile's faction is friendly. Condition types are
 * not filtered, and there is no ability fallback.
 */
using static Heluo.Wulin.Game;
using HarmonyLib;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "GetEffectPartAurasAbsoluteBuff")]
internal class UnitTB_GetEffectPartAurasAbsoluteBuff_Patch
{
    private static bool Prefix(UnitTB __instance, _EffectPartType typePart, int iRange, int iTileUnitFactionID,
        ref bool __result)
    {
        // Computed once and reused for every condition check.
        var isFriendFaction = __instance.CheckFriendFaction(iTileUnitFactionID);
        var flag = false;
        if (UnitTBExtern.IsNeigongRunning(__instance, null))
        {
            for (var i = 0; i < __instance.unitNeigongConditionList.Count; i++)
            {
                // flag is overwritten on each pass, so the loop must stop at the first true to
                // keep it.
                flag = __instance.unitNeigongConditionList[i]
                    .CheckAurasAbsoluteEffectParts(__instance, typePart, isFriendFaction, iRange);
                if (flag)
                {
                    break;
                }
            }
        }

        if (flag)
        {
            __result = flag;
            return false;
        }

        // Runs only if no neigong condition matched. The last value checked becomes the result.
        for (var j = 0; j < __instance.unitConditionList.Count; j++)
        {
            flag = __instance.unitConditionList[j]
                .CheckAurasAbsoluteEffectParts(__instance, typePart, isFriendFaction, iRange);
            if (flag)
            {
                break;
            }
        }

        __result = flag;
        return false;
    }
}
