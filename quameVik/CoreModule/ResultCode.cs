namespace quameVik.CoreModule
{
    /// <summary>
    /// Outcome of an account check; AccountInfo starts at Success.
    /// </summary>
    public enum ResultCode
    {
        Success
    }
}
