/*
 * A Harmony prefix replaces WgSkillInfoForm.SetMartialData. It reads the form's private controls
 * through Traverse and fills the title, the explanation, the effect rows and the damage, SP,
 * range, inner-art link and cooldown labels, then returns false so the original never runs.
 * WgSkillInfoFormPatch.Init clones two extra inner-art effect rows into the form. Its static
 * IsInit flag makes this happen once per process, shared by every form instance.
 */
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
			Control explainLabel = traverse.Field("m_SkillInfoExplain").GetValue<Control>();
			Control titleLabel = traverse.Field("m_SkillInfoTitle").GetValue<Control>();
			// The title is the routine's name.
			titleLabel.Text = data.m_Routine.m_strRoutineName;
			// 说明文本 = 技能描述
			explainLabel.Text = StringUtility.Concat(data.m_Routine.m_strRoutineTip, "\n\n", data.m_Routine.m_strUpgradeNotes.Replace("<br>", "\n"));
			var effectNameLabels = traverse.Field("m_LblMartialEffectNameList").GetValue<List<Control>>();
			var effectLabels = traverse.Field("m_LblMartailEffectList").GetValue<List<Control>>();
			var effectRows = traverse.Field("m_MartialEffectList").GetValue<List<Control>>();
			// Rows past the condition count, and those with an ID of 0, are hidden.
			for (int i = 0; i < effectNameLabels.Count; i++)
			{
				if (i < data.m_Routine.m_iConditionIDList.Count)
				{
					effectRows[i].GameObject.SetActive(value: data.m_Routine.m_iConditionIDList[i] != 0);
					if (data.m_Routine.m_iConditionIDList[i] != 0)
					{
						int iBattleConditionID = data.m_Routine.m_iConditionIDList[i];
						ConditionNode conditionNode = g_BattleControl.m_battleAbility.GetConditionNode(iBattleConditionID);
						// An unknown condition ID logs an error and blanks both labels, but its
						// row stays visible.
						if (conditionNode == null)
						{
							UnityEngine.Debug.LogError("沒有這個狀態ID" + iBattleConditionID);
							effectNameLabels[i].Text = string.Empty;
							effectLabels[i].Text = string.Empty;
						}
						else
						{
							effectNameLabels[i].Text = conditionNode.m_strName;
							effectLabels[i].Text = conditionNode.m_strDesp;
						}
					}
				}
				else
				{
					effectRows[i].GameObject.SetActive(value: false);
				}
			}
			// Damage shown = spCost × (m_iDamage × 0.1) × (1 + level × 0.1), truncated. For
			// example, m_iDamage 50, m_iRequestSP 20, maxSp 1000 and level 3 give spCost 200, a
			// factor of 5, and 200 × 5 × 1.3 = 1300.
			float damageFactor = data.m_Routine.m_iDamage;
			damageFactor *= 0.1f;
			float spRatio = data.m_Routine.m_iRequestSP;
			spRatio /= 100f;
			float spCost = maxSp * spRatio;
			int iLevel = data.iLevel;
			// The SP label shows the cost truncated toward zero, for example 1000 × 0.155 = 155.
			int spCostShown = (int)spCost;
			Control damageLabel = traverse.Field("m_LblDamage").GetValue<Control>();
			Control requestSPLabel = traverse.Field("m_LblRequestSP").GetValue<Control>();
			Control rangeLabel = traverse.Field("m_LblRange").GetValue<Control>();
			Control neigongLinkLabel = traverse.Field("m_LblNeigonLink").GetValue<Control>();
			Control cdLabel = traverse.Field("m_LblCD").GetValue<Control>();
			Control additionLabel = traverse.Field("m_LblAdditon").GetValue<Control>();
			damageLabel.Text = ((int)(spCost * damageFactor * (1f + iLevel * 0.1f))).ToString();
			requestSPLabel.Text = spCostShown.ToString();
			rangeLabel.Text = data.m_Routine.GetRoutineAbilityText();
			// The link label is shown only for a nonzero link ID.
			if (data.m_Routine._NeigonLinkID != 0)
			{
				neigongLinkLabel.GameObject.SetActive(value: true);
				neigongLinkLabel.Text = NeigongData.GetNeigongName(data.m_Routine._NeigonLinkID);
			}
			else
			{
				neigongLinkLabel.GameObject.SetActive(value: false);
			}
			cdLabel.Text = data.m_Routine.m_iCD.ToString();
			// The addition label is always hidden by this patch.
			additionLabel.GameObject.SetActive(value: false);
			return false;
		}
	}
	
	internal class WgSkillInfoFormPatch
	{
		public static bool IsInit;

		public static void Init(WgSkillInfoForm __instance)
		{
			// Runs once per process; later forms get no extra rows from this method.
			if (IsInit)
			{
				return;
			}
			IsInit = true;
			Traverse traverse = Traverse.Create(__instance);
			List<Control> m_LblNeigongEffectNameList = traverse.Field("m_LblNeigongEffectNameList").GetValue<List<Control>>();
			List<Control> m_LblNeigongEffectList = traverse.Field("m_LblNeigongEffectList").GetValue<List<Control>>();

			// The row is the parent of the first name label, and the row's own container is moved
			// to local position (-90, 250).
			GameObject effectRow = m_LblNeigongEffectNameList[0].GameObject.transform.parent.gameObject;
			effectRow.transform.parent.localPosition = new Vector3(-90f, 250f, 0f);
			// Two copies of the row are appended, so the effect lists grow by two and the neigong
			// patch's loop fills the extra rows too.
			for (int j = 0; j < 2; j++)
			{
				// 构造效果 UI
				Transform rowCopy = (UnityEngine.Object.Instantiate(effectRow) as GameObject).transform;
				// worldPositionStays false keeps the copy's local layout under the same container.
				rowCopy.SetParent(effectRow.transform.parent, worldPositionStays: false);
				// Child 0 of each copy is treated as the effect title and child 1 as its content.
				Control effectTitle = rowCopy.GetChild(0);
				m_LblNeigongEffectNameList.Add(effectTitle);
				Control effectContent = rowCopy.GetChild(1);
				m_LblNeigongEffectList.Add(effectContent);
			}
		}
	}
}
