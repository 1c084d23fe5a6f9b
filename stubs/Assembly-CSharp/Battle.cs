// Stand-in for the game (Assembly-CSharp.dll): battle units, abilities and the battle enums.
using System.Collections;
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
        ATTACK_RATE = 10,
        AmsArmor = 12,
        WeaponDmg = 14,
        ClearCD = 15,
        Vibration = 16,
        MoveFlower = 17,
        DamageAbsorbToSP = 18,
    }
}

public partial class TeamExploits
{
    public int iUnitID;
}

public partial class BattleTriggerClip
{
    public int m_iTriggerValue1;
    public int m_iTriggerValue2;
    public int m_iTriggerValue3;
    public int m_iNextID;
}

public partial class BattleControl
{
    public static BattleControl instance = new BattleControl();

    public int m_iDLCLevelID;
    public BattleAbility m_battleAbility = new BattleAbility();
    public List<TeamExploits> m_teamExploitsList = new List<TeamExploits>();
    public int m_iVictoryFactionID = -1;

    /// <summary>Closes the battle with its winner.</summary>
    public void EndBattle(int iVictoryFactionID)
    {
        m_iVictoryFactionID = iVictoryFactionID;
        GameGlobal.m_bBattle = false;
    }

    public int GetDLCLevelID() => m_iDLCLevelID;

    /// <summary>Puts the clip's unit (value1) of faction value2 on tile value3 of the battle.</summary>
    private IEnumerator _AddBackupUnit(BattleTriggerClip clip)
    {
        var unit = GenerateBattleUnit(clip.m_iTriggerValue1);
        if (unit != null)
        {
            unit.factionID = clip.m_iTriggerValue2;
            unit.occupiedTile = GridManager.instance.GetTile(clip.m_iTriggerValue3);
            unit.occupiedTile?.SetUnit(unit);
            UnitControl.instance.allUnits.Add(unit);
        }
        yield break;
    }

    /// <summary>Makes a unit for each team member; the placement puts them on tiles.</summary>
    private void BuildBattleMap(BattleField bf, BattleAreaNode ban)
    {
        foreach (CharacterData member in Heluo.Wulin.TeamStatus.m_Instance.GetTeamMemberList())
        {
            GenerateBattleUnit(member.iNpcID, member);
        }
    }

    /// <summary>
    /// A unit on a new object for the character (the given one, else the NPC table's), with the
    /// abilities of its routines in use; null when there is none.
    /// </summary>
    public UnitTB GenerateBattleUnit(int iUnitID, CharacterData dlcCharacterData = null)
    {
        CharacterData data = dlcCharacterData ?? NPC.m_instance.GetCharacterData(iUnitID);
        if (data == null)
        {
            return null;
        }
        UnitTB unit = new UnityEngine.GameObject("Unit" + iUnitID).AddComponent<UnitTB>();
        unit.iUnitID = iUnitID;
        unit.characterData = data;
        unit.HP = unit.fullHP = data.iMaxHp;
        unit.SP = unit.fullSP = data.iMaxSp;
        unit.animationTB = unit.gameObject.AddComponent<UnitTBAnimation>();
        unit.animationTB.meleeAttackAniBody = unit.gameObject;
        unit.audioTB = unit.gameObject.AddComponent<UnitTBAudio>();
        foreach (NpcRoutine routine in data.RoutineList)
        {
            UnitAbility ability = routine.bUse ? AbilityManagerTB.GetUnitAbility(routine.iSkillID) : null;
            if (ability != null)
            {
                unit.abilityIDList.Add(ability.ID);
                unit.unitAbilityList.Add(ability);
            }
        }
        return unit;
    }

    private void LoadEnd()
    {
    }

    public int m_iBattleID;

    public void StartBattle(int iBattleID) => m_iBattleID = iBattleID;
}


// The plug-in's files were written against several game versions and name some values under
// more than one name; names on one line share one value. Values past the game's own range are the
// plug-in's (src/Common/*Ex.cs) and carry the same number here.
public enum _EffectPartType
{
    None = 0,
    HP = 1, AddHP = 1,
    SP = 2, AddSP = 2, MP = 2,
    AddHpAndSp = 3,
    DamageReductPercent = 4,
    DAMREDUCE = 4, DAMAGE_REDUCE = 4,
    DEFENSE = 6,
    AddInnerPower = 5,
    DamageModify = 7,
    Protect = 8, BlockAttackNum = 8,
    DistanceAvoid = 9,
    Blind = 10,
    InternalForceShield = 11,
    Wait_DeadOrLeave_Remains_12 = 12,
    DeadOrLeave_Remains_13 = 13,
    Neigong = 14,
    DenyCounterAssist = 17,
    CounterSoulRate = 18,
    SkillUnavailableAdvancedAlternativeSkill = 19,
    ClearItsOwnDebuff = 20, RemoveDebuff = 20,
    ImmobilityBasicAttack = 21,
    ForceFailCounter = 22,
    ForceSuccessCounter = 23,
    ForceFailCritical = 24,
    ForceSuccessCritical = 25,
    ForceFailHit = 27,
    ForceSuccessHit = 28,
    DoubleBeCriticalDamage = 30,
    HealthRisesByDamage = 31,
    SPRisesByDamage = 32,
    StealDamageAndSkillCounterAttack = 33,
    AddFixed = 34,
    BindFriend = 35,
    BindTarget = 36,
    SummonTrapCount = 37,
    AIBindAttackType = 38,
    IndKillable = 39,
    OnlyOneX_40 = 40,
    UseWeaponDefend_41 = 41,
    RecoverySkill = 42,
    NotMove_43 = 43,
    AttackTypePhysics = 44,
    CreateOrGetTalent_WhenUnitHitTarget = 45,
    ExecutionTileEnergy = 46,
    Critical = 47,
    BeforeCounterAttack = 48,
    Leave = 49,
    // Past the game's own range (0-49): the plug-in's values.
    AddMaxHp = 50,
    AddMaxSp = 51,
    Poison = 1006,
    HpHeal = 1010,
    BebleedingInnerPower = 1011,
    RemoveBuff = 1013,
    Stealth = 1015,
    AddAbility = 1018,
    TransformTo = 1019,
    AddStateBuffStack = 5000,
    RemoveOnHitBuffTimes = 5002,
    BeforeAttack = 10003,
    BeforeDefend = 10007,
    AfterAttack = 10011,
    Defend = 10015,
    BeforeCritical = 10016,
    AttackerBeforeCritical = 10017,
    AfterBeCritical = 10018,
    AfterCounterAttack = 10019,
    BeforeBeCounterAttack = 10020,
    AfterBeCounterAttack = 10021,
    DodgeBeforeAttack = 10022,
    DodgeBeforeHit = 10023,
    MissAttack = 10024,
    Death = 10025,
    WhenStartBattle = 10033,
    RoundStart = 10034,
    RoundEndAfter = 10035,
    MyTurn = 10036,
    TurnEnd = 10037,
    BeforeProtectionOther = 10038,
    ProtectOther = 10039,
    UseTactics = 10051,
    ImplementHealEng = 10052,
    ImplementHeal = 10053,
    BeImplementHealEng = 10054,
    BeImplementHeal = 10055,
    UseHealingSkillsOrMagic = 10059,
    OnInternalForceShield = 10071,
    BattleEnd = 10069,
    LeaveBattle = 10070,
    UpdateAbility = 20001,
    BattleActions = 20002,
    RecordNumberOfHpReduced = 20004,
}

public enum _EffectAccumulateType
{
    Integer = 0,
    Normal = 1,
    Absolute = 2,
    AurasBuff = 3, InvokedAuras = 3,
    AurasDebuff = 4,
    AurasAbsoluteBuff = 5, AbsoluteAuras = 5,
    AurasAbsolute = 6, AbsoluteAurasFriend = 6,
    AurasAbsoluteDebuff = 7,
    Range = 8,
    CurrentAndLimit = 9,
    // The plug-in names these only together, in its list of types worked out from live battle
    // state that an inner art's trigger skips.
    DynamicModifyDefense = 10, ColosDirection = 10, SelfTeamMaxWeaponAttackCount = 10, SelfTeamMaxWeaponDefenceCount = 10,
    NearDifferentFactionCount = 10, SelfHpRate = 10, SelfSpRate = 10,
    // Past the game's own range (0-10): the plug-in's values.
    HPReduction_AddSp = 11,
    SPReduction_AddHp = 12,
    TotalHPPer = 13,
    TotalSPPer = 14,
    AroundFriend = 15,
    AroundEnemy = 16,
    AroundMale = 17,
    AroundFemale = 18,
    MoveTileCount = 19,
    RangeFromTarget = 20,
    TargetConditionCount = 21,
    DerivedFromConditionBuff = 23,
    TargertHPPer = 24,
    TargertSPPer = 25,
    TargertFullHPPer = 26,
    TargertFullSPPer = 27,
    SrcTargetSPReduction = 29,
    AddHP_PerSpReduction = 30,
    AddSP_PerHpReduction = 31,
    SPPer_AddHp = 32,
    HPPer_AddSp = 33,
    SPCostPer = 34,
    DodgeRatePer = 35,
    AttackDamagePer = 36,
    CurrentAbilityUserCostSp = 37,
    DebuffCount = 38,
    TargetDebuffCount = 39,
    LastAttackDamage = 40,
    WeaponFliedNum = 44,
    CharacterStatus = 50,
    AroundFriend_Src = 51,
    CurrentAttackDamage = 52,
    MitigationForcedDemolishedPer = 65,
    HPReductionPer = 66,
    HitRateDifference = 105,
    CompaeHpPer_SpPer = 111,
}

public enum _AttackType
{
    Normal = 0, Skill = 0,
    Counter = 1,
    Dbl = 2,
    Assist = 3,
    // 4 to 6 are the plug-in's (_AttackTypeEx); its counter-in-turn attack is named here too.
    TurnOverAttack = 4,
    Cooperate = 7,
    Magic = 8,
    Move = 9,
    Out = 10,
    Special = 11,
}

public enum _ConditionType
{
    InstantBuff = 0, Remove = 0, Self = 0, BUFF = 0, POSITIVE = 0,
    InstantDeBuff = 1, RemoveDebuff = 1,
    LongTurnBuff = 2, Normal = 2, Global = 2, Passive = 2, OnAttacking = 2, FRENZY = 2, PERIODRECOVERY = 2,
    LongTurnDeBuff = 3, Absolute = 3, Invisible = 3,
    StateBuff = 4, State = 4, Special = 4, GOD = 4, BUFF_HP_CHANGE = 4,
    StateDeBuff = 5, Item = 5, DontCare = 5,
    // Past the game's own range (0-5): the plug-in's values (_ConditionTypeEx).
    StackStateBuff = 6,
    StackStateDeBuff = 7,
}

public enum _EffectType
{
    Attack = 0, Hostile = 0, Normal = 0,
    Heal = 1,
    AttackAndBuff = 2, Both = 2, Special = 2,
    Friendly = 3,
    Toggle = 4,
    Absolute = 5,
    Item = 6,
    Other = 7,
    Magic = 8, MagicalAttack = 8,
    ArcaneSword = 9,
    // The two unit screens name these two types differently and treat each pair alike.
    POSITIVE = 10, DEBUFF = 10,
    NEGATIVE = 11, DEBUFF_2 = 11,
}

public enum _TargetArea
{
    Self,
    Circle, CIRCLE = 1, DENSITY = 1,
    Line, LINE = 2, UNIT_RANGE = 2,
    Cone,
    Fan,
    HORIZONTAL_UNIT, CROSS = 5,
    VERTICAL_UNIT, RANGE = 6,
}

public enum _AbilityTargetType
{
    Friendly, FRIENDLY_UNIT = 0, ALLY = 0,
    Hostile, ENEMY_UNIT = 1, ENEMY = 1,
    All, ANY_UNIT = 2, BOTH = 2,
    ANY_TILE, WALL = 3,
    NEARBY_ENEMY_UNIT, TILE = 4,
}

public enum _OverlayType
{
    Buff = 1,
    BuffAura = 2,
    ClearCD = 6,
    Shock = 7,
    Exhaust = 8,
    OutOfAP = 9,
    ParentedUI = 18,
}

public enum _EqualType
{
    Equal,
    Greater,
    Less,
    Greater_Equal,
    Less_Equal,
    NotEqual,
}

public partial class Effect
{
    public _EffectType effectType;
    public int countTillNextTurn;
}

public partial class UnitAbility : Effect
{
    public int ID;
    public string name;
    public string iconName;
    public int factionID;
    public int cost;
    public int cooldown;
    public int cdDuration;
    public int useCount;
    public int range;
    public int aoeRange;
    public int damageMin;
    public int damageMax;
    public int skillID;
    public bool bItemSkill;
    public bool requireTargetSelection;
    public _TargetArea targetArea;
    public _AbilityTargetType targetType;
    public List<int> skillIDList = new List<int>();
    public List<int> chainedAbilityIDList = new List<int>();

    /// <summary>A copy whose lists can change without touching this one.</summary>
    public UnitAbility Clone()
    {
        var clone = (UnitAbility)MemberwiseClone();
        clone.skillIDList = new List<int>(skillIDList);
        clone.chainedAbilityIDList = new List<int>(chainedAbilityIDList);
        return clone;
    }

    public _EffectType GetEffectType() => effectType;
}

public static partial class AbilityManagerTB
{
    public static List<UnitAbility> unitAbilityList = new List<UnitAbility>();

    /// <summary>A fresh copy of the ability with that ID; null when there is none.</summary>
    public static UnitAbility GetUnitAbility(int ID) => unitAbilityList.Find(x => x.ID == ID)?.Clone();
}

/// <summary>The battle's condition table.</summary>
public partial class BattleAbility
{
    public List<ConditionNode> m_ConditionList = new List<ConditionNode>();

    public ConditionNode GetConditionNode(int iConditionID, UnitTB unit = null) => m_ConditionList.Find(x => x.m_iConditionID == iConditionID);
}
