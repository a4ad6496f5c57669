/*
 * Tells normal photos from selfies; Normal is 0 and Selfies 1.
 */
namespace DorlaNo.Parsers.Photo
{
    public enum PhotoSubTypeEnum
    {
        Normal,
        Selfies
    }
}
