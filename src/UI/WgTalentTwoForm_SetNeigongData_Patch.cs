/*
 * Replaces the form's inner-skill display with its own logic. A Harmony prefix reads the form's
 * private label controls through Traverse and writes the skill name and tip. It then fills each
 * effect row from the matching condition effect. Rows whose battle condition node is not found are
 * hidden and logged, and rows past the effect count keep whatever state they had.
 */
using System.Collections.Generic;
using HarmonyLib;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using UnityEngine;

namespace Z_XiakePre_Pllugin.UI
{
    [HarmonyPatch(typeof(WgSkillInfoForm), "SetNeigongData")]
    class WgTalentTwoForm_SetNeigongData_Patch
    {
        static bool Prefix(WgSkillInfoForm __instance, NpcNeigong data)
        {
            // Shared patch setup is called with this form while IsInit is false, before any of its
            // fields are read.
            if (!WgSkillInfoFormPatch.IsInit)
            {
                WgSkillInfoFormPatch.Init(__instance);
            }

            var tr = Traverse.Create(__instance);

            Control m_SkillInfoExplain = tr.Field("m_SkillInfoExplain").GetValue<Control>();
            Control m_SkillInfoTitle = tr.Field("m_SkillInfoTitle").GetValue<Control>();
            m_SkillInfoTitle.Text = data.m_Neigong.m_strNeigongName;
            m_SkillInfoExplain.Text = data.m_Neigong.m_strNeigongTip;
            List<Control> m_LblNeigongEffectNameList = tr.Field("m_LblNeigongEffectNameList").GetValue<List<Control>>();
            List<Control> m_LblNeigongEffectList = tr.Field("m_LblNeigongEffectList").GetValue<List<Control>>();
            // The loop runs over the label rows, not the effects, so the effect list must be at
            // least as long as the name list.
            for (int j = 0; j < m_LblNeigongEffectNameList.Count; j++)
            {
                if (j >= data.m_Neigong.m_ConditionEffectList.Count)
                {
                    continue;
                }
                ConditionEffect conditionEffect = data.m_Neigong.m_ConditionEffectList[j];
                var check = ConditionManager.CheckCondition(conditionEffect.m_ConditionList);

                var ConditionId = conditionEffect.m_iBattleConditionID;
                ConditionNode conditionNode = Game.g_BattleControl.m_battleAbility.GetConditionNode(ConditionId);
                if (conditionNode == null)
                {
                    m_LblNeigongEffectNameList[j].GameObject.SetActive(false);
                    m_LblNeigongEffectList[j].GameObject.SetActive(false);
                    Debug.LogError($"沒有這個狀態ID{ConditionId}");
                    continue;
                }
                m_LblNeigongEffectNameList[j].GameObject.SetActive(true);
                m_LblNeigongEffectList[j].GameObject.SetActive(true);
                // When the effect's conditions do not hold, a suffix marking it as not yet learned
                // is appended to the name.
                m_LblNeigongEffectNameList[j].Text = check ? conditionNode.m_strName : conditionNode.m_strName + "(未领悟)";
                m_LblNeigongEffectList[j].Text = conditionNode.m_strDesp;
            }
            // Returning false makes Harmony skip the original SetNeigongData.
            return false;
        }

    }
}
