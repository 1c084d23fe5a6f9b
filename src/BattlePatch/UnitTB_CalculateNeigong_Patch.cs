/*
 * Replaces UnitTB.CalculateNeigong: while UnitTBExtern.IsNeigongRunning reports the unit's neigong
 * as active, each neigong condition is triggered at the unit's neigong level. Each trigger is
 * named after the neigong and the condition. The original method never runs.
 */
using static Heluo.Wulin.Game;
using HarmonyLib;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "CalculateNeigong")]
internal class UnitTB_CalculateNeigong_Patch
{
    private static bool Prefix(UnitTB __instance)
    {
        // With no running neigong, nothing is triggered and the original stays skipped.
        if (!UnitTBExtern.IsNeigongRunning(__instance, null))
        {
            return false;
        }

        for (var i = 0; i < __instance.unitNeigongConditionList.Count; i++)
        {
            var conditionNode = __instance.unitNeigongConditionList[i];
            UnitTBExtern.TriggerNeigongCondition(__instance, conditionNode, __instance.iNeigongLv,
                StringUtility.Concat($"{__instance.unitNeigong.m_strNeigongName}-{conditionNode.m_strName}"));
        }

        return false;
    }
}
