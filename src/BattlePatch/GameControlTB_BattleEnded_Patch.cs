/*
 * After GameControlTB.BattleEnded runs, fires OnBattleEnd through the BattleEventTrigger singleton
 * for every unit UnitControl returns. It then calls UnitTBPatch.Dispose and
 * AttackInstancePatch.Dispose, in that order.
 */
namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// 战斗结束
    /// <para><see cref="AttackInstancePatch.Dispose"/></para>
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(GameControlTB), nameof(GameControlTB.BattleEnded))]
    class GameControlTB_BattleEnded_Patch
    {
        static void Postfix(int vicFactionID)
        {
            foreach (var item in UnitControl.GetAllUnit())
            {
                BattleEventTrigger.Instance.OnBattleEnd(item);
            }
            UnitTBPatch.Dispose();
            AttackInstancePatch.Dispose();
        }
    }
}
