/*
 * Lists playback styles as uint values 0 to 5, None being 0.
 */
namespace DorlaNo.Parsers.Photo
{
    public enum PhotoPlayBackStyle : uint
    {
        None = 0,
        Image = 1,
        AnimatedImage = 2,
        LivePhoto = 3,
        Video = 4,
        LoopingVideo = 5
    }
}
