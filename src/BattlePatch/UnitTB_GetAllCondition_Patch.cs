/*
 * Replaces UnitTB.GetAllCondition with a filtered copy of the unit's condition list that leaves
 * out entries whose m_iMinTurn is -1.
 */
using System.Collections.Generic;
using static Heluo.Wulin.Game;
using HarmonyLib;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "GetAllCondition")]
internal class UnitTB_GetAllCondition_Patch
{
    /// <summary>
    /// One static buffer is cleared and reused on every call for every unit. A returned list is
    /// overwritten by the next call, so callers must not keep it.
    /// </summary>
    private static readonly List<ConditionNode> conditionList = new(32);

    private static bool Prefix(UnitTB __instance, ref List<ConditionNode> __result)
    {
        conditionList.Clear();
        for (var i = 0; i < __instance.unitConditionList.Count; i++)
        {
            if (__instance.unitConditionList[i].m_iMinTurn == -1)
            {
                continue;
            }

            conditionList.Add(__instance.unitConditionList[i]);
        }

        __result = conditionList;
        return false;
    }
}
