namespace Z_XiakePre_Pllugin.Common
{
    public enum _AttackTypeEx//技能打击类型
    {
        /// <summary>
        /// Same numbers as attack types 4 to 6 in TriggerConditionType.AttackType.
        /// </summary>
        Skill_AssistCounterAttack = 4,//协同反击
        Skill_RandomDoubleAttack=5,//随机2连击
        Skill_ShouZhuAttack = 6,//守株待兔
    }
}
