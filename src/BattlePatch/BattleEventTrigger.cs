/*
 * Translates battle events into effect-part checks. Each handler calls EffectPartAfterSuccess on
 * the units involved with an effect part type, the ability in play or null, and the other unit as
 * the counterpart. Attack and defend handlers pick a face, side or back variant from the attack
 * instance's damage direction, with face as the default. Several after-event handlers skip units
 * that IsDestroyed reports as gone, while before-event, heal and death handlers fire without that
 * check. Round and battle-wide handlers walk UnitControl's unit lists, and condition add and
 * remove go through UnitTB_EffectPartAfterSuccess_Patch instead of a unit.
 */
using System.Collections.Generic;
using Heluo.Wulin;
using UnityEngine.Pool;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// 系统实现的事件触发器
    /// </summary>
    public class BattleEventTrigger : IBattleEventTrigger
    {
        private static BattleEventTrigger instance;
        /// <summary>
        /// Lazily created on first read; every later read returns the same object.
        /// </summary>
        public static BattleEventTrigger Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BattleEventTrigger();
                }
                return instance;
            }
        }

        /// <summary>
        /// Fires the extended JoinBattle type on the joining unit with no ability and no
        /// counterpart.
        /// </summary>
        public void OnJoinBattle(UnitTB unit)
        {
            unit.EffectPartAfterSuccess(_EffectPartTypeEx.JoinBattle.GetValue(), null, null);
        }

        public void OnAfterAttack(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            // Nothing fires for a destroyed attacker, not even the generic AfterAttack type.
            if (attacker.IsDestroyed())
            {
                return;
            }
            // Face is the default, and only Back and Side from GetDamageDirection override it, so
            // any other direction counts as face. Example: a back hit turns AfterAttackFromFace
            // into AfterAttackFromBack.
            _EffectPartTypeEx effectPartTypeEx = _EffectPartTypeEx.AfterAttackFromFace;
            var direction = attackInstance.GetDamageDirection();
            if (direction == Common.DamageDirection.Back)
            {
                effectPartTypeEx = _EffectPartTypeEx.AfterAttackFromBack;
            }
            else if (direction == Common.DamageDirection.Side)
            {
                effectPartTypeEx = _EffectPartTypeEx.AfterAttackFromSide;
            }
            // The order is generic AfterAttack, then AttackTypePhysics for every non-magic attack
            // type, then the directional variant. The directional call passes a null ability,
            // unlike the two calls before it.
            attacker.EffectPartAfterSuccess(_EffectPartType.AfterAttack, attackInstance.unitAbility, defender);
            if (attackInstance.type != _AttackType.Magic)
            {
                attacker.EffectPartAfterSuccess(_EffectPartType.AttackTypePhysics, attackInstance.unitAbility, defender);
            }
            attacker.EffectPartAfterSuccess(effectPartTypeEx, null, defender);
        }

        /// <summary>
        /// Attacker and defender are checked separately, so a surviving side still gets its trigger
        /// when the other was destroyed. The defender's call carries no ability.
        /// </summary>
        public void OnAfterCounterAttack(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            if (!attacker.IsDestroyed())
            {
                attacker.EffectPartAfterSuccess(_EffectPartType.AfterCounterAttack, attackInstance.unitAbility, defender);
            }
            if (!defender.IsDestroyed())
            {
                defender.EffectPartAfterSuccess(_EffectPartType.AfterBeCounterAttack, null, attacker);
            }
           
        }

        /// <summary>
        /// The attacker gets both the base Critical type and the extended AfterCritical type with
        /// the ability. The defender's AfterBeCritical carries no ability.
        /// </summary>
        public void OnAfterCritical(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            if (!attacker.IsDestroyed())
            {
                attacker.EffectPartAfterSuccess(_EffectPartType.Critical, attackInstance.unitAbility, defender);
                attacker.EffectPartAfterSuccess(_EffectPartTypeEx.AfterCritical.GetValue(), attackInstance.unitAbility, defender);
            }
            if (!defender.IsDestroyed())
            {
                defender.EffectPartAfterSuccess(_EffectPartType.AfterBeCritical, null, attacker);
            }
        }

        /// <summary>
        /// Fires four types on the dead unit in a fixed order: Death, the two DeadOrLeave remains
        /// types, then Leave. Each call has the source unit as the counterpart, and none checks
        /// whether the unit is destroyed.
        /// </summary>
        public void OnAfterDeath(UnitTB dead, UnitTB src)
        {
            dead.EffectPartAfterSuccess(_EffectPartType.Death, null, src);
            dead.EffectPartAfterSuccess(_EffectPartType.Wait_DeadOrLeave_Remains_12, null, src);
            dead.EffectPartAfterSuccess(_EffectPartType.DeadOrLeave_Remains_13, null, src);
            dead.EffectPartAfterSuccess(_EffectPartType.Leave, null, src);
        }

        /// <summary>
        /// Mirrors OnAfterAttack for the defender. It returns early if the defender is destroyed,
        /// then fires Defend and the directional AfterDefend variant, neither with an ability.
        /// </summary>
        public void OnAfterDefend(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            if (defender.IsDestroyed())
            {
                return;
            }
            _EffectPartTypeEx effectPartTypeEx = _EffectPartTypeEx.AfterDefendFromFace;
            var direction = attackInstance.GetDamageDirection();
            if (direction == Common.DamageDirection.Back)
            {
                effectPartTypeEx = _EffectPartTypeEx.AfterDefendFromBack;
            }
            else if (direction == Common.DamageDirection.Side)
            {
                effectPartTypeEx = _EffectPartTypeEx.AfterDefendFromSide;
            }
            defender.EffectPartAfterSuccess(_EffectPartType.Defend, null, attacker);
            defender.EffectPartAfterSuccess(effectPartTypeEx, null, attacker);
        }

        /// <summary>
        /// A miss fires MissAttack on the attacker with the ability and AfterDodge on the defender
        /// without it. Each call runs only if that unit is not destroyed.
        /// </summary>
        public void OnAfterDodge(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            if (!attacker.IsDestroyed())
            {
                attacker.EffectPartAfterSuccess(_EffectPartType.MissAttack, attackInstance.unitAbility, defender);
            }
            if (!defender.IsDestroyed())
            {
                defender.EffectPartAfterSuccess(_EffectPartTypeEx.AfterDodge, null, attacker);
            }
        }

        /// <summary>
        /// The Eng pair fires before the heal and the plain pair in OnAfterHeal fires after it.
        /// Both run on source and target without destroyed checks, and only the source's call
        /// carries the healing ability.
        /// </summary>
        public void OnBeforeHeal(UnitTB source, UnitTB target, AttackInstance attackInstance)
        {
            source.EffectPartAfterSuccess(_EffectPartType.ImplementHealEng, attackInstance.unitAbility, target);
            target.EffectPartAfterSuccess(_EffectPartType.BeImplementHealEng, null, source);
        }

        public void OnAfterHeal(UnitTB source, UnitTB target, AttackInstance attackInstance)
        {
            source.EffectPartAfterSuccess(_EffectPartType.ImplementHeal, attackInstance.unitAbility, target);
            target.EffectPartAfterSuccess(_EffectPartType.BeImplementHeal, null, source);
        }

        public void OnAfterProtect(UnitTB attacker, UnitTB beProtecter, UnitTB protecter, AttackInstance attackInstance)
        {
            if (!protecter.IsDestroyed())
            {
                protecter.EffectPartAfterSuccess(_EffectPartType.ProtectOther,null, beProtecter);
            }
        }

        /// <summary>
        /// UseTactics fires for every ability use. The heal follow-up reads only
        /// attackInstances[0], so the list must hold at least one instance and the first instance's
        /// heal flag decides for all. That branch goes through EffectPartAfterUseAbility with the
        /// whole list.
        /// </summary>
        public void OnAfterUseAbility(UnitTB user, List<AttackInstance> attackInstances)
        {
            Common.Log.Info("OnAfterUseAbility " + user.unitName);
            user.EffectPartAfterSuccess(_EffectPartType.UseTactics, null, null);
            if (attackInstances[0].heal)
            {
                user.EffectPartAfterUseAbility(_EffectPartType.UseHealingSkillsOrMagic, attackInstances[0].unitAbility, attackInstances);
            }

        }

        /// <summary>
        /// Fires UseHealingSkillsOrMagic through EffectPartAfterSuccess with no ability or target,
        /// separately from the list-based call in OnAfterUseAbility.
        /// </summary>
        public void OnAfterUseHealAbility(UnitTB user, List<AttackInstance> attackInstances)
        {
            Common.Log.Info("OnAfterUseHealAbility " + user.unitName);
            user.EffectPartAfterSuccess(_EffectPartType.UseHealingSkillsOrMagic, null, null);
        }

        /// <summary>
        /// Unlike OnAfterAttack, there is no destroyed check here, and the directional BeforeAttack
        /// variant receives the ability.
        /// </summary>
        public void OnBeforeAttack(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            _EffectPartTypeEx effectPartTypeEx = _EffectPartTypeEx.BeforeAttackFromFace;
            var direction = attackInstance.GetDamageDirection();
            if (direction == Common.DamageDirection.Back)
            {
                effectPartTypeEx = _EffectPartTypeEx.BeforeAttackFromBack;
            }
            else if (direction == Common.DamageDirection.Side)
            {
                effectPartTypeEx = _EffectPartTypeEx.BeforeAttackFromSide;
            }
            attacker.EffectPartAfterSuccess(_EffectPartType.BeforeAttack, attackInstance.unitAbility, defender);
            if (attackInstance.type != _AttackType.Magic)
            {
                attacker.EffectPartAfterSuccess(_EffectPartType.AttackTypePhysics, attackInstance.unitAbility, defender);
            }
            attacker.EffectPartAfterSuccess(effectPartTypeEx, attackInstance.unitAbility, defender);
            // OnlyOneX_40 fires only when GetAllFriendCount for the attacker's faction returns
            // exactly 1; a result of 0, or of 2 and more, skips it.
            if (UnitControlExtern.GetAllFriendCount(attacker.factionID) == 1)
            {
                attacker.EffectPartAfterSuccess(_EffectPartType.OnlyOneX_40, attackInstance.unitAbility, defender);
            }
        }

        /// <summary>
        /// The attacker gets the base and extended before-counter types without an ability. The
        /// defender receives BeforeBeCounterAttack with the attack instance's ability.
        /// </summary>
        public void OnBeforeCounterAttack(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            attacker.EffectPartAfterSuccess(_EffectPartType.BeforeCounterAttack, null, defender);
            attacker.EffectPartAfterSuccess(_EffectPartTypeEx.BeforeCounter.GetValue(), null, defender);
            defender.EffectPartAfterSuccess(_EffectPartType.BeforeBeCounterAttack, attackInstance.unitAbility, attacker);

        }

        public void OnBeforeCritical(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            attacker.EffectPartAfterSuccess(_EffectPartType.BeforeCritical, attackInstance.unitAbility, defender);
            // The defender's type here is AttackerBeforeCritical, and that call carries no
            // ability.
            defender.EffectPartAfterSuccess(_EffectPartType.AttackerBeforeCritical, null, attacker);
        }

        public void OnBeforeDefend(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            _EffectPartTypeEx effectPartTypeEx = _EffectPartTypeEx.BeforeDefendFromFace;
            var direction = attackInstance.GetDamageDirection();
            if (direction == Common.DamageDirection.Back)
            {
                effectPartTypeEx = _EffectPartTypeEx.BeforeDefendFromBack;
            }
            else if (direction == Common.DamageDirection.Side)
            {
                effectPartTypeEx = _EffectPartTypeEx.BeforeDefendFromSide;
            }
            defender.EffectPartAfterSuccess(_EffectPartType.BeforeDefend, null, attacker);
            defender.EffectPartAfterSuccess(effectPartTypeEx, null, attacker);
            // The ability's ID selects a martial type from the defender, and the result is cast to
            // WeaponType. UseWeaponDefend_41 fires only if the defender's character data accepts
            // that weapon type, and attackInstance.unitAbility must be non-null to read the ID.
            var weaponType = defender.GetRoutineMartialType(attackInstance.unitAbility.ID);
            if (defender.characterData.CheckWeaponType((WeaponType)weaponType))
            {
                defender.EffectPartAfterSuccess(_EffectPartType.UseWeaponDefend_41, null, attacker);
            }
            // Applies the same lone-unit rule as OnBeforeAttack to the defender's faction, with no
            // ability.
            if (UnitControlExtern.GetAllFriendCount(defender.factionID) == 1)
            {
                defender.EffectPartAfterSuccess(_EffectPartType.OnlyOneX_40, null, attacker);
            }
        }

        public void OnBeforeDodge(UnitTB attacker, UnitTB defender, AttackInstance attackInstance)
        {
            // Both sides receive the ability here: DodgeBeforeAttack on the defender and
            // DodgeBeforeHit on the attacker.
            defender.EffectPartAfterSuccess(_EffectPartType.DodgeBeforeAttack, attackInstance.unitAbility, attacker);
            attacker.EffectPartAfterSuccess(_EffectPartType.DodgeBeforeHit, attackInstance.unitAbility,defender);
        }

        public void OnBeforeProtect(UnitTB attacker, UnitTB beProtected, UnitTB protecter, AttackInstance attackInstance)
        {
            // 附加条件
            List<TalentResultPart> results = CollectionPool<List<TalentResultPart>, TalentResultPart>.Get();
            // Fills a pooled list with the protector's BeforeProtect talent results, applies the
            // condition IDs they name, and only then fires BeforeProtectionOther.
            protecter.GetTalentResultParts((TalentEffect)TalentEffectEx.BeforeProtect, results);
            foreach (var r in results)
            {
                // iUpDown and iValue are both read as condition IDs. A positive iUpDown is applied
                // to the protector, a positive iValue to the protected unit, and zero or a
                // negative value skips that side. Example: iUpDown 0 and iValue 57 applies
                // condition 57 only to the protected unit.
                if (r.iUpDown > 0)
                {
                    protecter.ApplyConditionID(r.iUpDown);
                }
                if (r.iValue > 0) 
                { 
                    beProtected.ApplyConditionID(r.iValue);
                }
            }
            // The list goes back to the pool before the event fires, so it must not be touched
            // after Release.
            CollectionPool<List<TalentResultPart>, TalentResultPart>.Release(results);
            protecter.EffectPartAfterSuccess(_EffectPartType.BeforeProtectionOther, null,beProtected);
        }

        public void OnBeforeUseAbility(UnitTB user)
        {
        }

        /// <summary>
        /// 战斗开始时
        /// </summary>
        public void OnBeginBattle()
        {
            // WhenStartBattle fires once for every unit in allUnits, whatever its faction.
            UnitControl.instance.allUnits.ForEach((unit) =>
            {
                unit.EffectPartAfterSuccess(_EffectPartType.WhenStartBattle, null, null);
            });
        }

        public void OnBeginFactionTurn(UnitTB unit)
        {
            // MyTurn fires only when UnitControlExtern.IsCurFactionUnit accepts the unit; any
            // other unit gets nothing.
            if (UnitControlExtern.IsCurFactionUnit(unit))
            {
                unit.EffectPartAfterSuccess(_EffectPartType.MyTurn, null, null);
            }
        }
        /// <summary>
        /// 每个回合开始时
        /// </summary>
        public void OnBeginRound()
        {
            UnitControl.instance.allUnits.ForEach((unit) =>
            {
                unit.EffectPartAfterSuccess(_EffectPartType.RoundStart, null, null);
            });
        }

        public void OnEndFactionTurn()
        {
            // The faction is looked up by GameControlTB.turnID at the moment of the call. This
            // must therefore run while turnID still names the faction whose turn is ending.
            UnitControl.GetFaction(GameControlTB.turnID).allUnitList.ForEach((unit) =>
            {
                unit.EffectPartAfterSuccess(_EffectPartType.TurnEnd, null, null);
            });
        }
        /// <summary>
        /// 每个回合结束时
        /// </summary>
        public void OnEndRound()
        {
            UnitControl.instance.allUnits.ForEach((unit) =>
            {
                // RoundEndAfter goes to every unit in allUnits, not only to one faction.
                unit.EffectPartAfterSuccess(_EffectPartType.RoundEndAfter, null, null);
            });
        }

        public void OnNoMove(UnitTB unit)
        {
            unit.EffectPartAfterSuccess(_EffectPartType.NotMove_43, null, null);
        }

        public void OnAddBattleActionNumber(UnitTB unit, Common.BattleActions action)
        {
        }

        public void OnKillUnit(UnitTB killer, UnitTB dead, AttackInstance attackInstance)
        {
            // The killer gets AfterKill with the ability and the dead unit as the counterpart;
            // neither unit is checked for destruction.
            killer.EffectPartAfterSuccess(_EffectPartTypeEx.AfterKill, attackInstance.unitAbility, dead);
        }

        public void OnUnitDamage(UnitTB unit, UnitTB srcUnit, int damage)
        {
            // The damage amount is not passed on. Any HP loss fires AfterHpReduce with the source
            // unit as the counterpart.
            unit.EffectPartAfterSuccess(_EffectPartTypeEx.AfterHpReduce, null, srcUnit);
        }

        public void OnRemoveCondition(UnitTB unit, ConditionNode condition)
        {
            // A removal is checked against the condition's own effect part list through the patch
            // helper, with the unit as owner and no counterpart.
            UnitTB_EffectPartAfterSuccess_Patch.CheckConditionEffectPartList(condition, _EffectPartTypeEx.OnBuffRemove.GetValue(), unit, null);
        }

        public void OnAddCondition(UnitTB unit, ConditionNode condition)
        {
            // Follows the same route as OnRemoveCondition, with the OnBuffAdd type.
            UnitTB_EffectPartAfterSuccess_Patch.CheckConditionEffectPartList(condition, _EffectPartTypeEx.OnBuffAdd.GetValue(), unit, null);
        }

        public void OnBattleEnd(UnitTB unit)
        {
            // Fires BattleEnd on the given unit with no ability or counterpart.
            unit.EffectPartAfterSuccess(_EffectPartType.BattleEnd, null, null);
        }

        public void OnLeaveBattle(UnitTB unit)
        {
            unit.EffectPartAfterSuccess(_EffectPartType.LeaveBattle, null, null);
        }

        public void OnInternalForceShield(UnitTB unit, UnitTB target, AttackInstance attackInstance)
        {
            // Fires OnInternalForceShield on the unit with the target as counterpart and no
            // ability.
            unit.EffectPartAfterSuccess(_EffectPartType.OnInternalForceShield, null, target);
        }
    }
}
