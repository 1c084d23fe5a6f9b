/*
 * In DLC mode, when a battle starts, plays a track drawn at random from BattleControlPatch's pool;
 * this draw is independent of the LoadEnd one, so the two may differ.
 */
using HarmonyLib;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(BattleControl), "StartBattle")]
    class BattleControl_StartBattle_Patch
    {
        static void Postfix(BattleControl __instance, int iBattleID)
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
