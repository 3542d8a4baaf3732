/*
 * Lists three positions numbered 0 to 2, with None as the default.
 */
namespace GarroVik
{
    public enum AdvertisementPositionEnum
    {
        None,
        Inside,
        Outsize,
    }
}
