/*
 * Replaces how stackable state conditions are applied to a unit and adds hooks that run after
 * every condition is applied. For the two stack types, the prefix either raises the stack count of
 * a condition the unit already holds or attaches a clone of the incoming node, then returns false
 * so the patched game method is skipped. Every other type goes on to the game method. The stack
 * count lives in m_iRemoveByAttack and its cap in m_iRemoveOnHit. The postfix runs on every call,
 * whichever path the prefix took.
 */
using HarmonyLib;
using UnityEngine;
using static Heluo.Wulin.Game;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "ApplyCondition")]
internal class UnitTB_ApplyCondition_Patch
{
    private static bool Prefix(UnitTB __instance, ConditionNode conditionNode, bool bShowContinueLog)
    {
        if (conditionNode.m_iCondType != _ConditionType.StackStateBuff &&
            conditionNode.m_iCondType != _ConditionType.StackStateDeBuff)
        {
            return true;
        }

        // Keeps only the text after the last '-', so "A-B" becomes "B"; Split always returns at
        // least one element, so a name without '-' stays the same. This writes to the caller's
        // node, so the clone below and the postfix both see the shortened name.
        var strArray = conditionNode.m_strName.Split('-');
        if (strArray.Length > 0)
        {
            conditionNode.m_strName = strArray[strArray.Length - 1];
        }

        var unitTB = __instance;
        var traverse = __instance.GetTraverse();
        for (var index = 0; index < unitTB.unitConditionList.Count; ++index)
        {
            // A node with the same condition ID already on the unit is stacked rather than added a
            // second time.
            if (unitTB.unitConditionList[index].m_iConditionID == conditionNode.m_iConditionID)
            {
                var condition = unitTB.unitConditionList[index];
                var m_iRemoveByAttack = condition.m_iRemoveByAttack;
                condition.m_iRemoveByAttack += conditionNode.m_iRemoveByAttack;
                // The new count is clamped to 0..m_iRemoveOnHit. With 3 stacks, a cap of 4 and an
                // incoming 2, the result is min(5,4) = 4.
                condition.m_iRemoveByAttack = Mathf.Min(condition.m_iRemoveByAttack, condition.m_iRemoveOnHit);
                condition.m_iRemoveByAttack = Mathf.Max(condition.m_iRemoveByAttack, 0);
                // The private UpdateEffectCompare is called through Traverse only when the clamp
                // actually changed the count, so adding at the cap does nothing further.
                if (m_iRemoveByAttack != condition.m_iRemoveByAttack)
                {
                    traverse.Method("UpdateEffectCompare", _EffectPartTypeEx.StateBuffStack.GetValue(),
                        condition.m_iRemoveByAttack, condition.m_iRemoveOnHit).GetValue();
                }
                return false;
            }
        }

        var node = conditionNode.Clone();
        node.InitEffectPart();
        node.m_iCountTillNextTurn = UnitControl.activeFactionCount;
        var str = "[FF0000FF]" + conditionNode.m_strName + "[-]";
        str = string.Format(StringTable.GetString(260001), unitTB.unitName, str);
        UINGUI.BattleMessage(str);
        node.m_iCountTillNextTurn = UnitControl.activeFactionCount;
        unitTB.unitConditionList.Add(node);
        // Index 0 of m_effectPartList is skipped. Each later part is calculated at level 0, and
        // AfterBuffAdd parts are also applied at once through DirectEffectPart with level 10.
        for (var index = 1; index < node.m_effectPartList.Count; ++index)
        {
            var effectPart = node.m_effectPartList[index];
            traverse.Method("CalculateEffectPart", effectPart, 0).GetValue();
            if (effectPart.m_effectPartType == _EffectPartTypeEx.AfterBuffAdd.GetValue())
            {
                unitTB.DirectEffectPart(node.m_strName, effectPart, node.m_iCondType, 10);
            }
        }
        Log.Info($"{node.m_strName} 层数上限 {node.m_iRemoveOnHit} 初始层数 {node.m_iRemoveByAttack}");
        unitTB.UpdateAuras();
        return false;
    }

    /// <summary>
    /// Harmony runs postfixes even when the prefix returned false, so the add-condition event fires
    /// for stacked, newly added and non-stack conditions alike. Auras are refreshed again only when
    /// the special range changed.
    /// </summary>
    private static void Postfix(UnitTB __instance, ConditionNode conditionNode, bool bShowContinueLog)
    {
        BattleEventTrigger.Instance.OnAddCondition(__instance, conditionNode);

        if (conditionNode.UpdateSpecicalAurasRange(__instance))
        {
            __instance.UpdateAuras();
        }
    }
}
