/*
 * A Harmony prefix replaces UpdateSkillTowFormDLC for roguelike skill-tree nodes. It resets and
 * shows the form, looks up the node by skillTreeID and decides by the type of its first passive
 * node. Bonus and poison types show the title and description as text. An attached skill is shown
 * through the martial form at level 10 with a max SP of 1000. An attached inner art is shown
 * through the inner-art form after its condition list is rebuilt. The original method never runs.
 */
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Heluo.Wulin.UI;
using HarmonyLib;
using Z_XiakePre_Pllugin.Data;

namespace Z_XiakePre_Pllugin.UI
{
	[HarmonyPatch(typeof(WgSkillInfoForm), "UpdateSkillTowFormDLC")]
	internal class WgSkillInfoForm_UpdateSkillTowFormDLC_Patch
	{
		private static bool Prefix(WgSkillInfoForm __instance, int skillTreeID)
		{
			Traverse traverse = Traverse.Create(__instance);
			// Calls the form's private Reset by reflection before anything is filled.
			traverse.Method("Reset").GetValue();
			__instance.Obj.SetActive(value: true);
			var nodeData = Roguelike.RoguelikeManager.Instance.GetNodeData(skillTreeID);
			var levelUpPassiveNode = LevelUpPassiveData.GetLevelUpPassiveNode(nodeData.Id);
			Control explainLabel = traverse.Field("m_SkillInfoExplain").GetValue<Control>();
			// The explanation starts hidden, and only the text-only types turn it back on.
			explainLabel.GameObject.SetActive(value: false);
			Control titleLabel = traverse.Field("m_SkillInfoTitle").GetValue<Control>();
			LevelUpPassiveNode_Extension.GetTitle_Desc(levelUpPassiveNode, out var title, out var desc);
			// Only the first passive node decides what is shown.
			PassiveNode passiveNode = levelUpPassiveNode.m_PassiveNodeList[0];
			if (passiveNode.pNodeType == PassiveNodeType.AllAbilityAdd || passiveNode.pNodeType == PassiveNodeType.SkillAbilityAdd || passiveNode.pNodeType == PassiveNodeType.上毒招)
			{
				titleLabel.Text = title;
				explainLabel.Text = desc;
				explainLabel.GameObject.SetActive(value: true);
			}
			else
			{
				switch (passiveNode.pNodeType)
				{
				case PassiveNodeType.附属技能:
				{
					NpcRoutine npcRoutine = new NpcRoutine();
					npcRoutine.m_Routine = RoutineNewData.GetRoutineNewData(passiveNode.iValue1);
					// With maxSp fixed at 1000, the martial patch shows an SP cost of m_iRequestSP
					// × 10, for example 20 → 200.
					npcRoutine.SetLv(10);
					__instance.UpdateMartialTwoFormData(npcRoutine, 1000);
					break;
				}
				case PassiveNodeType.附属特技:
				{
					NpcNeigong npcNeigong = new NpcNeigong();
					npcNeigong.m_Neigong = NeigongData.GetNeigongData(passiveNode.iValue1);
					// m_iConditionList is rebuilt from the nonzero battle condition IDs in
					// m_ConditionEffectList; for example, IDs [12, 0, 7] give [12, 7].
					npcNeigong.m_Neigong.m_iConditionList.Clear();
					for (int i = 0; i < npcNeigong.m_Neigong.m_ConditionEffectList.Count; i++)
					{
						if (npcNeigong.m_Neigong.m_ConditionEffectList[i].m_iBattleConditionID != 0)
						{
							npcNeigong.m_Neigong.m_iConditionList.Add(npcNeigong.m_Neigong.m_ConditionEffectList[i].m_iBattleConditionID);
						}
					}
					__instance.UpdateNeigongTwoFormData(npcNeigong);
					break;
				}
				}
			}
			return false;
		}
	}
}
