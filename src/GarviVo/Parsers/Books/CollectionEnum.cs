/*
 * Book collections to filter by, with AllBooks as 0.
 */
namespace GarviVo.Parsers.Books
{
    public enum CollectionEnum
    {
        AllBooks,
        Books,
        PDFs,
        Purchased,
        Other
    }
}
