/*
 * Replaces UnitTB.CalculateCondition by passing the condition, a fixed value of 10 and the
 * condition's name to UnitTBExtern.TriggerCondition.
 */
using static Heluo.Wulin.Game;
using HarmonyLib;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "CalculateCondition")]
internal class UnitTB_CalculateCondition_Patch
{
    private static bool Prefix(UnitTB __instance, ConditionNode condition)
    {
        UnitTBExtern.TriggerCondition(__instance, condition, 10, condition.m_strName);
        // Returning false from a Harmony prefix skips the game's own CalculateCondition.
        return false;
    }
}
