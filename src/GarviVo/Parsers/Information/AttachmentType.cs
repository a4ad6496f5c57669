/*
 * Attachment kinds numbered by position from Video 0 to Unkown 4.
 */
using System.IO;


namespace GarviVo.Parsers.Information
{
    public enum AttachmentType {
        Video,
        Recording,
        Image,
        File,
        Unkown
    } 
}
