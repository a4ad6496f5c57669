/*
 * Section type codes 1 to 3 for images, albums and files.
 */
namespace GarviVo.Parsers.Artwork
{
    enum MHSDSectionType
    {
        Images = 1,
        Albums = 2,
        Files = 3
    }
}
