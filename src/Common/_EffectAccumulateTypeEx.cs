/*
 * Codes for the quantity an effect value is scaled by. They cover own lost, maximum and current HP
 * and SP, and counts of nearby friends, enemies, males and females. Others cover movement,
 * distance and buff stacks, the target's HP and SP figures, and debuff counts. Some count
 * abilities or defence per weapon, or track SP shield and damage totals. From 100 on, the codes
 * compare the user with the target. Combine stands apart at 10000.
 */
namespace Z_XiakePre_Pllugin.Common
{
    public enum _EffectAccumulateTypeEx
    {
        /// <summary>
        /// 已损失HP
        /// </summary>
        LoseHPPer = 11,
        /// <summary>
        /// 已损失SP 
        /// </summary>
        LoseSPPer = 12,
        /// <summary>
        /// 最大HP
        /// </summary>
        MaxHP = 13,
        /// <summary>
        /// 最大SP
        /// </summary>
        MaxSP = 14,
        /// <summary>
        /// The _Target codes at 51 and 53 to 55 are target-side versions of these four nearby-unit
        /// counts.
        /// </summary>
        AroundFriend = 15,
        AroundEnemy = 16,
        AroundMale = 17,
        AroundFemale = 18,
        Move = 19,
        Distance = 20,
        StackBuff = 21,
        SelfStackBuffEffectValue = 22,
        EnemyStackBuffEffectValue = 23,
        TargetHp = 24,//效果目标生命
        TargetSp = 25,//效果目标灵气
        TargetMaxHp = 26,
        TargetMaxSp = 27,
        TargetLoseHp = 28,
        TargetLoseSp = 29,
        LoseHp = 30,
        LoseSp = 31,
        Hp = 32,
        Sp = 33,
        TotalCostSp = 34,
        DodgeChance = 35,
        Damage_TargetMaxHp = 36,
        CurrentAbilityUserCostSp = 37,
        DebuffCount = 38,
        TargetDebuffCount = 39,
        LastAttackDamage_SameTarget = 40,
        AbilityNum = 41,
        BladeAbilityNum = 42,
        SwordAbilityNum = 43,
        ArrowAbilityNum = 44,
        FistAbilityNum = 45,
        GasAbilityNum = 46,
        RopeAbilityNum = 47,
        WhipAbilityNum = 48,
        PikeAbilityNum = 49,
        Move_All_Per = 50,
        AroundFriend_Target = 51,
        CurrentAttackDamage_CounterTarget = 52,
        AroundEnemy_Target = 53,
        AroundMale_Target = 54,
        AroundFemale_Target = 55,
        CurrentStatisticsSpReduce = 56,
        DefSword = 57,
        DefBlade = 58,
        DefArrow = 59,
        DefFist = 60,
        DefGas = 61,
        DefRope = 62,
        DefWhip = 63,
        DefPike = 64,
        SpShieldDamage = 65,
        /// <summary>
        /// Damage taken from the start of the battle up to the current round.
        /// </summary>
        TotalBeAttackDamage = 66,//战斗开始到当前轮受到的伤害值
        /// <summary>
        /// The comparison block starts at 100, so codes 67 to 99 are unassigned.
        /// </summary>
        CompareTargetMaxHp = 100,
        CompareTargetMaxSp = 101,
        CompareTargetHp = 102,
        CompareTargetSp = 103,
        CompareTargetMove = 104,
        CompareTargetHitRate = 105,
        CompareTargetCriticalRate = 106,
        CompareTargetDodgeRate = 107,
        CompareTargetCounterRate = 108,
        CompareTargetDefCriticalRate = 109,
        CompareTargetDefCounterRate = 110,
        CompaeHpPer_SpPer = 111,
        Combine = 10000,
    }
}
