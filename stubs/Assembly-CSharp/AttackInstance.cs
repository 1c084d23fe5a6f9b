// Stand-in for the game (Assembly-CSharp.dll): one attack of one unit on one target. Plain data
// holder that rolls hits, criticals and counters against the unit's rates; the plug-in works out
// the attack itself, and a heal is the ability's damage.
using System.Collections.Generic;
using UnityEngine;

public partial class AttackInstance
{
    public UnitTB srcUnit;
    public UnitTB targetUnit;
    public UnitTB protectUnit;
    public UnitAbility unitAbility;
    public _AttackType type;
    public Tile moveToTile;
    public int damageDone;
    public int damageSPDone;
    public int plusDamage;
    public int cleanDebuffCount;
    public int iAbilityType;
    public int iDefPlusLv;
    public float fTalentSkillRate;
    public float animationLength;
    public float lastEmitHitTime;
    public bool missed;
    public bool critical;
    public bool heal;
    public bool protect;
    public bool counterattack;
    public bool counterAttacking;
    public bool counterAbility;
    public bool isCounterAttack;
    public bool knockback;
    public bool pullclose;
    public bool captureTarget;
    public bool moveFlower;
    public bool damageAbsorbToSP;
    public bool outofAP;
    public bool shock;

    public AttackInstance Clone() => (AttackInstance)MemberwiseClone();

    public void Process(UnitTB unit)
    {
        targetUnit = unit;
        if (unitAbility != null && unitAbility.effectType == _EffectType.Heal)
        {
            heal = true;
            ProcessHeal(unit);
        }
    }

    /// <summary>The amount healed is the ability's damage.</summary>
    private void ProcessHeal(UnitTB unit)
    {
        damageDone = unitAbility.damageMin;
    }

    public bool ProcessCounterAttack() => UnityEngine.Random.Range(0f, 1f) < targetUnit.GetAbilityToTargetCounterRate(srcUnit, unitAbility);

    private bool ProcessHitOrMiss() => UnityEngine.Random.Range(0f, 1f) < srcUnit.GetAbilityToTargetHitRate(targetUnit, unitAbility, srcUnit.occupiedTile);

    private bool ProcessCritical() => UnityEngine.Random.Range(0f, 1f) < srcUnit.GetAbilityToTargetCriticalRate(targetUnit, unitAbility, srcUnit.occupiedTile);
}
