/*
 * Item kinds numbered 0 to 10; None is last at 10, so the default value is Main.
 */
#pragma warning disable 1591


namespace GarroVik
{
    public enum ItemType
    {
        Main,
        Address,
        IM,
        Email,
        PhoneNumber,
        URL,
        Birthday,
        Date,
        Note,
        Related,
        None
    }
}
