/*
 * Names the four device services, with Bookmarks as 0.
 */
namespace GarviVo.Parsers.Information
{
    public enum ServiceType
    {
        Bookmarks,
        Notes,
        Contacts,
        Calendars,
    }
}
