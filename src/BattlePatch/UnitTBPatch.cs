/*
 * Keeps extra per-unit battle state that UnitTB itself lacks, with one UnitTBPatch per unit held
 * in a static dictionary. AddUnit must register a unit before any static accessor has an effect:
 * for an unregistered unit the getters return 0, false or null and the setters do nothing. Init
 * and ClearAllFlag reset the turn counters, allowances and attack records, while Dispose clears
 * every instance and empties the dictionary. Callers reach the state only through the static
 * methods, keyed by the UnitTB.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    public class UnitTBPatch : PatchBase<UnitTB>
    {
        /// <summary>
        /// 是否清除气劲
        /// </summary>
        private bool isClearMindEffect = false;
        /// <summary>
        /// 当前回合移动格子数 
        /// </summary>
        private int moveTileCount = 0;
        /// <summary>
        /// 我方回合开始时 数值重置
        /// </summary>
        private int shouZhuRemain = 1;
        /// <summary>
        /// 我方回合开始时 数值重置
        /// </summary>
        private int assitCounterRemain = 1;
        /// <summary>
        /// 我方回合开始时 数值重置
        /// </summary>
        private Dictionary<BattleActions, int> m_BattleActionsDic = new Dictionary<BattleActions, int>();
        /// <summary>
        /// 目标对象=》上一次被单位攻击的记录
        /// </summary>
        private Dictionary<UnitTB, AttackInstance> m_LastAttackDic = new Dictionary<UnitTB, AttackInstance>();
        /// <summary>
        /// 目标对象=》当前被单位攻击的记录
        /// </summary>
        private Dictionary<UnitTB, AttackInstance> m_CurrentAttackDic = new Dictionary<UnitTB, AttackInstance>();
        /// <summary>
        /// 用来保存当前攻击 可能触发追击的攻击记录
        /// 主要是为了解决同一个角色 同一个buff 给 攻击和追击各提供一次触发的功能
        /// </summary>
        private List<AttackInstance> curAttackInstances;

        /// <summary>
        /// 记录一下当前 被谁反击过
        /// 在反击阶段记录 在反击结束时清除
        /// </summary>
        private HashSet<UnitTB> curByCounterAttackUnits = new HashSet<UnitTB>();
        /// <summary>
        /// Construction leaves the field defaults in place; the per-turn values are taken from the
        /// unit only when Init runs.
        /// </summary>
        public UnitTBPatch(UnitTB target) : base(target)
        {
        }

        public override void Clear()
        {
            base.Clear();
            // curAttackInstances stays null until SetCurAttackInstances is called, hence the
            // null-conditional clear.
            curAttackInstances?.Clear();
        }

        public override void Init()
        {
            base.Init();
            ClearAllFlag();
        }

        public void ClearAllFlag()
        {
            isClearMindEffect = false;
            moveTileCount = 0;
            // Both allowances are reloaded from the unit's own per-turn values, not from the field
            // default of 1.
            shouZhuRemain = Target.GetShouZhuPerTurn();
            assitCounterRemain = Target.GetAssitCounterPerTurn();
            //攻击情况相关
            for (int i = 1000; i < 1009; i++)
            {
                // Zeroes the nine BattleActions keys with values 1000 through 1008 and so also
                // creates their entries; any other key keeps its value.
                m_BattleActionsDic[(BattleActions)i] = 0;
            }
            // Drops both attack records, so GetLastAttack and GetCurrentAttack return null for
            // every target until new attacks are recorded; the counterattacker set is left for
            // ClearByCounterAttackUnit.
            m_LastAttackDic.Clear();
            m_CurrentAttackDic.Clear();

        }
        public  ConditionNode GetCondition(int id)
        {
            // Conditions on the neigong list take precedence; the general list is searched only
            // when no neigong condition has the id, and null comes back when neither list has it.
            ConditionNode conditionNode = Target.unitNeigongConditionList.Find(x => { return x.m_iConditionID == id; });
            if (conditionNode == null)
            {
                conditionNode = Target.unitConditionList.Find(x => { return x.m_iConditionID == id; });
            }
            return conditionNode;
        }

        /// <summary>
        /// Holds one UnitTBPatch per registered unit, is shared by all static accessors, and is
        /// emptied only by Dispose.
        /// </summary>
        static Dictionary<UnitTB, UnitTBPatch> m_UnitTBPatchDic = new Dictionary<UnitTB, UnitTBPatch>();

        public static void AddUnit(UnitTB unit)
        {
            // A second AddUnit for the same unit logs an error and keeps the first instance with
            // its state.
            if (m_UnitTBPatchDic.ContainsKey(unit) == false)
            {
                UnitTBPatch unitTBPatch = new UnitTBPatch(unit);
                m_UnitTBPatchDic.Add(unit, unitTBPatch);
            }
            else
            {
                Log.Error($"{unit.unitName}重复添加补丁数据 UnitTBPatch");
            }
        }

        public static void Init(UnitTB unit)
        {
            // Does nothing for an unregistered unit.
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                unitTBPatch.Init();
            }
        }
        /// <summary>
        /// 尝试获取 UnitTBPatch 
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool TryGetUnitTBPatch(UnitTB unit, out UnitTBPatch unitTBPatch)
        {
            return m_UnitTBPatchDic.TryGetValue(unit, out unitTBPatch);
        }

        public static Traverse GetTraverse(UnitTB unit)
        {
            // A registered unit reuses the Traverse held by its patch; otherwise a new one is
            // built on every call.
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                return unitTBPatch.Traverse;
            }
            return Traverse.Create(unit);
        }

        public static void SetIsClearMindEffect(UnitTB unit, bool value)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                unitTBPatch.isClearMindEffect = value;
            }
        }
        public static bool GetIsClearMindEffect(UnitTB unit)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                return unitTBPatch.isClearMindEffect;
            }
            return false;
        }

        public static int GetMoveTileCount(UnitTB unit)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                return unitTBPatch.moveTileCount;
            }
            return 0;
        }
        public static void SetMoveTileCount(UnitTB unit, int num)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                unitTBPatch.moveTileCount = num;
            }
        }

        public static int GetBattleActions(UnitTB unit, BattleActions action)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                // A key that was never set returns 0, the same as an unregistered unit.
                if (unitTBPatch.m_BattleActionsDic.ContainsKey(action))
                {
                    return unitTBPatch.m_BattleActionsDic[action];
                }
            }
            return 0;
        }

        public static void SetBattleActions(UnitTB unit, BattleActions action, int value)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                // Creates the key when it is absent.
                unitTBPatch.m_BattleActionsDic[action] = value;
            }
        }


        public static void RecordLastAttack(UnitTB unit, UnitTB target, AttackInstance attack)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                // Keyed by target, so each new attack on the same target replaces the earlier
                // record.
                unitTBPatch.m_LastAttackDic[target] = attack;
            }
        }

        public static AttackInstance GetLastAttack(UnitTB unit, UnitTB target)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                if (unitTBPatch.m_LastAttackDic.ContainsKey(target))
                {
                    return unitTBPatch.m_LastAttackDic[target];
                }
            }
            return null;
        }

        public static void RecordCurrentAttack(UnitTB unit, UnitTB target, AttackInstance attack)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                // Kept apart from the last-attack record; both are keyed by target and overwrite
                // per target.
                unitTBPatch.m_CurrentAttackDic[target] = attack;
            }
        }

        public static AttackInstance GetCurrentAttack(UnitTB unit, UnitTB target)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                if (unitTBPatch.m_CurrentAttackDic.ContainsKey(target))
                {
                    return unitTBPatch.m_CurrentAttackDic[target];
                }
            }
            return null;
        }

        /// <summary>
        /// 设置救助剩余次数
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="num"></param>
        public static void SetShouZhuRemain(UnitTB unit, int num)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                unitTBPatch.shouZhuRemain = num;
            }
        }

        /// <summary>
        /// 获取救助剩余次数
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static int GetShouZhuRemain(UnitTB unit)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                // An unregistered unit reads 0, the same as having no allowance left.
                return unitTBPatch.shouZhuRemain;
            }
            return 0;
        }
        /// <summary>
        /// 设置攻助剩余次数
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="num"></param>
        public static void SetAssitCounterRemain(UnitTB unit, int num)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                unitTBPatch.assitCounterRemain = num;
            }
        }

        /// <summary>
        /// 获取攻助剩余次数
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static int GetAssitCounterRemain(UnitTB unit)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                return unitTBPatch.assitCounterRemain;
            }
            return 0;
        }

        /// <summary>
        /// 获取 当前攻击所能触发追击的数值记录
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static List<AttackInstance> GetCurAttackInstances(UnitTB unit)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                // Returns the stored list itself, which is null until a list has been set.
                return unitTBPatch.curAttackInstances;
            }
            return null;
        }

        /// <summary>
        /// 设置 当前攻击所能触发追击的数值记录
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static void SetCurAttackInstances(UnitTB unit, List<AttackInstance> data)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                // Stores the caller's list reference, so later changes to that list show here, and
                // Clear empties the caller's list too.
                unitTBPatch.curAttackInstances = data;
            }
        }

        /// <summary>
        /// 记录被反击的角色
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="byUnit"></param>
        public static void RecordByCounterAttackUnit(UnitTB unit, UnitTB byUnit)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                // Being a set, recording the same counterattacker twice keeps one entry.
                unitTBPatch.curByCounterAttackUnits.Add(byUnit);
            }
        }

        /// <summary>
        /// 清除被反击者
        /// </summary>
        /// <param name="unit"></param>
        public static void ClearByCounterAttackUnit(UnitTB unit)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                unitTBPatch.curByCounterAttackUnits.Clear();
            }
        }

        public static bool IsByCounterAttackUnit(UnitTB unit, UnitTB byUnit)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                return unitTBPatch.curByCounterAttackUnits.Contains(byUnit);
            }
            return false;
        }

        public static void Dispose()
        {
            // Each instance is cleared before the dictionary is emptied; afterwards no unit is
            // registered, so AddUnit is needed again before use.
            foreach (var item in m_UnitTBPatchDic)
            {
                item.Value.Clear();
            }
            m_UnitTBPatchDic.Clear();
        }

        public static void ClearAllFlag(UnitTB unit)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                unitTBPatch.ClearAllFlag();
            }
        }

        public static ConditionNode GetCondition(UnitTB unit, int id)
        {
            if (TryGetUnitTBPatch(unit, out var unitTBPatch))
            {
                // Also returns null for an unregistered unit, the same as for an id neither list
                // holds.
                return unitTBPatch.GetCondition(id);
            }
            return null;
        }
    }

}
