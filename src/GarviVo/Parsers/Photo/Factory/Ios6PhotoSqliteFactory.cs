/*
 * Hands back an Ios6PhotoSqliteDB opened on the given database path whenever the base factory asks
 * for an instance.
 */
namespace GarviVo.Parsers.Photo.Factory
{
    /// <summary>
    /// iOS6 中照片的数据库的访问实例工厂类
    /// </summary>
    public class Ios6PhotoSqliteFactory : PhotoSqliteFactory
    {
        public override AbstractPhotoSqliteDB CreateInstance(string SqliteDBPath)
        {
            return new Ios6PhotoSqliteDB(SqliteDBPath);
        }
    }
}
