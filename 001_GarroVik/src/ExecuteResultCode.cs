namespace GarroVik
{
    /// <summary>
    /// ExecuteResult.Code of a request that got a reply (WebHelper sets 1).
    /// </summary>
    public static class ExecuteResultCode
    {
        public const int STATUS_OK = 1;
    }
}
