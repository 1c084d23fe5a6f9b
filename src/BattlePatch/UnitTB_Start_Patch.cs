/*
 * Hooks UnitTB.Start on both sides. Before the game's Start runs, the unit is registered with
 * UnitTBPatch. Afterwards, JoinBattle talents apply their condition IDs, the join-battle event
 * fires, and each condition initialises its effect parts. Each NeigongInitAddBuff part on an
 * internal-art condition then appends an initialised clone of the condition it references.
 * UnitTBPatch.Init and UnitTBExtern.UpdateAbility run last, after all conditions are in place.
 */
using Heluo;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Design;
using FuncMetaFileDesc;

namespace Z_XiakePre_Pllugin.BattlePatch
{
	[HarmonyLib.HarmonyPatch(typeof(UnitTB), "Start")]
	internal class UnitTB_Start_Patch
	{
        private static bool Prefix(UnitTB __instance)
        {
            UnitTBPatch.AddUnit(__instance);
            // Returning true lets the game's own Start run after registration.
            return true;
        }
		private static void Postfix(UnitTB __instance)
		{
			// The list is borrowed from Unity's CollectionPool and is released once the talent
			// results have been applied.
			List<TalentResultPart> talentResultParts = CollectionPool<List<TalentResultPart>, TalentResultPart>.Get();
			UnitTBExtern.GetTalentResultParts(__instance, (TalentEffect) TalentEffectEx.JoinBattle, talentResultParts);
			for (int i = 0; i < talentResultParts.Count; i++)
			{
				TalentResultPart talentResultPart = talentResultParts[i];
				if (talentResultPart != null)
				{
					__instance.ApplyConditionID(talentResultPart.iValue, string.Empty, true);
				}
			}
			CollectionPool<List<TalentResultPart>, TalentResultPart>.Release(talentResultParts);
			BattleEventTrigger.Instance.OnJoinBattle(__instance);
			for (int j = 0; j < __instance.unitConditionList.Count; j++)
			{
				__instance.unitConditionList[j].InitEffectPart();
			}
			// conditionCount is read once, so conditions appended in this loop are not themselves
			// scanned for further NeigongInitAddBuff parts.
			for (int m = 0, conditionCount = __instance.unitNeigongConditionList.Count; m < conditionCount; m++)
			{
				ConditionNode conditionNode = __instance.unitNeigongConditionList[m];
				for (int n = 0, partCount = conditionNode.m_effectPartList.Count; n < partCount; n++)
				{
					EffectPart effectPart = conditionNode.m_effectPartList[n];
					if (effectPart.m_effectPartType == EnumExtension.GetValue(_EffectPartTypeEx.NeigongInitAddBuff))
					{
						ConditionNode conditionNode2 = Game.g_BattleControl.m_battleAbility.GetConditionNode(effectPart.m_iValue1, null);
						if (conditionNode2 != null)
						{
							// The clone, not the node returned by GetConditionNode, is initialised
							// and added to the unit.
							ConditionNode conditionNode3 = conditionNode2.Clone() as ConditionNode;
							conditionNode3.InitEffectPart();
							__instance.unitNeigongConditionList.Add(conditionNode3);
						}
					}
				}
			}
            UnitTBPatch.Init(__instance);
            UnitTBExtern.UpdateAbility(__instance);
        }
	}
}
