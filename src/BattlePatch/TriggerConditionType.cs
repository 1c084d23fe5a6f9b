namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// Order fixes the integer values, so insert new entries only at the end.
    /// </summary>
    public enum TriggerConditionType
    {
        None,
        Probability,// 概率触发
        TurnNumberOfDefend_Equal,//回合数等于
        AttackType, // 打击类型     /技能打击类型 1=单体或协同 2=绘制范围 3=横轴 4=协同反击 5=随机二连击 6=守株待兔
        SameTarget_LastAttack, // 与上一次目标相同
        MoveTileCount, // 移动格数触发
        AccHpReduce_Per, // 累计减少生命百分比
        NormalAttack_Per, // 发动普通攻击
        Attack_Per, // 发动攻击
        Defend_Per, // 发动防御
        Hp_Low, // 血量小于
        Sp_Low, // 内力小于
        CD,//冷却时间
        WeaponType,//武器类型
        BuffStackNum,//增益类型buff层数
        AbilityEffectType,//技能效果类型
    }
}
