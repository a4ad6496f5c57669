/*
 * Declares Windows file and generic access-right bits as a [Flags] uint enum.
 */
using System;

namespace GarviVo.WinApi
{
    [Flags]
    internal enum AccessMask : uint
    {
        DELETE = 0x00010000,
        FILE_ADD_FILE = 0x0002,
        FILE_ADD_SUBDIRECTORY = 0x0004,
        FILE_ALL_ACCESS = 0x001F01FF,
        /// <summary>
        /// Several names share one value: FILE_ADD_FILE equals FILE_WRITE_DATA (0x2), and
        /// FILE_APPEND_DATA, FILE_ADD_SUBDIRECTORY and FILE_CREATE_PIPE_INSTANCE are all 0x4, so
        /// ToString may print any of the matching names.
        /// </summary>
        FILE_APPEND_DATA = 0x0004,
        FILE_CREATE_PIPE_INSTANCE = 0x0004,
        FILE_DELETE_CHILD = 0x0040,
        FILE_EXECUTE = 0x0020,
        FILE_READ_ATTRIBUTES = 0x0080,
        FILE_READ_DATA = 0x0001,
        FILE_READ_EA = 0x0008,
        FILE_TRAVERSE = 0x0020,
        FILE_WRITE_ATTRIBUTES = 0x0100,
        FILE_WRITE_DATA = 0x0002,
        FILE_WRITE_EA = 0x0010,
        FILE_GENERIC_EXECUTE = 0x001200A0,
        /// <summary>
        /// FILE_GENERIC_READ 0x00120089 is SYNCHRONIZE 0x100000 | READ_CONTROL 0x20000 |
        /// FILE_READ_ATTRIBUTES 0x80 | FILE_READ_EA 0x8 | FILE_READ_DATA 0x1.
        /// </summary>
        FILE_GENERIC_READ = 0x00120089,
        FILE_GENERIC_WRITE = 0x00120116,
        GENERIC_WRITE = 0x40000000,
        GENERIC_EXECUTE = 0x20000000,
        GENERIC_ALL = 0x10000000,
        /// <summary>
        /// GENERIC_READ 0x80000000 fits only because the enum is backed by uint.
        /// </summary>
        GENERIC_READ = 0x80000000,
        READ_CONTROL = 0x00020000,
        SPECIFIC_RIGHTS_ALL = 0x0000FFFF,
        STANDARD_RIGHTS_ALL = 0x001F0000,
        STANDARD_RIGHTS_REQUIRED = 0x000F0000,
        STANDARD_RIGHTS_READ = 0x00020000,
        STANDARD_RIGHTS_WRITE = 0x00020000,
        STANDARD_RIGHTS_EXECUTE = 0x00020000,
        SYNCHRONIZE = 0x00100000,
        WRITE_DAC = 0x00040000,
        WRITE_OWNER = 0x00080000
    }
}
