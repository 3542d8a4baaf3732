namespace quameVik.CoreModule
{
    /// <summary>
    /// Kind of site action in SiteEventArgs; no value is named by the code that carries it.
    /// </summary>
    public enum ActionFuncType
    {
    }
}
