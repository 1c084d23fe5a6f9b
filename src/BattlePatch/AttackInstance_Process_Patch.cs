/*
 * Replaces the game's attack resolution with its own pipeline. The pipeline covers capture or
 * avoid, charge, hit or miss, protection redirect, knockback or pull, critical, then damage built
 * from ability cost, percent bonuses and a tanh attack-versus-defense curve. Flat and percent
 * reductions, shields and item bonuses follow, then defender experience and dodge-style checks.
 * Results go into the AttackInstance fields, and the damage direction goes into
 * AttackInstancePatch. Battle events fire at fixed points through BattleEntry's trigger.
 */
using Z_XiakePre_Pllugin.Design;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// Takes over the attack calculation for every ability whose effect is neither Other, Item nor
    /// Heal. A null ability also falls through to the game's own method.
    /// </summary>
    [HarmonyPatch(typeof(AttackInstance), "Process")]
    class AttackInstance_Process_Patch
    {
        /// <summary>
        /// Returning true lets the original method run; returning false after Process skips it, so
        /// Process must fill every result field the game reads.
        /// </summary>
        static bool Prefix(AttackInstance __instance, UnitTB unit)
        {
            if (__instance.unitAbility == null || __instance.unitAbility.effectType == _EffectType.Other || __instance.unitAbility.effectType == _EffectType.Item
                || __instance.unitAbility.effectType == _EffectType.Heal)
            {
                return true;
            }
            Process(__instance, unit);
            return false;
        }
        static void Process(AttackInstance __instance, UnitTB unit)
        {
            // Published in the shared singleton before any event fires, so the instance is
            // available during every trigger below.
            Singleton<BattleGlobalVariable>.Instance.CurrentAttackInstance = __instance;
            // Traverse calls ProcessHitOrMiss and ProcessCritical on the instance by name.
            Traverse instanceTraverse = Traverse.Create(__instance);
            UnitAbility ability = __instance.unitAbility;
            UnitTB srcUnit = __instance.srcUnit;
            // plusDamage is reset because it is only reassigned later when a bonus applies.
            __instance.plusDamage = 0;
            __instance.targetUnit = unit;
            UnitTB targetUnit = __instance.targetUnit;
            // The direction is computed from the attacker's current tile before any charge or
            // knockback moves a unit.
            AttackInstancePatch.SetDamageDirection(__instance, UnitTBPatchHelper.ProcessTargetDirection(unit, srcUnit.occupiedTile, true));
            srcUnit.CheckTalentPosition(unit, ability, srcUnit.occupiedTile, true);
            BattleEntry.DefaultBattleEventTrigger.OnBeforeAttack(srcUnit, targetUnit, __instance);
            BattleEntry.DefaultBattleEventTrigger.OnBeforeDefend(srcUnit, targetUnit, __instance);
            int distance = GridManager.Distance(srcUnit.occupiedTile, targetUnit.occupiedTile);
            // With DistanceAvoid, the attack deals no damage: the target is captured if possible,
            // otherwise the attack misses and a counterattack is flagged; both paths return before
            // any damage is computed.
            if (srcUnit.GetUnitAbilityAbsoluteBuff(_EffectPartType.DistanceAvoid, ability))
            {
                if (targetUnit.ProcessBeCapture())
                {
                    __instance.captureTarget = true;
                    return;
                }
                __instance.missed = true;
                __instance.counterattack = true;
                return;
            }
            if (__instance.type == _AttackType.Counter)
            {
                __instance.isCounterAttack = true;
            }
            // A unit already charging or in a special action cannot start a charge. The chosen
            // tile is reserved through bUnitOrder.
            if (!srcUnit.bCharge && !srcUnit.bSpeicalAction)
            {
                Tile tile = srcUnit.CheckChargeTile(targetUnit, ability);
                if (tile != null)
                {
                    srcUnit.bCharge = true;
                    srcUnit.bSpeicalAction = true;
                    srcUnit.tChargeToTile = tile;
                    tile.bUnitOrder = true;
                }
            }
            // On a miss only the dodge event fires; damage fields keep the values they had.
            if (!instanceTraverse.Method("ProcessHitOrMiss").GetValue<bool>())
            {
                __instance.missed = true;
                BattleEntry.DefaultBattleEventTrigger.OnBeforeDodge(srcUnit, targetUnit, __instance);
                return;
            }
            // isProtect keeps the tile's flag even if the redirect below is dropped, so the
            // knockback and pull check further down still skips such attacks.
            __instance.protect = targetUnit.occupiedTile.GetEffectPartAbsoluteBuff(_EffectPartType.Protect, targetUnit);
            bool isProtect = __instance.protect;
            UnitTB defendUnit;
            // Cooperate attacks are never redirected. A protector is used only if present, not
            // already in a special action and not itself targeted; otherwise the protect fields
            // are reset.
            if (isProtect && __instance.type != _AttackType.Cooperate)
            {
                __instance.protectUnit = targetUnit.occupiedTile.GetEffectPartUnit(_EffectPartType.Protect);
                if (__instance.protectUnit != null && !__instance.protectUnit.bSpeicalAction && !__instance.protectUnit.bBeTarget)
                {
                    BattleEntry.DefaultBattleEventTrigger.OnBeforeProtect(srcUnit, targetUnit, __instance.protectUnit, __instance);
                    __instance.protectUnit.bSpeicalAction = true;
                    defendUnit = __instance.protectUnit;
                }
                else
                {
                    __instance.protectUnit = null;
                    __instance.protect = false;
                    defendUnit = targetUnit;
                }
            }
            else
            {
                __instance.protectUnit = null;
                __instance.protect = false;
                defendUnit = targetUnit;
            }
            // The protector gets its own defend event in addition to the one fired for the
            // original target.
            if (defendUnit != targetUnit)
            {
                BattleEntry.DefaultBattleEventTrigger.OnBeforeDefend(srcUnit, defendUnit, __instance);
            }
            // Knockback is tried first; pull-close is tried only when no knockback tile exists or
            // the target is already in a special action.
            if (!isProtect && __instance.type != _AttackType.Cooperate)
            {
                __instance.moveToTile = srcUnit.CheckKnockBackTile(targetUnit, ability);
                if (__instance.moveToTile != null && !targetUnit.bSpeicalAction)
                {
                    __instance.knockback = true;
                    targetUnit.bSpeicalAction = true;
                    __instance.moveToTile.bUnitOrder = true;
                }
                else
                {
                    __instance.moveToTile = srcUnit.CheckPullCloseTile(targetUnit, ability);
                    if (__instance.moveToTile != null && !targetUnit.bSpeicalAction)
                    {
                        __instance.pullclose = true;
                        targetUnit.bSpeicalAction = true;
                        __instance.moveToTile.bUnitOrder = true;
                    }
                }
            }
            __instance.counterattack = __instance.ProcessCounterAttack();
            __instance.critical = instanceTraverse.Method("ProcessCritical").GetValue<bool>();
            if (__instance.critical)
            {
                BattleEntry.DefaultBattleEventTrigger.OnBeforeCritical(srcUnit, targetUnit, __instance);
            }
            srcUnit.ClearnupSelfOrTargetCondition(ability, defendUnit);
            int routineLv = srcUnit.GetRoutineLv(ability.ID);
            // Base damage is a tenth of the ability's minimum damage; it is scaled by the ability
            // cost below.
            float baseDamage = 0.1f * ability.damageMin;
            bool isDamage = false;
            float abilityflatDmgBonus = srcUnit.GetEffectPartValue(_EffectPartType.DamageModify, ability, distance);
            if (srcUnit.occupiedTile != null)
            {
                abilityflatDmgBonus += srcUnit.occupiedTile.GetEffectPartValue(_EffectPartType.DamageModify, srcUnit);
            }
            // isDamage records whether any flat or percent bonus applied; it later decides whether
            // plusDamage is shown.
            if (abilityflatDmgBonus != 0f)
            {
                isDamage = true;
            }
            // Percent bonuses from ability and tile become a multiplier around 1. For example,
            // +30% becomes 1.3; with routine level 2 outside DLC mode, 0.2 more makes 1.5. Talent
            // damage and fTalentSkillRate are added as raw fractions.
            float abilityPercentDmgBonus = srcUnit.GetEffectPartValuePercent(_EffectPartType.DamageModify, ability, distance);
            abilityPercentDmgBonus += srcUnit.occupiedTile.GetEffectPartValuePercent(_EffectPartType.DamageModify, srcUnit);
            abilityPercentDmgBonus *= 0.01f;
            abilityPercentDmgBonus += 1f;
            if (!GameGlobal.m_bDLCMode)
            {
                abilityPercentDmgBonus += 0.1f * routineLv;
            }
            abilityPercentDmgBonus += srcUnit.GetTalentDamage(ability) + srcUnit.occupiedTile.GetTalentDamagePercent(srcUnit);
            abilityPercentDmgBonus += __instance.fTalentSkillRate;
            if (abilityPercentDmgBonus != 1f)
            {
                // The lower clamp depends on difficulty: above 8 it is 0.75, above 5 it is 0.5,
                // otherwise 0.1. The upper clamp is always 32.
                abilityPercentDmgBonus = (GameGlobal.m_iBattleDifficulty > 8) ? Mathf.Clamp(abilityPercentDmgBonus, 0.75f, 32f) : ((GameGlobal.m_iBattleDifficulty > 5) ? Mathf.Clamp(abilityPercentDmgBonus, 0.5f, 32f) : Mathf.Clamp(abilityPercentDmgBonus, 0.1f, 32f));
                isDamage = true;
            }
            float abilityDamage = baseDamage * srcUnit.GetAbilityCost(ability, true);
            // Attacking without enough AP keeps only 10% of the ability damage.
            if (__instance.outofAP)
            {
                abilityDamage *= 0.1f;
            }
            abilityDamage *= abilityPercentDmgBonus;
            // Share of damage coming from the bonus. Example: 600 × 1.5 = 900, so bonus = 900 ×
            // 0.5 = 450.
            float bonus = abilityDamage * (abilityPercentDmgBonus - 1f);
            // Values of 500 or more are reduced by 500 before the comparison with defense.
            float attackValue = srcUnit.GetRoutineMartialAttack(ability.ID);
            if (attackValue >= 500f)
            {
                attackValue -= 500f;
            }
            float defenseValue = defendUnit.GetDamageReduc(defendUnit.GetRoutineMartialDef(ability.ID));
            if (srcUnit.GetUnitTileAbsoluteDebuff(_EffectPartType.Blind, ability))
            {
                // In DLC mode, blindness removes only positive defense and keeps a negative value;
                // otherwise defense becomes 0.
                if (GameGlobal.m_bDLCMode)
                {
                    if (defenseValue > 0f)
                    {
                        defenseValue = 0f;
                    }
                }
                else
                {
                    defenseValue = 0f;
                }
            }
            Debug.Log("\t攻击" + attackValue + "   防御" + defenseValue);
            // Both sides are floored at 0.01. k runs from 0.6 to 1.8 and is 1.2 when attack equals
            // defense. For example, attack 60 and defense 30 give tanh(1)≈0.76, so
            // k≈0.6+1.2×0.88≈1.66.
            var atk = Mathf.Max(attackValue, 0.01f);        
            var def =Mathf.Max(defenseValue, 0.01f);
            var p = (float)System.Math.Tanh((atk - def) / 30f); 
            var k = 0.6f + 1.2f * ((p + 1f) / 2);
            Z_XiakePre_Pllugin.Common.Log.Info($"攻防伤害倍率：{k:F2}");



            float basicDmg;
            // Only the ability part is scaled by k. Weapon damage and the flat bonus are added
            // unscaled, and basicDmg tracks that flat part for the plusDamage display.
            float damageDone = abilityDamage* k;

            int weaponDmg = srcUnit.characterData._TotalProperty.Get(CharacterData.PropertyType.WeaponDmg);
            damageDone += weaponDmg + abilityflatDmgBonus;
            basicDmg = weaponDmg + abilityflatDmgBonus;
            // A critical multiplies the total, the flat part and the bonus share alike by 1.5.
            if (__instance.critical)
            {
                float critBonus = 1.5f;
                damageDone *= critBonus;
                basicDmg *= critBonus;
                bonus *= critBonus;
            }


            // Both factors are clamped to 0–1 and multiplied, so they act as damage multipliers.
            // For example, fDamageReduc 0.8 with 20% percent reduction gives 0.8×0.8=0.64 of the
            // damage.
            float damageReduc = defendUnit.fDamageReduc;
            float reductPercent = 1f - defendUnit.GetEffectPartValuePercent(_EffectPartType.DamageReductPercent) * 0.01f;
            if (defendUnit.occupiedTile != null)
            {
                reductPercent -= 0.01f * defendUnit.occupiedTile.GetEffectPartValuePercent(_EffectPartType.DamageReductPercent, defendUnit);
            }
            damageReduc = Mathf.Clamp01(damageReduc);
            reductPercent = Mathf.Clamp01(reductPercent);
            damageReduc *= reductPercent;

            damageDone *= damageReduc;
            basicDmg *= damageReduc;
            bonus *= damageReduc;
            // The shield is subtracted twice: first a flat value, then a percentage of the
            // defender's full HP. The result is floored at 0. The shield is not taken off basicDmg
            // or bonus.
            float internalForceShield = srcUnit.GetUnitAbilityValue(_EffectPartType.InternalForceShield, ability, distance);
            damageDone -= internalForceShield;
            internalForceShield = 0.01f * defendUnit.fullHP * srcUnit.GetUnitAbilityValuePercent(_EffectPartType.InternalForceShield, ability, distance);
            damageDone -=internalForceShield;
            damageDone = Mathf.Max(0f, damageDone);
            // Item skills get 1 plus the summed AddItemDamage talent bonus of the attacker and the
            // team.
            if (ability.bItemSkill)
            {
                float itemDamageRate = 1f + srcUnit.CheckTalentSelfAndTeamPlus(TalentEffect.AddItemDamage, true, true);
                damageDone *= itemDamageRate;
                basicDmg *= itemDamageRate;
                bonus *= itemDamageRate;
            }
            int finalDamage = Mathf.RoundToInt(damageDone);
            if (isDamage)
            {
                __instance.plusDamage = Mathf.RoundToInt(basicDmg + bonus);
            }
            
            __instance.damageDone = finalDamage;
            // Only defenders in the player's team gain defense experience. If attack ≥ defense,
            // the gain is attack×(1+0.1√damage), so damage 400 with attack 50 gives 50×3=150.
            // Otherwise it is attack divided by the gap clamped to 1–10.
            if (TeamStatus.m_Instance.CheckTeamMember(defendUnit.iUnitID))
            {
                float plusexp;
                if (attackValue >= defenseValue)
                {
                    plusexp = 0.1f * Mathf.Sqrt(__instance.damageDone);
                    plusexp = 1f + plusexp;
                    plusexp *= attackValue;
                }
                else
                {
                    plusexp = defenseValue - attackValue;
                    plusexp = Mathf.Clamp(plusexp, 1, 10);
                    plusexp = attackValue / plusexp;
                }
                __instance.iAbilityType = srcUnit.GetRoutineMartialType(ability.ID);
                // The property index is the martial type offset by 40.
                __instance.iDefPlusLv = defendUnit.characterData._MartialDef.PlusExp((CharacterData.PropertyType)(__instance.iAbilityType + 40), Mathf.RoundToInt(plusexp));
            }
            // The MoveFlower check applies only to unprotected Normal, Out and random double
            // attacks. On success the attack becomes a miss with a counterattack, and SP
            // absorption is skipped.
            if (!isProtect && (__instance.type == _AttackType.Normal || __instance.type == _AttackType.Out || __instance.type == Common.EnumExtension.GetValue(Common._AttackTypeEx.Skill_RandomDoubleAttack)))
            {
                __instance.moveFlower = targetUnit.Calculate4Measurements(CharacterData.PropertyType.MoveFlower, ref targetUnit.iRemoveFlowerValue);
            }
            if (__instance.moveFlower)
            {
                __instance.missed = true;
                __instance.counterattack = true;
            }
            else
            {
                __instance.damageAbsorbToSP = defendUnit.Calculate4Measurements(CharacterData.PropertyType.DamageAbsorbToSP, ref defendUnit.iDamageAbsorbToSPValue);
            }
            // Only Attack and Magic abilities turn the target toward the attacker, and never when
            // a unit targets itself.
            if (ability != null && (ability.effectType == _EffectType.Attack || ability.effectType == _EffectType.Magic) && targetUnit != null && targetUnit != srcUnit)
            {
                targetUnit.RotateToUnit(srcUnit);
            }
        }
    }
}
