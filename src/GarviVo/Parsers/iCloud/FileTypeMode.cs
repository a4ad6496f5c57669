/*
 * File kinds numbered 0 to 2 by position, unlike MASK_TYPE's bit values.
 */
using GarviVo.Transfer;
using GarviVo.Parsers.Photo;

namespace GarviVo.Parsers.iCloud
{
    public enum FileTypeMode {
        SymbolicLink,
        RegularFile,
        RegularDirectory
    }
}
