/*
 * A Harmony postfix that runs after UnitTB.CalculateEffectPart and recomputes an effect part's
 * accumulated value, m_iValueSum, for many accumulate types. Depending on the type, it reads the
 * unit's own HP, SP, dodge rate, surroundings or battle records. For some types it reads the other
 * side of the attack in progress, which the BattleGlobalVariable singleton holds. Each handled
 * case writes m_iValueSum and returns, while unhandled types and early exits that skip the write
 * leave whatever the original method produced. GetTargetUnit and GetSrcUnit decide which unit is
 * the counterpart in the current attack. Most cases scale a measured quantity by m_iValue1 and
 * m_iValue2, then cap it with m_iValueLimit when that is positive.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Design;
using Z_XiakePre_Pllugin.Util;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// Harmony matches the method by name alone, and the postfix parameter names part and iRange
    /// must match the original method's parameter names for Harmony to inject them.
    /// </summary>
    [HarmonyPatch(typeof(UnitTB), "CalculateEffectPart")]
    class UnitTB_CalculateEffectPart_Patch
    {
        /// <summary>
        /// Results reach the game only through the fields written on part.
        /// </summary>
        static void Postfix(UnitTB __instance, EffectPart part, int iRange)
        {
            // value holds the measured quantity as a float, and each case turns it back into an
            // int with a cast that truncates toward zero.
            float value = 0;
            // This is read once and is null when no attack is being resolved; the attack-dependent
            // cases then set the sum to 0.
            AttackInstance currentAttackInstance = Singleton<BattleGlobalVariable>.Instance.CurrentAttackInstance;
            UnitTB currentAbilityUser;
            UnitTB targetUnit;
            switch (part.m_effectAccumulateType)
            {
                case _EffectAccumulateType.HPReduction_AddSp:
                    // Example: HP 300 of fullHP 1000 gives the integer 100 - 30 = 70 percent lost.
                    // With m_iValue1 20, 70 / 20 = 3 whole steps, because the division is integer
                    // before the float conversion. With m_iValue2 5 the sum is 15.
                    value = Mathf.Clamp(100 - 100 * __instance.HP / __instance.fullHP, 0, 100) / part.m_iValue1;
                    part.m_iValueSum = (int)(value * part.m_iValue2);
                    // A cap applies only when m_iValueLimit is positive, and zero or negative
                    // leaves the sum uncapped; later cases repeat this pattern.
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.SPReduction_AddHp:
                    // This uses the same step scheme on SP lost. For example, SP 40 of 200 is 80
                    // percent lost, which with m_iValue1 25 gives 3 steps.
                    value = Mathf.Clamp(100 - 100 * __instance.SP / __instance.fullSP, 0, 100) / part.m_iValue1;
                    part.m_iValueSum = (int)(value * part.m_iValue2);
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.HPPer_AddSp:
                    // An m_iValue2 of 0 selects a plain percentage of current SP, with m_iValue1
                    // as the percent. Otherwise SP is split into whole blocks of m_iValue2, and
                    // each block is worth m_iValue1.
                    if (part.m_iValue2 == 0)
                    {
                        value = part.m_iValue1 / 100f;
                        part.m_iValueSum = (int)(__instance.SP * value);
                    }
                    else
                    {
                        // This is integer division: SP 250 with m_iValue2 100 gives 2 blocks, and
                        // times m_iValue1 10 the sum is 20.
                        value = __instance.SP / part.m_iValue2;
                        part.m_iValueSum = (int)(value * part.m_iValue1);
                    }
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.SPPer_AddHp:
                    // This mirrors the case above, but measures current HP.
                    if (part.m_iValue2 == 0)
                    {
                        value = part.m_iValue1 / 100f;
                        part.m_iValueSum = (int)(__instance.HP * value);
                    }
                    else
                    {
                        value = __instance.HP / part.m_iValue2;
                        part.m_iValueSum = (int)(value * part.m_iValue1);
                    }
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.AddSP_PerHpReduction:
                    value = part.m_iValue1 / 100f;
                    // The sum is missing SP times m_iValue1 percent. For example, fullSP 200, SP
                    // 50 and m_iValue1 20 give 150 * 0.2 = 30.
                    part.m_iValueSum = (int)((__instance.fullSP - __instance.SP) * value);
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.AddHP_PerSpReduction:
                    value = part.m_iValue1 / 100f;
                    // This is the same computation on missing HP.
                    part.m_iValueSum = (int)((__instance.fullHP - __instance.HP) * value);
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.SrcTargetSPReduction:
                    if (currentAttackInstance == null)
                    {
                        part.m_iValueSum = 0;
                    }
                    else
                    {
                        // The private GetTargetUnit below picks the measured unit: the attacker
                        // when this unit is defending, and the defender or its protector when this
                        // unit attacks.
                        targetUnit = GetTargetUnit(__instance, currentAttackInstance);
                        value = part.m_iValue1 / 100f;
                        part.m_iValueSum = (int)((targetUnit.fullSP - targetUnit.SP) * value);
                        if (part.m_iValueLimit > 0)
                        {
                            part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                        }
                    }
                    return;
                case _EffectAccumulateType.TotalHPPer:
                    // The sum is a percent of full HP, or whole blocks of m_iValue2 each worth
                    // m_iValue1; neither this case nor the full-SP case applies a cap.
                    if (part.m_iValue2 == 0)
                    {
                        value = part.m_iValue1 / 100f;
                        part.m_iValueSum = (int)(value * __instance.GetFullHP());
                        return;
                    }
                    value = __instance.GetFullHP() / part.m_iValue2;
                    part.m_iValueSum = (int)(value * (float)part.m_iValue1);
                    return;
                case _EffectAccumulateType.TotalSPPer:
                    if (part.m_iValue2 == 0)
                    {
                        value = part.m_iValue1 / 100f;
                        part.m_iValueSum = (int)(value * __instance.GetFullSP());
                        return;
                    }
                    value = __instance.GetFullSP() / part.m_iValue2;
                    part.m_iValueSum = (int)(value * (float)part.m_iValue1);
                    return;
                case _EffectAccumulateType.TargertSPPer:
                    if (currentAttackInstance == null)
                    {
                        part.m_iValueSum = 0;
                    }
                    else
                    {
                        // This case and the next three pick the unit through UnitTBExtern, not
                        // through the private helper in this class.
                        targetUnit = UnitTBExtern.GetTargetUnit(__instance, currentAttackInstance);
                        // The sum is a percent of the target's current SP, computed in double. For
                        // example, SP 400 with m_iValue1 25 gives 100.
                        part.m_iValueSum = (int)(targetUnit.SP * (float)part.m_iValue1 * 0.01);
                    }
                    return;
                case _EffectAccumulateType.TargertHPPer:
                    if (currentAttackInstance == null)
                    {
                        part.m_iValueSum = 0;
                    }
                    else
                    {
                        targetUnit = UnitTBExtern.GetTargetUnit(__instance, currentAttackInstance);
                        part.m_iValueSum = (int)(targetUnit.HP * (float)part.m_iValue1 * 0.01);
                    }
                    return;
                case _EffectAccumulateType.TargertFullHPPer:
                    if (currentAttackInstance == null)
                    {
                        part.m_iValueSum = 0;
                    }
                    else
                    {
                        targetUnit = UnitTBExtern.GetTargetUnit(__instance, currentAttackInstance);
                        part.m_iValueSum = (int)(targetUnit.fullHP * (float)part.m_iValue1 * 0.01);
                    }
                    return;
                case _EffectAccumulateType.TargertFullSPPer:
                    if (currentAttackInstance == null)
                    {
                        part.m_iValueSum = 0;
                    }
                    else
                    {
                        targetUnit = UnitTBExtern.GetTargetUnit(__instance, currentAttackInstance);
                        part.m_iValueSum = (int)(targetUnit.fullSP * (float)part.m_iValue1 * 0.01);
                    }
                    return;
                case _EffectAccumulateType.AroundFriend:
                    // GridManagerExtend supplies the count with m_iValue2 as its range argument,
                    // and each counted unit is worth m_iValue1.
                    value = GridManagerExtend.GetAroundFriendCount(__instance, part.m_iValue2);
                    part.m_iValueSum = (int)(value * part.m_iValue1);
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.AroundFriend_Src:
                    if (currentAttackInstance == null)
                    {
                        part.m_iValueSum = 0;
                    }
                    else
                    {
                        // This counts friends around the counterpart unit instead of around this
                        // unit.
                        targetUnit = UnitTBExtern.GetTargetUnit(__instance, currentAttackInstance);
                        value = GridManagerExtend.GetAroundFriendCount(targetUnit, part.m_iValue2);
                        part.m_iValueSum = (int)(value * part.m_iValue1);
                        if (part.m_iValueLimit > 0)
                        {
                            part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                        }
                        Log.Info(StringUtility.Format("{0}周围{1}格内友方数量 : {2}，最终加成值 : {3}", targetUnit.name, part.m_iValue2, value, part.m_iValueSum));
                    }
                    return;
                case _EffectAccumulateType.AroundEnemy:
                    // The enemy, male and female counts, like the move-tile count below, apply no
                    // cap.
                    value = GridManagerExtend.GetAroundEnemyCount(__instance, part.m_iValue2);
                    part.m_iValueSum = (int)(value * part.m_iValue1);
                    return;
                case _EffectAccumulateType.AroundMale:
                    value = GridManagerExtend.GetAroundMaleCount(__instance, part.m_iValue2);
                    part.m_iValueSum = (int)(value * part.m_iValue1);
                    return;
                case _EffectAccumulateType.AroundFemale:
                    value = GridManagerExtend.GetAroundFeMaleCount(__instance, part.m_iValue2);
                    part.m_iValueSum = (int)(value * part.m_iValue1);
                    return;
                case _EffectAccumulateType.MoveTileCount:
                    value = UnitTBPatch.GetMoveTileCount(__instance);
                    part.m_iValueSum = (int)(value * part.m_iValue1);
                    return;
                case _EffectAccumulateType.CharacterStatus:
                    value = UnitTBExtern.GetBattleActions(__instance, BattleActions.NumberOfMove);
                    // Because value is a float, the ratio is not truncated until the final cast.
                    // For example, 7 moves with m_iValue1 3 and m_iValue2 2 give 10.5, which is
                    // stored as 10.
                    part.m_iValueSum = (int)(value * part.m_iValue1 / part.m_iValue2);
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.RangeFromTarget:
                    if (currentAttackInstance == null)
                    {
                        part.m_iValueSum = 0;
                    }
                    else
                    {
                        targetUnit = GetTargetUnit(__instance, currentAttackInstance);
                        // The sum is the tile distance between this unit and its counterpart,
                        // times m_iValue1, with no cap.
                        value = GridManager.Distance(__instance.occupiedTile, targetUnit.occupiedTile);
                        part.m_iValueSum = (int)(value * (float)part.m_iValue1);
                    }
                    return;
                case _EffectAccumulateType.TargetConditionCount:
                    // Here m_iValueLimit holds a condition ID looked up on this unit, so it is not
                    // used as a cap in this case.
                    ConditionNode condition = UnitTBExtern.GetCondition(__instance, part.m_iValueLimit);
                    if (condition == null)
                    {
                        // With no such condition, the method returns without writing, so the
                        // original method's sum stands.
                        return;
                    }
                    value = condition.m_iRemoveByAttack;
                    Log.Info(condition.m_strName + " 堆疊层数 : " + condition.m_iRemoveByAttack);
                    // Stacks at or above the threshold m_iValue2 earn m_iValue1 per stack beyond
                    // it. For example, 5 stacks with threshold 2 and m_iValue1 10 give 30; below
                    // the threshold the sum is 0.
                    if (value >= part.m_iValue2)
                    {
                        part.m_iValueSum = (int)((value - part.m_iValue2) * part.m_iValue1);
                    }
                    else
                    {
                        part.m_iValueSum = 0;
                    }
                    Log.Info(condition.m_strName + " 效果 " + part.m_effectPartType.ToString() + " " + part.m_iValueSum);
                    return;
                case _EffectAccumulateType.DerivedFromConditionBuff:
                    // A nonzero m_iTargetUnitID marks the part as already computed, so the value
                    // is derived once and then kept.
                    if (part.m_iTargetUnitID != 0)
                    {
                        return;
                    }
                    // The mark is set before any early exit, so a part that resolved to 0 is not
                    // recomputed either.
                    part.m_iTargetUnitID = -1;
                    if (Singleton<BattleGlobalVariable>.Instance.CurrentAttackInstance == null)
                    {
                        part.m_iValueSum = 0;
                        return;
                    }
                    targetUnit = UnitTBExtern.GetTargetUnit(__instance, currentAttackInstance);
                    // m_iValueLimit is the ID of a condition on the counterpart, and m_iValue1
                    // indexes one of that condition's effect parts.
                    ConditionNode conditionNode = UnitTBExtern.GetCondition(targetUnit, part.m_iValueLimit);
                    if (conditionNode == null)
                    {
                        part.m_iValueSum = 0;
                        return;
                    }
                    // An out-of-range index yields 0 instead of throwing.
                    if (part.m_iValue1 < 0 || part.m_iValue1 >= conditionNode.m_effectPartList.Count)
                    {
                        part.m_iValueSum = 0;
                        return;
                    }
                    value = conditionNode.m_effectPartList[part.m_iValue1].m_iValueSum;
                    Log.Info(" 参考堆疊Buff效果值 : " + value);
                    // The referenced sum is scaled by m_iValue2 percent; a referenced value of 40
                    // with m_iValue2 50 gives 20.
                    part.m_iValueSum = (int)(value * part.m_iValue2 / 100f);
                    Log.Info(conditionNode.m_strName + " 效果 " + part.m_effectPartType.ToString() + " " + part.m_iValueSum);
                    return;
                case _EffectAccumulateType.HitRateDifference:
                    AttackInstance currentAttackInstance2 = Singleton<BattleGlobalVariable>.Instance.CurrentAttackInstance;
                    if (currentAttackInstance2 == null)
                    {
                        part.m_iValueSum = 0;
                        return;
                    }
                    // The defender is the protector when protection redirected the attack.
                    UnitTB unitTB = currentAttackInstance2.protect ? currentAttackInstance2.protectUnit : currentAttackInstance2.targetUnit;
                    int distance = GridManager.Distance(currentAttackInstance2.srcUnit.occupiedTile, unitTB.occupiedTile);
                    // On the attacker side, the attacker's dodge rate for the ability at this
                    // distance is compared with the defender's rate without an ability. The
                    // defender side swaps these roles, and a unit in neither role gets 0.
                    if (currentAttackInstance2.srcUnit == __instance)
                    {
                        float dodgeRate = __instance.GetDodgeRate(currentAttackInstance2.unitAbility, distance) * 100;
                        float dodgeRate2 = unitTB.GetDodgeRate(null, distance) * 100;
                        // The sign of m_iValue1 picks the direction: positive rewards being ahead
                        // and negative rewards being behind, where two negatives make a positive
                        // result. For example, 30 against 20 with m_iValue1 5 and m_iValue2 2
                        // gives 10 / 5 * 2 = 4. When the sign does not match the difference, the
                        // sum keeps its previous value.
                        if (part.m_iValue1 > 0 && dodgeRate > dodgeRate2)
                        {
                            part.m_iValueSum = (int)((dodgeRate - dodgeRate2) / (float)part.m_iValue1 * part.m_iValue2);
                        }
                        else if (part.m_iValue1 < 0 && dodgeRate < dodgeRate2)
                        {
                            part.m_iValueSum = (int)((dodgeRate - dodgeRate2) / (float)part.m_iValue1 * part.m_iValue2);
                        }
                    }
                    else if (__instance == unitTB)
                    {
                        float dodgeRate3 = unitTB.GetDodgeRate(null, distance) * 100;
                        float dodgeRate4 = currentAttackInstance2.srcUnit.GetDodgeRate(currentAttackInstance2.unitAbility, distance) * 100;
                        if (part.m_iValue1 > 0 && dodgeRate3 > dodgeRate4)
                        {
                            part.m_iValueSum = (int)((dodgeRate3 - dodgeRate4) / (float)part.m_iValue1 * part.m_iValue2);
                        }
                        else if (part.m_iValue1 < 0 && dodgeRate3 < dodgeRate4)
                        {
                            part.m_iValueSum = (int)((dodgeRate3 - dodgeRate4) / (float)part.m_iValue1 * part.m_iValue2);
                        }
                    }
                    else
                    {
                        part.m_iValueSum = 0;
                    }
                    return;
                case (_EffectAccumulateType)_EffectAccumulateTypeEx.CompaeHpPer_SpPer:
                    // The percentages are integers, and a tie selects m_iValue2, since only a
                    // strictly higher HP percent selects m_iValue1.
                    int hpPercent = __instance.HP * 100 / __instance.fullHP;
                    int spPercent = __instance.SP * 100 / __instance.fullSP;
                    if (hpPercent > spPercent)
                    {
                        part.m_iValueSum = part.m_iValue1;
                    }
                    else
                    {
                        part.m_iValueSum = part.m_iValue2;
                    }
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.AttackDamagePer:
                    if (currentAttackInstance == null)
                    {
                        part.m_iValueSum = 0;
                    }
                    else
                    {
                        UnitTB protectUnit = currentAttackInstance.protect ? currentAttackInstance.protectUnit : currentAttackInstance.targetUnit;
                        // The damage is floored as a percent of the defender's full HP, then
                        // counted in integer steps. For example, 250 damage on 1000 full HP gives
                        // 25, which with m_iValue1 10 is 2 steps, and times m_iValue2 3 gives 6.
                        part.m_iValueSum = Mathf.FloorToInt((float)currentAttackInstance.damageDone / (float)protectUnit.fullHP * 100f) / part.m_iValue1 * part.m_iValue2;
                        Log.Info("Damage_TargetMaxHp : " + currentAttackInstance.damageDone + " / " + protectUnit.fullHP + " final : " + part.m_iValueSum);
                        if (part.m_iValueLimit > 0)
                        {
                            part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                        }
                    }
                    return;
                case _EffectAccumulateType.SPCostPer:
                    int battleActions = UnitTBExtern.GetBattleActions(__instance, BattleActions.NumberOfSpCost);
                    // This is integer arithmetic: 95 SP spent with m_iValue1 20 gives 4 steps, and
                    // times m_iValue2 5 gives 20.
                    part.m_iValueSum = battleActions / part.m_iValue1 * part.m_iValue2;
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.DodgeRatePer:
                    // The dodge rate is taken with no ability at distance 0, as a percent, and
                    // float division keeps fractions until the final cast. For example, 37 with
                    // m_iValue1 10 and m_iValue2 2 gives 7.4, which is stored as 7.
                    float dodgePercent = __instance.GetDodgeRate(null, 0) * 100;
                    part.m_iValueSum = (int)(dodgePercent / (float)part.m_iValue1 * part.m_iValue2);
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                case _EffectAccumulateType.CurrentAbilityUserCostSp:
                    {
                        var abilityUseInstance = Singleton<BattleGlobalVariable>.Instance.CurrentAbilityUseInstance;
                        currentAbilityUser = Singleton<BattleGlobalVariable>.Instance.CurrentAbilityUser;
                        // This case needs both global ability-use values and does not depend on
                        // the current attack instance.
                        if (abilityUseInstance == null || currentAbilityUser == null)
                        {
                            part.m_iValueSum = 0;
                            return;
                        }
                        // The sum is m_iValue1 percent of the cost GetAbilityCost returns for the
                        // ability being used.
                        var abilityCost = currentAbilityUser.GetAbilityCost(abilityUseInstance.unitAbility, true);
                        part.m_iValueSum = (int)(abilityCost * part.m_iValue1 / 100f);
                        Log.Info("CurrentAbilityUserCostSp : " + abilityCost + " final : " + part.m_iValueSum);
                        if (part.m_iValueLimit > 0)
                        {
                            part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                        }
                        return;
                    }
                case _EffectAccumulateType.DebuffCount:
                    {
                        // The sum is this unit's own debuff count times m_iValue1.
                        var debuffCount = __instance.GetDebuffCount();
                        part.m_iValueSum = (int)(debuffCount * part.m_iValue1);
                        if (part.m_iValueLimit > 0)
                        {
                            part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                        }
                        Log.Info("DebuffCount : " + debuffCount + " final : " + part.m_iValueSum);
                        return;
                    }
                case _EffectAccumulateType.TargetDebuffCount:
                    {
                        if (currentAttackInstance == null)
                        {
                            part.m_iValueSum = 0;
                        }
                        else
                        {
                            targetUnit = GetTargetUnit(__instance, currentAttackInstance);
                            int debuffCount = targetUnit.GetDebuffCount();
                            part.m_iValueSum = (int)(debuffCount * part.m_iValue1);
                            if (part.m_iValueLimit > 0)
                            {
                                part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                            }
                            Log.Info("TargetDebuffCount : " + debuffCount + " final : " + part.m_iValueSum);
                        }
                        return;
                    }
                case _EffectAccumulateType.WeaponFliedNum:
                    // The sum is the count UnitTBExtern returns for the Arrow weapon type, times
                    // m_iValue1.
                    value = UnitTBExtern.GetRoutineNumWithWeaponType(__instance, Heluo.Wulin.WeaponType.Arrow);
                    part.m_iValueSum = (int)(value * part.m_iValue1);
                    if (part.m_iValueLimit > 0)
                    {
                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                    }
                    return;
                default:
                    // The remaining types are handled in a second switch, and a type that neither
                    // switch matches returns with part unchanged.
                    switch (part.m_effectAccumulateType)
                    {
                        case _EffectAccumulateType.LastAttackDamage:
                            {
                                if (currentAttackInstance == null)
                                {
                                    part.m_iValueSum = 0;
                                }
                                else
                                {
                                    targetUnit = GetTargetUnit(__instance, currentAttackInstance);
                                    AttackInstance attackInstance;
                                    // The counterpart equals the attacker when this unit is not
                                    // the attacker, so the lookup reads the attacker's last attack
                                    // on this unit. Otherwise it reads this unit's last attack on
                                    // its defender. A missing record logs an error and gives 0.
                                    if (targetUnit == currentAttackInstance.srcUnit)
                                    {
                                        attackInstance = UnitTBExtern.GetLastAttack(targetUnit, __instance);
                                        if (attackInstance == null)
                                        {
                                            Log.Error(StringUtility.Format("{0}没有上次攻击目标 : {1} 的攻击记录", targetUnit.unitName, __instance.unitName));
                                            part.m_iValueSum = 0;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        attackInstance = UnitTBExtern.GetLastAttack(__instance, targetUnit);
                                        if (attackInstance == null)
                                        {
                                            Log.Error(StringUtility.Format("{0}没有上次攻击目标 : {1} 的攻击记录", __instance.unitName, targetUnit.unitName));
                                            part.m_iValueSum = 0;
                                            return;
                                        }
                                    }
                                    value = attackInstance.damageDone;
                                    // The sum is m_iValue1 percent of that attack's damageDone.
                                    part.m_iValueSum = (int)(value * part.m_iValue1 / 100f);
                                    if (part.m_iValueLimit > 0)
                                    {
                                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                                    }
                                    Log.Info("LastAttackDamage : " + value + " final : " + part.m_iValueSum);
                                }
                                return;
                            }
                        case _EffectAccumulateType.CurrentAttackDamage:
                            {
                                if (currentAttackInstance == null)
                                {
                                    part.m_iValueSum = 0;
                                }
                                else
                                {
                                    targetUnit = GetTargetUnit(__instance, currentAttackInstance);
                                    // GetSrcUnit returns this unit when it is the attacker, and
                                    // the defender or protector otherwise. This lets the three
                                    // branches below separate the attacker, a bystander and the
                                    // defender.
                                    currentAbilityUser = GetSrcUnit(__instance, currentAttackInstance);
                                    AttackInstance attackInstance;
                                    // A counterpart that is not the attacker means this unit is
                                    // the attacker, so the defender's current attack record
                                    // against this unit is read.
                                    if (targetUnit != currentAttackInstance.srcUnit)
                                    {
                                        attackInstance = UnitTBExtern.GetCurrentAttack(targetUnit, __instance);
                                        if (attackInstance == null)
                                        {
                                            Log.Error(StringUtility.Format("{0}没有本次攻击目标 : {1} 的攻击记录", targetUnit.unitName, __instance.unitName));
                                            part.m_iValueSum = 0;
                                            return;
                                        }
                                    }
                                    else if (__instance != targetUnit && __instance != currentAbilityUser)
                                    {
                                        // This branch runs when this unit is neither the
                                        // counterpart nor the unit GetSrcUnit named, for example
                                        // the original target when a protector stands in. It reads
                                        // the record between the original target and the attacker.
                                        attackInstance = UnitTBExtern.GetCurrentAttack(currentAttackInstance.targetUnit, currentAttackInstance.srcUnit);
                                        if (attackInstance == null)
                                        {
                                            Log.Error(StringUtility.Format("{0}没有本次攻击目标 : {1} 的攻击记录", currentAttackInstance.targetUnit.unitName, currentAttackInstance.srcUnit.unitName));
                                            part.m_iValueSum = 0;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // On the defender side, this reads this unit's current
                                        // record against the attacker.
                                        attackInstance = UnitTBExtern.GetCurrentAttack(__instance, targetUnit);
                                        if (attackInstance == null)
                                        {
                                            Log.Error(StringUtility.Format("{0}没有本次攻击目标 : {1} 的攻击记录", __instance.unitName, targetUnit.unitName));
                                            part.m_iValueSum = 0;
                                            return;
                                        }
                                    }
                                    value = attackInstance.damageDone;
                                    part.m_iValueSum = (int)(value * part.m_iValue1 / 100f);
                                    if (part.m_iValueLimit > 0)
                                    {
                                        part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                                    }
                                    Log.Info("反击目标的当前攻击伤害 : " + value + " 最终值 : " + part.m_iValueSum);
                                }
                                return;
                            }
						case (_EffectAccumulateType)_EffectAccumulateTypeEx.CurrentStatisticsSpReduce:
							{
								// The sum is m_iValue1 percent of the SP-reduction total kept on
								// the global singleton, with no cap.
								part.m_iValueSum = (int)(Singleton<BattleGlobalVariable>.Instance.SpReduceStatistics * part.m_iValue1 / 100f);
								Log.Info("当前统计SP减少量 : " + Singleton<BattleGlobalVariable>.Instance.SpReduceStatistics + " 最终值  : " + part.m_iValueSum);
								return;
							}
						case (_EffectAccumulateType)_EffectAccumulateTypeEx.DefSword:
							{
                                // GetMartialTypeDef takes a different index, from 1 to 8, in each
                                // of these cases, and none of them applies a cap.
                                var martialDef = __instance.GetMartialTypeDef(1);
								// The guard value is cast to int before the division, so values
								// below m_iValue1 give 0; every guard type below does the same.
								part.m_iValueSum = (int)martialDef / part.m_iValue1 * part.m_iValue2;
								Log.Info("当前参照破剑值 : " + martialDef + " 最终加成值  : " + part.m_iValueSum);
								return;
							}
						case (_EffectAccumulateType)_EffectAccumulateTypeEx.DefBlade:
							{
                                var martialDef = __instance.GetMartialTypeDef(2);
								part.m_iValueSum = (int)martialDef / part.m_iValue1 * part.m_iValue2;
								Log.Info("当前参照破刀值 : " + martialDef + " 最终加成值  : " + part.m_iValueSum);
								return;
							}
						case (_EffectAccumulateType)_EffectAccumulateTypeEx.DefArrow:
							{
                                var martialDef = __instance.GetMartialTypeDef(3);
								part.m_iValueSum = (int)martialDef / part.m_iValue1 * part.m_iValue2;
								Log.Info("当前参照破箭值 : " + martialDef + " 最终加成值  : " + part.m_iValueSum);
								return;
							}
						case (_EffectAccumulateType)_EffectAccumulateTypeEx.DefFist:
							{
                                var martialDef = __instance.GetMartialTypeDef(4);
								part.m_iValueSum = (int)martialDef / part.m_iValue1 * part.m_iValue2;
								Log.Info("当前参照破拳值 : " + martialDef + " 最终加成值  : " + part.m_iValueSum);
								return;
							}
						case (_EffectAccumulateType)_EffectAccumulateTypeEx.DefGas:
							{
                                var martialDef = __instance.GetMartialTypeDef(5);
								part.m_iValueSum = (int)martialDef / part.m_iValue1 * part.m_iValue2;
								Log.Info("当前参照破气值 : " + martialDef + " 最终加成值  : " + part.m_iValueSum);
								return;
							}
						case (_EffectAccumulateType)_EffectAccumulateTypeEx.DefRope:
							{
                                var martialDef = __instance.GetMartialTypeDef(6);
								part.m_iValueSum = (int)martialDef / part.m_iValue1 * part.m_iValue2;
								Log.Info("当前参照破索值 : " + martialDef + " 最终加成值  : " + part.m_iValueSum);
								return;
							}
						case (_EffectAccumulateType)_EffectAccumulateTypeEx.DefWhip:
							{
                                var martialDef = __instance.GetMartialTypeDef(7);
								part.m_iValueSum = (int)martialDef / part.m_iValue1 * part.m_iValue2;
								Log.Info("当前参照破鞭值 : " + martialDef + " 最终加成值  : " + part.m_iValueSum);
								return;
							}
						case (_EffectAccumulateType)_EffectAccumulateTypeEx.DefPike:
							{
                                var martialDef = __instance.GetMartialTypeDef(8);
								part.m_iValueSum = (int)martialDef / part.m_iValue1 * part.m_iValue2;
								Log.Info("当前参照破枪值 : " + martialDef + " 最终加成值  : " + part.m_iValueSum);
								return;
							}
                        case _EffectAccumulateType.MitigationForcedDemolishedPer:
                            if (currentAttackInstance == null)
                            {
                                part.m_iValueSum = 0;
                            }
                            else
                            {
                                // The sum is m_iValue1 percent of the shield damage that
                                // AttackInstancePatch reports for the current attack.
                                var shieldDamage = AttackInstancePatch.GetInternalForceShieldDamage(currentAttackInstance);
                                part.m_iValueSum = (int)(shieldDamage * part.m_iValue1 / 100f);
                                if (part.m_iValueLimit > 0)
                                {
                                    part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
                                }
                                Log.Info("卸劲伤害 : " + shieldDamage + "  " + " final : " + part.m_iValueSum);
                            }
                            return;
						case _EffectAccumulateType.HPReductionPer:
						{
							// This case needs an attack in progress, even though the value comes
							// from this unit's own records.
							if (currentAttackInstance == null)
							{
								part.m_iValueSum = 0;
							}
							else
							{
                                var hpReduced = UnitTBExtern.GetBattleActions(__instance, BattleActions.RecordNumberOfHpReduced);
								// The sum is m_iValue1 percent of the HP reduction recorded in the
								// unit's battle actions.
								part.m_iValueSum = (int)(hpReduced * part.m_iValue1 / 100f);
								if (part.m_iValueLimit > 0)
								{
									part.m_iValueSum = Mathf.Min(part.m_iValueSum, part.m_iValueLimit);
								}
                                Log.Info("畜存伤害 : " + hpReduced + "  " + " final : " + part.m_iValueSum);
							}
						}
							return;
					}
					return;
			}
        }

        /// <summary>
        /// This returns the other side of the attack for this unit. That is the attacker when this
        /// unit is not the attacker, and otherwise the defender, which is the protector when
        /// protection redirected the attack.
        /// </summary>
        private static UnitTB GetTargetUnit(UnitTB __instance, AttackInstance attackInstance)
        {
            if (__instance != attackInstance.srcUnit)
            {
                return attackInstance.srcUnit;
            }

            return attackInstance.protect ?
                attackInstance.protectUnit :
                attackInstance.targetUnit;
        }

        /// <summary>
        /// This makes the reverse choice: the defender or protector when this unit is not the
        /// attacker, and this unit itself when it is.
        /// </summary>
        private static UnitTB GetSrcUnit(UnitTB __instance, AttackInstance attackInstance)
        {
            if (__instance != attackInstance.srcUnit)
            {
                return 
                    attackInstance.protect ?
                    attackInstance.protectUnit :
                    attackInstance.targetUnit;
            }

            return attackInstance.srcUnit; 
        }
    }
}
