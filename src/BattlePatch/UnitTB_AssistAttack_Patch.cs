/*
 * Replaces UnitTB.AssistAttack, which decides whether this unit joins an attack with its counter
 * ability and, if so, starts that attack. A chain of guards returns without assisting in these
 * cases: advanced skills are blocked by a tile debuff, the unit has no abilities, the counter
 * ability is not an attack type, it is on cooldown, it costs more SP than the unit has, or the
 * game's private CheckAssistAttack leaves no tile to hit. On success SP is spent, the ClearCD and
 * Vibration rolls may reset cooldowns or add shock, and the attack coroutine starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using HarmonyLib;
using UnityEngine;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTB), "AssistAttack")]
    internal class UnitTB_AssistAttack_Patch
    {
        private static bool Prefix(UnitTB __instance, List<Tile> targetTileList, ref bool __result)
        {
            Traverse traverse = UnitTBExtern.GetTraverse(__instance);
            // Defaults to false so that every early return reports that no assist happened.
            __result = false;
            if (__instance.GetUnitTileAbsoluteDebuff(_EffectPartType.SkillUnavailableAdvancedAlternativeSkill, null))
            {
                return false;
            }
            if (__instance.unitAbilityList.Count <= 0)
            {
                return false;
            }
            UnitAbility counterAbility = UnitTBExtern.GetCounterAbility(__instance);
            if (counterAbility.effectType != _EffectType.Attack && counterAbility.effectType != _EffectType.AttackAndBuff)
            {
                return false;
            }
            if (counterAbility.cooldown > 0)
            {
                return false;
            }
            if (__instance.SP < __instance.GetAbilityCost(counterAbility, false))
            {
                return false;
            }
            if (targetTileList.Count <= 0)
            {
                return false;
            }
            // CheckAssistAttack is private on UnitTB, so it is reached through the Traverse, and
            // its returned list, not targetTileList, is what the assist attacks.
            List<Tile> list = traverse.Method("CheckAssistAttack", new object[]
            {
                targetTileList,
                counterAbility
            }).GetValue<List<Tile>>();
            if (list.Count <= 0)
            {
                return false;
            }
            AttackInstance attackInstance = new AttackInstance();
            attackInstance.unitAbility = counterAbility;
            attackInstance.type = _AttackType.Assist;
            attackInstance.srcUnit = __instance;
            // SP is charged before the ClearCD roll, so a successful roll zeroes cooldowns but
            // leaves the spent SP spent.
            UnitTBExtern.AttackCostSP(__instance, attackInstance);
            if (__instance.Calculate4Measurements(CharacterData.PropertyType.ClearCD, ref __instance.iClearCDValue))
            {
                new EffectOverlay(__instance.thisT.position + new Vector3(0f, 0.5f, 0f), string.Empty, _OverlayType.ClearCD, 0f);
                for (int i = 0; i < __instance.unitAbilityList.Count; i++)
                {
                    __instance.unitAbilityList[i].cooldown = 0;
                }
            }
            if (__instance.Calculate4Measurements(CharacterData.PropertyType.Vibration, ref __instance.iShockValue))
            {
                new EffectOverlay(__instance.thisT.position + new Vector3(0f, 0.5f, 0f), string.Empty, _OverlayType.Shock, 0f);
                attackInstance.shock = true;
            }
            __instance.StartCoroutine(UnitTBExtern.AttackRoutineSkill(__instance,list, attackInstance));
            __result = true;
            return false;
        }
    }
}
