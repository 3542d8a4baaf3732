/*
 * Presets numbered 0 to 2: PresetHigh is 0 and the default value, and PresetLow is 2.
 */
namespace GarroVik
{
   public enum ImagePresetEnum
    {
        PresetHigh = 0,
        PresetMedium = 1,
        PresetLow = 2
    }
}
