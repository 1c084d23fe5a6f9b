/*
 * Queries a condition node's effect parts by type and accumulate kind for absolute effects and
 * auras. The Check methods stop at the first qualifying part and let
 * CheckAbsoluteEffectPartSpecial decide: that method rolls for three extended types and passes
 * every other type. The Get methods append every qualifying part to a list the caller supplies.
 * UpdateSpecicalAurasRange writes a range into the m_iValueLimit of ShouZhu and AssistCounter
 * parts, and the aura queries then compare that value against iRange.
 */
using System.Collections.Generic;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    public static class ConditionNode_Extensions
    {
       /// <summary>
       /// Only the first part that matches typePart with Absolute accumulation is evaluated. A
       /// later matching part is never consulted, even when the first one fails its roll.
       /// </summary>
       public static bool CheckAbsoluteEffectParts(this ConditionNode conditionNode, UnitTB __instance, _EffectPartType typePart)
        {
            var count = conditionNode.m_effectPartList.Count;
            for (int i = 0; i < count; i++)
            {
                EffectPart effectPart = conditionNode.m_effectPartList[i];
                if (typePart == effectPart.m_effectPartType && effectPart.m_effectAccumulateType == _EffectAccumulateType.Absolute)
                {
                    return CheckAbsoluteEffectPartSpecial(effectPart, typePart);
                }
            }
            return false;
        }
        /// <summary>
        /// Appends to result without clearing it and makes no roll, so every matching Absolute part
        /// is returned.
        /// </summary>
        public static void GetAbsoluteEffectParts(this ConditionNode conditionNode, List<EffectPart> result, UnitTB __instance, _EffectPartType typePart)
        {
            var count = conditionNode.m_effectPartList.Count;
            for (int i = 0; i < count; i++)
            {
                EffectPart effectPart = conditionNode.m_effectPartList[i];
                if (typePart == effectPart.m_effectPartType && effectPart.m_effectAccumulateType == _EffectAccumulateType.Absolute)
                {
                    result.Add(effectPart);
                }
            }
        }

        public static void GetAurasAbsoluteEffectParts(this ConditionNode conditionNode, List<EffectPart> result, UnitTB __instance, _EffectPartType typePart, bool flag, int iRange)
        {
            var count = conditionNode.m_effectPartList.Count;
            for (int j = 0; j < count; j++)
            {
                EffectPart effectPart = conditionNode.m_effectPartList[j];
                // A part must pass the unit's CheckAurasAbsoluteBuff, match typePart, and have an
                // m_iValueLimit of at least iRange. Example: a limit of 3 qualifies for iRange 2
                // but not for iRange 4.
                if (__instance.CheckAurasAbsoluteBuff(effectPart) && typePart == effectPart.m_effectPartType)
                {
                    if (effectPart.m_iValueLimit >= iRange)
                    {
                        // Because && binds before ||, AbsoluteAuras parts need flag to be true,
                        // while AbsoluteAurasFriend parts qualify whatever flag is.
                        if (flag && effectPart.m_effectAccumulateType == _EffectAccumulateType.AbsoluteAuras || effectPart.m_effectAccumulateType == _EffectAccumulateType.AbsoluteAurasFriend)
                        {
                            result.Add(effectPart);
                        }
                    }
                }
            }
        }
        public static bool CheckAurasAbsoluteEffectParts(this ConditionNode conditionNode, UnitTB __instance, _EffectPartType typePart, bool flag, int iRange)
        {
            var count = conditionNode.m_effectPartList.Count;
            for (int j = 0; j < count; j++)
            {
                EffectPart effectPart = conditionNode.m_effectPartList[j];
                if (__instance.CheckAurasAbsoluteBuff(effectPart) && typePart == effectPart.m_effectPartType)
                {
                    if (effectPart.m_iValueLimit >= iRange)
                    {
                        // Uses the same filter as GetAurasAbsoluteEffectParts, but the first
                        // qualifying part returns its CheckAbsoluteEffectPartSpecial result at
                        // once.
                        if (flag && effectPart.m_effectAccumulateType == _EffectAccumulateType.AbsoluteAuras || effectPart.m_effectAccumulateType == _EffectAccumulateType.AbsoluteAurasFriend)
                        {
                            return CheckAbsoluteEffectPartSpecial(effectPart, typePart);
                        }
                    }
                }
            }
            return false;
        }


        private static bool CheckAbsoluteEffectPartSpecial(EffectPart effectPart, _EffectPartType typePart)
        {
            //现制
            //手足
            //辅助反击
            if (typePart == _EffectPartTypeEx.XianZhi.GetValue() || typePart == _EffectPartTypeEx.ShouZhu.GetValue() 
                || typePart == _EffectPartTypeEx.AssistCounter.GetValue())
            {
                // A XianZhi, ShouZhu or AssistCounter part passes only when a roll from Next(0,
                // 101) falls below m_iValue1, so a larger m_iValue1 passes more often. Any other
                // type reaches the return true below without a roll.
                return Utility.random.Next(0, 101) < effectPart.m_iValue1;
            }
            return true;
        }

        /// <summary>
        /// 手足生效范围
        /// </summary>
        public static bool UpdateSpecicalAurasRange(this ConditionNode conditionNode, UnitTB __instance)
        {
            // A value of -1 means the range is not yet computed. The range is computed from the
            // first matching part and reused for the rest, and it stays -1 when the unit has no
            // counter ability.
            int effectRange = -1;
            bool flag = false;
            for (int i = 0; i < conditionNode.m_effectPartList.Count; i++)
            {
                EffectPart effectPart = conditionNode.m_effectPartList[i];
                if (effectPart != null)
                {
                    if (effectPart.m_effectPartType == _EffectPartTypeEx.ShouZhu.GetValue() 
                        || effectPart.m_effectPartType == _EffectPartTypeEx.AssistCounter.GetValue())
                    {
                        if (effectRange == -1)
                        {
                            UnitAbility counterAbility = UnitTBExtern.GetCounterAbility(__instance);
                            if (counterAbility != null)
                            {
                                // The range rule depends on the counter ability's target area.
                                // Self uses range. Circle uses range plus aoeRange when a target
                                // must be chosen, and aoeRange alone otherwise. Any other area
                                // uses range. Example: a Circle ability with target selection,
                                // range 2 and aoeRange 1 gives 3.
                                if (counterAbility.targetArea == _TargetArea.Self)
                                {
                                    effectRange = counterAbility.range;
                                }
                                else if (counterAbility.targetArea == _TargetArea.Circle)
                                {
                                    if (counterAbility.requireTargetSelection)
                                    {
                                        effectRange = counterAbility.range + counterAbility.aoeRange;
                                    }
                                    else
                                    {
                                        effectRange = counterAbility.aoeRange;
                                    }
                                }
                                else
                                {
                                    effectRange = counterAbility.range;
                                }
                            }
                        }
                        // Every ShouZhu or AssistCounter part gets the same value, overwriting its
                        // previous limit. With -1, any iRange of 0 or more fails the aura range
                        // check.
                        effectPart.m_iValueLimit = effectRange;
                        flag = true;
                    }
                }
            }
            // Returns true when at least one such part was found, even if its range stayed -1.
            return flag;
        }
    }
}
