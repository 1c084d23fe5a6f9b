/*
 * Replaces UnitTB.MoveFlower, which decides whether a unit answers an attack with a MoveFlower
 * counter. With a StealDamageAndSkillCounterAttack tile buff and a weapon matching the attack's
 * routine type, the unit turns the attacker's own ability back on them. Otherwise it uses its
 * counter ability, skipping a null ability, support and item skills, and attackers out of reach.
 * The instance is always returned, and counterAttacking is set only when a MoveFlowerRoutine
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using System.Collections;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using Z_XiakePre_Pllugin.Util;
using Z_XiakePre_Pllugin.Common;
using FuncMetaFileDesc;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTB), "MoveFlower")]
    internal class UnitTB_MoveFlower_Patch
    {
        private static bool Prefix(UnitTB __instance, AttackInstance attInstance, ref AttackInstance __result)
        {
            UnitAbility unitAbility;
           
            Traverse traverse = UnitTBExtern.GetTraverse(__instance);
            // The attacking ability's ID is mapped to a martial type and cast to WeaponType, so
            // the stolen counter needs this unit's weapon to match the kind of attack.
            int routineMartialType = __instance.GetRoutineMartialType(attInstance.unitAbility.ID);
            if (__instance.GetUnitTileAbsoluteBuff(_EffectPartType.StealDamageAndSkillCounterAttack, null) &&
                __instance.characterData.CheckWeaponType((WeaponType)routineMartialType))
            {
                unitAbility = attInstance.unitAbility;
                attInstance.counterAttacking = true;
                // The trailing true tells MoveFlowerRoutine that this is the stolen-ability case,
                // and the counter-ability path passes false.
                CoroutineUtil.Start(traverse.Method("MoveFlowerRoutine", new object[] { attInstance.srcUnit, unitAbility, true }).
                    GetValue<IEnumerator>());
                __result = attInstance;
                return false;
            }


            unitAbility = UnitTBExtern.GetCounterAbility(__instance);
            if (unitAbility == null)
            {
                __result = attInstance;
                return false;
            }
            if (unitAbility.effectType == (_EffectType)EffectTypeEx.SupportSkill || unitAbility.effectType == (_EffectType)EffectTypeEx.ItemSkill)
            {
                __result = attInstance;
                return false;
            }
            List<Tile> list = __instance.GetAbilityAttackAbleTiles(__instance.occupiedTile, unitAbility);
            // An empty reach returns early, and a reach without the attacker's tile falls through
            // to return the instance with no counter.
            if (list.Count <= 0)
            {
                __result = attInstance;
                return false;
            }
            if (list.Contains(attInstance.srcUnit.occupiedTile))
            {
                attInstance.counterAttacking = true;
                CoroutineUtil.Start(traverse.Method("MoveFlowerRoutine", new object[]
                {
                        attInstance.srcUnit,
                        unitAbility,
                        false
                }).GetValue<IEnumerator>());
            }
            __result = attInstance;
            return false;
        }
    }
}
