/*
 * Replaces UnitTB.CheckCounterAttack, which lets a unit that was just hit strike back. When
 * UnitTBExtern allows a counter, the unit uses either the attacker's own ability (a same-ability
 * counter) or its own counter ability. The counter routine starts only if the attacker's tile lies
 * within that ability's reach. The attack instance is always returned, changed only by
 * counterAttacking, which makes HitTarget leave completion to the counter.
 */
using System;
using System.Linq;
using Heluo.Wulin;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using FuncMetaFileDesc;
namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTB), "CheckCounterAttack")]
    internal class UnitTB_CheckCounterAttack_Patch
    {
        private static bool Prefix(UnitTB __instance, AttackInstance attInstance, ref AttackInstance __result)
        {
            if (UnitTBExtern.IsCanCounterAttack(__instance,attInstance))
            {
                var traverse = UnitTBExtern.GetTraverse(__instance);
                UnitAbility counterAbility;
                bool isSameAbility;

                if (UnitTBExtern.IsSameAbiltyCounter(__instance, attInstance))
                {
                    counterAbility = attInstance.unitAbility;
                    isSameAbility = true;
                }
                else
                {
                    counterAbility = UnitTBExtern.GetCounterAbility(__instance);
                    isSameAbility = false;
                }
                // Cooldown is skipped for a same-ability counter because that ability object comes
                // from the attacker's instance. Support and item skills never counter.
                if((!isSameAbility && counterAbility.cooldown>0) || counterAbility.effectType == 
                    (_EffectType)EffectTypeEx.SupportSkill || counterAbility.effectType == (_EffectType)EffectTypeEx.ItemSkill)
                {
                    __result = attInstance;
                    return false;
                }
                if (__instance.GetAbilityAttackAbleTiles(__instance.occupiedTile, counterAbility).Contains(attInstance.srcUnit.occupiedTile))
                {
                    // The before-counter event fires, and ApplyCounterAttack runs, before the
                    // routine starts.
                    BattleEntry.DefaultBattleEventTrigger.OnBeforeCounterAttack(__instance, attInstance.srcUnit,
                        attInstance);
                     __instance.ApplyCounterAttack();
                    attInstance.counterAttacking = true;
                    __instance.StartCoroutine(UnitTBPatchHelper.CounterAttackRoutine(__instance, attInstance.srcUnit, counterAbility, isSameAbility));
                }
            }
            __result = attInstance;
            return false;
        }
    }

     
}
