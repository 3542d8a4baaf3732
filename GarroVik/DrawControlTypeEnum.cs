/*
 * Drawable control kinds numbered 0 to 4; Image is the default value.
 */
namespace GarroVik
{
    public enum DrawControlTypeEnum
    {
        Image,
        Text,
        Button,
        ProgressIndicator,
        Gif
    }
}
