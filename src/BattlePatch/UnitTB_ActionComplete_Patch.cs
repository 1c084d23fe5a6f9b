/*
 * Before a unit's ActionComplete runs, this Harmony prefix clears the per-unit-turn battle state
 * and then recalculates the unit's condition effect parts whose accumulate type is one of the
 * extended comparison types.
 */
using HarmonyLib;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTB), "ActionComplete")]
    class UnitTB_ActionComplete_Patch
    {

        static void Prefix(UnitTB __instance, float delay)
        {
            //每個單位回合開始前重置一次
            global::Z_XiakePre_Pllugin.Design.Singleton<BattleGlobalVariable>.Instance.ClearPerUnitTurn();

            // CalculateEffectPart is not reached directly, so it is called through this Traverse;
            // GetValue performs the call.
            Traverse traverse = UnitTBExtern.GetTraverse(__instance);
            for (int i = 0, length = __instance.unitConditionList.Count; i < length; i++)
            {
                ConditionNode conditionNode = __instance.unitConditionList[i];
                for (int j = 0, length2 = conditionNode.m_effectPartList.Count; j < length2; j++)
                {
                    EffectPart effectPart = conditionNode.m_effectPartList[j];
                    // Inclusive range test on the enum's integer values, so it covers every
                    // extended type numbered from CompareTargetMaxHp through
                    // CompareTargetDefCounterRate.
                    if ((int)effectPart.m_effectAccumulateType >= (int)EnumExtension.GetValue(_EffectAccumulateTypeEx.CompareTargetMaxHp) && (int)effectPart.m_effectAccumulateType <= (int)EnumExtension.GetValue(_EffectAccumulateTypeEx.CompareTargetDefCounterRate))
                    {
                        traverse.Method("CalculateEffectPart", effectPart, 0).GetValue();
                    }
                }
            }
        }
    }
}
