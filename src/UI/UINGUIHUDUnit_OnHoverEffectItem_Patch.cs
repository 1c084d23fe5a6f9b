/*
 * Replaces the original hover handler for a unit's condition icons on the battle HUD and always
 * returns false. When a hover starts and the private current unit, read through Traverse, is set,
 * it finds the hovered icon's index in conditionItems. It then shows the unit's condition at that
 * index in the tooltip, formatted by UnitTBPatchHelper. When the hover ends or there is no unit,
 * the tooltip is hidden.
 */
using Heluo.Wulin;
using Heluo.Wulin.UI;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.UI
{
    [HarmonyPatch(typeof(UINGUIHUDUnit), "OnHoverEffectItem")]
    class UINGUIHUDUnit_OnHoverEffectItem_Patch
    {
        static bool Prefix(UINGUIHUDUnit __instance,GameObject butObj, bool state)
        {
            var tr = Traverse.Create(__instance);
            UnitTB m_currentUnit = tr.Field("m_currentUnit").GetValue<UnitTB>();

            if (state && m_currentUnit != null)
            {
                int itemIndex = 0;
                for (int i = 0; i < __instance.conditionItems.Count; i++)
                {
                    // If no icon matches, itemIndex stays 0, so the first condition is shown.
                    if (__instance.conditionItems[i].rootObj == butObj)
                    {
                        itemIndex = i;
                    }
                }
                var list = m_currentUnit.GetAllCondition();
                // If the same object appears twice, the last match wins. An index past the unit's
                // condition count leaves the tooltip in its current state.
                if (itemIndex < list.Count)
                {
                    __instance.m_lbTooltip.text = UnitTBPatchHelper.GetConditionShowStr(list[itemIndex], true);
                    Utility.SetActive(__instance.m_tooltipObj, true);
                }
            }
            else
            {
                Utility.SetActive(__instance.m_tooltipObj, false);
            }

            return false;
        }
    }
}
