/*
 * Replaces UnitTB.AbilityActivated entirely, since the prefix returns false and the game's own
 * body never runs. It locks unit switching and charges the ability's SP cost, recording it in both
 * the battle-wide and the per-turn SP counters. It then starts the ability's cooldown and counts
 * one more use.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using Z_XiakePre_Pllugin.Common;
namespace Z_XiakePre_Pllugin.BattlePatch
{
	[HarmonyPatch(typeof(UnitTB), "AbilityActivated")]
	internal class UnitTB_AbilityActivated_Patch
	{
		private static bool Prefix(UnitTB __instance, UnitAbility uAB, bool reselect)
		{
			GameControlTB.LockUnitSwitching();
			__instance.abilityTriggered = true;
			UnitControl.MoveUnit(__instance);
			var sp =__instance.GetAbilityCost(uAB, false);
			__instance.SP -= sp;
			UnitTBExtern.AddBattleActions(__instance, BattleActions.NumberOfSpCost, sp);
			UnitTBExtern.AddBattleActions(__instance, BattleActions.TurnNumberOfSpCost, sp);
			UnitTBExtern.UpdateInternalForceEffectCompare(__instance);
			uAB.cooldown = uAB.cdDuration;
			uAB.countTillNextTurn = UnitControl.activeFactionCount;
			uAB.useCount++;
			if (reselect)
			{
				// Only when reselect is set does the unit's own tile get selected again after
				// activation.
				GridManager.Select(__instance.occupiedTile);
			}
			return false;
		}
	}
}
