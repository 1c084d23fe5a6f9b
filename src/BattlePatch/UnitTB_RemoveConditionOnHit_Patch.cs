/*
 * Replaces the per-hit countdown of a unit's conditions, and the patched game method is always
 * skipped. Each condition with a positive m_iRemoveOnHit loses one, and a condition that reaches 0
 * is removed with a battle message.
 */
using HarmonyLib;
using static Heluo.Wulin.Game;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "RemoveConditionOnHit")]
internal class UnitTB_RemoveConditionOnHit_Patch
{
    private static bool Prefix(UnitTB __instance)
    {
        var unitConditionList = __instance.unitConditionList;
        int index = 0;
        while (index < unitConditionList.Count)
        {
            ConditionNode conditionNode = unitConditionList[index];
            // State and stack-state types are left alone, since for stack types m_iRemoveOnHit is
            // the stack cap used by the ApplyCondition patch.
            if (conditionNode.m_iCondType == _ConditionType.StateBuff ||
                conditionNode.m_iCondType == _ConditionType.StateDeBuff ||
                conditionNode.m_iCondType == _ConditionTypeEx.StackStateBuff.GetValue() ||
                conditionNode.m_iCondType == _ConditionTypeEx.StackStateDeBuff.GetValue() ||
                conditionNode.m_iRemoveOnHit <= 0)
            {
                ++index;
            }
            else
            {
                --conditionNode.m_iRemoveOnHit;
                if (conditionNode.m_iRemoveOnHit <= 0)
                {
                    UINGUI.BattleMessage(string.Format(StringTable.GetString(260028), conditionNode.m_strName));
                    // RemoveAt shifts the following nodes down, so the same index is read again
                    // instead of advancing.
                    unitConditionList.RemoveAt(index);
                }
                else
                {
                    ++index;
                }
            }
        }

        return false;
    }
}
