/*
 * Replaces UnitTB.Attack, the entry point for a normal skill attack. It checks the unit and the
 * ability, filters the targets by the ability's target type and uses up one attack charge. It then
 * builds a Skill-type AttackInstance: negative SP is clamped to zero with an exhaust flag, the
 * attacker's own debuffs are cleared when the ability grants it, and ClearCD and Vibration are
 * rolled. Talent assist attacks are added to actionQueued before the attack coroutine starts, and
 * the result is true only when the attack was launched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Newtonsoft.Json;
using HarmonyLib;
using UnityEngine;
using FuncMetaFileDesc;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTB), "Attack")]
    internal class UnitTB_Attack_Patch
    {
        private static bool Prefix(UnitTB __instance, List<Tile> targetTileList, UnitAbility ability, ref bool __result)
        {
            Traverse traverse = UnitTBExtern.GetTraverse(__instance);
            __result = false;
            // A null ability is refused, and so is a unit that has already attacked. A stunned
            // unit can never attack.
            if ((ability == null || __instance.attacked) || __instance.stun > 0)
            {
                return false;
            }
            if (__instance.GetAttackDisabled())
            {
                return false;
            }
            // The unfiltered selection is saved first, and later double attacks reuse
            // lastAttackTileList and filter it again for their own ability.
            __instance.lastAttackTileList.Clear();
            __instance.lastAttackTileList.AddRange(targetTileList);
            targetTileList = __instance.FilterTileByAbilityTargetType(targetTileList, ability);
            if (targetTileList.Count <= 0)
            {
                return false;
            }
            // Spending the last charge also sets moved, so a unit with attackRemain 1 is done
            // moving and attacking after this attack, while one with 2 can still act.
            __instance.attackRemain--;
            if (__instance.attackRemain <= 0)
            {
                __instance.moved = true;
                __instance.attacked = true;
            }
            UnitControl.MoveUnit(__instance);
            // The private flag is reset here so that whatever reads it starts fresh for this
            // attack.
            traverse.Field("m_AlreadyCheckPlusAttack").SetValue(false);
            AttackInstance attackInstance = new AttackInstance();
            attackInstance.unitAbility = ability;
            attackInstance.srcUnit = __instance;
            if (__instance.SP < 0)
            {
                __instance.SP = 0;
                new EffectOverlay(__instance.thisT.position + new Vector3(0f, 0.5f, 0f), string.Empty, _OverlayType.Exhaust, 0f);
                attackInstance.outofAP = true;
            }
            attackInstance.type = _AttackType.Skill;
            if (ability.effectType == _EffectType.Attack)
            {
                // An absolute ClearItsOwnDebuff buff clears with a count of 99. Otherwise a value
                // of at least 1 is rounded to a count, so 2.4 clears 2 and 0.6 clears none. Only
                // pure Attack abilities reach this step, not AttackAndBuff ones.
                if (__instance.GetUnitAbilityAbsoluteBuff(_EffectPartType.ClearItsOwnDebuff, ability))
                {
                    string reason = string.Format(StringTable.GetString(260027, new object[0]), ability.name);
                    traverse.Method("ClearnDebuffCount", new object[]
                    {
                        99,
                        reason
                    }).GetValue();
                }
                else if ((float)__instance.GetUnitAbilityValue(_EffectPartType.ClearItsOwnDebuff, ability, 0, true) >= 1f)
                {
                    int iClear = Mathf.RoundToInt((float)__instance.GetUnitAbilityValue(_EffectPartType.ClearItsOwnDebuff, ability, 0, true));
                    string reason2 = string.Format(StringTable.GetString(260027, new object[0]), ability.name);
                    traverse.Method("ClearnDebuffCount", new object[]
                    {
                        iClear,
                        reason2
                    }).GetValue();
                }
            }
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
            if (!__instance.GetUnitAbilityAbsoluteBuff(_EffectPartType.ImmobilityBasicAttack, ability))
            {
                // actionQueued grows by the value the tile's talent assist check returns, so
                // completion waits for those assists. An ImmobilityBasicAttack buff on the ability
                // skips the check.
                __instance.actionQueued += __instance.occupiedTile.CheckTalentAssistAttack(__instance, targetTileList, false);
            }
            __instance.StartCoroutine(UnitTBExtern.AttackRoutineSkill(__instance, targetTileList,attackInstance));
            // Hostile highlights are cleared only once the unit is out of attacks, and deselection
            // also requires moved.
            if (__instance.attacked)
            {
                GridManager.ClearHostileList();
                if (__instance.moved)
                {
                    GridManager.Deselect();
                }
            }
            __result = true;
            return false;
        }
    }
}
