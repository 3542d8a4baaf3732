/*
 * Keys numbered 0 to 4 implicitly; inserting a key before the end renumbers every key after it.
 */
namespace GarroVik
{
    public enum DBInfoKey
    {
        key_Version,

        key_isShowGuidForm,

        key_WeatherCityName,

        key_iTunesDllOffset,

        key_iTunesGuidOffset
    }
}
