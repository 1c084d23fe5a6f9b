/*
 * Harmony patches turn the talent panel into a board of roguelike nodes. SetTalent places nodes
 * grouped by passive type and colours them by owner. OnNodeClick filters taken nodes and
 * weapon-incompatible skills before calling ShowUpgradeTalent, whose postfix relabels the panel.
 * OnOKLearnClick hides that panel, shows a message and passes the node GUID to OnLearnSkill. The
 * GUID travels through the node object's name, written in SetTalent and parsed in OnNodeClick, and
 * through the listener parameter.
 */
using System.Collections.Generic;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Heluo.Wulin.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Pool;
using Z_XiakePre_Pllugin.Roguelike;
using Z_XiaPre_Plugin;
using Z_XiakePre_Pllugin.Config;
using Z_XiakePre_Pllugin.Data;

namespace Z_XiakePre_Pllugin.UI
{
	internal class WgTalentTwoFormPatch
	{
		[HarmonyPatch(typeof(WgTalentTwoForm), "SetTalent")]
		private class WgTalentTwoForm_SetTalent_Patch
		{
			private static bool Prefix(WgTalentTwoForm __instance, UpgradeNode upgrade, CharacterData data)
			{
				__instance.Obj.SetActive(value: true);
				Traverse traverse = Traverse.Create(__instance);
				// Stores the character in the form's private field, which OnNodeClick reads back
				// later.
				traverse.Field("data").SetValue(data);
				Control control = traverse.Field("m_TalentPointText").GetValue<Control>();
				control.GameObject.SetActive(value: false);
				control.GameObject.transform.parent.Find("TalentPointTitle").gameObject.SetActive(value: false);
				// The list is borrowed from the pool and released before returning.
				List<RoguelikeManager.NodeData> tmpData = CollectionPool<List<RoguelikeManager.NodeData>, RoguelikeManager.NodeData>.Get();
				RoguelikeManager.Instance.GetAllNodesWithoutCharacter(tmpData,data.iNpcID);
				int column = 0;
				int row = 0;
				bool rowStarted = false;
				// Types 1 to 9 are scanned in order. Each pass walks the whole list and places
				// only nodes whose first passive type matches, so each type gets its own rows, and
				// nodes of any other type value are never placed.
				for (int iType = 1; iType < 10; iType++)
				{
					// A new type moves to the next row only if the previous type left a partly
					// filled row.
					if (rowStarted)
					{
						row++;
					}
					column = 0;
					rowStarted = false;
					
					for (int nodeIndex = 0, count = tmpData.Count; nodeIndex < count; nodeIndex++)
					{
						var nodeData = tmpData[nodeIndex];
						if (nodeData == null) continue;
						LevelUpPassiveNode levelUpPassiveNode = LevelUpPassiveData.GetLevelUpPassiveNode(nodeData.Id);
						if ((int)levelUpPassiveNode.m_PassiveNodeList[0].pNodeType != iType) continue;
						GameObject gameObject = traverse.Method("GetNode").GetValue<GameObject>();
						gameObject.name = nodeData.GUID.ToString();
						gameObject.transform.parent = traverse.Field("m_Talent").GetValue<Transform>();
						// Icons are 50 apart in a row and rows are 110 apart; column 3 in row 1
						// sits at (-325, 140).
						gameObject.transform.localPosition = new Vector3(-475 + column * 50, 250 - row * 110, 0f);
						gameObject.transform.localScale = Vector3.one;
						Control nodeControl = gameObject.transform;
						nodeControl.GameObject.SetActive(value: true);
						var userid = nodeData.UserID;
						// Nodes owned by this character are white, and any other node is gray.
						if (userid == data.iNpcID)
						{
							nodeControl.UISprite.color = Color.white;
						}
						else
						{
							nodeControl.UISprite.color = Color.gray;
						}
						// Falls back to TalentIcon01 when the icon string is empty or "0".
						string spriteName = (string.IsNullOrEmpty(levelUpPassiveNode.strIcon) || levelUpPassiveNode.strIcon == "0") ? ("TalentIcon01") : levelUpPassiveNode.strIcon;
						nodeControl.SpriteName = spriteName;
						column++;
						// A row wraps after 20 icons. The wrap is skipped when the node is last in
						// the whole list; a type that ends on a wrap leaves rowStarted unset, so the
						// next type starts on that new row.
						if (nodeIndex != count - 1 && column >= 20)
						{
							row++;
							column = 0;
						}
						rowStarted = column > 0;
					}
				}
				CollectionPool<List<RoguelikeManager.NodeData>, RoguelikeManager.NodeData>.Release(tmpData);
				return false;
			}
		}

		[HarmonyPatch(typeof(WgTalentTwoForm), "OnOKLearnClick")]
		private class WgTalentTwoForm_OnOKLearnClick_Patch
		{
			private static bool Prefix(WgTalentTwoForm __instance, GameObject obj)
			{
				Control m_UpgradeTalent = Traverse.Create(__instance).Field("m_UpgradeTalent").GetValue<Control>();
				m_UpgradeTalent.GameObject.SetActive(false);
				UIEventListener component = obj.GetComponent<UIEventListener>();
				// Without a listener, only the panel is hidden.
				if (component == null)
				{
					return false;
				}
				// The listener parameter holds the node GUID.
				int nodeGUID = (int)component.parameter;

				var nodeData = RoguelikeManager.Instance.GetNodeData(nodeGUID);

				LevelUpPassiveNode levelUpPassiveNode = LevelUpPassiveData.GetLevelUpPassiveNode(nodeData.Id);
				string knowTip = StringTable.GetString(990090);

				UIMapMessage uimapMessage = Heluo.Wulin.Game.UI.Get<UIMapMessage>();
				uimapMessage.SetMsg(knowTip);
				// The GUID is passed only if a handler is subscribed.
				if (__instance.OnLearnSkill != null)
					__instance.OnLearnSkill(nodeGUID);

				return false;
			}
		}

		[HarmonyPatch(typeof(WgTalentTwoForm), "OnNodeClick")]
		private class WgTalentTwoForm_OnNodeClick_Patch
		{
			private static bool Prefix(WgTalentTwoForm __instance, GameObject obj)
			{
				// The name holds the GUID written by SetTalent; a name that is not a number makes
				// int.Parse throw.
				int nodeGUID = int.Parse(obj.name);

				RoguelikeManager.NodeData nodeData = RoguelikeManager.Instance.GetNodeData(nodeGUID);
				// Any node with a positive UserID ignores the click, including one painted white
				// for this character.
				if (nodeData.UserID > 0)
				{
					return false;
				}
				CharacterData data = Traverse.Create(__instance).Field("data").GetValue<CharacterData>();
				PassiveNode passiveNode = LevelUpPassiveData.GetLevelUpPassiveNode(nodeData.Id).m_PassiveNodeList[0];
				// 如果是兵器、暗器，挂载的时候检测一下人物是否能拿

				if (passiveNode.pNodeType == PassiveNodeType.附属技能)
				{
					WeaponType weaponType = RoutineNewData.GetRoutineNewData(passiveNode.iValue1).m_RoutineType;
					// Fist and palm, spear and trap skills skip the check. Any other weapon type
					// must pass CheckWeaponType, or a message is shown and nothing opens.
					switch (weaponType)
					{
						case WeaponType.拳掌:
						case WeaponType.枪法:
							break;
						default:
							if (weaponType != WeaponType.陷阱 && !data.CheckWeaponType(weaponType))
							{
								UIMapMessage uimapMessage = Heluo.Wulin.Game.UI.Get<UIMapMessage>();
								string message = StringTable.GetString(600002);
								uimapMessage.SetMsg(message);
								return false;
							}
							break;
					}
				}
				var id = nodeData.Id;
                // The upgrade panel opens for attribute-boost nodes, or for any node whose ID the
                // character does not already have; a non-boost passive the character already owns
                // does nothing.
                if (Z_XiaPre_Plugin.DataManager.Get<Z_XiakePre_Pllugin.Config.LevelUpPassiveNodeExtension>(id).MainType == (int)MainType.属性提升 ||
					!data.passiveNodeList.Contains(id))
                {
					LevelUpPassiveNode levelUpPassiveNode = LevelUpPassiveData.GetLevelUpPassiveNode(id);
					__instance.ShowUpgradeTalent(nodeGUID, levelUpPassiveNode);
				}

				return false;
			}
		}
		[HarmonyPatch(typeof(WgTalentTwoForm), "ShowUpgradeTalent")]
		private class WgTalentTwoForm_ShowUpgradeTalent_Patch
		{
			/// <summary>
			/// Runs after the original and overwrites the skill label with the node's title.
			/// </summary>
			static void Postfix(WgTalentTwoForm __instance, int iD, LevelUpPassiveNode node)
			{
				string title = LevelUpPassiveNode_Extension.GetTitle(node);
				var m_LblSkill = Traverse.Create(__instance).Field("m_LblSkill").GetValue<Control>();
				m_LblSkill.Text = title;
			}
		}
	}
}
