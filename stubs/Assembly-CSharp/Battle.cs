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
