/*
 * Menu sort index codes; the values are explicit and skip 6.
 */
using GarviVo.Transfer.Util;

namespace GarviVo.Parsers.iTunesDB
{
    enum MenuIndexType
    {
        Title = 3,
        Album_Track_Title = 4,
        Artist_Album_Track_Title = 5,
        Genre_Artist_Album_Track_Title = 7,
    }
}
