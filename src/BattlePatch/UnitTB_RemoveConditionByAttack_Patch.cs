/*
 * Replaces the per-attack countdown of a unit's conditions, and the patched game method never
 * runs. Each condition with a positive m_iRemoveByAttack loses one, and a condition that reaches 0
 * is removed with a battle message. State and stack-state types are passed over.
 */
using HarmonyLib;
using System.Collections.Generic;
using static Heluo.Wulin.Game;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "RemoveConditionByAttack")]
internal class UnitTB_RemoveConditionByAttack_Patch
{
    private static bool Prefix(UnitTB __instance)
    {
        List<ConditionNode> unitConditionList = __instance.unitConditionList;
        int index = 0;
        while (index < unitConditionList.Count)
        {
            ConditionNode conditionNode = unitConditionList[index];
            // Stack types use m_iRemoveByAttack as their stack count in the ApplyCondition patch,
            // so decrementing it here would drop stacks.
            if (conditionNode.m_iCondType == _ConditionType.StateBuff ||
                conditionNode.m_iCondType == _ConditionType.StateDeBuff ||
                conditionNode.m_iCondType == _ConditionTypeEx.StackStateBuff.GetValue() ||
                conditionNode.m_iCondType == _ConditionTypeEx.StackStateDeBuff.GetValue() ||
                conditionNode.m_iRemoveByAttack <= 0)
            {
                ++index;
            }
            else
            {
                --conditionNode.m_iRemoveByAttack;
                if (conditionNode.m_iRemoveByAttack <= 0)
                {
                    UINGUI.BattleMessage(string.Format(StringTable.GetString(260028), conditionNode.m_strName));
                    // The index is not advanced after RemoveAt, because the next node has shifted
                    // into this slot. With counts 1 and 3, the first node is removed and the
                    // second becomes 2.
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
