/*
 * Kinds of data to extract, with iTunesCDB as 0.
 */
namespace GarviVo.Util
{
    public enum ExtractType
    {
        iTunesCDB,
        MediaLibrary,
        PhotoData,
        Books
    }
}
