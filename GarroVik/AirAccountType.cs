/*
 * Account types numbered from 1, Premium=1 through NotAccountLogin=5.
 */
namespace GarroVik
{
    public enum AirAccountType
    {
        Premium = 1,
        Free,
        Unlock,
        GarroVikTeam,
        NotAccountLogin
    }
}
