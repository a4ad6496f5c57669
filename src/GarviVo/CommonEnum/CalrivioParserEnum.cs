/*
 * Defines the operation kinds applied to device information and the category nodes that device
 * items are sorted under.
 */
namespace GarviVo.CommonEnum
{
    #region -- 操作方式 --

    public enum InformationOperationType
    {
        /// <summary>
        /// none is -1, so Query takes 0 and the later operations count up from there.
        /// </summary>
        none=-1,
        Query,
        Insert,
        Modify,
        Delete
    }
    #endregion

    #region -- 设备各种结点Item信息类型 --

    public enum Nodes
    {
        Category_Playlist = 0,
        Category_AllMedia,
        Category_iBooks,
        Category_Movies,
        Category_Music,
        Category_CloudMusic,
        Category_MusicVideo,
        Category_HomeVideo,
        Category_PhotoVideo,
        Category_PodCasts,
        Category_Ringtone,
        Category_TVShow,
        Category_VoiceMemos,
        Category_Audiobook,
        Category_FileSystem,
        Category_Applications,
        Category_iTunesLib,
        Category_iTunesU,
        Category_Storage,
        Category_Photos,
        Category_Bookmark,
        Category_Note,
        Category_Contact,
        Category_Calendar,
        /// <summary>
        /// The _W members come last, at 24 to 27, so adding a category before them renumbers every
        /// one of them.
        /// </summary>
        Category_Music_W, //未设置权限时的分类
        Category_Contact_W,//未设置权限时的分类
        Category_Photos_W,//未设置权限时的分类
        Category_Movies_W//未设置权限时的分类
    }

    #endregion
}
