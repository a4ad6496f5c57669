namespace DorlaNo.Parsers.Photo
{
    /// <summary>
    /// PhotoKind定义
    /// PhotoKind=0 : Photo, Favorite
    /// 1 : Selfies
    /// 2 : PhotoStream
    /// 3 : Screenshot
    /// 5 : LivePhotos 
    /// 9 : Location
    /// 10 : Panoramas
    /// </summary>

    public enum PhotoSourceEnum
    {
        /// <summary>
        /// Import is 0, so an unset photo source reads as Import.
        /// </summary>
        Import, //导入来的照片，内含多个相簿大分类
        Camera,//相机（包括Camera相簿）来的照片，含多个PhotoKind分类
        Save,//Save相簿
    }
}
