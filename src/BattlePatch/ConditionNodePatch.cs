/*
 * A Harmony postfix on ConditionNode.InitEffectPart walks the node's effect part list after
 * initialization. It skips null entries and reads each remaining part's effect part type.
 */
namespace Z_XiakePre_Pllugin.BattlePatch
{
    public class ConditionNodePatch
    {
        [HarmonyLib.HarmonyPatch(typeof(ConditionNode), nameof(ConditionNode.InitEffectPart))]
        private class ConditionNode_InitEffectPart_Patch
        {
            
            private static void Postfix(ConditionNode __instance)
            {
                var count = __instance.m_effectPartList.Count;
                for (int i = 0; i < count; i++)
                {
                    var effectPart = __instance.m_effectPartList[i];
                    if (effectPart == null)
                        continue;
                    var effectPartType = effectPart.m_effectPartType;
                }
            }
        }
    }
}
