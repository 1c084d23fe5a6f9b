/*
 * In DLC mode, after a battle finishes loading, plays a track drawn at random from
 * BattleControlPatch's pool and logs the chosen name.
 */
using HarmonyLib;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(BattleControl), "LoadEnd")]
    class BattleControl_LoadEnd_Patch
    {
        static void Postfix(BattleControl __instance)
        {
            if (!GameGlobal.m_bDLCMode)
            {
                return;
            }

            string BattleBGM = BattleControlPatch.GetBattleBG();
            Log.Error("Battle BGM " + BattleBGM);
            Heluo.Wulin.Game.PlayBGMusicMapPath(BattleBGM);

        }
    }
}
