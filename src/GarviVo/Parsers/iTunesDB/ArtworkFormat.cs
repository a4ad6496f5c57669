/*
 * Artwork size classes, ordered from Small (0) to Large (3).
 */
namespace GarviVo.Parsers.iTunesDB
{
    public enum ArtworkFormat
    {
        Small,
        SmallMedium,
        Medium,
        Large
    }
}
