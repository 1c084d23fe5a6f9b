/*
 * Declares the battle hooks that a listener implements. They cover units joining and leaving,
 * ability use, before/after pairs around attack, defend, dodge, protect, critical, counter-attack
 * and heal, deaths and kills, round and faction-turn boundaries, action counters, damage, and
 * conditions being added or removed. In the patches below, BattleEventTrigger.Instance raises
 * OnUnitDamage after _ApplyDamage and OnInternalForceShield after a shield takes part of a hit.
 */
using System.Collections.Generic;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    public interface IBattleEventTrigger
    {
        /// <summary>
        /// 加入战斗
        /// </summary>
        /// <param name="unit"></param>
        void OnJoinBattle(UnitTB unit);
        /// <summary>
        /// 使用技能前
        /// </summary>
        /// <param name="user"></param>
        void OnBeforeUseAbility(UnitTB user);
        void OnAfterUseAbility(UnitTB user, List<AttackInstance> attackInstances);

        void OnAfterUseHealAbility(UnitTB user, List<AttackInstance> attackInstances);

        void OnBeforeAttack(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        void OnBeforeDefend(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        void OnBeforeDodge(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        /// <summary>
        /// Protect hooks take three units: the attacker, the unit being covered, and the unit
        /// stepping in to take the hit.
        /// </summary>
        void OnBeforeProtect(UnitTB attacker, UnitTB beProtecter, UnitTB protecter, AttackInstance attackInstance);

        void OnBeforeCritical(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        void OnBeforeCounterAttack(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        void OnAfterDodge(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        void OnAfterAttack(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        void OnAfterDefend(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        void OnAfterProtect(UnitTB attacker, UnitTB beProtecter, UnitTB protecter, AttackInstance attackInstance);

        void OnAfterCritical(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        void OnAfterCounterAttack(UnitTB attacker, UnitTB defender, AttackInstance attackInstance);

        /// <summary>
        /// Unlike OnKillUnit, this hook gets no AttackInstance, so a handler here cannot inspect
        /// the hit that caused the death.
        /// </summary>
        void OnAfterDeath(UnitTB dead, UnitTB src);

        void OnBeforeHeal(UnitTB source, UnitTB target, AttackInstance attackInstance);

        void OnAfterHeal(UnitTB source, UnitTB target, AttackInstance attackInstance);

        void OnNoMove(UnitTB unit);

        void OnBeginBattle();

        void OnBeginRound();

        void OnEndRound();

        void OnBeginFactionTurn(UnitTB unit);

        void OnEndFactionTurn();

        void OnAddBattleActionNumber(UnitTB unit, BattleActions actions);

        void OnKillUnit(UnitTB killer, UnitTB dead, AttackInstance attackInstance);

        /// <summary>
        /// In the _ApplyDamage postfix, this is raised with the requested damage amount and only
        /// when the damaged unit is not destroyed; srcUnit is null for reflected damage.
        /// </summary>
        void OnUnitDamage(UnitTB unit, UnitTB srcUnit, int damage);

        void OnAddCondition(UnitTB unit, ConditionNode condition);

        void OnRemoveCondition(UnitTB unit, ConditionNode condition);

        void OnBattleEnd(UnitTB unit);

        void OnLeaveBattle(UnitTB unit);
        /// <summary>
        /// Raised only when shieldDamage &gt; 0, after the defender's SP has already been reduced;
        /// target is the attacker here.
        /// </summary>
        void OnInternalForceShield(UnitTB unit, UnitTB target, AttackInstance attackInstance);
    }
}
