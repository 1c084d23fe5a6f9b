/*
 * Calls AttackInstancePatch.Dispose before GameControlTB._OnNewRound runs, so that cleanup happens
 * every round as well as at battle end.
 */
namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// 新回合
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(GameControlTB), nameof(GameControlTB._OnNewRound))]
    class GameControlTB__OnNewRound_Patch
    {
        static void Prefix()
        {
            AttackInstancePatch.Dispose();
        }
    }
}
