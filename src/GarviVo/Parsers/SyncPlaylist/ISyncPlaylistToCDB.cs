namespace GarviVo.Parsers.SyncPlaylist
{
    public interface ISyncPlaylistToCDB
    {
        /// <summary>
        /// SyncPlaylistToiTunesCDB当前设备的歌曲管理
        /// </summary>
        void StartSync();

        /// <summary>
        /// 清理歌曲管理关于iTunes CDB的文件
        /// 在个人歌曲管理完成后执行
        /// </summary>
        void CleanUp();
    }
}
