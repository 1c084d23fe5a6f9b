/*
 * Declares an empty class in the battle patch namespace; it holds no members.
 */
namespace Z_XiakePre_Pllugin.BattlePatch
{
    public class EffectPartPatch
    {
    }
}
