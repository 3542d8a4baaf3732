namespace GarroVik
{
    public enum InstallPluginType
    {
        /// <summary>
        /// NeedUpgrade = -1 keeps 0 as not installed.
        /// </summary>
        NotInstall=0,// 没安装

        NeedUpgrade=-1,// 需要升级

        Normal=1 // 正常
    }
}
