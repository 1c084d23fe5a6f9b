/*
 * Replaces UnitTB.CheckActionQueued, which decides what follows an attack once no queued actions
 * remain. A positive actionQueued means other hits are still pending, so it returns at once.
 * Otherwise the attack type decides. A Skill attack may chain into a random double attack or a
 * normal one, and if neither applies it completes the action. A Dbl attack just completes. The
 * custom random-double type may still chain a normal double attack. lastAttackInstance is cleared
 * on every path past the queue check.
 */
using System.Collections.Generic;
using Heluo.Wulin;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTB), "CheckActionQueued")]
    internal class UnitTB_CheckActionQueued_Patch
    {
        private static bool Prefix(UnitTB __instance, AttackInstance attInstance)
        {
            if (__instance.actionQueued > 0)
            {
                return false;
            }
            Traverse traverse = UnitTBExtern.GetTraverse(__instance);
            // Here the count is zero or negative, and it is forced to zero so that a negative
            // count cannot hide the next queued action.
            __instance.actionQueued = 0;
            if (__instance.IsDestroyed() || attInstance == null)
            {
                CoroutineUtil.Start(UnitTBExtern.ActionComplete(__instance, 0.08f));
                traverse.Field("lastAttackInstance").SetValue(null);
                return false;
            }
            if (attInstance.type == _AttackType.Skill)
            {
                // This is the animation time left after the last hit. For example, a length of 1.2
                // with the last hit at 0.9 leaves 0.3 as the wait before completion. A hit later
                // than the animation's end would go negative, hence the clamp.
                float remainingAnimationTime = attInstance.animationLength - attInstance.lastEmitHitTime;
                if (remainingAnimationTime < 0f)
                {
                    remainingAnimationTime = 0f;
                }
                UnitAbility toUseAbility;
                List<Tile> targetTiles;
                // The random double attack is tried before the normal one, and it also requires
                // the unit to still be alive.
                if (UnitTBExtern.CheckRandomDblAttack(__instance, attInstance.unitAbility, out toUseAbility, out targetTiles) && !__instance.IsDestroyed())
                {
                    UnitTBExtern.DoubleRandomAttack(__instance, toUseAbility, targetTiles);
                }
                else if (__instance.CheckDblAttack(attInstance.unitAbility))
                {
                    __instance.DoubleAttack(attInstance.unitAbility, __instance.lastAttackTileList);
                }
                else if (__instance.IsDestroyed() || __instance.bAttackPlus)
                {
                    CoroutineUtil.Start(UnitTBExtern.ActionComplete(__instance, remainingAnimationTime + 0.1f));
                }
                else
                {
                    __instance.CheckTalentNightFragrance();
                    CoroutineUtil.Start(UnitTBExtern.ActionComplete(__instance, 0.1f));
                }
            }
            else if (attInstance.type == _AttackType.Dbl)
            {
                __instance.CheckTalentNightFragrance();
                CoroutineUtil.Start(UnitTBExtern.ActionComplete(__instance, 0.24f));
            }
            else if (attInstance.type == _AttackTypeEx.Skill_RandomDoubleAttack.GetValue())
            {
                float remainingAnimationTime = attInstance.animationLength - attInstance.lastEmitHitTime;
                if (remainingAnimationTime < 0f)
                {
                    remainingAnimationTime = 0f;
                }
                if (__instance.CheckDblAttack(attInstance.unitAbility) && !__instance.IsDestroyed())
                {
                    __instance.DoubleAttack(attInstance.unitAbility, __instance.lastAttackTileList);
                }
                else if (__instance.IsDestroyed() || __instance.bAttackPlus)
                {
                    CoroutineUtil.Start(UnitTBExtern.ActionComplete(__instance, remainingAnimationTime + 0.1f));
                }
                else
                {
                    __instance.CheckTalentNightFragrance();
                    CoroutineUtil.Start(UnitTBExtern.ActionComplete(__instance, 0.15f));
                }
            }
            else
            {
                // Any other type is unexpected here, so it is logged and the action is still
                // completed, keeping the turn from stalling.
                Debug.LogError("Error Call Kao for the Bug");
                CoroutineUtil.Start(UnitTBExtern.ActionComplete(__instance, 0.23f));
            }
            traverse.Field("lastAttackInstance").SetValue(null);
            return false;
        }
    }
}
