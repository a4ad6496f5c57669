/*
 * Lists photo and video kinds with implicit ordinals, Image 0 through Spatial 18, so inserting a
 * member shifts every later member's numeric value.
 */
namespace DorlaNo.Parsers.Photo
{
    public enum PhotoTypeEnum
    {
        Image,
        Video,
        SlowMov,
        TimeLapse,
        Burst,
        LivePhoto,
        Panoramas,
        Portrait,
        Animated,
        Hidden,
        RecentlyDeleted,
        ScreenRecording,
        Screenshots,
        Slofie,
        Selfies,
        RAW,
        FamilyShare,
        Cinematic,
        Spatial,
    }
}
