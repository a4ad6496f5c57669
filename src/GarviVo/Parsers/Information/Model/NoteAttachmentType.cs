/*
 * Enumerates three note attachment kinds; Image is the default zero value.
 */
namespace GarviVo.Parsers.Information.Model
{
    public enum NoteAttachmentType
    {
        Image,
        Draw,
        Unkown
    }
}
