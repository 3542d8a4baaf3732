/*
 * History entry kinds numbered 0 to 2; Create is the default value.
 */
namespace GarroVik
{
    public enum DrawItemHistoryType
    {
        Create,
        HitOn, 
        Property,
    }
}
