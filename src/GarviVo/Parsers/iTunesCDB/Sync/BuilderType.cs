
/*
 * Sync builder kinds: Add is 0 and Del is 1.
 */
namespace GarviVo.Parsers.iTunesCDB.Sync
{
    public enum BuilderType
    {
        Add = 0,
        Del
    }
}
