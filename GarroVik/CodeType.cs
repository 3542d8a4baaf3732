namespace GarroVik
{
    /// <summary>
    /// Reply codes of a failed sign-in request. JTokenInvalid and ClientJTokenInvalid are the
    /// 40001 and 40002 on which WebHelper refreshes the token; the others follow them.
    /// </summary>
    public enum CodeType
    {
        JTokenInvalid = 40001,
        ClientJTokenInvalid = 40002,
        AuthCheck,
        Connecting,
        ConnectingUrl
    }
}
