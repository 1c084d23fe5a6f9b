/*
 * Two Harmony patches on the battle ability button bar. After Awake, a further button is cloned
 * through CloneItem from the last button and appended to buttonList, and buttonItem is moved. The
 * hover prefix replaces the original handler entirely. It reads the private selected unit and the
 * button index through Traverse. It then fills the name, damage, status, area and cost labels from
 * that unit's ability at that index, using NGUI colour tags, and compares the range against the
 * base range from UnitAbilityExtensions.
 */
using System.Linq;
using System.Text;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.UI
{
    [HarmonyPatch(typeof(UINGUIAbilityButtons), "Awake")]
    class UINGUIAbilityButtons_Awake_Patch
    {
        static void Postfix(UINGUIAbilityButtons __instance)
        {
            // Appending gives the new button an index after the existing ones. The hover prefix
            // checks that index against the unit's ability count, so a unit without an ability at
            // that index gets no tooltip for it.
            var btn = __instance.buttonList.Last().CloneItem("Icon", new Vector3(260, 0));
            __instance.buttonList.Add(btn);

            __instance.buttonItem.gameObject.transform.localPosition = new Vector3(850, 180);

            Log.Error("UINGUIAbilityButtons_Awake_Patch Postfix");
        }
    }

    [HarmonyPatch(typeof(UINGUIAbilityButtons), "OnHoverAbilityButton")]
    class UINGUIAbilityButtons_OnHoverAbilityButton_Patch
    {
        /// <summary>
        /// Returns false on every path, so the original handler never runs. The shared
        /// StringUtility builder is cleared first because the status text is built in it.
        /// </summary>
        static bool Prefix(UINGUIAbilityButtons __instance, GameObject butObj, bool state)
        {
            StringUtility.Clear(StringUtility.StringBuilder);
            if (state)
            {
                var tr = Traverse.Create(__instance);
                UnitTB selectedUnit = tr.Field("selectedUnit").GetValue<UnitTB>();

                if (selectedUnit == null)
                {
                    // With no selected unit nothing is shown or hidden, and the info box keeps its
                    // current state.
                    return false;
                }

                // 获取按钮在列表中的索引
                int buttonIndex = tr.Method("GetButtonID", butObj).GetValue<int>();
                // An index at or past the ability count, for example index 4 on a unit with four
                // abilities, also leaves the info box as it was.
                if (buttonIndex >= selectedUnit.unitAbilityList.Count)
                {
                    return false;
                }
                UnitAbility unitAbility = selectedUnit.unitAbilityList[buttonIndex];
                __instance.lbAbilityName.text = unitAbility.name;
                __instance.lbAbilityDamage.text = selectedUnit.GetAbilityDamage(unitAbility).ToString();
                // With no chained conditions, the status is a single fixed string-table entry.
                if (unitAbility.chainedAbilityIDList.Count <= 0)
                {
                    __instance.lbAbilityStatus.text = Game.StringTable.GetString(263041);
                }
                else
                {
                    // Debuff abilities wrap the condition list in coloured square brackets. The
                    // opening bracket is added here, and the closing one with its string-table
                    // suffix after the loop.
                    if (unitAbility.effectType == _EffectType.DEBUFF || unitAbility.effectType == _EffectType.DEBUFF_2)
                    {
                        StringUtility.StringBuilder.Append("[FFC880][[-]");
                    }
                    // j walks every chained id, while i counts only the conditions found. The
                    // separating space goes before each found condition after the first, so ids
                    // that resolve to nothing leave no extra space.
                    for (int j = 0, i = 0; j < unitAbility.chainedAbilityIDList.Count; j++)
                    {
                        ConditionNode conditionNode = Game.g_BattleControl.m_battleAbility.GetConditionNode(unitAbility.chainedAbilityIDList[j]);
                        if (conditionNode == null)
                        {
                            UnityEngine.Debug.LogError(unitAbility.chainedAbilityIDList[j] + " 狀態找不到");
                        }
                        else
                        {
                            if (i > 0)
                            {
                                StringUtility.StringBuilder.Append(" ");
                            }
                            // Buff, frenzy and god conditions are shown in green, and every other
                            // condition type in red.
                            if (conditionNode.m_iCondType == _ConditionType.BUFF || conditionNode.m_iCondType == _ConditionType.FRENZY || conditionNode.m_iCondType == _ConditionType.GOD)
                            {
                                StringUtility.StringBuilder.Append("[40FF40]" + conditionNode.m_strName + "[-]");
                            }
                            else
                            {
                                StringUtility.StringBuilder.Append("[FF3030]" + conditionNode.m_strName + "[-]");
                            }
                            i++;
                        }
                    }
                    if (unitAbility.effectType == _EffectType.DEBUFF || unitAbility.effectType == _EffectType.DEBUFF_2)
                    {
                        StringUtility.StringBuilder.Append("[FFC880]] " + Game.StringTable.GetString(263093) + "[-]");
                    }
                    __instance.lbAbilityStatus.text = StringUtility.StringBuilder.ToString();
                }
                // Each of the five target types picks one string-table entry; any other type
                // leaves the text empty.
                string targetTypeText = string.Empty;
                if (unitAbility.targetType == _AbilityTargetType.ENEMY)
                {
                    targetTypeText = Game.StringTable.GetString(263030);
                }
                if (unitAbility.targetType == _AbilityTargetType.ALLY)
                {
                    targetTypeText = Game.StringTable.GetString(263031);
                }
                if (unitAbility.targetType == _AbilityTargetType.BOTH)
                {
                    targetTypeText = Game.StringTable.GetString(263032);
                }
                if (unitAbility.targetType == _AbilityTargetType.WALL)
                {
                    targetTypeText = Game.StringTable.GetString(263033);
                }
                if (unitAbility.targetType == _AbilityTargetType.TILE)
                {
                    targetTypeText = Game.StringTable.GetString(263034);
                }
                string areaText = string.Empty;
                string rangeText = "";

                var config = UnitAbilityExtensions.GetAbilityConfig(unitAbility.ID);
                // This is the difference between the current range and the configured base range.
                // For example, range 5 with base 3 shows "5(3+2)", and 2 with base 3 shows
                // "2(3-1)".
                var range = unitAbility.range - config.range;
                if (range > 0)
                {
                    rangeText = StringUtility.Format("[40FF40]{0}[-]([FFC880]{1}[-]+[40FF40]{2}[-])", unitAbility.range, config.range, range);
                }
                else if (range < 0)
                {
                    rangeText = StringUtility.Format("[FF3030]{0}[-]([FFC880]{1}[-]-[FF3030]{2}[-])", unitAbility.range, config.range, -range);
                }
                else
                {
                    rangeText = StringUtility.Format("{0}", unitAbility.range);
                }

                // Circle areas have three forms. Without target selection the text uses aoeRange
                // only. With a zero aoeRange it uses the range text alone. Otherwise it uses both.
                // Line, cross and range areas each use the range text, and any other area leaves
                // the description empty.
                if (unitAbility.targetArea == _TargetArea.CIRCLE)
                {
                    areaText = ((!unitAbility.requireTargetSelection) ? string.Format(Game.StringTable.GetString(263037), unitAbility.aoeRange, targetTypeText) : ((unitAbility.aoeRange == 0) ? string.Format(Game.StringTable.GetString(263035), rangeText, targetTypeText) : string.Format(Game.StringTable.GetString(263036), rangeText, unitAbility.aoeRange, targetTypeText)));
                }
                else if (unitAbility.targetArea == _TargetArea.LINE)
                {
                    areaText = string.Format(Game.StringTable.GetString(263038), rangeText, targetTypeText);
                }
                else if (unitAbility.targetArea == _TargetArea.CROSS)
                {
                    areaText = string.Format(Game.StringTable.GetString(263039), rangeText, targetTypeText);
                }
                else if (unitAbility.targetArea == _TargetArea.RANGE)
                {
                    areaText = string.Format(Game.StringTable.GetString(263040), rangeText, targetTypeText);
                }
                // Any <br> in the formatted text becomes a newline for the label.
                areaText = areaText.Replace("<br>", "\n");
                __instance.lbAbilityDesp.text = areaText;
                __instance.lbAbilityCost.text = selectedUnit.GetAbilityCost(unitAbility, true) + Game.StringTable.GetString(263042);
                Utility.SetActive(__instance.InfoBoxObj, true);
            }
            else
            {
                // Ending the hover only hides the info box; the labels keep their last text.
                Utility.SetActive(__instance.InfoBoxObj, false);
            }
            return false;
        }
    }
}
