/*
 * Defines media type codes; some are single bits and others combine them.
 */
namespace GarviVo.Parsers.iTunesDB
{
        public enum MediaType
        {
            AudioAndVideo = 0,
            Audio = 0x01,
            Video = 0x02,
            Podcast = 0x04,
            /// <summary>
            /// VideoPodcast 0x06 is Video | Podcast, and TVAndMusic 0x60 is TVShow | MusicVideo.
            /// </summary>
            VideoPodcast = 0x06,
            Audiobook = 0x08,
            MusicVideo = 0x20,
            TVShow = 0x40,
            TVAndMusic = 0x60,  //TVAndMusic is Unknown

            Ringtone=0x4000,

            Books = 0x400000,
            iTunesUGroup=0x200000,
            /// <summary>
            /// The iTunesU codes are 0x200000 plus 0 to 2, and VoiceMemo through App are 0x100000
            /// plus 1 to 4, so they are not single bits.
            /// </summary>
            iTunesU=0x200001,
            iTunesUVideo=0x200002,
            PDFBooks=0x800000,
            VoiceMemo=0x100001,
            Photo=0x100002,
            PhotoVideo=0x100003,
            App=0x100004,

            HomeVideo=0x400
            
        }
}
