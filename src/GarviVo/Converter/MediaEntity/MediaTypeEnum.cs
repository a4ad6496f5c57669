/*
 * Classifies media as audio, video or ringtone; Unknown is 0.
 */
namespace GarviVo.Converter.MediaEntity
{
    public enum MediaTypeEnum
    {
        Unknown, Audio, Video, Ringtone
    }
}
