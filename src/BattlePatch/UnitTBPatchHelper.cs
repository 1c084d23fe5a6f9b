/*
 * Shared battle helpers for the unit patches. ProcessTargetDirection decides front, side or back
 * for a hit, and two buffs override the angle test. CounterAttackRoutine spends a counter charge,
 * waits briefly, and counterattacks with a talent-checked copy of the ability. The remaining two
 * helpers read a stacked effect value and build the colored name-and-count label for a condition.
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
    public class UnitTBPatchHelper
    {
        /// <summary>
        /// The target's BuPo buff is checked first and wins over the attacker's XinYan buff; only
        /// when neither applies does the angle decide.
        /// </summary>
        public static DamageDirection ProcessTargetDirection(UnitTB target, Tile origTile, bool showEffectOverlay = false)
        {

            if (target.GetUnitTileAbsoluteBuff(_EffectPartTypeEx.BuPo.GetValue(), null))
            {
                if (showEffectOverlay)
                {
                    new EffectOverlay(target.thisT.position + new Vector3(0f, 1.5f, 0f), "无懈可击", (_OverlayType)18);
                }
                return DamageDirection.Front;//相当于强制将伤害方向设为正面
            }

            // The tile may be empty, so its unit is tested before its buffs are read.
            if (origTile.unit && origTile.unit.GetUnitTileAbsoluteBuff(_EffectPartTypeEx.XinYan.GetValue(), null))
            {
                // A per-unit flag limits this overlay to one showing until the flag is cleared.
                if (showEffectOverlay && !UnitTBPatch.GetIsClearMindEffect(origTile.unit))
                {
                    UnitTBPatch.SetIsClearMindEffect(origTile.unit, true);
                    new EffectOverlay(origTile.unit.thisT.position + new Vector3(0f, 1.5f, 0f), "避实就虚", (_OverlayType)18);
                }
                return DamageDirection.Back;//相当于强制将伤害方向设为背面
            }
            // This is the angle between the line from the attacker's tile to the target and the
            // way the target faces, so a small angle means the attacker is behind it. For example,
            // 20° gives Back, 90° gives Side and 160° stays Front.
            float angle = Quaternion.Angle(Quaternion.LookRotation(target.thisT.position - origTile.pos), target.thisT.rotation);
            DamageDirection targetDirection = DamageDirection.Front;
            if (angle < 31f)
            {
                targetDirection = DamageDirection.Back;
            }
            else if (angle < 149f && angle > 31f)
            {
                targetDirection = DamageDirection.Side;
            }
            return targetDirection;
        }

        public static IEnumerator CounterAttackRoutine(UnitTB __instance, UnitTB srcUnit, UnitAbility uab, bool bCounterAbility)
        {
            // A counter charge is spent unless the unit has the absolute buff checked here for
            // this ability.
            if (!__instance.GetUnitTileAbsoluteBuff((_EffectPartType)29, uab))
            {
                __instance.counterAttackRemain--;
            }
            yield return new WaitForSeconds(0.1f);
            // If the attacker was destroyed during the wait, the counter is closed at once so its
            // completion still runs.
            if (srcUnit.IsDestroyed())
            {
                srcUnit.CounterAttackComplete();
                yield break;
            }
            // The talent check runs through reflection on a Clone, so any change it makes lands on
            // the copy passed to CounterAttack and not on uab.
            UnitAbility uab2 = uab.Clone();
            var traverse = UnitTBExtern.GetTraverse(__instance);
            traverse.Method("CheckTalentCountAttack", new object[] { uab2 }).GetValue();
            __instance.CounterAttack(srcUnit, uab2, bCounterAbility, true);
        }
        /// <summary>
        /// Only the first effect part of the requested type counts, because the loop breaks on it;
        /// the result is 0 when there is none.
        /// </summary>
        public static int GetStackStateEffectPartValue(ConditionNode conditionNode, _EffectPartType typePart)
        {
            int result = 0;
            for (int i = 0; i < conditionNode.m_effectPartList.Count; i++)
            {
                EffectPart effectPart = conditionNode.m_effectPartList[i];
                if (typePart == effectPart.m_effectPartType)
                {
                    result += effectPart.m_iValueSum;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Labels use NGUI color tags: [40FF40] green for types 0, 2, 4 and the stacking buff,
        /// [FF3030] red for 1, 3, 5 and the stacking debuff, with [-] closing the color. For
        /// example, a type 1 condition named "Poison" with RemoveByAttack 0 and RemoveOnHit 2 gives
        /// "[FF3030]Poison(2)[-]". Any other type leaves the label empty.
        /// </summary>
        public static string GetConditionShowStr(ConditionNode conditionNode, bool isAppendDesc = true)
        {
            string text = string.Empty;
            if (conditionNode.m_iCondType == (_ConditionType)0 || conditionNode.m_iCondType == (_ConditionType)2)
            {
                text = ((conditionNode.m_iRemoveByAttack > 0) ? $"[40FF40]{conditionNode.m_strName}({conditionNode.m_iRemoveByAttack})[-]" : ((conditionNode.m_iRemoveOnHit <= 0) ? ("[40FF40]" + conditionNode.m_strName + "[-]") : $"[40FF40]{conditionNode.m_strName}({conditionNode.m_iRemoveOnHit})[-]"));
            }
            else if (conditionNode.m_iCondType == (_ConditionType)4 || conditionNode.m_iCondType == (_ConditionType)_ConditionTypeEx.StackStateBuff)
            {
                text = $"[40FF40]{conditionNode.m_strName}({conditionNode.m_iRemoveByAttack}/{conditionNode.m_iRemoveOnHit})[-]";
            }
            else if (conditionNode.m_iCondType == (_ConditionType)1 || conditionNode.m_iCondType == (_ConditionType)3)
            {
                text = ((conditionNode.m_iRemoveByAttack > 0) ? $"[FF3030]{conditionNode.m_strName}({conditionNode.m_iRemoveByAttack})[-]" : ((conditionNode.m_iRemoveOnHit <= 0) ? ("[FF3030]" + conditionNode.m_strName + "[-]") : $"[FF3030]{conditionNode.m_strName}({conditionNode.m_iRemoveOnHit})[-]"));
            }
            else if (conditionNode.m_iCondType == (_ConditionType)5 || conditionNode.m_iCondType == (_ConditionType)_ConditionTypeEx.StackStateDeBuff)
            {
                text = $"[FF3030]{conditionNode.m_strName}({conditionNode.m_iRemoveByAttack})[-]";
            }
            // The description follows on its own line in white, even when the label above is
            // empty.
            if (isAppendDesc)
            {
                text = text + "\n[FFFFFF]" + conditionNode.m_strDesp + "[-]";
            }
            return text;
        }
    }
}
