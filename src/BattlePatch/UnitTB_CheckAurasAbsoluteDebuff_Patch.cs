/*
 * Replaces UnitTB.CheckAurasAbsoluteDebuff. For AurasAbsoluteDebuff or AurasAbsolute parts, types
 * from ShouZhu upward always count, and lower types count only when both values are zero. Any
 * other accumulate type yields false.
 */
using HarmonyLib;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "CheckAurasAbsoluteDebuff")]
internal class UnitTB_CheckAurasAbsoluteDebuff_Patch
{
    private static bool Prefix(UnitTB __instance, EffectPart part, ref bool __result)
    {
        __result = false;
        if (part.m_effectAccumulateType == _EffectAccumulateType.AurasAbsoluteDebuff ||
            part.m_effectAccumulateType == _EffectAccumulateType.AurasAbsolute)
        {
            // Unlike the buff check, there is no HP-based case for type 26 here.
            if (part.m_effectPartType >= _EffectPartTypeEx.ShouZhu.GetValue())
            {
                __result = true;
            }
            else
            {
                __result = part.m_iValue1 == 0 && part.m_iValue2 == 0;
            }
        }

        return false;
    }
}
