/*
 * Fires the default trigger's OnEndFactionTurn before GameControlTB.MoveToNextTurn runs its own
 * code.
 */
namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyLib.HarmonyPatch(typeof(GameControlTB), nameof(GameControlTB.MoveToNextTurn))]
    class GameControlTB_MoveToNextTurn_Patch
    {
        static void Prefix()
        {
            BattleEntry.DefaultBattleEventTrigger.OnEndFactionTurn();
        }
    }
}
