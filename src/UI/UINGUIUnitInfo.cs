/*
 * Patches the battle unit info panel. Init clones the armor row once to add a damage-reduction row
 * and keeps both labels in static fields; the Start and Show postfixes both call it behind the
 * isInit flag. Show then starts a coroutine that, one frame later, fills in the damage-reduction
 * value and the condition icons. The two hover prefixes replace the game's handlers for condition
 * icons and ability buttons. They build the tooltip text themselves and return false, so the
 * original handlers never run.
 */
using HarmonyLib;
using Heluo;
using static Heluo.Wulin.Game;
using Heluo.Wulin.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.UI
{
	/// <summary>
	/// 战斗界面的一些UI的定义
	/// </summary>
	class UINGUIUnitInfo_Patch
	{
		/// <summary>
		/// Static, so every panel instance shares these labels; Init assigns them and the Show
		/// coroutine writes to them.
		/// </summary>
		public static UILabel lbDamageReduce;
		public static UILabel lbDamageReduceTitle;
		/// <summary>
		/// Set on the first Init and never cleared in this file, so Init builds the extra row at
		/// most once while this static holds.
		/// </summary>
		public static bool isInit = false;

		public static void Init(UINGUIUnitInfo __instance)
		{
			if (isInit)
			{
				return;
			}
			isInit = true;

			// Shrinks long condition descriptions to fit the tooltip box instead of letting them
			// overflow.
			__instance.lbTooltipDesc.overflowMethod = UILabel.Overflow.ShrinkContent;


			// The row to clone is the parent of armor value label 8; the clone keeps the value
			// label as its child.
			var go = __instance.lbArmorVal8.parent.gameObject;
			var reduceGo = Object.Instantiate(go) as GameObject;
			reduceGo.transform.SetParent(go.transform.parent, false);
			// Puts the clone one row step below row 8: the y is 2*row8.y - row7.y, e.g. row7 at
			// -100 and row8 at -130 give -130 - (-100) + (-130) = -160.
			reduceGo.transform.localPosition = new Vector3(
				go.transform.localPosition.x,
				go.transform.localPosition.y - __instance.lbArmorVal7.parent.transform.localPosition.y + go.transform.localPosition.y, 0);

			// The title label sits on the cloned root, and the value label is its first child.
			lbDamageReduceTitle = reduceGo.GetComponent<UILabel>();
			lbDamageReduceTitle.text = "减伤";

			lbDamageReduce = reduceGo.transform.GetChild(0).GetComponent<UILabel>();
			// The Hover component's epType selects which effect part the hover describes.
			lbDamageReduce.transform.GetComponent<Hover>().epType = _EffectPartType.DAMAGE_REDUCE; // 设置显示减伤

			// Reuses the panel's own state-item hover handler for the new label.
			UIEventListener.Get(lbDamageReduce.gameObject).onHover = new UIEventListener.BoolDelegate(__instance.OnHoverStateItem);

			// Adds the new row to the panel's private stateItemGameObjectList, read by reflection,
			// so it joins the panel's other state rows.
			Traverse.Create(__instance).Field("stateItemGameObjectList")
				.GetValue<List<GameObject>>().Add(reduceGo);
		}
	}

	[HarmonyPatch(typeof(UINGUIUnitInfo), "Start")]
	class UINGUIUnitInfo_Start_Patch
	{
		static void Postfix(UINGUIUnitInfo __instance)
		{
			UINGUIUnitInfo_Patch.Init(__instance);
	}
	}

	/// <summary>
	/// 战斗双击所在区域 单位信息
	/// </summary>
	[HarmonyPatch(typeof(UINGUIUnitInfo), "Show")]
	class UINGUIUnitInfo_Show_Patch
	{
		/// <summary>
		/// Calls Init here as well, so Show still works if it runs before Start has set up the row.
		/// </summary>
		static void Postfix(UINGUIUnitInfo __instance, UnitTB unit)
		{
			if (!UINGUIUnitInfo_Patch.isInit)
			{
				UINGUIUnitInfo_Patch.Init(__instance);
			}

			// The refresh runs as a coroutine so it can wait a frame before writing.
			CoroutineUtil.Start(Update(__instance, unit));
		}

		static IEnumerator Update(UINGUIUnitInfo __instance, UnitTB unit)
		{
			// Yielding null resumes on the next frame, after the original Show has written its
			// values.
			yield return null;

			UINGUIUnitInfo_Patch.lbDamageReduceTitle.text = "减伤";

			// 设置显示减伤
			UINGUIUnitInfo_Patch.lbDamageReduce.transform.GetComponent<Hover>().epType = _EffectPartType.DAMAGE_REDUCE;
			// Calls the panel's private GetColorString with DEFENSE to get a colour tag prefix;
			// the "[-]" appended below closes it.
			string colorPrefix = Traverse.Create(__instance).Method("GetColorString", _EffectPartType.DEFENSE).GetValue<string>();
			// "f0" rounds to a whole number, e.g. 12.6 shows as "13".
			UINGUIUnitInfo_Patch.lbDamageReduce.text = colorPrefix + unit.GetEffectPartValuePercent(_EffectPartType.DAMAGE_REDUCE).ToString("f0") + "[-]";


			// 这个隔帧刷新防止被其他补丁覆盖
			List<ConditionNode> allCondition = unit.GetAllCondition();
			// Slot i shows condition i. Slots without a condition are hidden, and conditions
			// beyond the slot count are not shown.
			if (allCondition.Count == 0)
			{
				for (int i = 0; i < __instance.effectItems.Count; i++)
				{
					Utility.SetActive(__instance.effectItems[i].rootObj, false);
				}
			}
			else
			{
				for (int i = 0; i < __instance.effectItems.Count; i++)
				{
					if (i < allCondition.Count)
					{
						__instance.effectItems[i].spIcon.spriteName = allCondition[i].m_strIconName;
						Utility.SetActive(__instance.effectItems[i].rootObj, true);
					}
					else
					{
						Utility.SetActive(__instance.effectItems[i].rootObj, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// 战斗界面，悬停状态Icon显示的方式
	/// </summary>
	[HarmonyPatch(typeof(UINGUIUnitInfo), "OnHoverEffectItem")]
	class UINGUIUnitInfo_OnHoverEffectItem_Patch
	{
		/// <summary>
		/// Returning false skips the game's handler; this prefix shows or hides the tooltip itself.
		/// </summary>
		static bool Prefix(UINGUIUnitInfo __instance, GameObject butObj, bool state)
		{
			if (state)
			{
				int itemIndex = 0;
				// If butObj matches no slot, itemIndex stays 0 and the first condition is shown.
				for (int i = 0; i < __instance.effectItems.Count; i++)
				{
					if (__instance.effectItems[i].rootObj == butObj)
					{
						itemIndex = i;
					}
				}

				// Reads the private currentUnit field by reflection and takes its conditions
				// fresh, so they can differ from the last icon refresh.
				List<ConditionNode> allCondition = Traverse.Create(__instance).Field("currentUnit").GetValue<UnitTB>().GetAllCondition();
				if (itemIndex < allCondition.Count)
				{
					ConditionNode conditionNode = allCondition[itemIndex];
					__instance.lbTooltip.text = UnitTBPatchHelper.GetConditionShowStr(conditionNode, false);
					__instance.lbTooltipDesc.text = conditionNode.m_strDesp;
					Utility.SetActive(__instance.tooltipObj, true);
				}
				else
				{
					// Hides the hovered slot when it no longer has a matching condition.
					Utility.SetActive(butObj, false);
				}
			}
			else
			{
				Utility.SetActive(__instance.tooltipObj, false);
			}

			return false;
		}
	}

	/// <summary>
	/// 战斗屏幕中，鼠标悬浮在武功技能上的表现效果
	/// </summary>
	[HarmonyPatch(typeof(UINGUIUnitInfo), "OnHoverAbilityButton")]
	class UINGUIUnitInfo_OnHoverAbilityButton_Patch
	{
		/// <summary>
		/// Replaces the game's ability hover handler entirely; every path returns false.
		/// </summary>
		static bool Prefix(UINGUIUnitInfo __instance, GameObject butObj, bool state)
		{
			GameObject infoBoxObj = __instance.InfoBoxObj;
			if (state)
			{
				UnitTB unitTB = Traverse.Create(__instance).Field("currentUnit").GetValue<UnitTB>();
				// With no current unit there is nothing to describe, so the info box is hidden.
				if (unitTB == null)
				{
					Utility.SetActive(infoBoxObj, false);
					return false;
				}
				int abilityIndex = 0;
				for (int i = 0; i < __instance.abilityItems.Count; i++)
				{
					if (__instance.abilityItems[i].rootObj == butObj)
					{
						abilityIndex = i;
					}
				}
				// If the hovered button maps past the unit's abilities, the box is hidden rather
				// than indexing out of range.
				if (abilityIndex >= unitTB.unitAbilityList.Count)
				{
					Utility.SetActive(infoBoxObj, false);
					return false;
				}
				UnitAbility unitAbility = unitTB.unitAbilityList[abilityIndex];
				// For example, cooldown 2 and cdDuration 5 give "CD:2[-]/5[-]".
				string str = StringUtility.Format("CD:{0}[-]/{1}[-]", unitAbility.cooldown, unitAbility.cdDuration);
				__instance.lbAbilityName.text = unitAbility.name + " " + str;
				__instance.lbAbilityDamage.text = unitTB.GetAbilityDamage(unitAbility).ToString();

				// The shared StringBuilder is cleared before use because other code reuses it.
				StringUtility.Clear(StringUtility.StringBuilder);
				if (unitAbility.chainedAbilityIDList.Count <= 0)
				{
					// With no chained conditions, string 263041 is shown in place of a list.
					__instance.lbAbilityStatus.text = StringTable.GetString(263041); // "无";
				}
				else
				{
					// Only POSITIVE and NEGATIVE effect types wrap the condition list in yellow
					// brackets.
					if (unitAbility.effectType == _EffectType.POSITIVE || unitAbility.effectType == _EffectType.NEGATIVE)
					{
						StringUtility.StringBuilder.Append("[FFC880][[-]"); // "黄色的 [
					}

					// 循环读取状态列表
					int j = 0;
					// j counts only the names actually appended, so a space separates names but no
					// space is added for a skipped null node.
					for (int index = 0; index < unitAbility.chainedAbilityIDList.Count; index++)
					{
						ConditionNode conditionNode = g_BattleControl.m_battleAbility.GetConditionNode(unitAbility.chainedAbilityIDList[index]);
						if (conditionNode == null)
						{
							Debug.LogError(unitAbility.chainedAbilityIDList[index].ToString() + " 狀態找不到");
							continue;
						}
						if (j > 0)
						{
							StringUtility.StringBuilder.Append(" ");
						}
						// 如果是debuff一类就标红
						if (conditionNode.m_iCondType != _ConditionType.POSITIVE && conditionNode.m_iCondType != _ConditionType.PERIODRECOVERY && conditionNode.m_iCondType != _ConditionType.BUFF_HP_CHANGE)
						{
							StringUtility.StringBuilder.Append("[FF3030]" + conditionNode.m_strName + "[-]");
						}
						else
						{
							// 标绿
							StringUtility.StringBuilder.Append("[40FF40]" + conditionNode.m_strName + "[-]");
						}
						j++;
					}

					if (unitAbility.effectType == _EffectType.POSITIVE || unitAbility.effectType == _EffectType.NEGATIVE)
					{
						StringUtility.StringBuilder.Append("[FFC880]] " + StringTable.GetString(263093) + "[-]"); // "黄色的 
					}

					__instance.lbAbilityStatus.text = StringUtility.StringBuilder.ToString();
				}

				// Stays empty for target types not listed below.
				string strTargetType = string.Empty; // 目标
				if (unitAbility.targetType == _AbilityTargetType.ENEMY_UNIT) //  敌对目标
				{
					strTargetType = StringTable.GetString(263030);
				}
				if (unitAbility.targetType == _AbilityTargetType.FRIENDLY_UNIT) // 友善目标
				{
					strTargetType = StringTable.GetString(263031);
				}
				if (unitAbility.targetType == _AbilityTargetType.ANY_UNIT) // 任意目标
				{
					strTargetType = StringTable.GetString(263032);
				}
				if (unitAbility.targetType == _AbilityTargetType.ANY_TILE) // 任意块
				{
					strTargetType = StringTable.GetString(263033);
				}

				if (unitAbility.targetType == _AbilityTargetType.NEARBY_ENEMY_UNIT) // 附近的敌人
				{
					strTargetType = StringTable.GetString(263034);
				}

				string strRange = string.Empty;
				StringUtility.Clear(StringUtility.StringBuilder);

				// 施展距离，与原始配置比较
				string strAbilityRange = "";
				UnitAbility abilityConfig = UnitAbilityExtensions.GetAbilityConfig(unitAbility.ID);
				// Compares the current range with the configured range, e.g. range 5 vs 3 shows
				// "5(3+2)" in green, and 2 vs 3 shows "2(3-1)" in red.
				int rangeDiff = unitAbility.range - abilityConfig.range;
				if (rangeDiff > 0)
				{
					strAbilityRange = StringUtility.Format("[40FF40]{0}[-]([FFC880]{1}[-]+[40FF40]{2}[-])", unitAbility.range, abilityConfig.range, rangeDiff);
				}
				else if (rangeDiff < 0)
				{
					strAbilityRange = StringUtility.Format("[FF3030]{0}[-]([FFC880]{1}[-]-[FF3030]{2}[-])", unitAbility.range, abilityConfig.range, -rangeDiff);
				}
				else
				{
					strAbilityRange = StringUtility.Format("{0}", unitAbility.range);
				}

				// Target areas not matched here leave strRange empty.
				if (unitAbility.targetArea == _TargetArea.UNIT_RANGE) // 单人
				{
					strRange = string.Format(StringTable.GetString(263038), strAbilityRange, strTargetType); // "单人"
				}
				else if (unitAbility.targetArea == _TargetArea.HORIZONTAL_UNIT) // 横线
				{
					strRange = string.Format(StringTable.GetString(263039), strAbilityRange, strTargetType); // "横线"
				}
				else if (unitAbility.targetArea == _TargetArea.VERTICAL_UNIT) // 直线
				{
					strRange = string.Format(StringTable.GetString(263040), strAbilityRange, strTargetType); // "纵列"
				}

				// 如果没指向选中目标且有范围：可直接对周围造成效果
				else if (unitAbility.targetArea == _TargetArea.DENSITY) // 密度
				{
					// 有效果范围，可直接指定目标
					if (unitAbility.requireTargetSelection)
					{
						// 可选单体
						if (unitAbility.aoeRange == 0)
						{
							strRange = string.Format(StringTable.GetString(263035), strAbilityRange, strTargetType);

						}
						else // 对一个区域内多人进行操作
						{
							strRange = string.Format(StringTable.GetString(263036), strAbilityRange, unitAbility.aoeRange, strTargetType);
						}
					}
					else // 没效果范围、无法直接指定目标
					{
						// This format takes the aoeRange and the target type, but no cast range.
						strRange = string.Format(StringTable.GetString(263037), unitAbility.aoeRange, strTargetType); // 自身半径{0}以内的多人
					}
				}

				// Turns "<br>" markers in the formatted strings into real line breaks for the
				// label.
				strRange = strRange.Replace("<br>", "\n");
				__instance.lbAbilityDesp.text = strRange;
				__instance.lbAbilityCost.text = unitTB.GetAbilityCost(unitAbility, true).ToString() + StringTable.GetString(263042);
				Utility.SetActive(__instance.InfoBoxObj, true);
			}
			else
			{
				Utility.SetActive(__instance.InfoBoxObj, false);
			}

			return false;
		}
	}
}
