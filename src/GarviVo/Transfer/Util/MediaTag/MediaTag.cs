/*
 * Defines a uint bit set of tag sources and the text encodings a tag string can use.
 */
namespace GarviVo.Transfer.Util.MediaTag
{
    public enum TagTypes : uint //主要用来表示是通过什么方式获得的field
    {
        None = 0,
        Xiph = 1 << 0,
        Id3v1 = 1 << 1,
        Id3v2 = 1 << 2,
        Ape = 1 << 3,
        Apple = 1 << 4,
        Asf = 1 << 5,
        RiffInfo = 1 << 6,
        MovieId = 1 << 7,
        DivX = 1 << 8,
        FlacMetadata = 1 << 9,
        TiffIFD = 1 << 10,
        XMP = 1 << 11,
        JpegComment = 1 << 12,
        GifComment = 1 << 13,
        Png = 1 << 14,
        /// <summary>
        /// AllTags is 0xFFFFFFFF, so it also sets every bit above Png (1 &lt;&lt; 14).
        /// </summary>
        AllTags = 0xFFFFFFFF
    }

    public enum StringType
    {
        /// <summary>
        /// Latin1 is 0; the UTF-16 forms are told apart by byte order and by whether a BOM is
        /// present.
        /// </summary>
        Latin1, // ISO-8859-1
        UTF16,   // FEFF/FFFE (with BOM)
        UTF16BE, // no BOM
        UTF8,    // UTF-8
        UTF16LE  //UTF16LE
    }
}
