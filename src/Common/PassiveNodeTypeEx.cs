namespace Z_XiakePre_Pllugin.Common
{
    /// <summary>
    /// 不能在这里增加类型值，应该连同数据一起更新到数据库
    /// </summary>
    enum PassiveNodeTypeEx
    {
        /// <summary>
        /// Values continue after the game's own node types.
        /// </summary>
        Neigong = 8,// 内功
        Character = 9, // 角色属性
        Count = 10 //计数
    }
}
