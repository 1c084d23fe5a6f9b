/*
 * Takes over how a unit applies single effect parts of its conditions. The prefix fully handles
 * three cases: accumulating HP/SP changes, accumulating inner-power changes and the
 * heal-the-weakest-ally effect. It returns false for these to skip the patched game method, and
 * every other part type reaches that method. The postfix then runs for every call and handles
 * further part types: raising max HP or SP, draining HP or inner power from the current attack
 * target, copying the target's neigong conditions, changing stack or hit counts of existing
 * conditions, and resetting battle tallies. The drain and copy cases act only while the global
 * battle state holds a current attack instance.
 */
using System.Collections;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using static Heluo.Wulin.Game;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Design;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "DirectEffectPart")]
internal class UnitTB_DirectEffectPart_Patch
{
    private static bool Prefix(UnitTB __instance, string name, EffectPart part, _ConditionType ctType, int iLv)
    {
        if (part.m_effectPartType == _EffectPartType.AddHpAndSp)
        {
            // Only accumulate types above Normal are handled here. A part at Normal or lower drops
            // through to the later checks and then to the game method.
            if (part.m_effectAccumulateType > _EffectAccumulateType.Normal)
            {
                // A condition type outside the four listed kinds matches no case, yet the method
                // still returns false, so such a part has no effect.
                switch (ctType)
                {
                    case _ConditionType.InstantBuff:
                    case _ConditionType.LongTurnBuff:
                        UINGUI.BattleMessage(string.Format(StringTable.GetString(260024), __instance.unitName, name, part.m_iValueSum));
                        __instance.ApplyHeal(part.m_iValueSum);
                        break;
                    case _ConditionType.InstantDeBuff:
                    case _ConditionType.LongTurnDeBuff:
                        UINGUI.BattleMessage(string.Format(StringTable.GetString(260025), __instance.unitName, name, part.m_iValueSum));
                        __instance.ApplyDamage(part.m_iValueSum);
                        break;
                }

                return false;
            }
        }

        if (part.m_effectPartType == _EffectPartType.AddInnerPower)
        {
            if (part.m_effectAccumulateType > _EffectAccumulateType.Normal)
            {
                // The enum value reads as max HP, but the scale uses fullSP. For example, with
                // m_iValueSum 20 and fullSP 500, the result is (int)(20*500/100f) = 100. The
                // shared part keeps its own value.
                var value = part.m_iValueSum;
                // The scaled value is only used locally for the message and the change;
                // part.m_iValueSum is read, not written.
                if (part.m_effectAccumulateType == _EffectAccumulateTypeEx.Damage_TargetMaxHp.GetValue())
                {
                    value = (int)(part.m_iValueSum * __instance.fullSP / 100f);
                }

                switch (ctType)
                {
                    case _ConditionType.InstantBuff:
                    case _ConditionType.LongTurnBuff:
                        var str = string.Format(StringTable.GetString(260022), __instance.unitName, name, value);

                        UINGUI.BattleMessage(str);

                        __instance.ApplyInternalForce(value);
                        Log.Info(str);
                        break;
                    case _ConditionType.InstantDeBuff:
                    case _ConditionType.LongTurnDeBuff:
                        // A unit holding ImmunitySpDebuff loses no inner power; a floating overlay
                        // label appears half a unit above its position instead of the message.
                        if (__instance.GetUnitTileAbsoluteBuff(_EffectPartTypeEx.ImmunitySpDebuff.GetValue()))
                        {
                            new EffectOverlay(__instance.thisT.position + new Vector3(0.0f, 0.5f, 0.0f), "周而不散", _OverlayType.BuffAura, 0.0f);
                        }
                        else
                        {
                            var str2 = string.Format(StringTable.GetString(260023), __instance.unitName, name, value);
                            UINGUI.BattleMessage(str2);
                            Log.Info(str2);
                            __instance.ApplyLessInternalForce(value);
                        }

                        break;
                }

                return false;
            }
        }

        // Picks the friend of this unit's faction with the lowest HP/fullHP ratio and gives it
        // condition m_iValue1. The strict comparison keeps the first unit on a tie: with ratios
        // 0.5, 0.3 and 0.3, the second unit wins.
        if (part.m_effectPartType == _EffectPartTypeEx.AddBuff2LowestHpUnit.GetValue())
        {
            List<UnitTB> allFriend = UnitControl.GetAllFriend(__instance.factionID);
            UnitTB lowestHpUnit = null;
            // Starting at int.MaxValue as a float means any finite ratio replaces it on the first
            // comparison.
            var lowestHpRatio = 2147483647f;
            foreach (UnitTB friend in allFriend)
            {
                // A unit with fullHP of 0 gives NaN or infinity here. NaN never compares below
                // lowestHpRatio, so that unit is never picked.
                if (friend.HP * 1f / friend.fullHP < lowestHpRatio)
                {
                    lowestHpRatio = friend.HP * 1f / friend.fullHP;
                    lowestHpUnit = friend;
                }
            }

            if (lowestHpUnit != null)
            {
                lowestHpUnit.ApplyConditionID(part.m_iValue1);
                Log.Info($"AddBuff2LowestHpUnit : {lowestHpUnit.unitName} 效果  {part.m_iValue1}");
            }

            // Returns false even when no friend was chosen, so the game method never sees this
            // part type.
            return false;
        }

        return true;
    }

    /// <summary>
    /// None of the part types handled in the prefix appear in this switch, so they are not applied
    /// twice.
    /// </summary>
    private static void Postfix(UnitTB __instance, string name, EffectPart part, _ConditionType ctType, int iLv)
    {
        AttackInstance attackInstance = Singleton<BattleGlobalVariable>.Instance.CurrentAttackInstance;
        UnitTB targetUnit = null;
        int increase = 0;
        switch (part.m_effectPartType)
        {
            case _EffectPartType.AddMaxHp:
                increase = part.m_iValueSum;
                // The percent form applies only when the accumulate type is below Normal and
                // m_bPercent is set. With m_iValueSum 10 and fullHP 800, max HP rises by
                // (int)(10*800/100f) = 80; otherwise the raw value is added.
                if (part.m_effectAccumulateType < _EffectAccumulateType.Normal && part.m_bPercent)
                {
                    increase = (int)(part.m_iValueSum * __instance.fullHP / 100f);
                }

                Log.Info($"{__instance.unitName} 因 {name} 最大气血提升 : {increase}");
                __instance.fullHP += increase;
                // Current HP is set to the new maximum, so this effect also fully heals the unit.
                __instance.HP = __instance.fullHP;
                break;
            case _EffectPartType.AddMaxSp:
                increase = part.m_iValueSum;
                if (part.m_effectAccumulateType < _EffectAccumulateType.Normal && part.m_bPercent)
                {
                    increase = (int)(part.m_iValueSum * __instance.fullSP / 100f);
                }

                __instance.fullSP += increase;
                // As with max HP, current SP is refilled to the new maximum.
                __instance.SP = __instance.fullSP;
                break;
            case _EffectPartType.HpHeal:
                // Without a current attack instance there is no target, so nothing happens, not
                // even the heal.
                if (attackInstance == null)
                {
                    break;
                }

                targetUnit = __instance.GetTargetUnit(attackInstance);
                var str = $"{__instance.unitName} 吸取气血 {part.m_iValueSum}";
                UINGUI.BattleMessage(str);
                Log.Info(str);
                // The same amount is healed on this unit and dealt to the target, with this unit
                // passed as the damage source.
                __instance.ApplyHeal(part.m_iValueSum);
                targetUnit.ApplyDamage(part.m_iValueSum,__instance);
                break;
            case _EffectPartType.BebleedingInnerPower:
                if (attackInstance == null)
                {
                    break;
                }

                // Moves m_iValueSum inner power: this unit gains it and the attack target loses
                // the same amount, each with its own battle message.
                targetUnit = __instance.GetTargetUnit(attackInstance);
                var str2 = $"{__instance.unitName} 吸取内力 {part.m_iValueSum}";
                UINGUI.BattleMessage(str2);
                Log.Info(str2);
                __instance.ApplyInternalForce(part.m_iValueSum);

                var str3 = $"{targetUnit.unitName} 失去内力 {part.m_iValueSum}";
                UINGUI.BattleMessage(str3);
                Log.Info(str3);
                targetUnit.ApplyLessInternalForce(part.m_iValueSum);
                break;
            case _EffectPartType.RemoveBuff:
                // m_iValueLimit is the argument for RemoveBuff, AddAbility and TransformTo alike.
                __instance.RemoveConditionID(part.m_iValueLimit, string.Empty);
                break;
            case _EffectPartType.Stealth:
                __instance.Stealth();
                break;
            case _EffectPartType.AddAbility:
                __instance.AddAbility(part.m_iValueLimit);
                break;
            case _EffectPartType.TransformTo:
                __instance.TransformTo(part.m_iValueLimit);
                break;
            case _EffectPartType.Poison:
                if (attackInstance == null)
                {
                    break;
                }

                targetUnit = __instance.GetTargetUnit(attackInstance);
                // An empty or null neigong list ends the whole postfix here. No work follows the
                // switch, so this acts the same as break.
                if (targetUnit.unitNeigongConditionList.IsNullOrEmpty())
                {
                    return;
                }

                var conditions = CollectionPool<List<ConditionNode>, ConditionNode>.Get();

                for (int index = 0, count = targetUnit.unitNeigongConditionList.Count; index < count; index++)
                {
                    ConditionNode item = targetUnit.unitNeigongConditionList[index];
                    // Conditions with these four IDs are never copied from the target.
                    if (item.m_iConditionID == 987009 || item.m_iConditionID == 987024 ||
                        item.m_iConditionID == 910069 || item.m_iConditionID == 400008)
                    {
                        continue;
                    }

                    conditions.Add(item);
                }

                var results = CollectionPool<List<ConditionNode>, ConditionNode>.Get();
                // At most m_iValue1 picks are drawn, capped by the number of eligible conditions:
                // with m_iValue1 3 and 2 eligible, both are taken.
                conditions.GetRandomElements(ref results, Mathf.Min(part.m_iValue1, conditions.Count));
                for (int index = 0, count = results.Count; index < count; index++)
                {
                    ConditionNode selected = results[index].Clone();
                    // Copies of the target's nodes get the caster's turn count and a "name-"
                    // prefix, which the ApplyCondition patch strips off again.
                    selected.m_iMaxTurn = part.m_iValue2;
                    selected.m_strName = $"{name}-{selected.m_strName}";
                    // Copies are applied to this unit, the caster; the target's list is only read
                    // here.
                    __instance.ApplyCondition(selected);
                }

                break;
            case _EffectPartType.AddStateBuffStack:
                // Adds m_iValueSum stacks to an existing condition with the same clamp as
                // ApplyCondition. For example, 2 stacks plus -5 gives max(-3, 0) = 0, which
                // changes the count and triggers the UpdateEffectCompare refresh.
                var stackCondition = __instance.GetCondition(part.m_iValueLimit);
                if (stackCondition != null)
                {
                    Log.Info($"{stackCondition.m_strName} 层数增加 {part.m_iValueSum}");
                    var m_iRemoveByAttack = stackCondition.m_iRemoveByAttack;
                    stackCondition.m_iRemoveByAttack += part.m_iValueSum;
                    stackCondition.m_iRemoveByAttack = Mathf.Min(stackCondition.m_iRemoveByAttack, stackCondition.m_iRemoveOnHit);
                    stackCondition.m_iRemoveByAttack = Mathf.Max(stackCondition.m_iRemoveByAttack, 0);
                    if (m_iRemoveByAttack != stackCondition.m_iRemoveByAttack)
                    {
                        __instance.GetTraverse().Method("UpdateEffectCompare", _EffectPartTypeEx.StateBuffStack.GetValue(),
                            stackCondition.m_iRemoveByAttack, stackCondition.m_iRemoveOnHit).GetValue();
                    }

                    break;
                }

                // Reached only when the unit lacks the condition, and nothing is created in that
                // case.
                Log.Error("状态未找到 : " + part.m_iValueLimit);
                break;
            case _EffectPartType.RemoveOnHitBuffTimes:
                DirectEffectPart_RemoveOnHitBuffTimes(__instance, name, part, ctType, iLv);
                break;
            case _EffectPartType.UpdateAbility:
                __instance.UpdateAbility();
                break;
            case _EffectPartType.BattleActions:
                // This case resets the global SP reduction tally to 0 rather than acting on this
                // unit.
                BattleGlobalVariable.Instance.SpReduceStatistics = 0;
                break;
            case _EffectPartType.RecordNumberOfHpReduced:
                __instance.SetBattleActions(BattleActions.RecordNumberOfHpReduced, 0);
                break;
        }
    }

    private static void DirectEffectPart_RemoveOnHitBuffTimes(UnitTB __instance, string name, EffectPart part, _ConditionType ctType, int iLv)
    {
        CoroutineUtil.Start(IDirectEffectPart_RemoveOnHitBuffTimes(__instance, name, part, ctType, iLv));
    }

    /// <summary>
    /// Because of the initial yield, nothing happens until the runner resumes the iterator, so the
    /// lookup sees the unit's conditions as they stand then. An existing condition has its
    /// m_iRemoveOnHit raised by m_iValueSum, which for stack types also raises the stack cap. When
    /// the condition is absent, condition m_iValueLimit is applied instead and m_iValueSum is not
    /// added.
    /// </summary>
    private static IEnumerator
        IDirectEffectPart_RemoveOnHitBuffTimes(UnitTB __instance, string name, EffectPart part, _ConditionType ctType,
            int iLv)
    {
        yield return null;
        var condition = __instance.GetCondition(part.m_iValueLimit);
        if (condition != null)
        {
            Log.Info($"{condition.m_strName} 次数增加 {part.m_iValueSum}");
            condition.m_iRemoveOnHit += part.m_iValueSum;
        }
        else
        {
            __instance.ApplyConditionID(part.m_iValueLimit);
        }
    }
}
