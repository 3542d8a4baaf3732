/*
 * Content kinds with fixed values 0 to 6; casting one to int gives that number, not a MIME string.
 */
namespace GarroVik
{
    public enum ContentType
    {
        ApplicationSmil = 0,
         AudioAmr = 1,
        ImageJpeg=2,
        ImagePng = 3,
        TextPlain = 4,
        TextHtml = 5,
        Video3gpp = 6
    }
}
