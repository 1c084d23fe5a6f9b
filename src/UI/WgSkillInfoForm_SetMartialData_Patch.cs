using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Heluo.Wulin.UI;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.UI
{
	[HarmonyPatch(typeof(WgSkillInfoForm), "SetMartialData")]
	internal class WgSkillInfoForm_SetMartialData_Patch
	{
		private static bool Prefix(WgSkillInfoForm __instance, NpcRoutine data, int maxSp)
		{
			Traverse traverse = Traverse.Create(__instance);
			Control control = traverse.Field("m_SkillInfoExplain").GetValue<Control>();
			Control control2 = traverse.Field("m_SkillInfoTitle").GetValue<Control>();
			control2.Text = data.m_Routine.m_strRoutineName;
			// 说明文本 = 技能描述
			var t_str = StringUtility.Concat(data.m_Routine.m_strRoutineTip, "\n\n", data.m_Routine.m_strUpgradeNotes.Replace("<br>", "\n"));
			control.Text = t_str;
			var title = traverse.Field("m_LblMartialEffectNameList").GetValue<List<Control>>();
			var title2 = traverse.Field("m_LblMartailEffectList").GetValue<List<Control>>();
			var btnBar = traverse.Field("m_MartialEffectList").GetValue<List<Control>>();
			// Rows past the condition count, and those with an ID of 0, are hidden.
			for (int i = 0; i < title.Count; i++)
			{
				if (i < data.m_Routine.m_iConditionIDList.Count)
				{
					btnBar[i].GameObject.SetActive(value: data.m_Routine.m_iConditionIDList[i] != 0);
					if (data.m_Routine.m_iConditionIDList[i] != 0)
					{
						int iBattleConditionID = data.m_Routine.m_iConditionIDList[i];
						ConditionNode conditionNode = g_BattleControl.m_battleAbility.GetConditionNode(iBattleConditionID);
						if (conditionNode == null)
						{
							UnityEngine.Debug.LogError("沒有這個狀態ID" + iBattleConditionID);
							title[i].Text = string.Empty;
							title2[i].Text = string.Empty;
						}
						else
						{
							title[i].Text = conditionNode.m_strName;
							title2[i].Text = conditionNode.m_strDesp;
						}
					}
				}
				else
				{
					btnBar[i].GameObject.SetActive(value: false);
				}
			}
			// Damage shown is cost × (damage/10) × (1 + level/10). For example, maxSp 1000 and
			// request 20 give a cost of 200; damage 50 gives 5; level 10 gives 2; so 200 × 5 × 2 =
			// 2000.
			float num = data.m_Routine.m_iDamage;
			num *= 0.1f;
			float num2 = data.m_Routine.m_iRequestSP;
			num2 /= 100f;
			float num3 = (float)maxSp * num2;
			int iLevel = data.iLevel;
			// The cost is truncated toward zero, so 199.9 becomes 199.
			int num4 = (int)num3;
			Control control3 = traverse.Field("m_LblDamage").GetValue<Control>();
			Control control4 = traverse.Field("m_LblRequestSP").GetValue<Control>();
			Control control5 = traverse.Field("m_LblRange").GetValue<Control>();
			Control control6 = traverse.Field("m_LblNeigonLink").GetValue<Control>();
			Control control7 = traverse.Field("m_LblCD").GetValue<Control>();
			Control control8 = traverse.Field("m_LblAdditon").GetValue<Control>();
			control3.Text = ((int)(num3 * num * (1f + (float)iLevel * 0.1f))).ToString();
			control4.Text = num4.ToString();
			control5.Text = data.m_Routine.GetRoutineAbilityText();
			if (data.m_Routine._NeigonLinkID != 0)
			{
				control6.GameObject.SetActive(value: true);
				control6.Text = NeigongData.GetNeigongName(data.m_Routine._NeigonLinkID);
			}
			else
			{
				control6.GameObject.SetActive(value: false);
			}
			control7.Text = data.m_Routine.m_iCD.ToString();
			control8.GameObject.SetActive(value: false);
			return false;
		}
	}
	
	internal class WgSkillInfoFormPatch
	{
		public static bool IsInit;

		public static void Init(WgSkillInfoForm __instance)
		{
			if (IsInit)
			{
				return;
			}
			IsInit = true;
			Traverse traverse = Traverse.Create(__instance);
			List<Control> m_LblNeigongEffectNameList = traverse.Field("m_LblNeigongEffectNameList").GetValue<List<Control>>();
			List<Control> m_LblNeigongEffectList = traverse.Field("m_LblNeigongEffectList").GetValue<List<Control>>();

			// Clones the first effect row's container twice beside it, making five rows if the
			// prefab had three. The lists are changed in place, so the form uses the new rows too.
			GameObject gameObject = ((Component)m_LblNeigongEffectNameList[0].GameObject.transform.parent).gameObject;
			gameObject.transform.parent.localPosition = new Vector3(-90f, 250f, 0f);
			for (int j = 0; j < 2; j++)
			{
				// 构造效果 UI
				Transform instance = (UnityEngine.Object.Instantiate(gameObject) as GameObject).transform;
				instance.SetParent(gameObject.transform.parent, worldPositionStays: false);
				Control effectTitle = (Control)instance.GetChild(0);
				m_LblNeigongEffectNameList.Add(effectTitle);
				Control effectContent = (Control)instance.GetChild(1);
				m_LblNeigongEffectList.Add(effectContent);
			}
		}
	}
}
