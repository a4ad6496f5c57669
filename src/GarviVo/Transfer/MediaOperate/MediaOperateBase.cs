/*
 * Defines playlist operation kinds and photo deletion kinds; both use implicit ordinals from 0, so
 * member order fixes their values.
 */
namespace GarviVo.Transfer.MediaOperate
{
    public enum OperateEnum
    {
        AddPlaylist,    // 增加播放列表
        DelPlaylist,   // 删除播放列表
        UpdatePlaylist, // 更新播放列表（重命名等操作）
        AddTrackToPlaylist, // 添加文件至列表
        RemoveTrackToPlaylist  //从播放列表中移除（不删除源文件）
    }

    public enum DelPhotoType
    {
        None,
        Albums,
        Photos,
        RenameAlbums
    }
}
