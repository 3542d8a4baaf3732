namespace SeldeVia
{
    /// <summary>
    /// Each state is its own bit, so a file can be both FolderWatch and UserAdd (2 | 4 = 6). Test
    /// states with a bitwise AND, not equality.
    /// </summary>
    public enum SoftWatchState
    {
        /// <summary>
        /// 文件不存在
        /// </summary>
        FileNotExist = 1 << 0,
        /// <summary>
        /// 文件夹已监控
        /// </summary>
        FolderWatch = 1 << 1,
        /// <summary>
        /// 用户添加事件
        /// </summary>
        UserAdd = 1 << 2,
        /// <summary>
        /// 用户移除事件
        /// </summary>
        UserRemove = 1 << 3,
    }
}
