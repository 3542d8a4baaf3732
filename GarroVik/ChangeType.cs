namespace GarroVik
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum ChangeType:int
    {
        /// <summary>
        /// 添加操作
        /// </summary>
        Add = 0,

        /// <summary>
        /// 修改操作
        /// </summary>
        Mod = 1,

        /// <summary>
        /// 删除操作
        /// </summary>
        Del = 2,

        /// <summary>
        /// 备份操作 (删除本地数据库，并重新同步数据库)
        /// </summary>
        Backup = 3,

        /// <summary>
        /// 无操作
        /// </summary>
        None=4,
    }
}
