// Stand-in for the game (Assembly-CSharp.dll): battle units, abilities and the battle enums.
using System.Collections.Generic;

namespace Heluo.Wulin
{
    public enum WeaponType
    {
        None,
        Sword,
        Blade,
        Arrow,
        Fist,
        Pike,
        Rod,
        Whip,
        Short,
        拳掌 = Fist,
        枪法 = Pike,
        陷阱 = 10,
    }
}

public partial class CharacterData
{
    public enum PropertyType
    {
        None,
        STR = 1,
        INT = 3,
        ATTACK = 10,
        AmsArmor = 12,
        WeaponDmg = 14,
    }
}

public partial class BattleControl
{
    public static BattleControl instance = new BattleControl();

    public int m_iDLCLevelID;

    public int GetDLCLevelID() => m_iDLCLevelID;
}


public enum _EffectPartType
{
    None,
    DEFENSE,
    DAMAGE_REDUCE,
}

public enum _EffectAccumulateType
{
    None,
}

public enum _AttackType
{
    None,
}

public enum _ConditionType
{
    State,
    Item,
    BUFF,
    FRENZY,
    GOD,
    POSITIVE,
    PERIODRECOVERY = 8,
    BUFF_HP_CHANGE,
}

public partial class UnitAbility
{
    public int ID;
    public string name;
}

public static partial class AbilityManagerTB
{
    public static List<UnitAbility> unitAbilityList = new List<UnitAbility>();
}
