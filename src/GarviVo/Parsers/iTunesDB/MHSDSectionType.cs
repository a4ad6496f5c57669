using GarviVo.Transfer.Util;

namespace GarviVo.Parsers.iTunesDB
{
    enum MHSDSectionType
    {
        Tracks = 0x1,
        Playlists = 0x2,
        PlaylistsV2 = 0x3,
        Albums = 0x4,
        Type5 = 0x5, //../iPod_Control/iTunes/iTunesDB, u8.MHBD.MHSD.size = 0x928098, compiler is (Visual Studio 2010), read by stream.Read method
        //sometimes this types only when file size is large > 0xffffff， for example 16727317(0xff5f55), ipod320G,used: 323(M)/320262(M), compiler is (Visual Studio 2005)
        Type6 = 0x6,
        /// <summary>
        /// Unknown = 999 sits well outside the section codes 1 to 6.
        /// </summary>
        Unknown = 999
    }

}
