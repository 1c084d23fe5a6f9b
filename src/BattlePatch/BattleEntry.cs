/*
 * Exposes the single battle event trigger instance that the patches fire their events through.
 */
namespace Z_XiakePre_Pllugin.BattlePatch
{
    public class BattleEntry
    {
        public static IBattleEventTrigger DefaultBattleEventTrigger => BattleEventTrigger.Instance;
    }
}
