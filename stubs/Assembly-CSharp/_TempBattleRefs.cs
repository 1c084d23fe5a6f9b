// Stand-in for the game (Assembly-CSharp.dll): placeholders for the battle members that the
// screens name, until the battle stand-in (Battle.cs, UnitTB.cs, ...) brings them; to be merged
// there. Values and bodies are placeholders.
using System.Collections.Generic;
using UnityEngine;

public enum _EffectType
{
    None,
    POSITIVE,
    NEGATIVE,
    DEBUFF,
    DEBUFF_2,
}

/// <summary>The two screens name each target type differently (same tooltip string each).</summary>
public enum _AbilityTargetType
{
    ENEMY_UNIT,
    ENEMY = ENEMY_UNIT,
    FRIENDLY_UNIT,
    ALLY = FRIENDLY_UNIT,
    ANY_UNIT,
    BOTH = ANY_UNIT,
    ANY_TILE,
    WALL = ANY_TILE,
    NEARBY_ENEMY_UNIT,
    TILE = NEARBY_ENEMY_UNIT,
}

/// <summary>The two screens name each target area differently (same tooltip string each).</summary>
public enum _TargetArea
{
    DENSITY,
    CIRCLE = DENSITY,
    UNIT_RANGE,
    LINE = UNIT_RANGE,
    HORIZONTAL_UNIT,
    CROSS = HORIZONTAL_UNIT,
    VERTICAL_UNIT,
    RANGE = VERTICAL_UNIT,
}

public partial class UnitAbility
{
    public List<int> chainedAbilityIDList = new List<int>();
    public _EffectType effectType;
    public _AbilityTargetType targetType;
    public _TargetArea targetArea;
    public int range;
    public int aoeRange;
    public bool requireTargetSelection;
    public int cooldown;
    public int cdDuration;
}

public partial class ConditionNode
{
    public string m_strName;
    public string m_strDesp;
    public string m_strIconName;
    public _ConditionType m_iCondType;
}

public partial class UnitTB
{
    public string unitName;
    public int fullHP;
    public int fullSP;
    public NeigongNewDataNode unitNeigong;
    public Texture2D iconTalk;
    public List<UnitAbility> unitAbilityList = new List<UnitAbility>();

    public int GetAbilityDamage(UnitAbility ability) => 0;

    public int GetAbilityCost(UnitAbility ability, bool bShow) => 0;

    public List<ConditionNode> GetAllCondition() => new List<ConditionNode>();

    public float GetEffectPartValuePercent(_EffectPartType type) => 0f;
}

public partial class PlayerUnits
{
    public List<UnitTB> starting = new List<UnitTB>();
}

public partial class UnitControl
{
    public static UnitControl instance = new UnitControl();
    public List<PlayerUnits> playerUnitsList = new List<PlayerUnits>();

    public static List<UnitTB> GetUnplacedUnit() => new List<UnitTB>();

    public static int GetUnitPlacementID() => -1;
}

public partial class GridManager
{
    public static bool AllPlaceableTileOccupied() => false;
}

public partial class BattleAbility
{
    public Dictionary<int, ConditionNode> m_ConditionNodes = new Dictionary<int, ConditionNode>();

    public ConditionNode GetConditionNode(int id) => m_ConditionNodes.TryGetValue(id, out ConditionNode node) ? node : null;
}

public partial class TeamExploits
{
    public int iUnitID;
}

public partial class BattleControl
{
    public BattleAbility m_battleAbility = new BattleAbility();
    public List<TeamExploits> m_teamExploitsList = new List<TeamExploits>();
    public int m_iVictoryFactionID = -1;

    public void EndBattle(int iVictoryFactionID)
    {
        m_iVictoryFactionID = iVictoryFactionID;
    }
}

namespace Heluo.Wulin
{
    public static partial class Game
    {
        public static BattleControl g_BattleControl => BattleControl.instance;
        public static AssetBundle g_BigHeadBundle = new AssetBundle();
    }
}
