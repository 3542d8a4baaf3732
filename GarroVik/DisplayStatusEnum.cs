/*
 * Display states with explicit values from 0 to 23 and no gaps. Because each number is written
 * out, reordering lines changes no value.
 */
namespace GarroVik
{
    public enum DisplayStatusEnum
    {
        /// <summary>
        /// None = 0 is also the value of a DisplayStatusEnum field that was never set.
        /// </summary>
        None=0,

        FirstLoad=1,

        SelectDevice=2,

        NoRecord=3,

        Loading=4,

        DisplayRecord=5,

        LoadFail=6,

        //强制连接进行搜索
        //5秒超时后进提示，断开连接，进行提示搜索不到服务端
        RepeatLoad=7,

        UpdateDevice=8,

        SelectRecord=9,

        Authorized=10,

        Initial=11,

        NewMessage=12,

        //查询后显示处理，但没有记录显示
        QueryNoRecord=13,

        //没有最近更新记录
        SystemNoRecord=14,

        FriendNoVerify=15,

        // 在设置的地方传输，从引导传输过来实际上不存在
        NoExistsDevice=16,

        // 准备搜索
        Search=17,

        // 查询结果显示
        QueryDisplay=18,

        // 查询loading状态
        QueryLoading=19,
        
        // 权限不够
        NoPermission=20,

        IsiOSDevice = 21,

        Sharing = 22,

        NotRemoteAccess = 23,
    }
}
