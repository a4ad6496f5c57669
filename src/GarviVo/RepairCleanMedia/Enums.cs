/*
 * Declares two enums, for hash check kinds from zero and media object kinds from one.
 */
namespace GarviVo.RepairCleanMedia
{
    public enum CheckHashType
    {
        HASH_NONE = 0,
        HASH58,
        HASH72,
        HASHAB
    }

    public enum MediaObjectTypeEnum
    {
        /// <summary>
        /// Starting at 1 leaves the default value 0 without a named member.
        /// </summary>
        CDBTrackObjet = 1,
        SqliteTrackObject,
        MediaFileObject
    }
}
