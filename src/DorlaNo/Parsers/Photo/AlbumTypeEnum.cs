namespace DorlaNo.Parsers.Photo
{
    /// <summary>
    /// Other is 0, so an unset album type reads as Other.
    /// </summary>
    public enum AlbumTypeEnum
    {
        Other,//其他
        CameraRoll,//相机相片
        PhotoLibrary,//图片库
        CustomerAlbum,//用户自定义相册
        PhotoShare,//分享的图片
        PhotoStream //分享流
    }
}
