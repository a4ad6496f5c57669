/*
 * Chooses install (0) or remove (1) for an application.
 */
namespace GarviVo.Parsers.Application
{
    public enum AppOperation
    {
        install,
        remove,
    }
}
