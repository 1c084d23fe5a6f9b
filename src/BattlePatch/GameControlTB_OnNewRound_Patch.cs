/*
 * Wraps GameControlTB.OnNewRound. Before it runs, a round counter of 0 fires the battle start
 * event and any other value fires the round end event; after it runs, the round start event fires.
 * The first round sees battle start then round start, and later rounds see the previous round's
 * end then round start.
 */
namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// 新回合
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(GameControlTB), nameof(GameControlTB.OnNewRound))]
    class GameControlTB_OnNewRound_Patch
    {
        static void Prefix()
        {
            if (GameControlTB.roundCounter == 0)
            {
                BattleEntry.DefaultBattleEventTrigger.OnBeginBattle();
            }
            else
            {
                BattleEntry.DefaultBattleEventTrigger.OnEndRound();
            }
        }
        static void Postfix()
        {
            BattleEntry.DefaultBattleEventTrigger.OnBeginRound();
        }


    }
}
