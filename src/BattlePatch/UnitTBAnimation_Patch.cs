/*
 * Replaces the skill animation entry point of UnitTBAnimation and adds bookkeeping after magical
 * and ArcaneSword skills. The prefix starts playback through an AnimationEventTrigger coroutine
 * and, for those effect types, a second coroutine that waits until the source unit stops acting,
 * reports its moved tile count and resets it. A separate helper empties a unit's select-sound
 * list.
 */
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Design;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTBAnimation), nameof(UnitTBAnimation.PlaySkill))]
    class UnitTBAnimation_PlaySkill_Patch
    {
        static bool Prefix(UnitTBAnimation __instance, int iSkillID, System.Collections.Generic.List<AttackInstance> TileList)
        {
            PlaySkill(__instance, iSkillID, TileList);
            // The first entry decides the effect type and the source unit, so the list must not be
            // empty.
            AttackInstance attackInstance = TileList[0];
            if (( attackInstance.unitAbility.effectType == _EffectType.MagicalAttack)
                ||(attackInstance.unitAbility.effectType == _EffectType.ArcaneSword))
            {
                __instance.StartCoroutine(_CheckPlaySkillFinish(attackInstance.srcUnit,attackInstance.type));
            }
            // Returning false skips the original PlaySkill, so the coroutine started above is the
            // only playback.
            return false;
        }

        private static System.Collections.IEnumerator _CheckPlaySkillFinish(UnitTB __instance, _AttackType attackType)
        {
            while (__instance.InAction())
            {
                yield return null;
            }
            // The count is read before the reset at the end; for the Move attack type it is passed
            // to the unit's private UpdateEffectCompare by reflection, under the move-count effect
            // key.
            int moveTileCount = __instance.GetMoveTileCount();
            if (attackType == _AttackType.Move)
            {
                __instance.GetTraverse().Method("UpdateEffectCompare", new object[]{EnumExtension.GetValue(_EffectPartTypeEx.MoveTileCount), moveTileCount, 1}).GetValue();
            }
            if (moveTileCount == 0)
            {
                //行动结束噢 格子没有移动 走的话 应该是 == 0
                BattleEventTrigger.Instance.OnNoMove(__instance);
            }
            // Resetting to 0 only after reporting makes the next action count from zero.
            __instance.SetMoveTileCount(0);
        }

        public static void PlaySkill(UnitTBAnimation __instance, int iSkillID, System.Collections.Generic.List<AttackInstance> TileList)
        {
            __instance.StartCoroutine(_PlaySkill(__instance, iSkillID, TileList));
        }

        private static System.Collections.IEnumerator _PlaySkill(UnitTBAnimation __instance, int iSkillID, System.Collections.Generic.List<AttackInstance> TileList)
        {
            Heluo.Wulin.AnimationEventTrigger eventTrigger = __instance.meleeAttackAniBody.GetComponent<Heluo.Wulin.AnimationEventTrigger>();
            if (eventTrigger == null)
            {
                // The trigger component is added on first use and reused on later skills.
                eventTrigger = __instance.meleeAttackAniBody.AddComponent<Heluo.Wulin.AnimationEventTrigger>();
                if (eventTrigger == null)
                {
                    yield break;
                }
            }
            eventTrigger.PlaySkill(iSkillID, TileList);
        }
    }

    public static class UnitTBAudioPatch
    {
        public static void ClearSelectSound(this UnitTBAudio __instance)
        {
            Traverse.Create(__instance).Field("selectSoundList").GetValue<List<UnityEngine.AudioClip>>().Clear();
        }

    }
}
