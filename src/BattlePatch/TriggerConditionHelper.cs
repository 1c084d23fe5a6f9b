/*
 * Decides whether a buff or effect may fire for a unit in battle. The integer overload unpacks a
 * condition type and one parameter from a single packed number. The EffectPart overload reads the
 * type from m_iValueLimit and its parameters from m_iValue1 and m_iValue2, then dispatches to one
 * private check per condition type. Several checks write back into the EffectPart (m_iValueBase,
 * or m_iValue1 for the cooldown), so a check changes the effect it reads, and a second call with
 * unchanged counters can give a different answer. Each check logs its inputs and its result.
 */
using HarmonyLib;
using System;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;


namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// Holds no state of its own; every member is static and works only on the EffectPart and unit
    /// passed in.
    /// </summary>
    public class TriggerConditionHelper
    {       
        
        /// <summary>
        /// 检查buff触发 条件1
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool CheckTriggerCondition(int condition, UnitTB unit)
        {
            //0为 不限制条件
            if (condition == 0)
            {
                return true;
            }
            // The packed value holds the type in the millions and the parameter below them, e.g.
            // 2000050 gives type value 2 and parameter 50, so a parameter can range only from 0 to
            // 999999.
            TriggerConditionType conditionType = (TriggerConditionType)(condition / 1000000);
            int conditionParam = condition % 1000000;
            switch (conditionType)
            {
                case TriggerConditionType.None:
                    return true;
                case TriggerConditionType.Probability:
                    Log.Info($"TriggerConditionHelper.CheckTriggerCondition: probability condition, param = {conditionParam}");
                    // Unity's integer Random.Range excludes its upper bound, so the roll is 0 to
                    // 99: a parameter of 30 fires on 30 of 100 rolls, 100 or more always fires,
                    // and 0 or less never does.
                    return UnityEngine.Random.Range(0, 100) < conditionParam;
                case TriggerConditionType.TurnNumberOfDefend_Equal:
                    int defendNum = unit.GetBattleActions(BattleActions.TurnNumberOfDefend);
                    Log.Info($"TriggerConditionHelper.CheckTriggerCondition: number of defend equal condition, param = {conditionParam},value = {defendNum}");
                    return defendNum == conditionParam;
                // Any type this overload does not list, including the types that only the
                // EffectPart overload handles, counts as not met.
                default:
                    return false;
            }
        }

        /// <summary>
        /// 检查buff触发 条件2
        /// </summary>
        /// <param name="effectPart"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool CheckTriggerCondition(EffectPart effectPart, UnitTB unit)
        {
            //0为 不限制条件
            if (effectPart.m_iValueLimit == 0)
            {
                return true;
            }
            // Unlike the packed overload, m_iValueLimit is the type value itself, and the main
            // parameter comes separately from m_iValue1.
            TriggerConditionType conditionType = (TriggerConditionType)effectPart.m_iValueLimit;
            int param1 = effectPart.m_iValue1;

            bool result;

            // These three lookups run before the switch for every type, even types that ignore
            // them; the previous attack is read from the unit's private lastAttackInstance field
            // by reflection, and the current one from the shared battle state, which the helper
            // checks below treat as possibly null.
            AttackInstance preAttackInstance = unit.GetTraverse().Field("lastAttackInstance").GetValue<AttackInstance>();

            AttackInstance curAttackInstance = BattleGlobalVariable.Instance.CurrentAttackInstance;

            UnitTB targetUnit = unit.GetTargetUnit(curAttackInstance);

            switch (conditionType)
            {
                case TriggerConditionType.None:
                    return true;
                case TriggerConditionType.Probability:
                    int randomValue = UnityEngine.Random.Range(0, 100);
                    result = randomValue < param1;
                    Log.Info($"TriggerConditionHelper.CheckTriggerCondition: probability condition, probability = {param1},randomValue = {randomValue},result = {result}");
                    return result;
                case TriggerConditionType.TurnNumberOfDefend_Equal:
                    int defendNum = unit.GetBattleActions(BattleActions.TurnNumberOfDefend);
                    result = defendNum == param1;
                    Log.Info($"TriggerConditionHelper.CheckTriggerCondition: number of defend equal condition, param = {param1},value = {defendNum},result = {result}");
                    return result;
                case TriggerConditionType.AttackType:
                    //上一次攻击不为 眩晕  但是参数为眩晕状态触发 不会触发
                    if (preAttackInstance == null)
                    {
                        // Without a recorded previous attack there is no type to match, so the
                        // condition fails.
                        return false;
                    }
                    _AttackType attackType = preAttackInstance.type;
                    // The comparison uses the type of the unit's previous attack, not the current
                    // one, against the enum value stored in m_iValue1.
                    result = (int)attackType == param1;
                    Log.Info($"TriggerConditionHelper.CheckTriggerCondition: attackType, current attackType = {attackType},param = {(_AttackType)param1},result = {result}");
                    return result;
                case TriggerConditionType.SameTarget_LastAttack:
                    // Fires when this unit already has a recorded last attack against the unit
                    // that the current attack targets.
                    result = unit.GetLastAttack(targetUnit) != null;
                    Log.Info($"TriggerConditionHelper.CheckTriggerCondition: same  target last attack,result = {result}");
                    return result;
                case TriggerConditionType.MoveTileCount:
                    result = CheckCondition_MoveTileCount(effectPart, unit);
                    return result;
                case TriggerConditionType.AccHpReduce_Per:
                    result = CheckCondition_AccHpReduce_Per(effectPart, unit);
                    return result;
                case TriggerConditionType.NormalAttack_Per:
                    result = CheckCondition_NormalAttack_Per(effectPart, unit);
                    return result;
                case TriggerConditionType.Attack_Per:
                // Attack_Per shares its branch with default, so an unrecognised type value falls
                // through to the every-N-attacks check instead of failing.
                default:
                    result = CheckCondition_Attack_Per(effectPart, unit);
                    return result;
                case TriggerConditionType.Defend_Per:
                    result = CheckCondition_Defend_Per(effectPart, unit);
                    return result;
                case TriggerConditionType.Hp_Low:
                    result = CheckCondition_Hp_Low(effectPart, unit);
                    return result;
                case TriggerConditionType.Sp_Low:
                    result = CheckCondition_Sp_Low(effectPart, unit);
                    return result;
                case TriggerConditionType.CD:
                    result = CheckCondition_CD(effectPart, unit);
                    return result;
                case TriggerConditionType.WeaponType:
                    result = CheckCondition_WeaponType(effectPart, unit);
                    return result;
                case TriggerConditionType.BuffStackNum:
                    result = CheckCondition_BuffStackNum(effectPart,unit);
                    return result;
                case TriggerConditionType.AbilityEffectType:
                    result = CheckCondition_AbilityEffectType(effectPart, unit);
                    return result;
            }
        }

        /// <summary>
        /// Compares the effect type of the current attack's ability with m_iValue1; with no current
        /// attack the check fails.
        /// </summary>
        static bool CheckCondition_AbilityEffectType(EffectPart effectPart, UnitTB __instance)
        {
            AttackInstance curAttackInstance = BattleGlobalVariable.Instance.CurrentAttackInstance;
            if (curAttackInstance==null)
            {
                return false;
            }
            int param1 = effectPart.m_iValue1;
            int curEffectType = (int)curAttackInstance.unitAbility.effectType;

            bool result = param1 == curEffectType;

            Log.Info($"招式效果类型限制: {(_EffectType)param1},当前类型 = {(_EffectType)curEffectType},是否触发 = {result}");

            return result;
        }

        /// <summary>
        /// m_iValue2 is the condition id looked up on the unit and m_iValue1 the minimum count; the
        /// condition's m_iRemoveByAttack is read as the current count, so with m_iValue1 3 any
        /// value of 3 or more fires, and a condition the unit lacks fails.
        /// </summary>
        static bool CheckCondition_BuffStackNum(EffectPart effectPart, UnitTB __instance)
        {
            int param1 = effectPart.m_iValue1;
            int param2 = effectPart.m_iValue2;

            ConditionNode conditionNode = __instance.GetCondition(param2);
            if (conditionNode==null)
            {
                return false;
            }
            int curValue = conditionNode.m_iRemoveByAttack;
            bool result = param1 <= curValue;
            Log.Info($"{conditionNode.m_strName} 层数需求 {param1},当前值 = {curValue},是否触发 = {result}");
            return result;
        }

        /// <summary>
        /// Compares m_iValue1 with the martial type the unit reports for the current attack's
        /// ability ID; with no current attack the check fails.
        /// </summary>
        static bool CheckCondition_WeaponType(EffectPart effectPart, UnitTB __instance)
        {
            AttackInstance currentAttackInstance = BattleGlobalVariable.Instance.CurrentAttackInstance;
            if (currentAttackInstance == null)
            {
                Log.Info($"TriggerConditionHelper.CheckCondition_WeaponType: currentAttackInstance is null");
                return false;
            }
            int param1 = effectPart.m_iValue1;
            int curWeaponType = __instance.GetRoutineMartialType(currentAttackInstance.unitAbility.ID);

            bool result = param1 == curWeaponType;
            Log.Info($"weaponType limit: {param1},current weaponType = {curWeaponType},isTrigger = {result}");
            return result;
        }

        /// <summary>
        /// m_iValue1 serves as the remaining cooldown and m_iValue2 as its full length. At 0 or
        /// below the check fires and reloads m_iValue1 from m_iValue2, so a length of 3 goes back
        /// to 3; this method never counts it down, so it fires again only after m_iValue1 is
        /// lowered elsewhere.
        /// </summary>
        static bool CheckCondition_CD(EffectPart effectPart, UnitTB __instance)
        {
            int curValue = effectPart.m_iValue1;
            bool result = effectPart.m_iValue1 <= 0;
            Log.Info($"Buff CD {effectPart.m_iValue2},当前值 = {curValue},是否触发 = {result}");
            if (result)
            {
                effectPart.m_iValue1 = effectPart.m_iValue2;
            }
            return result;
        }

        static bool CheckCondition_Sp_Low(EffectPart effectPart, UnitTB __instance)
        {
            int param1 = effectPart.m_iValue1;
            bool result = false;
            //按百分比计算
            if (effectPart.m_bPercent)
            {
                // The percentage is SP times 100 over fullSP in floats, e.g. 30 of 200 gives 15,
                // which fires for m_iValue1 20; the test is strict, so exactly 20 percent does not
                // fire.
                float curSpPer = __instance.SP * 100f / __instance.fullSP;
                result = curSpPer < param1;
                Log.Info($"内力低于{param1}%时触发,当前值 = {curSpPer}%,是否触发 = {result}");
            }
            //按绝对值计算
            else
            {
                result = __instance.SP < param1;
                Log.Info($"内力低于{param1}时触发,当前值 = {__instance.SP},是否触发 = {result}");
            }
            return result;
        }

        static bool CheckCondition_Hp_Low(EffectPart effectPart, UnitTB __instance)
        {
            int param1 = effectPart.m_iValue1;
            bool result = false;
            //按百分比计算
            if (effectPart.m_bPercent)
            {
                // Same percentage rule as the SP check: HP 300 of fullHP 1000 gives 30, which
                // fires for m_iValue1 50 but not for 30.
                float curHpPer = __instance.HP * 100f / __instance.fullHP;
                result = curHpPer < param1;
                Log.Info($"气血低于{param1}%时触发,当前值 = {curHpPer}%,是否触发 = {result}");
            }
            //按绝对值计算
            else
            {
                result = __instance.HP < param1;
                Log.Info($"气血低于{param1}时触发,当前值 = {__instance.HP},是否触发 = {result}");
            }
            return result;
        }

        /// <summary>
        /// Fires each time the attack count reaches a new multiple of m_iValue1. The quotient count
        /// / m_iValue1 is compared with the one stored in m_iValueBase: with m_iValue1 3, counts 0
        /// to 2 give 0, count 3 gives 1 and fires, 4 and 5 stay at 1 and do not, and 6 gives 2 and
        /// fires. Any change in the quotient, up or down, fires and stores the new value.
        /// </summary>
        static bool CheckCondition_Attack_Per(EffectPart effectPart, UnitTB __instance)
        {
            int param1 = effectPart.m_iValue1;
            int logValue = __instance.GetBattleActions(BattleActions.NumberOfAttack);
            int valueBase = logValue / param1;
            bool result = false;
            if (valueBase != effectPart.m_iValueBase)
            {
                effectPart.m_iValueBase = valueBase;
                result = true;
            }
            Log.Info($"攻击每{param1}次触发,当前值 = {logValue},是否触发 = {result}");
            return result;
        }

        /// <summary>
        /// Same quotient-change scheme as the attack check, driven by the unit's defend count.
        /// </summary>
        static bool CheckCondition_Defend_Per(EffectPart effectPart, UnitTB __instance)
        {
            int param1 = effectPart.m_iValue1;
            int logValue = __instance.GetBattleActions(BattleActions.NumberOfDefend);
            int valueBase = logValue / param1;
            bool result = false;
            if (valueBase != effectPart.m_iValueBase)
            {
                effectPart.m_iValueBase = valueBase;
                result = true;
            }
            Log.Info($"受击每{param1}次触发,当前值 = {logValue},是否触发 = {result}");
            return result;
        }

        /// <summary>
        /// Same quotient-change scheme, counting only normal attacks.
        /// </summary>
        static bool CheckCondition_NormalAttack_Per(EffectPart effectPart, UnitTB __instance)
        {
            int param1 = effectPart.m_iValue1;
            int logValue = __instance.GetBattleActions(BattleActions.NumberOfNormalAttack);
            int valueBase = logValue / param1;
            bool result = false;
            if (valueBase != effectPart.m_iValueBase)
            {
                effectPart.m_iValueBase = valueBase;
                result = true;
            }
            Log.Info($"普通攻击每{param1}次触发,当前值 = {logValue},是否触发 = {result}");
            return result;
        }

        static bool CheckCondition_AccHpReduce_Per(EffectPart effectPart, UnitTB __instance)
        {
            int param1 = effectPart.m_iValue1;
            // Cumulative HP lost becomes a percentage of fullHP, which is truncated before the
            // quotient test: fullHP 1000 with 250 lost gives 25.0, and with m_iValue1 10 the
            // quotient is 2, which fires if m_iValueBase holds a different value.
            float logValue = __instance.GetBattleActions(BattleActions.NumberOfHpReduced) * 100f / __instance.fullHP;
            int valueBase = (int)logValue / param1;
            bool result = false;
            if (valueBase != effectPart.m_iValueBase)
            {
                effectPart.m_iValueBase = valueBase;
                result = true;
            }
            Log.Info($"血量每减少{param1}%触发,当前值 = {logValue},是否触发 = {result}");
            return result;
        }

        /// <summary>
        /// m_iValue2 selects the comparison and m_iValue1 the target for this turn's moved tiles,
        /// e.g. Greater_Equal with 2 fires after moving 2 or more; a comparison value not listed
        /// leaves the result false.
        /// </summary>
        static bool CheckCondition_MoveTileCount(EffectPart effectPart, UnitTB unit)
        {
            int param1 = effectPart.m_iValue1;
            _EqualType param2 = (_EqualType)effectPart.m_iValue2;

            int curValue = unit.GetMoveTileCount();
            bool result = false;
            switch (param2)
            {
                case _EqualType.Equal:
                    result = curValue == param1; break;
                case _EqualType.Greater:
                    result = curValue > param1; break;
                case _EqualType.Less:
                    result = curValue < param1; break;
                case _EqualType.Greater_Equal:
                    result = curValue >= param1; break;
                case _EqualType.Less_Equal:
                    result = curValue <= param1; break;
                case _EqualType.NotEqual:
                    result = curValue != param1; break;
            }
            Log.Info($"回合移动格子数条件:  目标值 = {param1},当前值 = {curValue},比较类型 = {GetEqualTypeChinese(param2)},结果 = {result}");
            return result;
        }

        /// <summary>
        /// Gives the display label for each comparison type for the move-count log; any value not
        /// listed gets the fallback label.
        /// </summary>
        public static string GetEqualTypeChinese(_EqualType equalType)
        {
            switch (equalType)
            {
                case _EqualType.Equal:
                    return "等于";
                case _EqualType.Greater:
                    return "大于";
                case _EqualType.Greater_Equal:
                    return "大于等于";
                case _EqualType.Less:
                    return "小于";
                case _EqualType.Less_Equal:
                    return "小于等于";
                case _EqualType.NotEqual:
                    return "不等于";
                default:
                    return "未知";
            }
        }



    }




}
