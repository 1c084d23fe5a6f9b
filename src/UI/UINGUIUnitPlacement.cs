/*
 * Changes the pre-battle unit placement screen. The Start postfix moves the start button to a
 * fixed spot near the Auto control. The UpdateUnitInfo prefix replaces the game's method: it shows
 * the unit currently selected for placement, or, when the placement index is out of range, hides
 * the control box and shows only the start button.
 */
using System.Collections.Generic;
using HarmonyLib;
using Heluo;
using static Heluo.Wulin.Game;
using UnityEngine;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.UI
{
    [HarmonyPatch(typeof(UINGUIUnitPlacement), "Start")]
    class UINGUIUnitPlacement_Start_Patch
    {
        static void Postfix(UINGUIUnitPlacement __instance)
        {
            // 出战状态 这四个按钮
            // 出战/自动-出战/詳情-撤退-查看戰利品  ==> 本来位置
            // 出戰                                 ==> 修改后位置

            Transform controlBox = __instance.gameObject.transform.Find("AnchorBottom/ControlBox/Auto");

            Transform parent = controlBox.transform.parent;
            // The button is first parented under ControlBox so it can be placed in that box's
            // local coordinates.
            __instance.buttonStart.transform.SetParent(parent, false);
            __instance.buttonStart.transform.localPosition = new Vector3(546, -360, 0);
            // Reparenting with worldPositionStays true keeps the button where it is on screen, but
            // it is no longer a child of ControlBox.
            __instance.buttonStart.transform.SetParent(__instance.buttonStart.transform.parent.parent, true);

        }

    }

    [HarmonyPatch(typeof(UINGUIUnitPlacement), "UpdateUnitInfo")]
    class UINGUIUnitPlacement_UpdateUnitInfo_Patch
    {
        static bool Prefix(UINGUIUnitPlacement __instance)
        {
            List<UnitTB> notPlacedUnitList = UnitControl.GetUnplacedUnit();
            // 如果不在范围内
            if (UnitControl.GetUnitPlacementID() < 0 || UnitControl.GetUnitPlacementID() >= notPlacedUnitList.Count)
            {
                Utility.SetActive(__instance.controlObj, false);
                Utility.SetActive(__instance.buttonStart.gameObject, true);
                return false;
            }

            UnitTB unitTB = notPlacedUnitList[UnitControl.GetUnitPlacementID()]; // 准备界面左边的人
            __instance.texUnitIcon.mainTexture = unitTB.iconTalk;
            __instance.lbUnitName.text = unitTB.unitName;
            // The format receives the number of units still unplaced.
            __instance.lbUnitRemain.text = string.Format(StringTable.GetString(263064), notPlacedUnitList.Count); // {0}位可出战人物
            __instance.lbHP.text = StringTable.GetString(261001); //  "生命上限";
            __instance.lbHPVal.text = unitTB.fullHP.ToString();
            __instance.lbSP.text = StringTable.GetString(261002); //  "内息上限";
            __instance.lbSPVal.text = unitTB.fullSP.ToString();
            __instance.lbNeigong.text = StringTable.GetString(261015); //  "内功";
            if (unitTB.unitNeigong != null)
            {
                __instance.lbNeigongStr.text = unitTB.unitNeigong.m_strNeigongName;
            }
            else
            {
                // A unit with no neigong shows string 263041 instead.
                __instance.lbNeigongStr.text = StringTable.GetString(263041);
            }
            List<UnitAbility> unitAbilityList = unitTB.unitAbilityList;
            // Fills the ability labels slot by slot and hides the slots beyond the unit's ability
            // count.
            for (int i = 0; i < __instance.abilityList.Count; i++)
            {
                if (i < unitAbilityList.Count)
                {
                    __instance.abilityList[i].text = unitAbilityList[i].name;
                    Utility.SetActive(__instance.abilityList[i].gameObject, true);
                }
                else
                {
                    Utility.SetActive(__instance.abilityList[i].gameObject, false);
                }
            }

            //有多位角色時，也要有一位已安放角色才能呼叫control.
            if ((UnitControl.instance.playerUnitsList.Count == 1 && UnitControl.instance.playerUnitsList[0].starting.Count == 0) || GridManager.AllPlaceableTileOccupied())
            {
                Utility.SetActive(__instance.controlObj, false);
            }
            else
            {
                Utility.SetActive(__instance.controlObj, true);
            }
            // The start button is shown on both paths.
            Utility.SetActive(__instance.buttonStart.gameObject, true);

            // Returning false skips the game's own UpdateUnitInfo.
            return false;

        }
    }

}
