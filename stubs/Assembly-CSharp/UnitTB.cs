// Stand-in for the game (Assembly-CSharp.dll): the battle unit, its animation and audio parts.
// Plain data holders; the rules the plug-in replaces live in the plug-in, so the methods it
// replaces have plain bodies here.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Heluo.Wulin;
using UnityEngine;

public delegate void UnitAttackHandler(UnitTB srcUnit, UnitTB targetUnit);

public delegate void UnitDamageHandler(UnitTB unit, float exp);

public delegate void UnitPositionHandler(UnitTB unit);

public enum _AIMode
{
    NORMAL,
    BACKSTAP,
}

public partial class UnitTB : MonoBehaviour
{
    public static event UnitAttackHandler onAttackS;
    public static event UnitDamageHandler onDamage;
    public static event UnitPositionHandler onNewPositionE;

    public int iUnitID;
    public string unitName;
    public string iconName;
    public Texture2D icon;
    public Texture2D iconTalk;
    public int factionID;
    public int HP;
    public int fullHP;
    public int SP;
    public int fullSP;
    public float fDamageReduc = 1f;
    public int movementRange;
    public float fHitRate;
    public float fDodgeRate;
    public float fCriticalRate;
    public float fCounterRate;
    public float fDefCriticalRate;
    public float fDefCounterRate;
    public CharacterData characterData;
    public NeigongNewDataNode unitNeigong;
    public int iNeigongLv;
    public Tile occupiedTile;
    public Tile tChargeToTile;
    public Transform thisT;
    public GameObject thisObj;
    public UnitTBAnimation animationTB;
    public UnitTBAudio audioTB;
    public List<int> abilityIDList = new List<int>();
    public List<UnitAbility> unitAbilityList = new List<UnitAbility>();
    public List<ConditionNode> unitConditionList = new List<ConditionNode>();
    public List<ConditionNode> unitNeigongConditionList = new List<ConditionNode>();
    public List<Tile> lastAttackTileList = new List<Tile>();
    public List<int> equipConditionList = new List<int>();
    public int moveRemain;
    public int attackRemain;
    public int counterAttackRemain;
    public int movePerTurn = 1;
    public int attackPerTurn = 1;
    public int actionQueued;
    public int stun;
    public int useItemCD;
    public int iDeadPlus;
    public int iBeStealCount;
    public int iClearCDValue;
    public int iShockValue;
    public int iRemoveFlowerValue;
    public int iDamageAbsorbToSPValue;
    public float destroyEffectDuration;
    public bool moved;
    public bool attacked;
    public bool abilityTriggered;
    public bool bAttackPlus;
    public bool bCharge;
    public bool bSpeicalAction;
    public bool bBeTarget;
    public bool bIsMoving;
    public bool bStealth;
    public bool bNightFragrance;
    public bool bTileEventCantReMove;
    public _AIMode aiMode;
    public UnitTB aiTarget;

    private AttackInstance lastAttackInstance;
    internal UnitTB assistTheUnit;
    private GameObject goStealth;
    private Tile moveOrigTile;
    private Quaternion beforeMoveRot;
    private List<Tile> movingPathList = new List<Tile>();
    private float rotateSpeed = 10f;
    private float moveSpeed = 5f;
    private float fLastNumberTime;
    private float fDodgeSpRate;
    private float fHealSpExpRate;
    private float fHealHpExpRate;
    private float fTankHpExpRate;
    private float fDamageExpRate;
    private int iDeadCount;
    private bool bSteal;
    private bool bCheckTalentDeadthNow;
    private bool m_AlreadyCheckPlusAttack;
    private bool m_bDestroyed;

    public int GetAbilityDamage(UnitAbility ability) => ability.damageMax;

    private void Awake()
    {
        thisT = transform;
        thisObj = gameObject;
    }

    // ---- Methods the plug-in patches. ----

    private void Start()
    {
    }

    public void CheckTalentPosition(UnitTB target, UnitAbility uab, Tile origTile, bool bShowLog)
    {
    }

    public int ApplyDamage(int dmg, UnitTB unitSrc = null)
    {
        int done = Mathf.Min(HP, dmg);
        _ApplyDamage(done, unitSrc);
        return done;
    }

    private void _ApplyDamage(int dmg, UnitTB unitSrc)
    {
        HP -= dmg;
        if (HP <= 0)
        {
            iDeadCount++;
            m_bDestroyed = true;
        }
    }

    public int ApplyHeal(int val)
    {
        int done = Mathf.Min(fullHP - HP, val);
        HP += done;
        return done;
    }

    public int ApplyInternalForce(int val)
    {
        int done = Mathf.Min(fullSP - SP, val);
        SP += done;
        return done;
    }

    public int ApplyLessInternalForce(int val)
    {
        int done = Mathf.Min(SP, val);
        SP -= done;
        return done;
    }

    public float GetDamageReduc(float fOrigDR) => fOrigDR;

    public bool CheckAurasAbsoluteBuff(EffectPart part) => false;

    public bool CheckAurasAbsoluteDebuff(EffectPart part) => false;

    public int GetRoutineMartialAttack(int iRoutine) => 0;

    public int GetRoutineMartialDef(int iRoutine) => 0;

    private void ApplyDamageAndBattleMessage(AttackInstance attInstance)
    {
    }

    public void AbilityActivated(UnitAbility uAB, bool reselect)
    {
    }

    private IEnumerator ActionComplete(float delay)
    {
        yield return new WaitForSeconds(delay);
        GameControlTB.actionInProgress = false;
    }

    public void ApplyCondition(ConditionNode conditionNode, bool bShowContinueLog = true)
    {
        unitConditionList.Add(conditionNode);
    }

    public bool AssistAttack(List<Tile> targetTileList) => false;

    public bool Attack(List<Tile> targetTileList, UnitAbility ability) => false;

    private void CalculateCondition(ConditionNode condition)
    {
    }

    public void CalculateEffectPart(EffectPart part, int iRange = 0)
    {
    }

    private void CalculateNeigong()
    {
    }

    private bool CalculateUnitCondition(ConditionNode condition) => false;

    private void CheckActionQueued(AttackInstance attInstance)
    {
    }

    public AttackInstance CheckCounterAttack(AttackInstance attInstance) => attInstance;

    public void CheckTalentDeadth(UnitTB unitSrc)
    {
    }

    public void OnNextTurn()
    {
        moveRemain = movePerTurn;
        attackRemain = attackPerTurn;
        moved = false;
        attacked = false;
    }

    public void ClearAllFlag()
    {
    }

    public bool Move(Tile newTile) => false;

    public void RestAndRecoveHPMP()
    {
    }

    public void RecoveHPMP(int iDiv)
    {
    }

    public void BackToOrigTile()
    {
    }

    public bool EffectPartAfterSuccess(_EffectPartType typePart, UnitAbility currentAbility, UnitTB targetUnit, bool bShowLog = true) => false;

    public void CounterAttack(UnitTB target, UnitAbility uab, bool bCounterAbility, bool bNeedSP)
    {
    }

    public void DirectEffectPart(string name, EffectPart part, _ConditionType ctType, int iLv)
    {
    }

    public void DoubleAttack(UnitAbility uab, List<Tile> targetTileList)
    {
    }

    public int GetAbilityCost(UnitAbility uab, bool bOrig = false) => uab.cost;

    public float GetAbilityToTargetCounterRate(UnitTB srcUnit, UnitAbility unitAbility) => 0f;

    public float GetAbilityToTargetCriticalRate(UnitTB target, UnitAbility uab, Tile origTile) => 0f;

    public float GetAbilityToTargetHitRate(UnitTB target, UnitAbility uab, Tile origTile) => 0f;

    public List<ConditionNode> GetAllCondition() => unitConditionList;

    public float GetConditionInstantValuePercent(_EffectPartType typePart, int ConditionID, int iRange = 0) => 0f;

    public float GetConditionInstantValue(_EffectPartType typePart, int ConditionID, int iRange = 0) => 0f;

    public UnitAbility GetCountAttackAbility() => unitAbilityList.FirstOrDefault();

    public bool GetEffectPartAbsoluteBuff(_EffectPartType typePart, UnitAbility currentAbility = null) => false;

    public bool GetEffectPartAurasAbsoluteBuff(_EffectPartType typePart, int iRange, int iTileUnitFactionID) => false;

    public float GetEffectPartValuePercent(_EffectPartType typePart, UnitAbility currentAbility = null, int iRange = 0, bool bWithTile = true) => 0f;

    public float GetEffectPartValue(_EffectPartType typePart, UnitAbility currentAbility = null, int iRange = 0, bool bWithTile = true) => 0f;

    public List<string> GetEffectValueString(_EffectPartType typePart) => new List<string>();

    public bool GetUnitAbilityAbsoluteBuff(_EffectPartType typePart, UnitAbility uAb) => false;

    public void HitTarget(UnitTB target, AttackInstance attInstance)
    {
    }

    public void InitNeigong()
    {
    }

    public AttackInstance MoveFlower(AttackInstance attInstance) => attInstance;

    private void RemoveConditionByAttack()
    {
    }

    private void RemoveConditionOnHit()
    {
    }

    private void UpdateEffectCompare(_EffectPartType typePart, int iNow, int iMax)
    {
    }

    // ---- Members the plug-in calls. ----

    public bool IsDestroyed() => m_bDestroyed;

    public bool IsStunned() => stun > 0;

    public bool InAction() => actionQueued > 0 || bSpeicalAction;

    public int GetUnitHP() => HP;

    public int GetFullHP() => fullHP;

    public int GetFullSP() => fullSP;

    public int GetMovePerTurn() => movePerTurn;

    public int GetAttackPerTurn() => attackPerTurn;

    public bool GetMovementDisabled() => false;

    public bool GetAttackDisabled() => false;

    public bool GetCounterAttackDisabled() => false;

    public float GetFlyOnGrass() => 0f;

    public bool CheckFriendFaction(int iFactionID) => factionID == iFactionID;

    public List<int> GetEquipCondition() => equipConditionList;

    public int GetDebuffCount() => unitConditionList.Count(c => c.m_iCondType == _ConditionType.InstantDeBuff || c.m_iCondType == _ConditionType.LongTurnDeBuff || c.m_iCondType == _ConditionType.StateDeBuff || c.m_iCondType == _ConditionType.StackStateDeBuff);

    public void ApplyConditionID(int iConditionID, string strName = "", bool bShowLog = true)
    {
        ConditionNode node = Game.g_BattleControl.m_battleAbility.GetConditionNode(iConditionID);
        if (node != null)
        {
            ApplyCondition(node.Clone(), bShowLog);
        }
    }

    public void RemoveConditionID(int iConditionID, string strName)
    {
        unitConditionList.RemoveAll(c => c.m_iConditionID == iConditionID);
    }

    public int FindConditionEffectPartID(_EffectPartType typePart)
    {
        foreach (ConditionNode condition in unitConditionList)
        {
            if (condition.m_effectPartList.Exists(p => p.m_effectPartType == typePart))
            {
                return condition.m_iTargetUnitID;
            }
        }
        return 0;
    }

    public int IsAbilityAvailable(int index) => unitAbilityList[index].cooldown > 0 ? 1 : 0;

    public int GetRoutineLv(int iRoutineID) => characterData?.RoutineList.Find(r => r.iSkillID == iRoutineID)?.iLevel ?? 0;

    public int GetRoutineMartialType(int iRoutineID) => (int)(Game.RoutineNewData.GetRoutineNewData(iRoutineID)?.m_RoutineType ?? WeaponType.None);

    public float GetMartialTypeDef(int iType) => characterData?._MartialDef.Get((CharacterData.PropertyType)(iType + 40)) ?? 0;

    public List<Tile> FilterTileByAbilityTargetType(List<Tile> tileList, UnitAbility uab) => new List<Tile>(tileList);

    public List<Tile> GetAbilityAttackAbleTiles(Tile origTile, UnitAbility uab) => GridManager.GetTilesWithinRange(origTile, uab.range);

    public bool Calculate4Measurements(CharacterData.PropertyType type, ref int iValue) => false;

    public bool CheckDblAttack(UnitAbility uab) => false;

    public bool ProcessBeCapture() => false;

    public Tile CheckChargeTile(UnitTB target, UnitAbility uab) => null;

    public Tile CheckKnockBackTile(UnitTB target, UnitAbility uab) => null;

    public Tile CheckPullCloseTile(UnitTB target, UnitAbility uab) => null;

    public void ClearnupSelfOrTargetCondition(UnitAbility uab, UnitTB target)
    {
    }

    public float GetDodgeRate(UnitAbility uab, int iDistance) => 0f;

    public float GetCounterRate(UnitAbility uab, int iDistance) => 0f;

    public float GetAbilityDefanceCounterRate(UnitAbility uab, int iDistance) => 0f;

    public float GetAbilityHitRate(UnitAbility uab, int iDistance, Tile origTile) => 1f;

    public float GetAbilityCriticalRate(UnitAbility uab, int iDistance, Tile origTile) => 0f;

    public float GetDefanceCriticalRate(UnitAbility uab, int iDistance) => 0f;

    public int GetAbilityToTargetDamage(UnitTB target, UnitAbility uab, Tile origTile) => uab.damageMin;

    public float GetTalentDamage(UnitAbility uab) => 0f;

    public float TalentLessMoney() => 0f;

    public float GetTileDamageReduc() => 0f;

    public float GetTileDamageReducMod() => 0f;

    public float CheckTalentSelfAndTeamPlus(TalentEffect effect, bool bSelf, bool bTeam) => 0f;

    public float CheckTeamTalentPercent(TalentEffect effect, bool bFriend, bool bEnemy, bool bAll) => 0f;

    /// <summary>The unit's own absolute buff; tiles carry no buffs here.</summary>
    public bool GetUnitTileAbsoluteBuff(_EffectPartType typePart, UnitAbility uAb = null) => GetEffectPartAbsoluteBuff(typePart, uAb);

    public bool GetUnitTileAbsoluteDebuff(_EffectPartType typePart, UnitAbility uAb = null) => false;

    public bool GetEffectPartAbsoluteDebuff(_EffectPartType typePart, UnitAbility currentAbility = null) => false;

    public int GetEffectPartAbsoluteBuffOnHitCount(_EffectPartType typePart) => 0;

    public float GetUnitAbilityValue(_EffectPartType typePart, UnitAbility uAb, int iRange = 0, bool bCheck = true) => 0f;

    public float GetUnitAbilityValuePercent(_EffectPartType typePart, UnitAbility uAb, int iRange = 0, bool bCheck = true) => 0f;

    public List<string> GetEffectString(_EffectPartType typePart) => new List<string>();

    public void UpdateAuras()
    {
    }

    public void RotateToUnit(UnitTB target)
    {
        if (target != null)
        {
            thisT.rotation = Quaternion.LookRotation(target.thisT.position - thisT.position);
        }
    }

    public void ShowBattleMessageDamage(AttackInstance attInstance)
    {
    }

    public void ApplyHitEffect(AttackInstance attInstance)
    {
        ApplyDamageAndBattleMessage(attInstance);
    }

    public void ApplyCounterAttack()
    {
        counterAttackRemain--;
    }

    public void CounterAttackComplete()
    {
        actionQueued--;
        CheckActionQueued(lastAttackInstance);
    }

    public void AssistAttackComplete()
    {
        actionQueued--;
        CheckActionQueued(lastAttackInstance);
    }

    public void CheckTalentNightFragrance()
    {
    }

    public void ClearMovePath()
    {
        movingPathList.Clear();
    }

    public void CheckAI()
    {
    }

    public float GetAITileValue(Tile tile) => 0f;

    public float GetAITileRate(Tile tile) => 0f;

    public float GetThreatUnitValue(UnitTB unit) => 1f;

    public float GetRecoveHPMPValue(int iDiv) => 0f;

    public int AIUseItemSelfScore(ItemDataNode idn) => 0;

    public void AI_ItemActivated(ItemDataNode idn)
    {
    }

    public void AI_ActivateUseItemSelf(ItemDataNode idn)
    {
    }

    public bool IsEquipYagu() => false;

    // ---- Private members the plug-in reaches by name. ----

    private IEnumerator ChargeMove(Tile chargeTile)
    {
        yield break;
    }

    private IEnumerator ChangeModel(string strModel)
    {
        yield break;
    }

    private IEnumerator MoveFlowerRoutine(UnitTB target, UnitAbility uab, bool bSteal)
    {
        yield break;
    }

    private List<Tile> CheckAssistAttack(List<Tile> targetTileList, UnitAbility uab) => new List<Tile>(targetTileList);

    private void ClearnDebuffCount(int iCount, string strReason)
    {
    }

    private void RemoveDebuff(AttackInstance attInstance)
    {
    }

    private void CheckTalentBeCritical()
    {
    }

    private void CheckTalentCountAttack(UnitAbility uab)
    {
    }

    private void CheckTalentStealth()
    {
    }

    private void CheckTalentKillOne()
    {
    }

    private void CheckTalentWhenAttack(UnitTB target)
    {
    }

    private void CheckStackCondition(AttackInstance attInstance)
    {
    }

    private void CaptureTargert(UnitTB target)
    {
    }

    private void ReleaseStealth()
    {
        bStealth = false;
    }

    private void AIUnitCheckFogOfWar()
    {
    }

    private string GetEffectAbsoluteStringBuff(_EffectPartType typePart) => typePart.ToString();

    private string GetEffectAbsoluteStringDebuff(_EffectPartType typePart) => typePart.ToString();
}

public partial class UnitTBAnimation : MonoBehaviour
{
    public GameObject meleeAttackAniBody;

    public void PlaySkill(int iSkillID, List<AttackInstance> TileList)
    {
    }

    public void PlayMove()
    {
    }

    public void StopMove()
    {
    }

    public void PlayDodge()
    {
    }
}

public partial class UnitTBAudio : MonoBehaviour
{
    private List<AudioClip> selectSoundList = new List<AudioClip>();

    public void AddSelectSound(AudioClip clip) => selectSoundList.Add(clip);

    public void PlayMove()
    {
    }

    public void StopMove()
    {
    }
}
