// Stand-in for the game (Assembly-CSharp.dll): battle units, abilities and the battle enums.
using System.Collections.Generic;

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
