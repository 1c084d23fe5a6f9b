/*
 * Harmony patches on UnitTB that replace or extend the battle maths. The talent-position prefix
 * appends chained ability IDs to an ability for hit-direction and faction-state talents. A damage
 * prefix takes each hit through messaging, dodge, heal, reflect and an SP shield. It then calls
 * ApplyDamage, ApplyInternalForce and ApplyLessInternalForce, whose patched forms update battle
 * counters, SpReduceStatistics and BattleEventTrigger. Private UnitTB fields such as
 * fLastNumberTime and the experience rates are read and written through a Traverse from
 * UnitTBExtern.
 */
using HarmonyLib;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using System.Collections;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Design;
using Z_XiakePre_Pllugin.Util;
using Object = UnityEngine.Object;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// The prefix always returns false, so the original CheckTalentPosition body never runs and
    /// this code is its whole behaviour.
    /// </summary>
    [HarmonyPatch(typeof(UnitTB), nameof(UnitTB.CheckTalentPosition))]
    class UnitTB_CheckTalentPosition_Patch
    {
        /// <summary>
        /// A null target returns at once, so no chains are added. Otherwise the talents checked are
        /// those of __instance (the caster), not those of the target.
        /// </summary>
        static bool Prefix(UnitTB __instance, UnitTB target, UnitAbility uab, Tile origTile, bool bShowLog)
        {

            if (target == null)
            {
                return false;
            }
            // The chain list is only appended to and never cleared or checked here, so each call
            // with such a target adds 900129 again.
            if (target.IsEquipYagu())
            {
                uab.chainedAbilityIDList.Add(900129);
            }
            // The attack instance is read only when bShowLog is true; in that case it decides the
            // direction instead of the angle.
            AttackInstance currentAttack = Singleton<BattleGlobalVariable>.Instance.CurrentAttackInstance;

            // Quaternion.Angle lies in 0..180. If the attacker stands behind the target, the
            // vector from origTile to the target points the way the target faces, giving about 0
            // (back). Straight in front gives about 180 (front).
            float angle = Quaternion.Angle(Quaternion.LookRotation(target.thisT.position - origTile.pos), target.thisT.rotation);

            // With bShowLog true but no current attack, the direction stays Front, so only
            // front-facing talents can fire.
            DamageDirection direction = DamageDirection.Front; // Default

            if (bShowLog && currentAttack != null)
            {
                direction = AttackInstancePatch.GetDamageDirection(currentAttack);
            }


            for (int i = 0; i < __instance.characterData.TalentList.Count; i++)
            {
                // Reset for each talent, so the message and overlay appear once per talent even
                // when several of its parts fire.
                bool talentTriggered = false;
                int talentID = __instance.characterData.TalentList[i];
                // Talent IDs whose data is null are skipped.
                TalentNewDataNode talentData = TalentNewData.GetTalentData(talentID);
                if (talentData != null)
                {
                    for (int j = 0; j < talentData.m_cEffetPartList.Count; j++)
                    {
                        TalentResultPart talentResultPart = talentData.m_cEffetPartList[j];

                        // 7、背后伤(BackAttack)触发器
                        if (talentResultPart != null && talentResultPart.m_TalentEffect == (TalentEffect)110)
                        {
                            //攻击者在背后
                            if (bShowLog ? direction == DamageDirection.Back : (angle < 31f))
                            {
                                talentTriggered = true;
                                uab.chainedAbilityIDList.Add(talentResultPart.iValue);
                            }
                        }
                        // 8、正面伤(FrontAttack)触发器
                        if (talentResultPart != null && talentResultPart.m_TalentEffect == (TalentEffect)108)//正面
                        {
                            if (bShowLog ? direction == DamageDirection.Front : (angle > 149f))
                            {
                                talentTriggered = true;
                                uab.chainedAbilityIDList.Add(talentResultPart.iValue);
                            }
                        }
                        // 9、侧面伤(SideAttack)触发器
                        if (talentResultPart != null && talentResultPart.m_TalentEffect == (TalentEffect)109)
                        {
                            if (bShowLog ? direction == DamageDirection.Side : (angle > 31f && angle < 149f))
                            {
                                talentTriggered = true;
                                uab.chainedAbilityIDList.Add(talentResultPart.iValue);
                            }
                        }
                        // 10、杀光一方(KillOneSide)触发器
                        if (talentResultPart != null && talentResultPart.m_TalentEffect == (TalentEffect)111)
                        {
                            // This fires when the caster's faction list has at most one entry.
                            if (UnitControl.GetAllFriend(__instance.factionID).Count <= 1)
                            {
                                talentTriggered = true;
                                uab.chainedAbilityIDList.Add(talentResultPart.iValue);
                            }
                        }
                        // 11、先手(FirstAction)触发器
                        if (talentResultPart != null && talentResultPart.m_TalentEffect == (TalentEffect)125)
                        {
                            if (UnitControl.IsFactionFirstAction(__instance.factionID))
                            {
                                talentTriggered = true;
                                uab.chainedAbilityIDList.Add(talentResultPart.iValue);
                            }
                        }
                    }
                    // Chains are added whatever bShowLog is; only the message and floating text
                    // depend on it.
                    if (talentTriggered && bShowLog)
                    {
                        UINGUI.BattleMessage(string.Format(StringTable.GetString(260019), __instance.unitName, talentData.m_strTalentName));
                        // Each talent's text is raised by its list index, so the third talent (i =
                        // 2) floats at 3.5 and overlapping texts stack.
                        new EffectOverlay(__instance.thisT.position + new Vector3(0f, 1.5f + i, 0f), talentData.m_strTalentName.ToString(), (_OverlayType)18);
                    }
                }
            }
            return false; // Skip the original method
        }
        [HarmonyPatch(typeof(UnitTB), "_ApplyDamage")]
        class UnitTB__ApplyDamage_Patch
        {
            /// <summary>
            /// dmg is the amount requested, not the HP actually lost. It feeds both the per-round
            /// and per-turn HP counters and the OnUnitDamage event.
            /// </summary>
            static void Postfix(UnitTB __instance, int dmg, UnitTB unitSrc)
            {
                Log.Info(StringUtility.Format("{0}受到伤害 {1}", __instance.unitName, dmg));
                if (__instance.IsDestroyed())
                {
                    return;
                }
                UnitTBExtern.AddBattleActions(__instance, BattleActions.NumberOfHpReduced, dmg);
                UnitTBExtern.AddBattleActions(__instance, BattleActions.TurnNumberOfHpReduced, dmg);
                BattleEventTrigger.Instance.OnUnitDamage(__instance, unitSrc, dmg);
            }
        }
        [HarmonyPatch(typeof(UnitTB), "ApplyLessInternalForce")]
        class UnitTB__ApplyLessInternalForce_Patch
        {
            /// <summary>
            /// __result is the amount the original actually removed, so SpReduceStatistics grows by
            /// real SP lost and not by val.
            /// </summary>
            static void Postfix(UnitTB __instance, int val, ref int __result)
            {
                Log.Info(StringUtility.Format("{0}内力减少 {1}", __instance.unitName, __result));
                Singleton<BattleGlobalVariable>.Instance.SpReduceStatistics += __result;
            }
        }
        [HarmonyPatch(typeof(UnitTB), "ApplyInternalForce")]
        class UnitTB_ApplyInternalForce_Patch
        {
            /// <summary>
            /// Replaces SP gain so that SpRecovery modifiers apply, and returns only the amount
            /// actually gained.
            /// </summary>
            static bool Prefix(UnitTB __instance, int val, ref int __result)
            {
                var finalValue = (float)__instance.GetEffectPartValue(EnumExtension.GetValue(_EffectPartTypeEx.SpRecovery), null);
                var finalRatio = (float)__instance.GetEffectPartValuePercent(EnumExtension.GetValue(_EffectPartTypeEx.SpRecovery), null);
                // Example: val 100, percent 20, flat 5 gives 100 × 1.2 + 5 = 125.
                val = (int)(val * (1f + finalRatio * 0.01f) + finalValue);
                // The gain is capped to the missing SP before SP changes. With full SP 300,
                // current 250 and val 125, gained is 50, SP becomes 375 and is then clamped to
                // 300.
                var gained = Mathf.Min(__instance.GetFullSP() - __instance.SP, val);
                __instance.SP += val;
                __instance.SP = Mathf.Min(__instance.GetFullSP(), __instance.SP);
                UnitTBExtern.UpdateInternalForceEffectCompare(__instance);

                var traverse = UnitTBExtern.GetTraverse(__instance);
                // Floating numbers are skipped for AI-invisible units and for a zero gain.
                if (__instance.thisObj.layer != LayerManager.GetLayerUnitAIInvisible() && gained != 0)
                {
                    var time = UnityEngine.Time.time;
                    var fLastNumberTime = (float)traverse.Field("fLastNumberTime").GetValue();
                    // Stagger: if the last number was shown less than 0.5 s ago, this one is
                    // scheduled 0.5 s after it. With last 10.0 and now 10.2, last becomes 10.5 and
                    // the delay is 0.3.
                    if (fLastNumberTime + 0.5f > time)
                    {
                        fLastNumberTime += 0.5f;
                        time = fLastNumberTime - time;
                        traverse.Field("fLastNumberTime").SetValue((object)(fLastNumberTime));
                    }
                    else
                    {
                        fLastNumberTime = time;
                        traverse.Field("fLastNumberTime").SetValue((object)(fLastNumberTime));
                        // With no recent number, the overlay shows at once and the current time
                        // becomes the new reference.
                        time = 0f;
                    }
                    new EffectOverlay(__instance.thisT.position + new Vector3(0f, 1f, 0f), gained.ToString(), (_OverlayType)3, time);
                }
                __result = gained;
                return false;
            }
        }

        [HarmonyPatch(typeof(UnitTB), "GetDamageReduc")]
        class UnitTB_GetDamageReduc_Patch
        {
            static bool Prefix(UnitTB __instance, float fOrigDR, ref float __result)
            {
                // Additive part: the original value plus the tile bonus plus the flat effect
                // value. With 10 + 2 + 3 = 15, a 20% effect percent and a tile modifier of 0.1
                // give 15 × 1.3 = 19.5.
                float damageReduce = fOrigDR + __instance.GetTileDamageReduc() + (float)__instance.GetEffectPartValue((_EffectPartType)4, null);
                damageReduce *= 1f + ((float)__instance.GetEffectPartValuePercent((_EffectPartType)4, null)) * 0.01f + __instance.GetTileDamageReducMod();
                // Clamped below at 0; there is no upper cap here.
                __result = Mathf.Max(0f, damageReduce);
                return false;
            }
        }

        [HarmonyPatch(typeof(UnitTB), "GetRoutineMartialAttack")]
        class UnitTB_GetRoutineMartialAttack_Patch
        {
            static bool Prefix(UnitTB __instance, int iRoutine, ref int __result)
            {
                var mType = __instance.GetRoutineMartialType(iRoutine);
                // No martial type gives an attack value of 1, while the defence patch returns 0
                // for the same case.
                if (mType <= 0)
                {
                    __result = 1;
                    return false;
                }
                // Type 9 is folded onto type 5, so both read the same property.
                if (mType == 9)
                {
                    mType = 5;
                }
                // The offset of 20 maps the type onto a property index: type 3 reads property 23,
                // and type 9 reads 25.
                mType += 20;
                __result = __instance.characterData._TotalProperty._MartialArts.Get((CharacterData.PropertyType)mType);
                return false;
            }
        }

        [HarmonyPatch(typeof(UnitTB), "GetRoutineMartialDef")]
        class UnitTB_GetRoutineMartialDef_Patch
        {
            static bool Prefix(UnitTB __instance, int iRoutine, ref int __result)
            {
                var mType = __instance.GetRoutineMartialType(iRoutine);
                if (mType <= 0)
                {
                    __result = 0;
                    return false;
                }
                if (mType == 9)
                {
                    mType = 5;
                }
                // The defence properties are offset by 40 instead, so type 3 reads 43.
                mType += 40;
                __result = __instance.characterData._TotalProperty._MartialDef.Get((CharacterData.PropertyType)mType);
                return false;
            }
        }

        [HarmonyPatch(typeof(UnitTB), "ApplyDamageAndBattleMessage")]
        class UnitTB_ApplyDamageAndBattleMessage_Patch
        {
            /// <summary>
            /// Replaces the original: each early-return branch below ends the hit, and only an
            /// ordinary hit reaches the HP, shield and reflect code.
            /// </summary>
            static bool Prefix(UnitTB __instance, AttackInstance attInstance)
            {
                var traverse = UnitTBExtern.GetTraverse(__instance);
                // The damage message is shown before any branch, so it also appears for flower,
                // absorb, miss and heal outcomes.
                __instance.ShowBattleMessageDamage(attInstance);
                int applied = 0;
                float exp = 0f;
                int shieldDamage = 0;
                var thisT = __instance.thisT;
                // 扣血流程
                if (attInstance.moveFlower)
                {
                    new EffectOverlay(thisT.position + new Vector3(0f, 0.5f, 0f), string.Empty, (_OverlayType)17);
                    return false;
                }
                if (attInstance.damageAbsorbToSP)
                {
                    new EffectOverlay(thisT.position + new Vector3(0f, 0.5f, 0f), string.Empty, (_OverlayType)13);
                    // The damage becomes SP gain through the patched ApplyInternalForce, so
                    // SpRecovery modifiers and the cap to full SP apply.
                    __instance.ApplyInternalForce(attInstance.damageDone);
                    return false;
                }
                int hpDamage;
                float reflectRate, shieldRate;

                // A miss costs the dodger a share of full SP. With fDodgeSpRate 0.1 and 300 full
                // SP it loses 30, which the ApplyLessInternalForce postfix adds to
                // SpReduceStatistics.
                if (attInstance.missed)
                {
                    __instance.EffectPartAfterSuccess((_EffectPartType)6, null, attInstance.srcUnit);
                    if (__instance.thisObj.layer != LayerManager.GetLayerUnitAIInvisible())
                    {
                        new EffectOverlay(thisT.position + new Vector3(0f, 0.5f, 0f), string.Empty, (_OverlayType)5);
                    }
                    var fDodgeSpRate = (float)traverse.Field("fDodgeSpRate").GetValue();
                    var value = fDodgeSpRate * __instance.GetFullSP();
                    __instance.ApplyLessInternalForce(Mathf.RoundToInt(value));
                    return false;
                }
                // The critical overlay and CheckTalentBeCritical run only for visible units and
                // for ability effect types other than 1 and 3.
                if (__instance.thisObj.layer != LayerManager.GetLayerUnitAIInvisible() && attInstance.critical && attInstance.unitAbility.effectType != (_EffectType)1 && attInstance.unitAbility.effectType != (_EffectType)3)
                {
                    new EffectOverlay(thisT.position + new Vector3(0f, 1.5f, 0f), attInstance.damageDone.ToString(), (_OverlayType)4);
                    traverse.Method("CheckTalentBeCritical").GetValue();
                }
                // A heal restores SP first, then HP. Each part gives the source experience from
                // the amount actually applied, and the heal returns before the HP record counter
                // is updated.
                if (attInstance.heal)
                {
                    if (attInstance.damageSPDone > 0)
                    {
                        applied = __instance.ApplyInternalForce(attInstance.damageSPDone);
                        var fHealSpExpRate = (float)traverse.Field("fHealSpExpRate").GetValue();
                        exp = fHealSpExpRate * applied;
                        UnitTBExtern.TriggerOnDamageEvent(attInstance.srcUnit, exp);
                    }
                    if (attInstance.damageDone > 0)
                    {
                        applied = __instance.ApplyHeal(attInstance.damageDone);
                        var fHealHpExpRate = (float)traverse.Field("fHealHpExpRate").GetValue();
                        exp = fHealHpExpRate * applied;
                        UnitTBExtern.TriggerOnDamageEvent(attInstance.srcUnit, exp);
                    }
                    if (attInstance.cleanDebuffCount > 0)
                    {
                        traverse.Method("RemoveDebuff", new object[] { attInstance }).GetValue();
                    }
                    return false;
                }
                // HP damage defaults to the full hit; only the shield branch lowers it.
                hpDamage = attInstance.damageDone;

                // Reflected damage percent: unit value plus tile value, then scaled to a fraction.
                reflectRate = (float)__instance.GetEffectPartValuePercent((_EffectPartType)15, null);
                if (__instance.occupiedTile != null)
                {
                    reflectRate += (float)__instance.occupiedTile.GetEffectPartValuePercent((_EffectPartType)15, __instance);
                }
                // Reflect and shield values are percents summed from unit and tile, then scaled to
                // fractions. Only the shield is clamped to 0..1.
                reflectRate *= 0.01f;
                shieldRate = (float)__instance.GetEffectPartValuePercent((_EffectPartType)16, null);
                if (__instance.occupiedTile != null)
                {
                    shieldRate += (float)__instance.occupiedTile.GetEffectPartValuePercent((_EffectPartType)16, __instance);
                }
                shieldRate *= 0.01f;

                shieldRate = Mathf.Clamp(shieldRate, 0, 1f);
                if (reflectRate > 0f)
                {
                    // Calls ApplyDamage on the attacker; the amount is damageDone times the
                    // reflected fraction.
                    reflectRate = ((float)attInstance.damageDone) * reflectRate;
                    int hp = Mathf.RoundToInt(reflectRate);
                    // Reflected damage is passed with a null source. With 200 damage and 15%
                    // reflect, 30 HP is taken from the attacker.
                    attInstance.srcUnit.ApplyDamage(hp, null);
                }

                if (shieldRate > 0f)
                {
                    // Example: 200 damage at a 0.25 rate gives a shield of 50. With 80 SP, HP
                    // takes round(0.75 × 200) = 150. With 30 SP, the shield drops to 30 and HP
                    // takes 170.
                    shieldDamage = Mathf.RoundToInt(shieldRate * (float)attInstance.damageDone);
                    if (__instance.SP >= shieldDamage)
                    {
                        hpDamage = Mathf.RoundToInt((1f - shieldRate) * (float)attInstance.damageDone);

                    }
                    else
                    {
                        shieldDamage = __instance.SP;
                        hpDamage = attInstance.damageDone - __instance.SP;
                    }
                    // The shield amount is stored on the attack instance before any HP or SP is
                    // removed.
                    AttackInstancePatch.SetInternalForceShieldDamage(attInstance, shieldDamage);

                }
                applied = __instance.ApplyDamage(hpDamage, attInstance.srcUnit);

                // Experience is based on the HP actually lost: the defender gets the tank rate and
                // the attacker gets the damage rate.
                exp = (float)traverse.Field("fTankHpExpRate").GetValue() * applied;
                UnitTBExtern.TriggerOnDamageEvent(__instance, exp);
                exp = (float)traverse.Field("fDamageExpRate").GetValue() * applied;
                UnitTBExtern.TriggerOnDamageEvent(attInstance.srcUnit, exp);
                // SP for the shield is removed only after HP. The defender gets tank experience
                // for it too, then OnInternalForceShield is raised.
                if (shieldDamage > 0)
                {
                    applied = __instance.ApplyLessInternalForce(shieldDamage);
                    exp = (float)traverse.Field("fTankHpExpRate").GetValue() * applied;
                    UnitTBExtern.TriggerOnDamageEvent(__instance, exp);
                    BattleEventTrigger.Instance.OnInternalForceShield(__instance, attInstance.srcUnit, attInstance);
                }
                UnitTBExtern.AddBattleActions(__instance, BattleActions.RecordNumberOfHpReduced, applied);
                return false;
            }

        }
    }
}
