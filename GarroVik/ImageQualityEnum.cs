/*
 * Quality values p480 = 0, p720 = 1 and p1080 = 2, followed by Default = 3.
 */
namespace GarroVik
{
    public enum ImageQualityEnum
    {
        p480 = 0,
        p720 = 1,
        p1080 = 2,
        Default = 3
    }
}
