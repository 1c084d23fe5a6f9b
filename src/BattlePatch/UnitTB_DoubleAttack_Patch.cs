/*
 * Replaces UnitTB.DoubleAttack. It filters the given tiles again by the ability's target type,
 * then launches a Dbl-type attack that pays SP like any other. If no tile remains, it completes
 * the action after 0.2 s instead, so the turn still ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
	[HarmonyPatch(typeof(UnitTB), "DoubleAttack")]
	internal class UnitTB_DoubleAttack_Patch
	{
		private static bool Prefix(UnitTB __instance, UnitAbility uab, List<Tile> targetTileList)
		{
			Log.Info("DoubleAttack");
			targetTileList = __instance.FilterTileByAbilityTargetType(targetTileList, uab);
			if (targetTileList.Count <= 0)
			{
				Debug.LogWarning("No Tile Cancel DoubleAttack");
				CoroutineUtil.Start(UnitTBExtern.ActionComplete(__instance, 0.2f));
				return false;
			}
			AttackInstance attackInstance = new AttackInstance();
			attackInstance.srcUnit = __instance;
			attackInstance.type = _AttackType.Dbl;
			attackInstance.unitAbility = uab;
			UnitTBExtern.AttackCostSP(__instance, attackInstance);
			__instance.StartCoroutine(UnitTBExtern.AttackRoutineSkill(__instance, targetTileList, attackInstance));
			return false;
		}
	}
}
