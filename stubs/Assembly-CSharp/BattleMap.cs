// Stand-in for the game (Assembly-CSharp.dll): the battle map, its tiles and the turn, unit and AI
// controllers. Plain data holders; the rules the plug-in replaces live in the plug-in.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum _TileState
{
    Default,
    Move,
}

public enum BattleControlState
{
    None,
    SetMove,
}

public partial class Tile : MonoBehaviour
{
    public UnitTB unit;
    public Vector3 pos;
    public int factionID;
    public bool bUnitOrder;
    public bool openForPlacement;
    public _TileState state;
    public List<Tile> neighbours = new List<Tile>();
    public List<UnitTB> AurasUnitList = new List<UnitTB>();

    private void OnTouchMouseEnter()
    {
    }

    public void SetUnit(UnitTB newUnit) => unit = newUnit;

    public void ClearUnit() => unit = null;

    public void SetState(_TileState newState) => state = newState;

    /// <summary>Each friend of the attacker listed on this tile is asked to assist it; the number that do.</summary>
    public int CheckTalentAssistAttack(UnitTB srcUnit, List<Tile> targetTileList, bool bShowLog)
    {
        int count = 0;
        foreach (UnitTB friend in AurasUnitList.Where(u => u != srcUnit && u.CheckFriendFaction(srcUnit.factionID)))
        {
            friend.assistTheUnit = srcUnit;
            count += friend.AssistAttack(targetTileList) ? 1 : 0;
        }
        return count;
    }

    public bool GetEffectPartAbsoluteBuff(_EffectPartType typePart, UnitTB tileUnit) => false;

    public bool GetEffectPartAbsoluteDebuff(_EffectPartType typePart, UnitTB tileUnit) => false;

    public UnitTB GetEffectPartUnit(_EffectPartType typePart) => null;

    public float GetEffectPartValue(_EffectPartType typePart, UnitTB tileUnit, int iRange = 0, bool bWithUnit = true) => 0f;

    public float GetEffectPartValuePercent(_EffectPartType typePart, UnitTB tileUnit, int iRange = 0, bool bWithUnit = true) => 0f;

    public List<string> GetEffectValue(_EffectPartType typePart) => new List<string>();

    public float GetTalentDamagePercent(UnitTB tileUnit) => 0f;
}

public partial class GridManager : MonoBehaviour
{
    public static GridManager instance;

    private List<Tile> allTiles = new List<Tile>();

    private void Awake() => instance = this;

    public void AddTile(Tile tile) => allTiles.Add(tile);

    public static bool AllPlaceableTileOccupied() => instance.allTiles.Where(t => t.openForPlacement).All(t => t.unit != null);

    public Tile GetTile(int tileIndex) => tileIndex >= 0 && tileIndex < allTiles.Count ? allTiles[tileIndex] : null;

    /// <summary>Steps between two tiles along the neighbour links; -1 when they are not linked.</summary>
    public static int Distance(Tile tile1, Tile tile2)
    {
        if (tile1 == null || tile2 == null)
        {
            return -1;
        }
        var seen = new HashSet<Tile> { tile1 };
        var ring = new List<Tile> { tile1 };
        for (int distance = 0; ring.Count > 0; distance++)
        {
            if (ring.Contains(tile2))
            {
                return distance;
            }
            ring = ring.SelectMany(t => t.neighbours).Where(seen.Add).ToList();
        }
        return -1;
    }

    public static List<Tile> GetTilesWithinRange(Tile rootHT, int range) => GetTilesWithinRange(rootHT, 1, range);

    /// <summary>The tiles whose distance from rootHT lies in rangeMin..rangeMax.</summary>
    public static List<Tile> GetTilesWithinRange(Tile rootHT, int rangeMin, int rangeMax)
    {
        var result = new List<Tile>();
        var seen = new HashSet<Tile> { rootHT };
        var ring = new List<Tile> { rootHT };
        for (int distance = 1; distance <= rangeMax && ring.Count > 0; distance++)
        {
            ring = ring.SelectMany(t => t.neighbours).Where(seen.Add).ToList();
            if (distance >= rangeMin)
            {
                result.AddRange(ring);
            }
        }
        return result;
    }

    public static List<Tile> GetTileInLine(Tile origTile, Tile dirTile, int range) => new List<Tile> { dirTile };

    public static List<Tile> GetTileInCone60(Tile origTile, Tile dirTile, int range) => new List<Tile> { dirTile };

    public static List<Tile> GetTileInFan1(Tile origTile, Tile dirTile, int range) => new List<Tile> { dirTile };

    public Tile GetFactionTile(int factionID) => allTiles.Find(t => t.factionID == factionID && t.unit == null);

    public Tile GetNoUnitOnTileByName(string strName) => allTiles.Find(t => t.name == strName && t.unit == null);

    public static void Select(Tile tile)
    {
    }

    public static void AISelect(Tile tile)
    {
    }

    public static void Deselect()
    {
    }

    public static void ClearHostileList()
    {
    }
}

public partial class Faction
{
    public int factionID;
    public int currentTurnID;
    public bool allUnitMoved;
    public List<UnitTB> allUnitList = new List<UnitTB>();
    public List<int> unitYetToMove = new List<int>();
}

public partial class PlayerUnits
{
    public int factionID;
    public List<UnitTB> starting = new List<UnitTB>();

    public PlayerUnits(int factionID)
    {
        this.factionID = factionID;
    }
}

public partial class UnitControl : MonoBehaviour
{
    public static UnitControl instance;
    public static int activeFactionCount = 1;

    public List<UnitTB> allUnits = new List<UnitTB>();
    public List<Faction> allFactionList = new List<Faction>();
    public List<PlayerUnits> playerUnitsList;

    private void Awake() => instance = this;

    public bool IsFactionAllUnitPlaced() => false;

    public UnitTB FindUnit(int iUnitID) => allUnits.Find(u => u.iUnitID == iUnitID);

    /// <summary>The player's starting units not yet put on a tile.</summary>
    public static List<UnitTB> GetUnplacedUnit() => instance.playerUnitsList == null ? new List<UnitTB>() : instance.playerUnitsList.SelectMany(p => p.starting).Where(u => u.occupiedTile == null).ToList();

    /// <summary>Which unplaced unit the placement screen shows.</summary>
    public static int GetUnitPlacementID() => instance.unitPlacementID;

    public int unitPlacementID;

    public static List<UnitTB> GetAllUnit() => instance.allUnits;

    public static List<UnitTB> GetAllFriend(int factionID) => instance.allUnits.FindAll(u => u.CheckFriendFaction(factionID));

    public static List<UnitTB> GetAllHostile(int factionID) => instance.allUnits.FindAll(u => !u.CheckFriendFaction(factionID));

    public static Faction GetFaction(int factionID) => instance.allFactionList.Find(f => f.factionID == factionID);

    public static Faction GetFactionInTurn(int factionID) => GetFaction(factionID);

    public static bool IsFactionFirstAction(int factionID) => false;

    /// <summary>The unit has taken its turn: it leaves its faction's list of units yet to move.</summary>
    public static void MoveUnit(UnitTB unit)
    {
        Faction faction = GetFaction(unit.factionID);
        faction?.unitYetToMove.Remove(faction.allUnitList.IndexOf(unit));
    }

    public static void OneMoreMoveUnit(UnitTB unit)
    {
    }
}

public partial class GameControlTB : MonoBehaviour
{
    public static GameControlTB instance;
    public static int roundCounter;
    public static int turnID;
    public static bool battleEnded;
    public static bool actionInProgress;
    public static bool enableCounterAttack = true;
    public static bool enableFogOfWar;

    public List<int> playerFactionID = new List<int> { 0 };

    private void Awake() => instance = this;

    public static int victoryFactionID = -1;

    public static void BattleEnded(int vicFactionID)
    {
        battleEnded = true;
        victoryFactionID = vicFactionID;
    }

    public static void MoveToNextTurn()
    {
    }

    public static void OnNewRound() => _OnNewRound();

    public static void _OnNewRound() => roundCounter++;

    public static bool ActionCommenced()
    {
        actionInProgress = true;
        return true;
    }

    public static bool IsActionInProgress() => actionInProgress;

    public static bool IsCounterAttackEnabled() => enableCounterAttack;

    public static bool EnableFogOfWar() => enableFogOfWar;

    public static int GetPlayerFactionID() => instance.playerFactionID[0];

    public static void LockUnitSwitching()
    {
    }
}

public partial class AIManager : MonoBehaviour
{
    public static AIManager instance;

    public bool unitInAction;
    public float delayBetweenUnit = 0.5f;

    private void Awake() => instance = this;

    public static void AIRoutine(int factionID)
    {
    }

    public void EndTurn()
    {
    }

    private List<Tile> WalkableTiles(UnitTB unit) => GridManager.GetTilesWithinRange(unit.occupiedTile, 0, unit.GetMovePerTurn()).Where(t => t.unit == null || t.unit == unit).ToList();

    private void NoActionForUnit(UnitTB unit)
    {
        unitInAction = false;
    }
}

public static partial class AStar
{
    public static List<Tile> SearchWalkableTile2(Tile origin, Tile target, int factionID, float flyOnGrass) => new List<Tile> { origin, target };
}

public partial class BattleField
{
}

public partial class BattleAreaNode
{
    public int m_iID;
    public List<BattleJoinCharacterNode> m_TeamList = new List<BattleJoinCharacterNode>();
    public List<BattleJoinCharacterNode> m_EnemyList = new List<BattleJoinCharacterNode>();
}

public partial class BattleJoinCharacterNode
{
    public int m_iCharID;
    public int m_iFaction;
    public int m_iTile;
    public int m_iTurn;
}

namespace Heluo.Wulin
{
    public partial class AnimationEventTrigger : MonoBehaviour
    {
        private void _HitTargetApplyCondition(AttackInstance aInst, string strName, List<int> conditionIDList)
        {
        }

        /// <summary>The skill's hit event, without the animation: each target is hit at once.</summary>
        public void PlaySkill(int iSkillID, List<AttackInstance> TileList)
        {
            foreach (AttackInstance aInst in TileList)
            {
                aInst.srcUnit.HitTarget(aInst.targetUnit, aInst);
                _HitTargetApplyCondition(aInst, aInst.unitAbility.name, aInst.unitAbility.chainedAbilityIDList);
            }
        }
    }
}
