/*
 * Chooses low or high quality, with LowQuality as the default 0.
 */
namespace GarviVo.Converter.MediaEntity
{
    public enum QualityTypeEnum
    {
        LowQuality, HighQuality
    }
    
}
