/*
 * Battle helpers over UnitControl: one counts the units that are friendly to a given faction, and
 * the other tells whether a unit belongs to the faction whose turn it is.
 */
using HarmonyLib;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Design;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    class UnitControlPatch
    {
        
    }

    public static class UnitControlExtern
    {
        public static int GetAllFriendCount(int factionID)
        {
            int result = 0;
            foreach (UnitTB unit in UnitControl.instance.allUnits)
            {
                if (unit.CheckFriendFaction(factionID))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// 是否当前阵营行动目标
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool IsCurFactionUnit(UnitTB unit)
        {
            // Turn ownership comes from GameControlTB.turnID, so the answer changes as turns
            // advance.
            Faction faction = UnitControl.GetFactionInTurn(GameControlTB.turnID);
            return unit.factionID == faction.factionID;
        }

    }

}
