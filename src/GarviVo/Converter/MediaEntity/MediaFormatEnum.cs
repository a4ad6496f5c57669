/*
 * Lists media formats plus two no-conversion markers; Unknown is 0.
 */
namespace GarviVo.Converter.MediaEntity
{
    public enum MediaFormatEnum
    {
        Unknown, H264, MPEG4, MP, AAC, GIF, noMediaConvert, noAudiaConvert
    }
}
