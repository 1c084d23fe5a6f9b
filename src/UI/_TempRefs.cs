namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// Placeholder for the helper in BattlePatch/UnitTBPatch.2.cs, which is out of this build;
    /// dropped when BattlePatch comes in.
    /// </summary>
    public class UnitTBPatchHelper
    {
        public static string GetConditionShowStr(ConditionNode conditionNode, bool isAppendDesc = true)
        {
            return isAppendDesc ? conditionNode.m_strName + "\n" + conditionNode.m_strDesp : conditionNode.m_strName;
        }
    }
}
