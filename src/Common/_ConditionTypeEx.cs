namespace Z_XiakePre_Pllugin.Common
{
    /// <summary>
    /// 不能在这里增加类型值，应该连同数据一起更新到数据库
    /// </summary>
    public enum _ConditionTypeEx
    {
        ///<summary>
        /// 增益叠加状态
        /// </summary>
        StackStateBuff = 6,

        /// <summary>
        /// 减益叠加状态
        /// </summary>
        StackStateDeBuff = 7,

    }
}
