/*
 * Defines the names of sync items and the direction of a transfer; both start at 0, with
 * DataclassAnchors and Unknown first.
 */
using GarviVo.CPod;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Transfer.MediaOperate;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// 同步项名
    /// </summary>
    public enum SyncTypeName
    {
        DataclassAnchors,
        Keybag,
        Media,
        Ringtone,
        VoiceMemo,
        Book,
        Photo,
        PhotoVideo,
        Application
    }

    public enum TransTypeEnum
    {
        Unknown,
        Import,
        Export,
        ToDevice
    }
}
