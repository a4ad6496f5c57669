using GarviVo.Transfer;
using System.Data.SQLite;
using GarviVo.Parsers.Contacts;
using GarviVo.Parsers.Photo;
using calriVioHelper.i;

namespace GarviVo.Parsers.iCloud
{
    /// <summary>
    /// Implicit numbering, not the mode bit values used in MASK_TYPE.
    /// </summary>
    public enum FileTypeMode {
        SymbolicLink,
        RegularFile,
        RegularDirectory
    }
}
