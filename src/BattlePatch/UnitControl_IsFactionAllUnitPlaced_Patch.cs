/*
 * Makes UnitControl.IsFactionAllUnitPlaced always report true and skips the original method.
 */
using HarmonyLib;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitControl),nameof(UnitControl.IsFactionAllUnitPlaced))]
    class UnitControl_IsFactionAllUnitPlaced_Patch
    {
        static bool Prefix(UnitControl __instance, ref bool __result)
        {
            __result = true;
            return false;
        }
    }
}
