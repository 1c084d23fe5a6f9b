/*
 * A Harmony prefix that replaces UnitTB.UpdateEffectCompare. It turns a stat's current and maximum
 * values into a percentage, then passes every effect part of the unit's neigong and ordinary
 * conditions to UpdateEffectCompare. That method applies one of two condition IDs and removes the
 * other, depending on which side of a threshold the stat lies. After an HP or SP change, the
 * prefix also calls the original method by name for the HP-versus-SP comparison type.
 */
using HarmonyLib;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTB), "UpdateEffectCompare")]
    class UnitTB_UpdateEffectCompare_Patch
    {
        static bool Prefix(UnitTB __instance, _EffectPartType typePart, int iNow, int iMax)
        {
            // While an AddFixed absolute debuff is present, neigong parts remove both conditions
            // instead of applying one.
            int isAddFixed = __instance.GetEffectPartAbsoluteDebuff(_EffectPartType.AddFixed, null) ? 1 : 0;
            int percent = iNow * 100;
            // iMax is floored at 1 so the division cannot be by zero; for example, iNow 30 with
            // iMax 120 gives 25 percent.
            if (iMax < 1)
            {
                iMax = 1;
            }
            percent /= iMax;
            if (__instance.unitNeigong != null)
            {
                for (int j = 0, count = __instance.unitNeigongConditionList.Count; j < count; j++)
                {
                    ConditionNode cn = __instance.unitNeigongConditionList[j];
                    for (int i = 0; i < cn.m_effectPartList.Count; i++)
                    {
                        EffectPart ep = cn.m_effectPartList[i];
                        UpdateEffectCompare(__instance, ep, typePart, percent, iNow, iMax, cn.m_strName, isAddFixed > 0);
                    }
                }
            }
            if (__instance.unitConditionList != null)
            {
                for (int j = 0; j < __instance.unitConditionList.Count; j++)
                {
                    ConditionNode cn = __instance.unitConditionList[j];
                    for (int i = 0; i < cn.m_effectPartList.Count; i++)
                    {
                        EffectPart ep = cn.m_effectPartList[i];
                        UpdateEffectCompare(__instance,ep, typePart, percent, iNow, iMax, cn.m_strName);
                    }
                }
            }
            if (typePart == _EffectPartType.AddHP || typePart == _EffectPartType.AddSP)
            {
                // This invokes the method through Harmony's Traverse, passing the HP and SP
                // percentages as the now and max arguments.
                UnitTBExtern.GetTraverse(__instance).Method("UpdateEffectCompare", new object[]
                {
					_EffectPartTypeEx.CompaeHpPer_SpPer.GetValue(),
					__instance.HP * 100 / __instance.fullHP,
					__instance.SP * 100 / __instance.fullSP
                }).GetValue();
            }
            // Returning false skips the original method.
            return false;
        }

        public static void UpdateEffectCompare(UnitTB _instance, EffectPart effectPart, _EffectPartType typePart, int num, int iNow, int iMax, string strName, bool isForceRemove = false)
        {
            // Only parts of the matching type whose accumulate type is the HP/SP comparison are
            // handled.
            if (effectPart.m_effectPartType != typePart || effectPart.m_effectAccumulateType != _EffectAccumulateType.CompaeHpPer_SpPer)
            {
                return;
            }
            if (typePart == _EffectPartType.AddHP || typePart == _EffectPartType.AddSP)
            {
                // For HP and SP, the threshold comes from the part's m_iValueLimit instead of
                // iMax.
                iMax = effectPart.m_iValueLimit;
            }
            Log.Info("UpdateEffectCompare " + effectPart.m_effectPartType + " " + effectPart.m_effectAccumulateType + " " + num + " " + iNow + " " + iMax + " " + strName + " " + isForceRemove);
            // With m_bPercent set, the percentage is compared; otherwise the raw current value is.
            // For example, 25 percent against a limit of 50 is below the threshold, so condition
            // m_iValue1 is applied and m_iValue2 is removed.
            if (effectPart.m_bPercent ? (num < iMax) : (iNow < iMax))
            {
                if (isForceRemove)
                {
                    _instance.RemoveConditionID(effectPart.m_iValue1, strName);
                }
                else
                {
                    _instance.ApplyConditionID(effectPart.m_iValue1, strName);
                }
                _instance.RemoveConditionID(effectPart.m_iValue2, strName);
            }
            else
            {
                if (isForceRemove)
                {
                    _instance.RemoveConditionID(effectPart.m_iValue2, strName);
                }
                else
                {
                    _instance.ApplyConditionID(effectPart.m_iValue2, strName);
                }
                _instance.RemoveConditionID(effectPart.m_iValue1, strName);
            }
        }
    }
}
