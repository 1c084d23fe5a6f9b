/*
 * A Harmony prefix replaces WgSkillInfoForm.SetNeigongData. It first makes sure the extra effect
 * rows exist, then fills the title and explanation from the inner-art data alone. It writes one
 * row per condition effect, adding a suffix to the name when the effect's condition check fails,
 * and hides the rest. It returns false, so the original method is skipped.
 */
using System.Collections.Generic;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Heluo.Wulin.UI;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Data;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.UI
{
	[HarmonyPatch(typeof(WgSkillInfoForm), "SetNeigongData")]
	internal class WgSkillInfoForm_SetNeigongData_Patch
	{
		private static bool Prefix(WgSkillInfoForm __instance, NpcNeigong data)
		{
			// Init has to run before the lists are read, so the loop also covers the two cloned
			// rows.
			if (!WgSkillInfoFormPatch.IsInit)
			{
				WgSkillInfoFormPatch.Init(__instance);
			}
			Traverse traverse = Traverse.Create(__instance);
			Control explainLabel = traverse.Field("m_SkillInfoExplain").GetValue<Control>();
			Control titleLabel = traverse.Field("m_SkillInfoTitle").GetValue<Control>();
			// 标题 = 心法名称（不是挂载中的技能）
			titleLabel.Text = data.m_Neigong.m_strNeigongName;
			// 说明文本 = 心法提示 + 心法升级说明（不添加技能说明）
			explainLabel.Text = data.m_Neigong.m_strNeigongTip + "\n\n" + data.m_Neigong.m_strUpgradeNotes.Replace("<br>", "\n");
			
			// 效果列表的标题栏和效果显示
			var effectNameLabels = traverse.Field("m_LblNeigongEffectNameList").GetValue<List<Control>>();
			var effectLabels = traverse.Field("m_LblNeigongEffectList").GetValue<List<Control>>();
			
			// Rows beyond the effect count are hidden.
			for(int i =0; i< effectNameLabels.Count; i++)
			{
				if (i < data.m_Neigong.m_ConditionEffectList.Count)
				{
					var conditionEffect = data.m_Neigong.m_ConditionEffectList[i];
					// The result decides only whether the name is shown plain or with the suffix;
					// the effect is listed either way.
					bool conditionCheck = ConditionManager.CheckCondition(conditionEffect.m_ConditionList, true, 0, string.Empty);
					int iBattleConditionID = conditionEffect.m_iBattleConditionID;

					ConditionNode conditionNode = g_BattleControl.m_battleAbility.GetConditionNode(iBattleConditionID);
					// An unknown condition ID hides both labels of that row and logs an error,
					// instead of leaving blank text.
					if (conditionNode == null)
					{
						effectNameLabels[i].GameObject.SetActive(value: false);
						effectLabels[i].GameObject.SetActive(value: false);
						Debug.LogError("沒有這個狀態ID" + iBattleConditionID);
					}
					else
					{
						effectNameLabels[i].GameObject.SetActive(value: true);
						effectLabels[i].GameObject.SetActive(value: true);
						effectNameLabels[i].Text = conditionCheck ? conditionNode.m_strName : conditionNode.m_strName + "(未领悟)";
						effectLabels[i].Text = conditionNode.m_strDesp;
					}
				}
				else
				{
					effectNameLabels[i].GameObject.SetActive(value: false);
					effectLabels[i].GameObject.SetActive(value: false);
				}
			}
			return false;
		}
	}
}
