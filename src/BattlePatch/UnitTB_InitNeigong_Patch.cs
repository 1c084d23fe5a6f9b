/*
 * Runs after the game's own InitNeigong, so UnitTBExtern.UpdateNeigong works on the internal-art
 * state that InitNeigong has just set up.
 */
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using HarmonyLib;
using UnityEngine;

namespace Z_XiakePre_Pllugin.BattlePatch
{
	[HarmonyPatch(typeof(UnitTB), "InitNeigong")]
	internal class UnitTB_InitNeigong_Patch
	{
		private static void Postfix(UnitTB __instance)
		{
			UnitTBExtern.UpdateNeigong(__instance);
		}
	}
}
