/*
 * Two album enums whose shared names differ numerically, for example CameraRoll is 0 here but 1
 * below.
 */
namespace GarviVo.Parsers.Photo
{
    public enum PhotoAlbumType
    {
        CameraRoll,
        PhotoLibrary,
        PhotoStream,
        WallPaper,
        All,
        Others
    }
    /// <summary>
    /// Explicit values 0 to 8 keep each number fixed even if members are reordered.
    /// </summary>
    public enum AlbumTypeEnum
    {
        Other = 0, 
	    CameraRoll = 1, 
	    PhotoLibrary = 2, 
	    PhotoStream = 3, 
	    PhotoShare = 4, 
        Video = 5,
	    Panoramas = 6, 
	    CustomerAlbum = 7,
        PhotoBursts = 8
    }
}
