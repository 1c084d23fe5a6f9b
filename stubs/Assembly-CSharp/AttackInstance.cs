// Stand-in for the game (Assembly-CSharp.dll): one attack of one unit on one target. Plain data
// holder; the plug-in works out the attack itself.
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
    }

    private void ProcessHeal(UnitTB unit)
    {
    }

    public bool ProcessCounterAttack() => UnityEngine.Random.Range(0f, 1f) < targetUnit.GetAbilityToTargetCounterRate(srcUnit, unitAbility);

    private bool ProcessHitOrMiss() => true;

    private bool ProcessCritical() => false;
}
