
/*
 * File-type constants for backup parsing; symbolic link (40960, 0xA000) also contains the
 * regular-file bit 0x8000.
 */
namespace GarviVo.Parsers.Backup {
    public enum MASK_TYPE {
        MASK_SYMBOLIC_LINK = 40960,
        MASK_REGULAR_FILE = 32768,
        MASK_DIRECTORY = 16384,
    }
}
