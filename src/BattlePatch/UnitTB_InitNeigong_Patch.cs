using Heluo.Data;
using Heluo.Data.Resource;
using Heluo.Interface;
using Heluo.Utility;
using Heluo.Wulin;
using Heluo.Wulin.BournMural;
using Heluo.Wulin.Character;
using Heluo.Wulin.Equip;
using Heluo.Wulin.Game;
using Heluo.Wulin.Geomantic;
using Heluo.Wulin.Json;
using Heluo.Wulin.PotionAlchemy;
using Heluo.Wulin.SerializationSystem;
using Heluo.Wulin.TimeSystem;
using HighlightingSystem;
using HS_ModuleSystem;
using JsonFx.Json;
using Newtonsoft.Json;
using HarmonyLib;
using UnityEngine;

namespace Z_XiakePre_Pllugin.BattlePatch
{
	[HarmonyPatch(typeof(UnitTB), "InitNeigong")]
	internal class UnitTB_InitNeigong_Patch
	{
		/// <summary>
		/// Runs after the game's neigong setup, so the mod's neigong update sees the initialized
		/// state.
		/// </summary>
		private static void Postfix(UnitTB __instance)
		{
			UnitTBExtern.UpdateNeigong(__instance);
		}
	}
}
