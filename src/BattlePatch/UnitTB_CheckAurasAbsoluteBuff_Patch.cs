using HarmonyLib;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch;

[HarmonyPatch(typeof(UnitTB), "CheckAurasAbsoluteBuff")]
internal class UnitTB_CheckAurasAbsoluteBuff_Patch
{
    /// <summary>
    /// Counts only AurasAbsoluteBuff and AurasAbsolute parts; every other accumulate type yields
    /// false.
    /// </summary>
    private static bool Prefix(UnitTB __instance, EffectPart part, ref bool __result)
    {
        __result = false;
        if (part.m_effectAccumulateType == _EffectAccumulateType.AurasAbsoluteBuff ||
            part.m_effectAccumulateType == _EffectAccumulateType.AurasAbsolute)
        {
            // Types from ShouZhu upward always count, type 26 counts by HP, and other lower types
            // count only when both values are zero.
            if (part.m_effectPartType >= _EffectPartTypeEx.ShouZhu.GetValue())
            {
                __result = true;
            }
            else if (part.m_effectPartType == (_EffectPartType)26)
            {
                // Effect type 26 holds only while the HP percentage is strictly above iValue1.
                __result = __instance.HP * 1f / __instance.fullHP * 100f > part.m_iValue1;
            }
            else
            {
                __result = part.m_iValue1 == 0 && part.m_iValue2 == 0;
            }
        }

        return false;
    }
}
