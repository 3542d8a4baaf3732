using AppKit;

namespace GarroVik
{
    /// <summary>
    /// 获取菜单的Delegate
    /// </summary>
    public delegate NSMenu GetCustomeMenusHandler(NSMenu menu);
}
