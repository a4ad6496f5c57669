/*
 * Selects the backup scope: ALL is 0, and single apps use codes 4 to 7.
 */
namespace GarviVo.Parsers.Backup
{
    public enum BackupTypeEnum
    {
        ALL = 0,
        WhatsApp = 4,
        LINE = 5,
        Kik = 6,
        Viber = 7,
    }
}
