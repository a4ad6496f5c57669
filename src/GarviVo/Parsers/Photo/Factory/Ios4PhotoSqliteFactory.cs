/*
 * Builds an Ios4PhotoSqliteDB for a given SQLite path by overriding
 * PhotoSqliteFactory.CreateInstance.
 */
namespace GarviVo.Parsers.Photo.Factory
{
    public class Ios4PhotoSqliteFactory : PhotoSqliteFactory
    {
        public override AbstractPhotoSqliteDB CreateInstance(string SqliteDBPath)
        {
            return new Ios4PhotoSqliteDB(SqliteDBPath);
        }
    }
}
