namespace GarroVik
{
    /// <summary>
    /// Call-log filter type. The value 4 is unused, and OutCall2 = 5 means the same as OutCall.
    /// </summary>
    public enum CallType
    {
        /// <summary>
        /// 所有
        /// </summary>
        AllCall = 0,

        /// <summary>
        /// 呼入
        /// </summary>
        EnterCall = 1,

        /// <summary>
        /// 呼出
        /// </summary>
        OutCall = 2,

        /// <summary>
        /// 未接
        /// </summary>
        MissCall = 3,

        /// <summary>
        /// 呼出同3
        /// </summary>
        OutCall2 = 5,
    }
}
