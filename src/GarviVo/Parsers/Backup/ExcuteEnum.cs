/*
 * Lists backup tool actions, starting at 1 with backup and counting up to 8.
 */
namespace GarviVo.Parsers.Backup
{
    public enum ExcuteEnum
    {
      EXCUTE_BACKUP=1,//备份
      EXCUTE_RESTORE,//恢复
      EXCUTE_INFO, 
      EXCUTE_LIST,
      EXCUTE_UNBACK,  //解压缩
      EXCUTE_CHANGEPW, //更改备份密码
      EXCUTE_LEAVE,
      EXCUTE_CLOUD,
    }
}
