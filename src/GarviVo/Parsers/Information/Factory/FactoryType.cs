/*
 * Chooses whether information comes from a backup or from a service.
 */
namespace GarviVo.Parsers.Information.Factory
{
    public enum FactoryType
    {
        Backup,
        Service
    }
}
