/*
 * Numeric encoding tags 0 to 2 for ASCII, UTF-8 and Unicode.
 */
using System.Text;
using GarviVo.Transfer.Util;

namespace GarviVo.Parsers.iTunesDB
{
    internal enum StringEncodingType   //字符串存储时需要标识的编码方式
    {
        Ascii =0,
        UTF8 =1,
        Unicode=2
    }
}
