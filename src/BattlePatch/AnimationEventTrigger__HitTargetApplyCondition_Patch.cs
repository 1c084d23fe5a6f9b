/*
 * Replaces the game's routine that applies a hit's conditions. Each condition id is looked up, and
 * only State, Item and the two stacking kinds are kept. A copy of each kept condition has the
 * hit's damage as every effect part's base value. m_iCondTarget then sends it to the attacker, to
 * the target side, or to both. A unit at 0 HP or below never receives a condition.
 */
using System.Collections.Generic;
using HarmonyLib;
using Heluo.Wulin;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// The game method is private, so it is named by string.
    /// </summary>
    [HarmonyPatch(typeof(AnimationEventTrigger), "_HitTargetApplyCondition")]
    class AnimationEventTrigger__HitTargetApplyCondition_Patch
    {
        /// <summary>
        /// Returning false makes Harmony skip the game's own method entirely.
        /// </summary>
        public static bool Prefix(AnimationEventTrigger __instance, AttackInstance aInst, string strName, List<int> conditionIDList)
        {
            _HitTargetApplyCondition(aInst, strName, conditionIDList);
            return false;
        }
        private static void _HitTargetApplyCondition(AttackInstance aInst, string strName, List<int> conditionIDList)
        {
            for (int i = 0; i < conditionIDList.Count; i++)
            {
                int condID = conditionIDList[i];
                ConditionNode cond = Game.g_BattleControl.m_battleAbility.GetConditionNode(condID);
                // Ids the battle ability has no node for are ignored.
                if (cond == null)
                {
                    continue;
                }
                if (cond.m_iCondType != _ConditionType.State && cond.m_iCondType != _ConditionType.Item
                    && cond.m_iCondType != _ConditionTypeEx.StackStateBuff.GetValue()
                    && cond.m_iCondType != _ConditionTypeEx.StackStateDeBuff.GetValue())
                {
                    continue;
                }
                // The edits below are made on the Clone result, not on the node the lookup
                // returned.
                ConditionNode _condCtrl = cond.Clone();
                foreach (EffectPart effectPart in _condCtrl.m_effectPartList)
                {
                    // For example, a hit that did 120 damage gives every effect part a base value
                    // of 120.
                    effectPart.m_iValueBase = aInst.damageDone;
                    
                }

                // For bind effects, the attacker's unit id is recorded on the copy so the effect
                // knows its binder.
                if (_condCtrl.GetEffectPartAbsoluteDebuff(_EffectPartType.BindFriend)
                    || _condCtrl.GetEffectPartAbsoluteDebuff(_EffectPartType.BindTarget))
                {
                    _condCtrl.m_iTargetUnitID = aInst.srcUnit.iUnitID;
                }
                
                // m_iCondTarget 0 means the attacker only, 1 means the target side only, and any
                // other value means both.
                if (_condCtrl.m_iCondTarget == 0)
                {
                    if (aInst.srcUnit.HP > 0)
                    {
                        // On the attacker, an item skill applies any kept type, while other skills
                        // apply only State conditions, so stacking and Item kinds never land on
                        // the attacker from a normal skill.
                        if (aInst.unitAbility.bItemSkill)
                        {
                            aInst.srcUnit.ApplyCondition(_condCtrl, false);
                        }
                        else if(cond.m_iCondType == _ConditionType.State)
                        {
                            aInst.srcUnit.ApplyCondition(_condCtrl, false);
                        }
                    }
                }
                else if (_condCtrl.m_iCondTarget == 1)
                {
                    // When the hit was protected, the protector takes the condition in place of
                    // the target.
                    if (aInst.protect)
                    {
                        if (aInst.protectUnit.HP > 0)
                        {
                            if (aInst.unitAbility.bItemSkill)
                            {
                                aInst.protectUnit.ApplyCondition(_condCtrl, false);
                            }
                            else if (cond.m_iCondType != _ConditionType.Item || !aInst.srcUnit.CheckFriendFaction(aInst.protectUnit.factionID))
                            {
                                aInst.protectUnit.ApplyCondition(_condCtrl, false);
                            }
                        }
                    }
                    else if (aInst.targetUnit.HP > 0)
                    {
                        if (aInst.unitAbility.bItemSkill)
                        {
                            aInst.targetUnit.ApplyCondition(_condCtrl, false);
                        }
                        else if (cond.m_iCondType != _ConditionType.Item || !aInst.srcUnit.CheckFriendFaction(aInst.targetUnit.factionID))
                        {
                            aInst.targetUnit.ApplyCondition(_condCtrl, false);
                        }
                    }
                }
                else
                {
                    // This branch runs the same attacker rule and the same target-side rule as the
                    // two branches above, one after the other.
                    if (aInst.srcUnit.HP > 0)
                    {
                        if (aInst.unitAbility.bItemSkill)
                        {
                            aInst.srcUnit.ApplyCondition(_condCtrl, false);
                        }
                        else if (cond.m_iCondType == _ConditionType.State)
                        {
                            aInst.srcUnit.ApplyCondition(_condCtrl, false);
                        }
                    }
                    if (aInst.protect)
                    {
                        if (aInst.protectUnit.HP > 0)
                        {
                            if (aInst.unitAbility.bItemSkill)
                            {
                                aInst.protectUnit.ApplyCondition(_condCtrl, false);
                            }
                            else if (cond.m_iCondType != _ConditionType.Item || !aInst.srcUnit.CheckFriendFaction(aInst.protectUnit.factionID))
                            {
                                aInst.protectUnit.ApplyCondition(_condCtrl, false);
                            }
                        }
                    }
                    else if (aInst.targetUnit.HP > 0)
                    {
                        if (aInst.unitAbility.bItemSkill)
                        {
                            aInst.targetUnit.ApplyCondition(_condCtrl, false);
                        }
                        else if (cond.m_iCondType != _ConditionType.Item || !aInst.srcUnit.CheckFriendFaction(aInst.targetUnit.factionID))
                        {
                            aInst.targetUnit.ApplyCondition(_condCtrl, false);
                        }
                    }
                }
            }
        }
    }
}
