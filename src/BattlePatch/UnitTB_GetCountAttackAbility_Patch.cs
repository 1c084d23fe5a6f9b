/*
 * Replaces UnitTB.GetCountAttackAbility, so that callers get the same ability
 * UnitTBExtern.GetCounterAbility picks for the assist, counter and move-flower patches.
 */
using HarmonyLib;
using System.Runtime.CompilerServices;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using UnityEngine;
using Z_XiakePre_Pllugin.Util;
using Z_XiakePre_Pllugin.Common;
using FuncMetaFileDesc;
namespace Z_XiakePre_Pllugin.BattlePatch
{
	[HarmonyPatch(typeof(UnitTB), "GetCountAttackAbility")]
	internal class UnitTB_GetCountAttackAbility_Patch
	{
		private static bool Prefix(UnitTB __instance, ref UnitAbility __result)
		{
			__result = UnitTBExtern.GetCounterAbility(__instance);
			return false;
		}
	}
}
