/*
 * Replaces UnitTB.HitTarget with a coroutine that resolves one hit on one target and then decides
 * how the attacker's action continues. The prefix releases stealth and, for hits that are not
 * heals, runs the private CheckTalentWhenAttack before starting _HitTarget. The routine applies
 * the hit, fires the battle events for its outcome, and handles a flower move, a capture, or
 * lifesteal and SP gain. It then asks the target to counter, queues assist counters, grants kill
 * rewards and decrements actionQueued. Only the hit that empties the queue picks the follow-up by
 * attack type.
 */
using System.Collections.Generic;
using Heluo;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;
using System.Collections;
using HarmonyLib;
using UnityEngine.Pool;
using Z_XiakePre_Pllugin.Design;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyLib.HarmonyPatch(typeof(UnitTB), "HitTarget")]
    internal class UnitTB_HitTarget_Patch
    {
        private static bool Prefix(UnitTB __instance, UnitTB target, AttackInstance attInstance)
        {
            Traverse traverse = UnitTBPatch.GetTraverse(__instance);
            traverse.Method("ReleaseStealth", new object[0]).GetValue();
            if (!attInstance.heal)
            {
                traverse.Method("CheckTalentWhenAttack", new object[] { target }).GetValue();
            }
            // The rest of the hit needs waits of frames and seconds, so it runs as a coroutine and
            // the original method is skipped.
            CoroutineUtil.Start(_HitTarget(__instance, target, attInstance));
            return false;
        }

        private static IEnumerator _HitTarget(UnitTB __instance, UnitTB target, AttackInstance attInstance)
        {
            Traverse traverse = UnitTBPatch.GetTraverse(__instance);
            // This holds the assist counters found for this hit, which are added to actionQueued
            // only after the 0.1 s wait.
            int assistCounterNum = 0;
            if (target != null)
            {
                // The attack is published on the global before ApplyHitEffect, so code running
                // during the hit can read the current attack.
                Singleton<BattleGlobalVariable>.Instance.CurrentAttackInstance = attInstance;
                target.ApplyHitEffect(attInstance);
                // One event branch runs: dodge on a miss; attack and defend on a damaging hit,
                // plus protect, critical and counter events when those are flagged; heal
                // otherwise.
                if (attInstance.missed)
                {
                    UnitTBExtern.AddBattleActions(target,BattleActions.NumberOfDodge,1);
                    UnitTBExtern.AddBattleActions(target, BattleActions.TurnNumberOfDodge, 1);
                    BattleEntry.DefaultBattleEventTrigger.OnAfterDodge(__instance, target, attInstance);
                }
                else if (!attInstance.heal)
                {
                    if (attInstance.protect)
                    {
                        BattleEntry.DefaultBattleEventTrigger.OnAfterProtect(__instance, attInstance.targetUnit, target, attInstance);
                    }
                    if (attInstance.critical)
                    {
                        BattleEntry.DefaultBattleEventTrigger.OnAfterCritical(__instance, target, attInstance);
                    }
                    if (attInstance.isCounterAttack)
                    {
                        BattleEntry.DefaultBattleEventTrigger.OnAfterCounterAttack(__instance, target, attInstance);
                    }
                    BattleEntry.DefaultBattleEventTrigger.OnAfterAttack(__instance, target, attInstance);
                    BattleEntry.DefaultBattleEventTrigger.OnAfterDefend(__instance, target, attInstance);
                }
                else if (attInstance.heal)
                {
                    BattleEntry.DefaultBattleEventTrigger.OnAfterHeal(__instance, target, attInstance);
                }
                // Defend counters are added for any surviving target, including after a dodge or a
                // heal.
                if (!target.IsDestroyed())
                {
                    UnitTBExtern.AddBattleActions(target, BattleActions.NumberOfDefend, 1);
                    UnitTBExtern.AddBattleActions(target, BattleActions.TurnNumberOfDefend, 1);
                }
                yield return null;
                if (!__instance.IsDestroyed())
                {
                    // The flower-move, capture and normal paths exclude each other, and only the
                    // normal path leads to lifesteal, a counter check or assist counters.
                    if (attInstance.moveFlower)
                    {
                        // MoveFlower returns the instance it was given, possibly with
                        // counterAttacking set, which later ends this routine before actionQueued
                        // is decremented.
                        attInstance = target.MoveFlower(attInstance);
                    }
                    else if (attInstance.captureTarget)
                    {
                        traverse.Method("CaptureTargert", new object[] { target }).GetValue();
                    }
                    else
                    {
                        if (!attInstance.missed)
                        {
                            if (attInstance.type == _AttackType.Skill || attInstance.type == _AttackType.Dbl || attInstance.type ==_AttackTypeEx.Skill_RandomDoubleAttack.GetValue())
                            {
                                // A talent created on hit takes precedence, and the stack
                                // condition is checked only when no such talent fired.
                                bool talentTriggered = __instance.EffectPartAfterSuccess(_EffectPartType.CreateOrGetTalent_WhenUnitHitTarget, attInstance.unitAbility, target, false);
                                if (!talentTriggered)
                                {
                                    traverse.Method("CheckStackCondition", new object[] { attInstance }).GetValue();
                                }
                            }
                        }
                        // When damage was absorbed into SP, neither lifesteal nor SP gain applies.
                        if (!attInstance.damageAbsorbToSP)
                        {
                            // The percentages from the ability and from the attacker's tile are
                            // summed, scaled to a fraction and clamped to 0..1. For example, 30 +
                            // 20 gives 0.5, so 100 damage heals 50. A total of 150 is capped at
                            // the full damage.
                            float healRate = (float)__instance.GetEffectPartValuePercent(_EffectPartType.HealthRisesByDamage, attInstance.unitAbility, 0, false);
                            if (__instance.occupiedTile != null)
                            {
                                healRate += (float)__instance.occupiedTile.GetEffectPartValuePercent(_EffectPartType.HealthRisesByDamage, __instance, 0, false);
                            }
                            healRate *= 0.01f;
                            healRate = Mathf.Clamp(healRate, 0f, 1f);
                            if (healRate > 0f && !attInstance.heal)
                            {
                                int heal = Mathf.RoundToInt(healRate * (float)attInstance.damageDone);
                                __instance.ApplyHeal(heal);
                            }
                            // SP uses the same rule, so 25 percent of 80 damage rounds to 20 SP.
                            float spRate = (float)__instance.GetEffectPartValuePercent(_EffectPartType.SPRisesByDamage, attInstance.unitAbility, 0, false);
                            if (__instance.occupiedTile != null)
                            {
                                spRate += (float)__instance.occupiedTile.GetEffectPartValuePercent(_EffectPartType.SPRisesByDamage, __instance, 0, false);
                            }
                            spRate *= 0.01f;
                            spRate = Mathf.Clamp(spRate, 0f, 1f);
                            if (spRate > 0f && !attInstance.heal)
                            {
                                int spGain = Mathf.RoundToInt(spRate * (float)attInstance.damageDone);
                                __instance.ApplyInternalForce(spGain);
                            }
                        }
                        yield return null;
                        // CheckCounterAttack may return the instance with counterAttacking set,
                        // which stops this routine after the wait below.
                        if (!target.IsDestroyed())
                        {
                            attInstance = target.CheckCounterAttack(attInstance);
                        }
                        // Assist counters come only from skill-type hits and never from item
                        // skills, and they are counted from the target's tile.
                        if (attInstance.type == _AttackType.Skill || attInstance.type == _AttackType.Dbl || attInstance.type ==_AttackTypeEx.Skill_RandomDoubleAttack.GetValue())
                        {
                            if (!attInstance.unitAbility.bItemSkill)
                            {
                                assistCounterNum = UnitTBExtern.CheckAssisCounterAttack(target, target.occupiedTile, __instance);
                            }
                        }
                    }
                }
            }
            yield return new WaitForSeconds(0.1f);
            if (assistCounterNum > 0)
            {
                // One slot per assist counter; this hit's own slot is taken below, or by the
                // counter's completion. Example: with 1 queued and 2 assists, 1 + 2 − 1 = 2, so
                // completion waits for both.
                __instance.actionQueued += assistCounterNum;
            }
            // While a counter is in progress, this hit leaves actionQueued untouched.
            if (attInstance.counterAttacking)
            {
                yield break;
            }
            // Kill handling runs only when the attacker survives, the hit was not a capture and
            // the target is now destroyed.
            if (!__instance.IsDestroyed() && !attInstance.captureTarget && target.IsDestroyed())
            {
                if (attInstance.type == _AttackType.Skill || attInstance.type == _AttackType.Dbl || attInstance.type == 
                    _AttackTypeEx.Skill_RandomDoubleAttack.GetValue())
                {
                    // Kill rewards wait for the death effect to finish. An ExecutionTileEnergy
                    // tile buff refills moves and attacks and clears moved and attacked, and
                    // OneMoreMoveUnit lets the unit act again, while iDeadPlus goes up by one each
                    // time this happens.
                    yield return new WaitForSeconds(target.destroyEffectDuration);
                    if (__instance.GetUnitTileAbsoluteBuff(_EffectPartType.ExecutionTileEnergy, attInstance.unitAbility))
                    {
                        __instance.moveRemain = __instance.GetMovePerTurn();
                        __instance.attackRemain = __instance.GetAttackPerTurn();
                        __instance.iDeadPlus++;
                        // The buff overlay is skipped for units on the AI-invisible layer.
                        if (__instance.thisObj.layer != LayerManager.GetLayerUnitAIInvisible())
                        {
                            new EffectOverlay(__instance.thisT.position + new Vector3(0f, 0.5f, 0f), string.Empty, _OverlayType.Buff, 0f);
                        }
                        __instance.moved = false;
                        __instance.attacked = false;
                        UnitControl.OneMoreMoveUnit(__instance);
                    }
                }
                // The kill event, the ExecutionTileEnergy effect and CheckTalentKillOne run for a
                // kill by any attack type, unlike the refill above, which needs a skill-type
                // attack.
                BattleEntry.DefaultBattleEventTrigger.OnKillUnit(__instance,target,attInstance);

                __instance.EffectPartAfterSuccess(_EffectPartType.ExecutionTileEnergy, attInstance.unitAbility, attInstance.srcUnit, false);
                traverse.Method("CheckTalentKillOne", new object[0]).GetValue();
            }
            // After a protect, knockback or pull-close, the routine polls each frame until the
            // target's bSpeicalAction clears before it completes.
            if (attInstance.protect || attInstance.knockback || attInstance.pullclose)
            {
                while (target.bSpeicalAction)
                {
                    yield return null;
                }
            }
            // Each hit releases one queued slot, and the hit that brings the count to zero or
            // below is the one that picks the follow-up.
            __instance.actionQueued--;
            if (__instance.actionQueued > 0)
            {
                yield break;
            }
            // The count is clamped so that a value driven below zero cannot delay later actions.
            __instance.actionQueued = 0;
            // The Skill and custom random-double branches follow the same order as the
            // CheckActionQueued patch. They wait out the remaining animation plus 0.15 s before
            // chaining, and use 0.15 s rather than 0.1 s for a plain completion.
            if (attInstance.type == _AttackType.Skill)
            {
                float remainingAnimationTime = attInstance.animationLength - attInstance.lastEmitHitTime;
                if (remainingAnimationTime < 0f)
                {
                    remainingAnimationTime = 0f;
                }
                UnitAbility toUseAbility;
                List<Tile> targetTiles;
                if (UnitTBExtern.CheckRandomDblAttack(__instance,attInstance.unitAbility,out toUseAbility,out targetTiles) && !__instance.IsDestroyed())
                {
                    
                    yield return new WaitForSeconds(remainingAnimationTime + 0.15f);
                    UnitTBExtern.DoubleRandomAttack(__instance, toUseAbility, targetTiles);
                }
                else if (__instance.CheckDblAttack(attInstance.unitAbility) && !__instance.IsDestroyed())
                {
                    yield return new WaitForSeconds(remainingAnimationTime + 0.15f);
                    __instance.DoubleAttack(attInstance.unitAbility, __instance.lastAttackTileList);
                }
                else if (__instance.IsDestroyed() || __instance.bAttackPlus)
                {
                    IEnumerator routine = traverse.Method("ActionComplete", new object[] { remainingAnimationTime + 0.1f }).GetValue<IEnumerator>();
                    __instance.StartCoroutine(routine);
                }
                else
                {
                    __instance.CheckTalentNightFragrance();
                    IEnumerator routine = traverse.Method("ActionComplete", new object[] { 0.15f }).GetValue<IEnumerator>();
                    __instance.StartCoroutine(routine);
                }
            }
            else if (attInstance.type == _AttackType.Counter)
            {
                // For a counter, targetUnit is the unit that was countered, and its
                // CounterAttackComplete hands completion back to it.
                attInstance.targetUnit.CounterAttackComplete();
            }
            else if (attInstance.type == _AttackType.Dbl)
            {
                __instance.CheckTalentNightFragrance();
                IEnumerator routine = traverse.Method("ActionComplete", new object[] { 0.22f }).GetValue<IEnumerator>();
                __instance.StartCoroutine(routine);
            }
            else if (attInstance.type == _AttackType.Assist)
            {
                // The assisted unit is read from the private assistTheUnit field and told that its
                // assist finished.
                traverse.Field("assistTheUnit").GetValue<UnitTB>().AssistAttackComplete();
            }
            else if(attInstance.type ==_AttackTypeEx.Skill_RandomDoubleAttack.GetValue())
            {
                float remainingAnimationTime = attInstance.animationLength - attInstance.lastEmitHitTime;
                if (remainingAnimationTime < 0f)
                {
                    remainingAnimationTime = 0f;
                }
                if (__instance.CheckDblAttack(attInstance.unitAbility) && !__instance.IsDestroyed())
                {
                    yield return new WaitForSeconds(remainingAnimationTime + 0.15f);
                    __instance.DoubleAttack(attInstance.unitAbility, __instance.lastAttackTileList);
                }
                else if (__instance.IsDestroyed() || __instance.bAttackPlus)
                {
                    IEnumerator routine = traverse.Method("ActionComplete", new object[] { remainingAnimationTime + 0.1f }).GetValue<IEnumerator>();
                    __instance.StartCoroutine(routine);
                }
                else
                {
                    __instance.CheckTalentNightFragrance();
                    IEnumerator routine = traverse.Method("ActionComplete", new object[] { 0.15f }).GetValue<IEnumerator>();
                    __instance.StartCoroutine(routine);
                }
            }
            else if(attInstance.type ==_AttackTypeEx.Skill_ShouZhuAttack.GetValue())
            {
                // Skill_ShouZhuAttack only releases one queued slot on its target, and the
                // target's own hits decide when its action completes.
                attInstance.targetUnit.actionQueued--;
            }
            else if(attInstance.type == _AttackType.TurnOverAttack)
            {
                Log.Info("黄雀在后攻击结束");
                Log.Info(attInstance.targetUnit.name+"当前actionQueued ： "+attInstance.targetUnit.actionQueued);
                // TurnOverAttack hits report to their target through AssistCounterAttackComplete
                // after logging the target's remaining actionQueued.
                UnitTBExtern.AssistCounterAttackComplete(attInstance.targetUnit);
            }
        }
    }
}
