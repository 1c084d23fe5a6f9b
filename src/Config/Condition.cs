/*
 * Declares two enums: the kinds of condition a config entry can name, covering skills, titles,
 * equipment, team members, NPCs and level, and a set of comparison operators.
 */
using FileHelpers;

namespace Z_XiakePre_Pllugin.Config
{
    public enum ConditionType
    {
        //内功练成
        Neigong_Running,
        Neigong_Learned,

        //功法练成
        Routine_InUse,
        Routine_Learned,

        //称号
        Title_InUse,
        Title_Own,

        //武器
        Weapen,

        //防具
        Armor,

        //饰品
        Accessories,
        
        //队伍中成员
        TeamMate,

        //特定npc
        Npc,

        //角色等级
        Level
    }

    /// <summary>
    /// Members take the default values zero through three in declared order.
    /// </summary>
    public enum Operator
    {
        GreaterThen,
        Equal,
        LessThen,
        NotEqual
    }
}
