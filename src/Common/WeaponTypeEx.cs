namespace Z_XiakePre_Pllugin.Common
{
    /// <summary>
    /// 不能在这里增加类型值，应该连同数据一起更新到数据库
    /// </summary>
    public enum WeaponTypeEx
    {
        /// <summary>
        /// -1 means any weapon type is accepted.
        /// </summary>
        All = -1, // 全部
        Instrumen = 9, // 乐器
    }
}
