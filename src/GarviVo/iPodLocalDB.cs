/*
 * Defines whether loading syncs play counts, and which kind of change a song sync applies.
 */
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.Parsers;
using GarviVo.Parsers.Backup;
using GarviVo.Parsers.Books;
using GarviVo.Parsers.Backup.Decryption;
using GarviVo.Parsers.iTunesCDB.Sync;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Util;
using GarviVo.WinApi;

namespace GarviVo
{
    public enum IPodLoadAction { NoSync, SyncPlayCounts }
    /// <summary>
    /// 同步歌曲表时的插入、删除操作
    /// </summary>
    public enum SyncCtrType
    {
        AddFile, //无ignore操作
        DelFile,
        Other,
        Refresh,
        Playlists,
        /// <summary>
        /// None is -1 while the rest count from 0, so AddFile is the default value.
        /// </summary>
        None = -1,
    }
}
