using HarmonyLib;
using Z_XiakePre_Pllugin.Design;

namespace Z_XiakePre_Pllugin.Common
{
    /// <summary>
    /// Extra effect kinds grouped by numeric band: plain kinds from 1000, per-turn ones from 2000,
    /// chances from 3000, triggers from 10000. Existing values must stay fixed, since unnumbered
    /// members count up from the previous one.
    /// </summary>
    public enum _EffectPartTypeEx
    {
        MaxHP = 0x32,
        MaxSP,
        ShouZhu = 0x3e8,
        XianZhi,
        BuPo,
        XinYan,
        /// <summary>
        /// Set explicitly to 1004, so this band runs 1004 to 1021 after the four members above.
        /// </summary>
        AssistCounter = 0x3ec,
        Simulate,
        AbsorbEffect,
        ReduceSkillCD,
        ZhaoJia,
        RandomDblAttack,
        AbsorbHP,
        AbsorbSP,
        AbilitySpCost,
        RemoveBuff,
        Treatment,
        Stealth,
        AbilityRange,
        SpRecovery,
        AddAbility,
        Transform,
        ImmunitySpDebuff,
        PreemptiveAttack,
        ShouZhuPerTurn = 0x7d0,
        XianZhiPerTurn,
        /// <summary>
        /// Pinned to 2004 to line up with AssistCounter at 1004, leaving 2002 and 2003 unused.
        /// </summary>
        AssistCounterPerTurn = 0x7d4,
        ShouZhuChance = 0xbb8,
        Drunk = 0xfa0,
        StateBuffStack = 0x1388,
        MoveTileCount,
        RemoveOnHitBuffTimes,
        /// <summary>
        /// Battle triggers run from 10000 upward; inserting a member here shifts every later
        /// trigger's value.
        /// </summary>
        BeforeAttackFromBack = 0x2710,
        BeforeAttackFromSide,
        BeforeAttackFromFace,
        BeforeAttack,
        BeforeDefendFromBack,
        BeforeDefendFromSide,
        BeforeDefendFromFace,
        BeforeDefend,
        AfterAttackFromBack,
        AfterAttackFromSide,
        AfterAttackFromFace,
        AfterAttack,
        AfterDefendFromBack,
        AfterDefendFromSide,
        AfterDefendFromFace,
        AfterDefend,
        BeforeCritical,
        BeforeBeCritical,
        AfterBeCritical,
        AfterCounter,
        BeforeBeCounter,
        AfterBeCounter,
        BeforeDodge,
        BeforeBeDodge,
        AfterBeDodge,
        AfterDeath,
        AfterDeath_Range_All,
        AfterDeath_Range_Friendly,
        AfterDeath_Range_Enemy,
        AfterFriendlyDeath,
        AfterEnemyDeath,
        AfterUnitDeath,
        JoinBattle,
        BeginBattle,
        BeginRound,
        EndRound,
        BeginFactionTurn,
        EndFactionTurn,
        BeforeProtect,
        AfterProtect,
        LastOneUnit,
        BeforeDefendSameWeaponType,
        AfterBuffAdd,
        NoMove,
        RangeTrigger_FixRangeRandomTarget,
        AfterCritical,
        BeforeNotCounterAttack,
        AftereNotCounterAttack,
        BeforeCounter,
        AfterDodge,
        BeforeUseAbility,
        AfterUseAbility,
        BeforeHeal,
        AfterHeal,
        BeforeBeHeal,
        AfterBeHeal,
        BeforeUseDamageAbility,
        AfterUseDamageAbility,
        BeforeUseHealAbility,
        AfterUseHealAbility,
        RandomTarget,
        RangeTrigger_DiffRangeDiffEffect_Cover,
        RangeTrigger_DiffRangeDiffEffect_Add,
        AfterKill,
        ConditionTrigger,
        Condition,
        AfterHpReduce,
        OnBuffAdd,
        OnBuffRemove,
        OnBattleEnd,
        OnLeaveBattle,
        OnInternalForceShield,
        /// <summary>
        /// Set to 19999 as the upper bound of the trigger band.
        /// </summary>
        TriggerEnd = 0x4e1f,
        AddBuff2LowestHpUnit = 0x4e20,
        RefreshAbilityRange,
        BeginStatisticsSpReduce,
        NeigongInitAddBuff,
        /// <summary>
        /// Pinned to 2004, the same value as AssistCounterPerTurn, so the two names compare equal.
        /// </summary>
        ClearBeAttackDamage = 2004,
        CompaeHpPer_SpPer = 0x7530,
    }
}
