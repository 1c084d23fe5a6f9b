/*
 * Replaces UnitTB.CounterAttack. It builds a Counter-type AttackInstance aimed only at the
 * target's tile and runs it through the shared attack coroutine. A unit with no abilities calls
 * target.CounterAttackComplete at once, so the countered unit is not left waiting. SP is charged
 * only when bNeedSP is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using Z_XiakePre_Pllugin.Util;
using Z_XiakePre_Pllugin.Common;
using FuncMetaFileDesc;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTB), "CounterAttack")]
    internal class UnitTB_CounterAttack_Patch
    {
        private static bool Prefix(UnitTB __instance, UnitTB target, UnitAbility uab, bool bCounterAbility, bool bNeedSP)
        {
            if (__instance.unitAbilityList.Count <= 0)
            {
                target.CounterAttackComplete();
                return false;
            }
            List<Tile> list = new List<Tile>();
            list.Add(target.occupiedTile);
            AttackInstance attackInstance = new AttackInstance();
            attackInstance.srcUnit = __instance;
            attackInstance.type = _AttackType.Counter;
            attackInstance.unitAbility = uab;
            attackInstance.counterAbility = bCounterAbility;
            if (bNeedSP)
            {
                UnitTBExtern.AttackCostSP(__instance, attackInstance);
            }
            __instance.StartCoroutine(UnitTBExtern.AttackRoutineSkill(__instance, list, attackInstance));
            return false;
        }
    }
}
