/*
 * In DLC mode, records the first unit generated for each unit ID in a shared cache. The
 * BuildBattleMap patch clears this cache and reads it to rebuild the player start list.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(BattleControl), "GenerateBattleUnit")]
    class BattleControl_GenerateBattleUnit_Patch
    {
        public static Dictionary<int, UnitTB> units = new Dictionary<int, UnitTB>();
        static void Postfix(BattleControl __instance,
            int iUnitID,
            CharacterData dlcCharacterData, ref UnitTB __result)
        {
            if (!GameGlobal.m_bDLCMode)
            {
                return;
            }

            // Later results for an existing ID are ignored, so the first generated unit stays
            // cached.
            if (!units.ContainsKey(iUnitID))
            {
                units.Add(iUnitID, __result);
            }
        }

    }
}
