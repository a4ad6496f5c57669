/*
 * Defines a wired-or-wireless connection kind and a uint bit set of media categories for
 * rebinding.
 */
namespace GarviVo.CPod
{
    public enum ConnectType
    {
        WiredConn,
        WirelessConn,
    }

    public enum ReBindValueTypes : uint
    {
        None = 0,
        AllMedia = (1 << 0),
        Music = (1 << 1),
        Movie = (1 << 2),
        Tvshow = (1 << 3),
        MusicVideo = (1 << 4),
        Podcast = (1 << 5),
        ItunesU = (1 << 6),
        AudioBook = (1 << 7),
        /// <summary>
        /// Ringtone is 256 + 64 + 32 = 352, so it carries the ItunesU and Podcast bits as well as
        /// its own.
        /// </summary>
        Ringtone = (1 << 8) + ItunesU + Podcast,
        IBook = (1 << 9) + (1 << 8) + (1 << 5),
        AllTypes = 0xffffffff
    }
}
