namespace GarroVik
{
    /// <summary>
    /// How the knockout window was closed (KnockoutController.CloseWindowMode): Login (2) when
    /// the user chose to sign in again; the window itself also sets 0 (cancel) and 3 (deleted
    /// account).
    /// </summary>
    public enum KnockoutResponse
    {
        Login = 2,
        CheckLoginError,
        CheckLoginOK,
        SecondCheck
    }
}
