/*
 * Replaces UnitTB.GetEffectValueString, building the display strings for each effect part of the
 * requested type. Neigong conditions come first (only while neigong runs), then the unit's own
 * conditions, then whatever the occupied tile reports. Aura accumulate types are skipped in both
 * loops. Numeric entries are wrapped in colour tags. Absolute parts show text from UnitTB's
 * private GetEffectAbsoluteStringBuff or GetEffectAbsoluteStringDebuff instead of a number.
 */
using System.Collections.Generic;
using static Heluo.Wulin.Game;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "GetEffectValueString")]
internal class UnitTB_GetEffectValueString_Patch
{
    private static bool Prefix(UnitTB __instance, _EffectPartType typePart, ref List<string> __result)
    {
        var num = 0f;
        var traverse = UnitTBExtern.GetTraverse(__instance);
        // A new list is built on each call, unlike the shared buffer returned by GetAllCondition.
        var list = new List<string>();
        if (UnitTBExtern.IsNeigongRunning(__instance, null))
        {
            for (var i = 0; i < __instance.unitNeigongConditionList.Count; i++)
            {
                var conditionNode = __instance.unitNeigongConditionList[i];
                for (var j = 0; j < conditionNode.m_effectPartList.Count; j++)
                {
                    var effectPart = conditionNode.m_effectPartList[j];
                    // Aura parts are left out of the list; only non-aura parts of the matching
                    // type produce text.
                    if (effectPart.m_effectAccumulateType == _EffectAccumulateType.AurasAbsoluteBuff ||
                        effectPart.m_effectAccumulateType == _EffectAccumulateType.AurasAbsoluteDebuff ||
                        effectPart.m_effectAccumulateType == _EffectAccumulateType.AurasAbsolute ||
                        effectPart.m_effectAccumulateType == _EffectAccumulateType.AurasBuff ||
                        effectPart.m_effectAccumulateType == _EffectAccumulateType.AurasDebuff
                        || typePart != effectPart.m_effectPartType)
                    {
                        continue;
                    }

                    string text;
                    if (effectPart.m_effectAccumulateType == _EffectAccumulateType.Absolute)
                    {
                        // Absolute neigong parts get the buff text with no closing tag and no
                        // percent sign.
                        text = "[FFC880]" + traverse.Method("GetEffectAbsoluteStringBuff", typePart).GetValue<string>();
                    }
                    else
                    {
                        num = effectPart.m_iValueSum;
                        // Example: m_iValueSum 30 at neigong level 5 displays as 15, since 30 * 5
                        // * 0.1 = 15.
                        num = num * (float)__instance.iNeigongLv * 0.1f;
                        // Neigong entries always use the green '+' prefix, with '%' added for
                        // percent parts.
                        text = !effectPart.m_bPercent
                            ? "[00FF00]+" + num + "[-]"
                            : "[00FF00]+" + num + "%[-]";
                    }

                    list.Add(text);
                }
            }
        }

        for (var m = 0; m < __instance.unitConditionList.Count; m++)
        {
            var conditionNode2 = __instance.unitConditionList[m];
            for (var n = 0; n < conditionNode2.m_effectPartList.Count; n++)
            {
                var effectPart2 = conditionNode2.m_effectPartList[n];
                if (effectPart2.m_effectAccumulateType == _EffectAccumulateType.AurasAbsoluteBuff ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.AurasAbsoluteDebuff ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.AurasAbsolute ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.AurasBuff ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.AurasDebuff
                    || typePart != effectPart2.m_effectPartType)
                {
                    continue;
                }

                // Normal, Global, Remove and Special count as buffs and show a green '+value' or
                // the buff absolute text. Every other type counts as a debuff and shows a red
                // '-value' or the debuff absolute text. These values are not scaled.
                var text2 = conditionNode2.m_iCondType is _ConditionType.Normal or _ConditionType.Global
                    or _ConditionType.Remove or _ConditionType.Special
                        ? effectPart2.m_effectAccumulateType != _EffectAccumulateType.Absolute
                            ? "[00FF00]+" + effectPart2.m_iValueSum
                            : "[FFC880]" + traverse.Method("GetEffectAbsoluteStringBuff", typePart).GetValue<string>()
                        : effectPart2.m_effectAccumulateType != _EffectAccumulateType.Absolute
                            ? "[FF0000]-" + effectPart2.m_iValueSum
                            : "[FF4040]" + traverse.Method("GetEffectAbsoluteStringDebuff", typePart)
                                .GetValue<string>();
                // The percent sign goes only on numeric text. For example, a percent part with sum
                // 12 on a Normal condition reads '[00FF00]+12%[-]'.
                if (effectPart2.m_bPercent && effectPart2.m_effectAccumulateType != _EffectAccumulateType.Absolute)
                {
                    text2 += "%";
                }

                // Every regular-condition entry gets the closing tag, absolute text included.
                text2 += "[-]";
                list.Add(text2);
            }
        }

        // Tile effects are appended only when the unit occupies a tile.
        if (__instance.occupiedTile != null)
        {
            list.AddRange(__instance.occupiedTile.GetEffectValue(typePart));
        }

        __result = list;
        return false;
    }
}
