/*
 * Nickname change results; None = 0 is also the default value.
 */
namespace GarroVik
{
    public enum ChangeNickResultEnum
    {
        None = 0,
        Success = 1,
        InvalidNickname=2,
    }
}
